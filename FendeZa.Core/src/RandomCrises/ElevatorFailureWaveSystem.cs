/*
 * Runs a rare facility-wide crisis in which one or two elevator shafts fail until engineers repair
 * them or a deadline passes. Update is driven by game time. While no wave is active, it only rolls
 * for a trigger at each day boundary. While a wave is active, it adds repair work on every call
 * and runs the daily alert and resolution checks at day boundaries. All progress lives in
 * world.ElevatorFailureWave, which the query methods read for blocked shafts, labels and
 * forecasts. Resolve clears the failed-shaft list, so the queries then report nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.RandomCrises;

/// <summary>
/// 设施级随机危机：电梯故障潮。
/// 低频、强制危机窗口、电梯抢修后解除。
/// </summary>
public static class ElevatorFailureWaveSystem
{
    /// <summary>
    /// Zero or negative deltas and finished games leave the state untouched.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.ElevatorFailureWave.Active)
        {
            // Repairs run before the daily check, so a shaft finished on a boundary tick can end
            // the wave on that same tick.
            ProcessRepairs(world, deltaMinutes);
            if (world.GameMinute % GameCalendar.MinutesPerDay == 0)
                ProcessDaily(world);
            return;
        }

        if (world.GameMinute % GameCalendar.MinutesPerDay != 0)
            return;

        TryTrigger(world, rng);
    }

    /// <summary>
    /// A shaft counts as failed only while the wave is active and the shaft has an unrepaired entry
    /// for that link group.
    /// </summary>
    public static bool IsShaftFailed(GameWorld world, Guid linkGroupId)
    {
        return world.ElevatorFailureWave.Active
               && world.ElevatorFailureWave.FailedShafts.Any(s =>
                   s.LinkGroupId == linkGroupId && !s.IsRepaired);
    }

    public static bool IsActive(GameWorld world) => world.ElevatorFailureWave.Active;

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.ElevatorFailureWave.Active)
            return "";
        int open = world.ElevatorFailureWave.FailedShafts.Count(s => !s.IsRepaired);
        int total = world.ElevatorFailureWave.FailedShafts.Count;
        // Integer division truncates, so a partial day counts as zero, and the result is clamped
        // so it never goes negative past the deadline.
        int daysLeft = Math.Max(0, (int)((world.ElevatorFailureWave.EndsAtMinute - world.GameMinute) / GameCalendar.MinutesPerDay));
        return $"电梯故障潮 · 故障井 {open}/{total} · 剩余 {daysLeft} 日";
    }

    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.ElevatorFailureWave.Active)
            return true;
        // Any map with at least one elevator shaft is a candidate, even before a wave starts.
        return VerticalLinkSystem.Analyze(world).ElevatorShafts >= 1;
    }

    public static string GetBriefingSuffix(GameWorld world)
    {
        if (!world.ElevatorFailureWave.Active)
            return "";
        int open = world.ElevatorFailureWave.FailedShafts.Count(s => !s.IsRepaired);
        int total = world.ElevatorFailureWave.FailedShafts.Count;
        return $" · 故障井 {open}/{total}";
    }

    static void TryTrigger(GameWorld world, Random rng)
    {
        var state = world.ElevatorFailureWave;
        // Needs day 25 or later, and 35 days since the last trigger; a LastCooldownDay below zero
        // means no wave has happened yet.
        if (world.GameDay < 25)
            return;
        if (world.GameDay - state.LastCooldownDay < 35
            && state.LastCooldownDay >= 0)
            return;

        var groups = CollectElevatorGroups(world);
        if (groups.Count == 0)
            return;

        // The base daily chance is 0.016, plus 0.004 when projected load exceeds generation and
        // 0.008 with three or more pending builds, so at most 0.028 before coordinator scaling.
        var chance = 0.016;
        if (PeakLoadForecastSystem.ComputeProjectedLoad(world) >
            PeakLoadForecastSystem.ComputeProjectedGeneration(world))
            chance += 0.004;

        int pendingBuilds = ConstructionSystem.GetPendingSites(world).Count();
        if (pendingBuilds >= 3)
            chance += 0.008;

        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
        if (rng.NextDouble() >= chance)
            return;
        // The roll comes before the coordinator's one-crisis-per-day gate.
        if (!RandomCrisisTriggerCoordinator.CanTriggerNewCrisisToday(world))
            return;

        // rng.Next(1, 3) yields 1 or 2, capped by the number of elevator groups; with a single
        // group, exactly one shaft fails.
        int shaftCount = Math.Min(groups.Count, rng.Next(1, 3));
        var chosen = groups
            .OrderBy(_ => rng.Next())
            .Take(shaftCount)
            .ToList();

        state.Active = true;
        state.StartedMinute = world.GameMinute;
        state.EndsAtMinute = world.GameMinute + 7200L;
        // The cooldown is measured from the trigger day, not from when the wave ends.
        state.LastCooldownDay = world.GameDay;
        state.StartAlertSent = false;
        state.EndPenaltyApplied = false;
        state.FailedShafts.Clear();
        foreach (var id in chosen)
        {
            state.FailedShafts.Add(new ElevatorShaftFailureEntry
            {
                LinkGroupId = id,
                WorkRequiredMinutes = 180
            });
        }

        RandomCrisisTriggerCoordinator.MarkTriggeredToday(world);
        world.AddEvent("电梯故障潮",
            $" {shaftCount} 座电梯井发生批量故障，垂直通行须改走楼梯或等待抢修。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    static void ProcessDaily(GameWorld world)
    {
        var state = world.ElevatorFailureWave;
        if (!state.StartAlertSent)
        {
            state.StartAlertSent = true;
            // The first daily pass sends the start alert; each later pass sends the ongoing alert
            // with the count of open shafts.
            CassieAlertHelper.Broadcast(world, "VRT-ELV-01",
                CassiePriority.Warning,
                "Elevator failure wave. Vertical shafts out of service. Use stairwells or dispatch engineers.",
                "vrt:elv:01", 360, 6f);
        }
        else
        {
            int open = state.FailedShafts.Count(s => !s.IsRepaired);
            CassieAlertHelper.Broadcast(world, "VRT-ELV-02",
                CassiePriority.Attention,
                $"Elevator failure wave ongoing. {open} shafts pending repair.",
                "vrt:elv:02", 1440, 5f);
        }

        if (state.FailedShafts.All(s => s.IsRepaired))
        {
            Resolve(world, timedOut: false);
            return;
        }

        // Before the deadline an unfinished wave simply continues.
        if (world.GameMinute < state.EndsAtMinute)
            return;

        // The flag keeps the rating and morale penalties from being applied twice.
        if (state.EndPenaltyApplied)
            return;
        state.EndPenaltyApplied = true;
        AuditSystem.AdjustRating(world, -6, "电梯故障潮超时");
        SiteMoraleSystem.Adjust(world, -5f, "电梯故障潮");
        Resolve(world, timedOut: true);
    }

    static void Resolve(GameWorld world, bool timedOut)
    {
        var state = world.ElevatorFailureWave;
        state.Active = false;
        state.FailedShafts.Clear();
        CassieAlertHelper.Broadcast(world, "VRT-ELV-CLR",
            CassiePriority.Attention,
            "Elevator failure wave cleared.",
            "vrt:elv:clr", 720, 4f);
        world.AddEvent("电梯故障潮",
            timedOut ? "故障潮超时结束，部分竖井仍待抢修。" : "电梯故障潮已解除。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
    }

    static void ProcessRepairs(GameWorld world, int deltaMinutes)
    {
        foreach (var entry in world.ElevatorFailureWave.FailedShafts.Where(s => !s.IsRepaired))
        {
            // A shaft whose connectors no longer exist is treated as repaired, so it cannot block
            // resolution.
            var connectors = VerticalConnectorSystem.GetLinkedConnectors(world, entry.LinkGroupId).ToList();
            if (connectors.Count == 0)
            {
                entry.IsRepaired = true;
                continue;
            }

            // The best-staffed connector of the shaft decides the crew size, so engineers split
            // across floors do not add up.
            int engineersHere = 0;
            foreach (var (structure, floor) in connectors)
            {
                var map = world.Site.GetMap(floor);
                var pos = MapEntityHelper.RoomCenter(map, structure);
                engineersHere = Math.Max(engineersHere, CountNearbyEngineers(world, floor, pos.X, pos.Y));
            }

            // At least two engineers must be present; work then grows by deltaMinutes times the
            // crew, e.g. 3 engineers over 10 minutes add 30, so the 180 required take six such
            // ticks.
            if (engineersHere >= 2)
            {
                entry.WorkDoneMinutes = Math.Min(
                    entry.WorkRequiredMinutes,
                    entry.WorkDoneMinutes + deltaMinutes * Math.Max(1, engineersHere));
                if (entry.WorkDoneMinutes >= entry.WorkRequiredMinutes)
                {
                    entry.IsRepaired = true;
                    world.AddEvent("电梯抢修", "一座故障电梯井已恢复运行。",
                        GameEventSeverity.Info, GameEventCategory.Unknown);
                }
            }
        }
    }

    /// <summary>
    /// Counts only working, non-evacuated engineers on the same floor within 200 units of the room
    /// center.
    /// </summary>
    static int CountNearbyEngineers(GameWorld world, SiteFloor floor, float cx, float cy) =>
        world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer && p.State == PersonnelState.Working && !p.Evacuated &&
            p.Floor == floor && Distance(p.PosX, p.PosY, cx, cy) < 200f);

    /// <summary>
    /// The set removes duplicate shaft ids, since one shaft spans elevator rooms on several floors;
    /// elevator rooms without a link group are skipped.
    /// </summary>
    static HashSet<Guid> CollectElevatorGroups(GameWorld world)
    {
        var groups = new HashSet<Guid>();
        foreach (var (structure, _) in world.GetAllRoomsWithFloor())
        {
            if (structure.DefinitionId != "room.vertical.elevator")
                continue;
            if (structure.LinkGroupId is { } g)
                groups.Add(g);
        }
        return groups;
    }

    static float Distance(float ax, float ay, float bx, float by)
    {
        float dx = ax - bx, dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
