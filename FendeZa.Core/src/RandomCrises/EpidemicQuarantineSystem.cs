/*
 * Runs a single site-wide epidemic quarantine whose state lives in world.EpidemicQuarantine.
 * Update first tracks how long an SCP-008 infection zone has persisted. It then either processes
 * the active quarantine or, on a day boundary with none active, tries to start one. Starting an
 * outbreak picks an origin room, stores its zone scope as a "zone:wing" string, broadcasts CASSIE
 * alerts, tries to seal the zone and mails an O5 directive. The reply through TryApplyChoice
 * selects standard quarantine, a paid accelerated purge or an immediate O5 takeover. Daily
 * processing applies losses, advances the purge, and clears the quarantine on purge success or
 * when its window runs out; each clear restarts the cooldown.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.RandomCrises;

public static class EpidemicQuarantineSystem
{
    /// <summary>
    /// Presence of any of these in containment raises the trigger odds and the forecast flag, and
    /// PickOriginRoom tries them in this order.
    /// </summary>
    private static readonly string[] BioScpIds = ["scp-008", "scp-610", "scp-049"];

    private const long MinutesPerDay = 1440L;
    private const int PurgeMinEngineers = 2;
    private const int PurgeMinMedics = 1;
    private const decimal PurgeDailyCost = 18000m;
    private const int PurgeRequiredDays = 5;
    /// <summary>
    /// Measured from LastCooldownDay, which is set both when an outbreak begins and again when it
    /// clears, so the gap effectively runs from the clear.
    /// </summary>
    private const int GlobalCooldownDays = 40;
    /// <summary>
    /// An SCP-008 infection zone lasting 360 minutes (six hours) forces an outbreak at the next day
    /// boundary, skipping StandaloneMinDay and the random roll but not the cooldown.
    /// </summary>
    private const long Scp008EscalationMinutes = 360L;
    private const int StandaloneMinDay = 20;
    private const double StandaloneDailyChance = 0.018;
    private const double ActiveBioScpRisk = 0.01;
    private const double WaterCrisisRisk = 0.02;
    private const double PoisonIncidentRisk = 0.008;
    /// <summary>
    /// 10080 minutes is seven days, the time allowed before the quarantine times out.
    /// </summary>
    private const long EmergencyWindowMinutes = 10080L;
    private const float TimeoutMentalPenalty = 10f;
    private const float MentalPenaltyInZone = 8f;
    private const float MentalPenaltyOutside = 2f;
    /// <summary>
    /// Compared against Manhattan distance from the room center, not straight-line distance.
    /// </summary>
    private const float NearRoomDistance = 400f;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Non-positive deltas and finished games do nothing, not even escalation tracking.
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        // Runs every tick, so the infection start minute is as precise as the tick size. It
        // returns at once while a quarantine is active.
        TrackScp008Escalation(world);

        if (world.EpidemicQuarantine.Active)
        {
            ProcessActive(world, deltaMinutes);
            return;
        }

        // A trigger is only attempted when GameMinute is an exact multiple of 1440, so it relies
        // on ticks landing on day boundaries.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        TryTrigger(world, rng);
    }

    public static bool IsActive(GameWorld world) => world.EpidemicQuarantine.Active;

    public static string GetStatusLabel(GameWorld world)
    {
        var e = world.EpidemicQuarantine;
        if (!e.Active)
            return "";
        // Whole days, truncated: 2,000 minutes left shows 1 day, and an overdue end shows 0.
        var daysLeft = Math.Max(0, (int)((e.EndsAtMinute - world.GameMinute) / MinutesPerDay));
        // An unparseable scope key falls back to the unknown-zone label instead of failing.
        var scope = ParseScope(world, e.ScopeKey)?.GetDisplayName() ?? "未知区";
        if (!e.ChoiceTaken)
            return $"疫情隔离 · {scope} · 待 O5 处置 · 剩余 {daysLeft} 日";
        return $"疫情隔离 · {scope} · 剩余 {daysLeft} 日 · {GetChoiceLabel(e.Choice)}";
    }

    /// <summary>
    /// Reports conditions under which an outbreak is active or more likely, not a prediction that
    /// one will start.
    /// </summary>
    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.EpidemicQuarantine.Active)
            return true;
        if (world.Logistics.WaterCrisisActive)
            return true;
        return BioScpIds.Any(world.IsScpContained);
    }

    public static float GetZoneCrossContamMultiplier(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        if (!world.EpidemicQuarantine.Active)
            return 1f;
        var scope = ParseScope(world, world.EpidemicQuarantine.ScopeKey);
        if (scope == null)
            return 1f;
        // Rooms inside the quarantined zone and wing get a 1.6× factor; all others, or an
        // unparseable scope, get 1.
        return scope.Value.MatchesRoom(world, room, floor) ? 1.6f : 1f;
    }

    /// <summary>
    /// Checks the mail and the active state, then records the choice on both the mail and the state
    /// before acting on it. Returns false with a reason when nothing changed, and true once the
    /// choice took effect.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, MailMessage mail, EpidemicChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsEpidemicQuarantine)
        {
            reason = "非疫情检疫函。";
            return false;
        }
        if (mail.EpidemicChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        var e = world.EpidemicQuarantine;
        if (!e.Active)
        {
            reason = "无活跃疫情隔离。";
            return false;
        }

        // Set before the switch: the purge case rolls both flags back when staffing is short so
        // the mail can be answered again, and the O5 case resets the state through ClearEpidemic
        // while the mail stays marked answered.
        mail.EpidemicChoiceTaken = true;
        mail.EpidemicChoiceKind = choice;
        e.ChoiceTaken = true;
        e.Choice = choice;

        switch (choice)
        {
            case EpidemicChoice.Standard:
                world.AddEvent("流行病隔离", "维持标准检疫封锁，按规程每日巡查。", GameEventSeverity.Warning);
                break;

            case EpidemicChoice.AcceleratedPurge:
                // Only non-evacuated personnel with health above zero count. The same thresholds
                // are checked again on each purge day in ProcessActive.
                if (CountWorkingEngineers(world) < PurgeMinEngineers)
                {
                    reason = $"需要至少 {PurgeMinEngineers} 名在岗工程师。";
                    mail.EpidemicChoiceTaken = false;
                    e.ChoiceTaken = false;
                    return false;
                }
                if (CountWorkingMedics(world) < PurgeMinMedics)
                {
                    reason = $"需要至少 {PurgeMinMedics} 名在岗医护。";
                    mail.EpidemicChoiceTaken = false;
                    e.ChoiceTaken = false;
                    return false;
                }
                // Choosing the purge always restarts its day count from zero.
                e.PurgeDaysCompleted = 0;
                world.AddEvent("流行病隔离", $"启动加速净化方案（¥{PurgeDailyCost:N0}/日，需连续 {PurgeRequiredDays} 日）。", GameEventSeverity.Warning);
                break;

            case EpidemicChoice.O5BioTeam:
                // The takeover costs 8 rating points and opens an ethics case, then ends the
                // quarantine at once with no bonus.
                AuditSystem.AdjustRating(world, -8, "O5 生物特遣队");
                EthicsSystem.OpenEpidemicO5BioTeamCase(world);
                ClearEpidemic(world, auditBonus: 0, "O5 生物特遣队接管");
                break;
        }

        return true;
    }

    /// <summary>
    /// The delta is unused; all work happens once per game day. DailyPenaltyAppliedDay stops a
    /// second tick at the same boundary minute from applying the day twice.
    /// </summary>
    private static void ProcessActive(GameWorld world, int _)
    {
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        var e = world.EpidemicQuarantine;
        if (e.DailyPenaltyAppliedDay == world.GameDay)
            return;
        e.DailyPenaltyAppliedDay = world.GameDay;

        ApplyDailyMentalPressure(world, e);
        // Three medical supplies per day, floored at zero.
        world.Logistics.MedicalSupplies = Math.Max(0, world.Logistics.MedicalSupplies - 3);

        // An unanswered directive costs the same 1 rating point per day as choosing Standard.
        if (!e.ChoiceTaken || e.Choice == EpidemicChoice.Standard)
            AuditSystem.AdjustRating(world, -1, "疫情标准检疫");

        if (e.ChoiceTaken && e.Choice == EpidemicChoice.AcceleratedPurge)
        {
            // A day without funds or staff is neither charged nor counted, but PurgeDaysCompleted
            // is kept, so paid days add up across gaps.
            if (world.Balance < PurgeDailyCost)
            {
                world.AddEvent("流行病隔离", "加速净化因资金不足中断。", GameEventSeverity.Warning);
            }
            else if (CountWorkingEngineers(world) >= PurgeMinEngineers &&
                     CountWorkingMedics(world) >= PurgeMinMedics)
            {
                world.Balance -= PurgeDailyCost;
                e.PurgeDaysCompleted++;
                // For example, a non-SCP-008 outbreak clears on the fifth paid day with a +2
                // rating. An SCP-008 source keeps being charged daily past five until its origin
                // room stops being an infection zone, or until timeout.
                if (e.PurgeDaysCompleted >= PurgeRequiredDays && IsSourceRoomCleared(world, e))
                {
                    ClearEpidemic(world, 2, "加速净化完成");
                    return;
                }
            }
        }

        // Checked after the purge, so a purge that completes on the final day clears without the
        // timeout penalty.
        if (world.GameMinute >= e.EndsAtMinute)
            ResolveTimeout(world, e);
    }

    private static void TryTrigger(GameWorld world, Random rng)
    {
        var e = world.EpidemicQuarantine;
        // A negative LastCooldownDay means no outbreak yet. Otherwise, clearing on day 30 makes
        // day 70 the first eligible day.
        if (e.LastCooldownDay >= 0 && world.GameDay - e.LastCooldownDay < GlobalCooldownDays)
            return;

        EpidemicSource? source = null;
        if (e.Scp008InfectionSinceMinute >= 0 &&
            world.GameMinute - e.Scp008InfectionSinceMinute >= Scp008EscalationMinutes)
        {
            source = EpidemicSource.Scp008;
        }
        else
        {
            // Example: 0.018 base + 0.01 bio SCP + 0.02 water crisis + 0.008 poison = 0.056,
            // before the coordinator scales it.
            if (world.GameDay < StandaloneMinDay)
                return;
            var chance = StandaloneDailyChance;
            if (BioScpIds.Any(world.IsScpContained))
                chance += ActiveBioScpRisk;
            if (world.Logistics.WaterCrisisActive)
                chance += WaterCrisisRisk;
            if (world.CiInsurgency.ActivePoison != null)
                chance += PoisonIncidentRisk;
            chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
            if (rng.NextDouble() >= chance)
                return;
            // Only the combination of water crisis and poison counts as a CI poison outbreak; any
            // other roll counts as an independent one.
            source = world.Logistics.WaterCrisisActive && world.CiInsurgency.ActivePoison != null
                ? EpidemicSource.CiPoison
                : EpidemicSource.Independent;
        }

        // Without an origin room nothing starts and no cooldown is consumed, so the same
        // conditions are tried again at the next day boundary.
        var origin = PickOriginRoom(world, source.Value);
        if (origin == null)
            return;

        BeginEpidemic(world, origin.Value.Room, origin.Value.Floor, source.Value);
    }

    private static void BeginEpidemic(
        GameWorld world,
        PlacedStructure room,
        SiteFloor floor,
        EpidemicSource source)
    {
        var scope = CassieZoneScope.FromRoom(world, room, floor);
        var e = world.EpidemicQuarantine;
        // Clears any fields left from the previous outbreak before the new values are written.
        e.Reset();
        e.Active = true;
        e.Source = source;
        e.ScopeKey = FormatScope(scope);
        e.OriginRoomId = room.InstanceId;
        e.OriginFloor = (int)floor;
        e.StartedMinute = world.GameMinute;
        e.EndsAtMinute = world.GameMinute + EmergencyWindowMinutes;
        e.LastCooldownDay = world.GameDay;
        // Clears the escalation timer so that an infection zone which persists must build up its
        // 360 minutes again.
        e.Scp008InfectionSinceMinute = -1L;

        // The text only tells SCP-008 apart, so a CI poison outbreak reads as an independent one.
        world.AddEvent(
            "流行病隔离",
            "检测到" + (source == EpidemicSource.Scp008 ? " SCP-008 样本泄漏升级" : "独立疫情") + "，启动分区检疫。",
            GameEventSeverity.Critical);

        CassieAlertHelper.Broadcast(
            world,
            "BIO-QUAR-01",
            CassiePriority.Critical,
            "Biological hazard detected. Quarantine protocols initiating.",
            "bio:quar:01",
            cooldownMinutes: 240,
            holdSeconds: 5f);

        // The sector broadcast and SealSent depend on the seal succeeding; the quarantine runs
        // either way.
        if (CassieIsolationResponse.TrySealEpidemicZone(world, room, floor, scope))
        {
            e.SealSent = true;
            CassieAlertHelper.Broadcast(
                world,
                "BIO-QUAR-02",
                CassiePriority.Critical,
                $"Sector quarantine active: {scope.GetShortLabel()}. Unauthorized transit prohibited.",
                "bio:quar:02",
                cooldownMinutes: 120,
                holdSeconds: 5f);
        }

        // The id is unique per game minute, and the player answers this mail through
        // TryApplyChoice.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.epidemic.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "全站检疫封锁 — O5 生物安全指令",
            Body = NarrativeCatalog.FormatEpidemicQuarantineMail(scope.GetDisplayName(), source),
            GameMinute = world.GameMinute,
            IsEpidemicQuarantine = true
        });
    }

    /// <summary>
    /// Costs 12 rating points and 10 mental state for each non-evacuated person, floored at zero.
    /// It then opens an ethics case and clears with no bonus; the state argument is unused.
    /// </summary>
    private static void ResolveTimeout(GameWorld world, EpidemicQuarantineState state)
    {
        AuditSystem.AdjustRating(world, -12, "疫情隔离超时");
        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
            person.MentalState = Math.Max(0f, person.MentalState - TimeoutMentalPenalty);
        EthicsSystem.OpenEpidemicQuarantineFailureCase(world);
        ClearEpidemic(world, auditBonus: 0, "疫情隔离超时");
    }

    private static void ClearEpidemic(GameWorld world, int auditBonus, string reason)
    {
        if (auditBonus != 0)
            AuditSystem.AdjustRating(world, auditBonus, reason);

        // The seal is released before Reset, while the state still describes the outbreak.
        CassieIsolationResponse.ReleaseEpidemicSeal(world);
        world.EpidemicQuarantine.Reset();
        // Written after Reset so that the cooldown start survives whatever Reset clears.
        world.EpidemicQuarantine.LastCooldownDay = world.GameDay;
        world.AddEvent("流行病隔离", $"{reason}，分区检疫已解除。", GameEventSeverity.Info);

        CassieAlertHelper.Broadcast(
            world,
            "BIO-QUAR-CLR",
            CassiePriority.Attention,
            "Biological quarantine lifted. Transit restrictions removed.",
            "bio:quar:clr",
            cooldownMinutes: 60,
            holdSeconds: 5f);
    }

    /// <summary>
    /// Keeps the minute at which an SCP-008 room first became an infection zone, and sets it back
    /// to -1 as soon as no such room exists.
    /// </summary>
    private static void TrackScp008Escalation(GameWorld world)
    {
        var e = world.EpidemicQuarantine;
        if (e.Active)
            return;

        var infection = world.GetAllRooms()
            .FirstOrDefault(r => r.AssignedScpId == "scp-008" &&
                                 r.ObjectFailureKind == ObjectFailureKind.InfectionZone);
        if (infection == null)
        {
            e.Scp008InfectionSinceMinute = -1L;
            return;
        }

        if (e.Scp008InfectionSinceMinute < 0)
            e.Scp008InfectionSinceMinute = world.GameMinute;
    }

    private static bool IsSourceRoomCleared(GameWorld world, EpidemicQuarantineState state)
    {
        // Sources other than SCP-008 always count as cleared, and so does an origin room that no
        // longer exists.
        if (state.Source != EpidemicSource.Scp008)
            return true;
        var room = world.FindStructure(state.OriginRoomId);
        return room == null || room.ObjectFailureKind != ObjectFailureKind.InfectionZone;
    }

    /// <summary>
    /// Fallback order: the SCP-008 infection room, then the first room holding each bio SCP in list
    /// order, then the light-containment room with the most personnel nearby. Returns null only
    /// when none of these exist.
    /// </summary>
    private static (PlacedStructure Room, SiteFloor Floor)? PickOriginRoom(
        GameWorld world,
        EpidemicSource source)
    {
        if (source == EpidemicSource.Scp008)
        {
            var s008 = world.GetAllRooms().FirstOrDefault(r =>
                r.AssignedScpId == "scp-008" && r.ObjectFailureKind == ObjectFailureKind.InfectionZone);
            if (s008 != null)
                return (s008, world.GetStructureFloor(s008.InstanceId));
        }

        foreach (var scpId in BioScpIds)
        {
            var containment = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scpId);
            if (containment != null)
                return (containment, world.GetStructureFloor(containment.InstanceId));
        }

        var candidates = world.GetAllRoomsWithFloor()
            .Where(t => CassieZoneScope.FromRoom(world, t.Item1, t.Item2).Zone == SiteZone.LightContainment)
            .ToList();
        if (candidates.Count == 0)
            return null;

        // OrderByDescending is stable, so ties go to the room listed first by
        // GetAllRoomsWithFloor.
        var pick = candidates
            .OrderByDescending(t => CountPersonnelNear(world, t.Item1, t.Item2))
            .First();
        return (pick.Item1, pick.Item2);
    }

    private static void ApplyDailyMentalPressure(GameWorld world, EpidemicQuarantineState state)
    {
        var scope = ParseScope(world, state.ScopeKey);
        if (scope == null)
            return;

        // People in the quarantined zone lose 8 mental state a day and everyone else loses 2,
        // floored at zero; an unparseable scope skips all of it.
        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
        {
            var pos = CassieZoneScope.FromWorldPoint(world, person.Floor, person.PosX, person.PosY);
            // An All scope matches every wing of the zone.
            var inZone = scope.Value.Zone == pos.Zone &&
                         (scope.Value.Wing == CassieWing.All || scope.Value.Wing == pos.Wing);
            var penalty = inZone ? MentalPenaltyInZone : MentalPenaltyOutside;
            person.MentalState = Math.Max(0f, person.MentalState - penalty);
        }
    }

    /// <summary>
    /// Counts non-evacuated people on the same floor whose Manhattan distance from the room center
    /// is under 400.
    /// </summary>
    private static int CountPersonnelNear(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        return world.Personnel.Count(p =>
            p.Floor == floor && !p.Evacuated &&
            MathF.Abs(p.PosX - center.X) + MathF.Abs(p.PosY - center.Y) < NearRoomDistance);
    }

    private static int CountWorkingEngineers(GameWorld world) =>
        world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer && !p.Evacuated && p.Health > 0f);

    private static int CountWorkingMedics(GameWorld world) =>
        world.Personnel.Count(p =>
            p.Type == PersonnelType.Medic && !p.Evacuated && p.Health > 0f);

    /// <summary>
    /// Stores the enum values as integers, so a zone of 2 and a wing of 0 become "2:0"; ParseScope
    /// reverses this.
    /// </summary>
    private static string FormatScope(CassieZoneScope scope) => $"{(int)scope.Zone}:{(int)scope.Wing}";

    /// <summary>
    /// Returns null for empty keys, keys without exactly two parts, or non-integer parts. The
    /// integers are cast back without checking that they are defined enum values.
    /// </summary>
    private static CassieZoneScope? ParseScope(GameWorld _, string key)
    {
        if (string.IsNullOrEmpty(key))
            return null;
        var parts = key.Split(':');
        if (parts.Length != 2)
            return null;
        if (!int.TryParse(parts[0], out var z) || !int.TryParse(parts[1], out var w))
            return null;
        return new CassieZoneScope((SiteZone)z, (CassieWing)w);
    }

    /// <summary>
    /// Any other value, including an unset choice, shows the awaiting-decision label.
    /// </summary>
    private static string GetChoiceLabel(EpidemicChoice choice) => choice switch
    {
        EpidemicChoice.Standard => "标准检疫",
        EpidemicChoice.AcceleratedPurge => "加速净化",
        EpidemicChoice.O5BioTeam => "O5 特遣",
        _ => "待抉择"
    };
}
