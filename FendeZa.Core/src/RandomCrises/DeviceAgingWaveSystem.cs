/*
 * Runs a periodic crisis in which several of the oldest built structures need maintenance by
 * engineers standing near them. Update runs on every tick. While a wave is active it advances
 * repair work on each tick and runs the daily step only when GameMinute lands exactly on a
 * multiple of MinutesPerDay. While idle it only attempts a trigger on those day-boundary ticks.
 * All progress lives in world.DeviceAgingWave, which the status label, forecast and surcharge
 * queries also read. The daily step sends alerts, may knock out a powered relay, and ends the wave
 * on timeout (with a rating penalty if anything is unrepaired) or once every target is repaired.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.RandomCrises;

/// <summary>环五：设施老化引发设备集中故障（工程师维修）。</summary>
public static class DeviceAgingWaveSystem
{
    /// <summary>
    /// Definition ids that GetEligibleStructures filters out, so these structures are never chosen
    /// as targets.
    /// </summary>
    private static readonly string[] ExcludedRoomIds =
    [
        "room.construction.shed",
        "room.vertical.elevator",
        "room.vertical.stairwell"
    ];

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.DeviceAgingWave.Active)
        {
            // Repairs are advanced before the daily step, so a target finished on a boundary tick
            // is already counted as repaired when ProcessDaily checks the pending count.
            ProcessRepairs(world, deltaMinutes);
            if (world.GameMinute % GameCalendar.MinutesPerDay == 0)
                ProcessDaily(world, rng);
            // Returning here means no new wave can be rolled while one is running.
            return;
        }

        if (world.GameMinute % GameCalendar.MinutesPerDay != 0)
            return;

        TryTrigger(world, rng);
    }

    public static bool IsActive(GameWorld world) => world.DeviceAgingWave.Active;

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.DeviceAgingWave.Active)
            return "";
        int pending = world.DeviceAgingWave.Targets.Count(t => !t.IsRepaired);
        int total = world.DeviceAgingWave.Targets.Count;
        // Integer division truncates, so 1.5 days remaining shows as 1. The value is clamped to 0
        // once EndsAtMinute has passed.
        int daysLeft = Math.Max(0, (int)((world.DeviceAgingWave.EndsAtMinute - world.GameMinute) / GameCalendar.MinutesPerDay));
        return $"设备老化潮 · 待修 {pending}/{total} · 剩余 {daysLeft} 日";
    }

    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.DeviceAgingWave.Active)
            return true;
        if (world.GameDay < 30)
            return false;
        // Only the maintenance-multiplier threshold is checked here, not the age-based condition
        // that TryTrigger also accepts.
        return AssetDepreciationSystem.ComputeMaintenanceMultiplier(world) >= 1.12f;
    }

    public static float GetMaintenanceSurchargeMultiplier(GameWorld world)
    {
        if (!world.DeviceAgingWave.Active)
            return 1f;
        int pending = world.DeviceAgingWave.Targets.Count(t => !t.IsRepaired);
        // Each unrepaired target adds 0.5%. For example, 6 pending gives 1.03, and the multiplier
        // returns to 1 when the wave ends.
        return 1f + pending * 0.005f;
    }

    private static void TryTrigger(GameWorld world, Random rng)
    {
        var state = world.DeviceAgingWave;
        if (world.GameDay < 30)
            return;
        // The cooldown is 45 days counted from the day the last wave started. A LastCooldownDay of
        // -1 means no wave has started yet, so the check is skipped.
        if (world.GameDay - state.LastCooldownDay < 45 && state.LastCooldownDay >= 0)
            return;

        var eligible = GetEligibleStructures(world);
        // At least 4 eligible structures are required because a wave picks between 4 and 8
        // targets.
        if (eligible.Count < 4)
            return;

        float maintenance = AssetDepreciationSystem.ComputeMaintenanceMultiplier(world);
        double avgAge = eligible.Average(s => AssetDepreciationSystem.GetStructureAgeDays(world, s));
        // The aging condition needs both at least 15 eligible structures and an average age of at
        // least 100 days.
        bool aging = eligible.Count >= 15 && avgAge >= 100;
        if (maintenance < 1.12f && !aging)
            return;

        // Worked example: the base is 0.014, plus 0.006 for high maintenance and 0.004 for aging,
        // giving at most 0.024 before the coordinator scales it.
        double chance = 0.014;
        if (maintenance >= 1.12f)
            chance += 0.006;
        if (aging)
            chance += 0.004;

        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
        if (rng.NextDouble() >= chance)
            return;
        // The coordinator's once-per-day gate is checked only after the roll succeeds, and
        // MarkTriggeredToday below records this trigger so the gate applies to later rolls.
        if (!RandomCrisisTriggerCoordinator.CanTriggerNewCrisisToday(world))
            return;

        // Random.Next has an exclusive upper bound, so count is 4 to 8. Take then caps it at the
        // number of eligible structures.
        int count = rng.Next(4, 9);
        // Targets are the oldest structures first, ranked by age in days.
        var selected = eligible.OrderByDescending(s => AssetDepreciationSystem.GetStructureAgeDays(world, s)).Take(count).ToList();

        state.Active = true;
        state.StartedMinute = world.GameMinute;
        state.EndsAtMinute = world.GameMinute + GameCalendar.MinutesPerDay * 7;
        state.LastCooldownDay = world.GameDay;
        state.StartAlertSent = false;
        state.EndPenaltyApplied = false;
        // Setting this to -1 ensures the first daily step is not skipped by the same-day guard in
        // ProcessDaily.
        state.LastDailyProgressDay = -1;
        state.Targets.Clear();
        foreach (var s in selected)
        {
            state.Targets.Add(new WaveMaintenanceEntry
            {
                StructureId = s.InstanceId,
                WorkRequiredMinutes = 240
            });
        }

        RandomCrisisTriggerCoordinator.MarkTriggeredToday(world);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.fac.age.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "设施老化批次维护清单",
            Body = NarrativeCatalog.FormatDeviceAgingWaveMail(selected.Count),
            GameMinute = world.GameMinute
        });
    }

    private static void ProcessDaily(GameWorld world, Random rng)
    {
        var state = world.DeviceAgingWave;
        // This guard makes ProcessDaily run at most once per game day.
        if (state.LastDailyProgressDay == world.GameDay)
            return;
        state.LastDailyProgressDay = world.GameDay;

        if (!state.StartAlertSent)
        {
            state.StartAlertSent = true;
            world.AddEvent("设备老化潮", $"批量设施进入维护需求，共 {state.Targets.Count} 处须工程师处置。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            CassieAlertHelper.Broadcast(world, "FAC-AGE-01", CassiePriority.Warning,
                "Facility aging wave detected. Multiple structures require engineer maintenance.", "fac:age:01", 360, 6f);
        }
        else
        {
            int pending = state.Targets.Count(t => !t.IsRepaired);
            CassieAlertHelper.Broadcast(world, "FAC-AGE-02", CassiePriority.Attention,
                $"Facility aging wave ongoing. {pending} structures pending repair.", "fac:age:02", 1440, 5f);
        }

        int pendingCount = state.Targets.Count(t => !t.IsRepaired);
        // With 3 or more targets pending, each daily step also disables one random powered relay.
        if (pendingCount >= 3)
            TryMinorRelayGlitch(world, rng);

        // Timeout takes precedence. If the wave ends on time with everything repaired, timedOut is
        // still true, but Resolve applies no penalty because no target is pending.
        if (world.GameMinute >= state.EndsAtMinute)
            Resolve(world, timedOut: true);
        else if (pendingCount == 0)
            Resolve(world, timedOut: false);
    }

    private static void Resolve(GameWorld world, bool timedOut)
    {
        var state = world.DeviceAgingWave;
        // The -4 rating penalty applies only once, and only when the wave timed out with
        // unrepaired targets.
        if (!state.EndPenaltyApplied && timedOut && state.Targets.Any(t => !t.IsRepaired))
        {
            state.EndPenaltyApplied = true;
            AuditSystem.AdjustRating(world, -4, "设备老化潮未按期完成");
        }
        // LastCooldownDay is left intact, so the 45-day cooldown still counts from this wave's
        // start.
        state.Active = false;
        state.Targets.Clear();
        CassieAlertHelper.Broadcast(world, "FAC-AGE-CLR", CassiePriority.Attention,
            "Facility aging wave cleared.", "fac:age:clr", 720, 4f);
        world.AddEvent("设备老化潮", timedOut ? "老化批次维护期结束。" : "老化批次维护已全部完成。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
    }

    private static void TryMinorRelayGlitch(GameWorld world, Random rng)
    {
        var relays = world.GetAllRooms()
            .Where(r => r.DefinitionId == "room.power.relay" && r.Powered)
            .ToList();
        if (relays.Count == 0)
            return;
        var pick = relays[rng.Next(relays.Count)];
        // Hands one randomly chosen powered relay to EmpAftermathSystem.DisableRelay with a value
        // of 120.
        EmpAftermathSystem.DisableRelay(world, pick.InstanceId, 120, "老化潮连锁波动");
    }

    private static void ProcessRepairs(GameWorld world, int deltaMinutes)
    {
        // Iterates over a snapshot list of the entries not yet repaired.
        foreach (var entry in world.DeviceAgingWave.Targets.Where(t => !t.IsRepaired).ToList())
        {
            var structure = world.FindStructure(entry.StructureId);
            if (structure == null)
            {
                // A target whose structure no longer exists is marked repaired, so it stops
                // counting as pending and cannot block completion.
                entry.IsRepaired = true;
                continue;
            }

            // The floor is assumed to exist whenever FindStructure returned a structure.
            var floor = world.GetStructureFloor(entry.StructureId)!;
            var map = world.Site.GetMap(floor);
            var center = MapEntityHelper.RoomCenter(map, structure);
            int engineers = CountNearbyEngineers(world, floor, center.X, center.Y);
            if (engineers < 1)
                continue;

            if (!entry.RepairQueued)
            {
                entry.RepairQueued = true;
                // Work starts from zero the first time any engineer is in range of this target.
                entry.WorkDoneMinutes = 0;
            }
            // Work scales with the number of engineers and is capped at the required amount. For
            // example, 3 engineers over a 30-minute tick add 90 minutes of work.
            entry.WorkDoneMinutes = Math.Min(entry.WorkRequiredMinutes, entry.WorkDoneMinutes + deltaMinutes * engineers);
            if (entry.WorkDoneMinutes >= entry.WorkRequiredMinutes)
            {
                entry.IsRepaired = true;
                // Resetting BuiltAtMinute makes the repaired structure count as newly built, so
                // its age restarts for later age averages and oldest-first selection.
                structure.BuiltAtMinute = world.GameMinute;
                world.AddEvent("设施维护", "老化批次结构已完成维护。", GameEventSeverity.Info, GameEventCategory.Unknown);
            }
        }
    }

    private static int CountNearbyEngineers(GameWorld world, SiteFloor floor, float cx, float cy)
    {
        // Only engineers that are working, not evacuated, on the same floor and within 200 units
        // of the room center are counted.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer &&
            p.State == PersonnelState.Working &&
            !p.Evacuated &&
            p.Floor == floor &&
            Distance(p.PosX, p.PosY, cx, cy) < 200f);
    }

    private static List<PlacedStructure> GetEligibleStructures(GameWorld world)
    {
        // Eligible structures have no pending work and a BuiltAtMinute above 0, and they are not
        // in ExcludedRoomIds.
        return world.Site.AllStructures()
            .Where(p => !p.Item1.HasPendingWork && p.Item1.BuiltAtMinute > 0)
            .Select(p => p.Item1)
            .Where(s => !ExcludedRoomIds.Contains(s.DefinitionId))
            .ToList();
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        float dx = ax - bx, dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
