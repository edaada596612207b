/*
 * Copies the state of the random crisis systems, the renewal contract and the narrative campaign
 * between the live GameWorld objects and flat save DTOs for System.Text.Json. Each Serialize
 * method reads the world and builds a new DTO, copying collections into new lists and writing
 * enums by their names. Each Restore method writes DTO values back onto the world's existing
 * objects in place. RestoreRandomCrisisWave takes the save's version number and skips groups of
 * fields that older saves do not carry, leaving those world objects as they were before the call.
 * Enum names are parsed back with a None fallback, so a name that matches no member loads as None
 * instead of failing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

/// <summary>Save/Load via System.Text.Json with explicit DTOs.</summary>
public static partial class SaveManager
{
    /// <summary>
    /// Builds a RandomCrisisWaveSave from every crisis object on the world in one object
    /// initializer. Unlike the restore path it has no version checks: every field is written each
    /// time, so a new save always carries the version 78 and 79 groups. Collections are copied with
    /// ToList or projected into new entry DTOs, so the result holds no reference to the live lists.
    /// Each enum is stored by its ToString name, which RestoreRandomCrisisWave parses back with
    /// Enum.TryParse.
    /// </summary>
    private static RandomCrisisWaveSave SerializeRandomCrisisWave(GameWorld world)
    {
        // These locals only shorten the reads for three crisis objects; every other system is read
        // straight off world inside the initializer.
        var scp079 = world.Scp079Cascade;
        var epi = world.EpidemicQuarantine;
        var o5 = world.O5SurpriseInspection;
        // The device aging target and failed shaft DTOs copy each field of the live entry one by
        // one, so a field added to WaveMaintenanceEntry or ElevatorShaftFailureEntry is not saved
        // until it is added both here and in the matching rebuild loop in RestoreRandomCrisisWave.
        return new RandomCrisisWaveSave
        {
            Scp079CascadeActive = scp079.Active,
            Scp079CascadeBreachSeverity = scp079.BreachSeverity,
            Scp079CascadeStartedMinute = scp079.StartedMinute,
            Scp079LastDoorCascadeMinute = scp079.LastDoorCascadeMinute,
            Scp079LastRelayCascadeMinute = scp079.LastRelayCascadeMinute,
            Scp079DoorEventsToday = scp079.DoorEventsToday,
            Scp079RelayEventsToday = scp079.RelayEventsToday,
            Scp079LastThreatBumpDay = scp079.LastThreatBumpDay,
            Scp079StartAlertSent = scp079.StartAlertSent,
            EpidemicActive = epi.Active,
            EpidemicSource = epi.Source.ToString(),
            EpidemicScopeKey = epi.ScopeKey,
            EpidemicOriginRoomId = epi.OriginRoomId,
            EpidemicOriginFloor = epi.OriginFloor,
            EpidemicStartedMinute = epi.StartedMinute,
            EpidemicEndsAtMinute = epi.EndsAtMinute,
            EpidemicChoice = epi.Choice.ToString(),
            EpidemicChoiceTaken = epi.ChoiceTaken,
            EpidemicDailyPenaltyAppliedDay = epi.DailyPenaltyAppliedDay,
            EpidemicLastCooldownDay = epi.LastCooldownDay,
            EpidemicPurgeDaysCompleted = epi.PurgeDaysCompleted,
            Scp008InfectionSinceMinute = epi.Scp008InfectionSinceMinute,
            EpidemicAlertSent = epi.AlertSent,
            EpidemicSealSent = epi.SealSent,
            O5InspectionActive = o5.Active,
            O5InspectionStartedMinute = o5.StartedMinute,
            O5InspectionExpiresMinute = o5.ExpiresMinute,
            O5InspectionCooldownUntilDay = o5.CooldownUntilDay,
            O5InspectionKpiIds = o5.KpiIds.ToList(),
            O5InspectionBreachCountAtStart = o5.BreachCountAtStart,
            O5InspectionResearchPointsAtStart = o5.ResearchPointsAtStart,
            O5InspectionLastReminderMinute = o5.LastReminderMinute,
            O5InspectionStartMailSent = o5.StartMailSent,
            DeviceAgingActive = world.DeviceAgingWave.Active,
            DeviceAgingStartedMinute = world.DeviceAgingWave.StartedMinute,
            DeviceAgingEndsAtMinute = world.DeviceAgingWave.EndsAtMinute,
            DeviceAgingLastCooldownDay = world.DeviceAgingWave.LastCooldownDay,
            DeviceAgingStartAlertSent = world.DeviceAgingWave.StartAlertSent,
            DeviceAgingEndPenaltyApplied = world.DeviceAgingWave.EndPenaltyApplied,
            DeviceAgingLastDailyProgressDay = world.DeviceAgingWave.LastDailyProgressDay,
            DeviceAgingTargets = world.DeviceAgingWave.Targets.Select(t => new WaveMaintenanceEntrySave
            {
                StructureId = t.StructureId,
                WorkRequiredMinutes = t.WorkRequiredMinutes,
                WorkDoneMinutes = t.WorkDoneMinutes,
                RepairQueued = t.RepairQueued,
                IsRepaired = t.IsRepaired,
            }).ToList(),
            ElevatorFailureActive = world.ElevatorFailureWave.Active,
            ElevatorFailureStartedMinute = world.ElevatorFailureWave.StartedMinute,
            ElevatorFailureEndsAtMinute = world.ElevatorFailureWave.EndsAtMinute,
            ElevatorFailureLastCooldownDay = world.ElevatorFailureWave.LastCooldownDay,
            ElevatorFailureStartAlertSent = world.ElevatorFailureWave.StartAlertSent,
            ElevatorFailureEndPenaltyApplied = world.ElevatorFailureWave.EndPenaltyApplied,
            ElevatorFailedShafts = world.ElevatorFailureWave.FailedShafts.Select(s => new ElevatorShaftFailureEntrySave
            {
                LinkGroupId = s.LinkGroupId,
                WorkRequiredMinutes = s.WorkRequiredMinutes,
                WorkDoneMinutes = s.WorkDoneMinutes,
                IsRepaired = s.IsRepaired,
            }).ToList(),
            DreamMemeticActive = world.DreamMemeticOutbreak.Active,
            DreamMemeticStartedMinute = world.DreamMemeticOutbreak.StartedMinute,
            DreamMemeticEndsAtMinute = world.DreamMemeticOutbreak.EndsAtMinute,
            DreamMemeticLastCooldownDay = world.DreamMemeticOutbreak.LastCooldownDay,
            DreamMemeticStartAlertSent = world.DreamMemeticOutbreak.StartAlertSent,
            DreamMemeticChoiceTaken = world.DreamMemeticOutbreak.ChoiceTaken,
            DreamMemeticChoice = world.DreamMemeticOutbreak.Choice.ToString(),
            DreamMemeticNeglectDays = world.DreamMemeticOutbreak.NeglectDays,
            DreamMemeticEthicsCaseOpened = world.DreamMemeticOutbreak.EthicsCaseOpened,
            DreamMemeticLastBroadcastStage = world.DreamMemeticOutbreak.LastBroadcastStage,
            DreamMemeticStableMentalDays = world.DreamMemeticOutbreak.StableMentalDays,
            PayrollStrikePhase = world.PayrollStrike.Phase.ToString(),
            StrikeWarningStreakDays = world.PayrollStrike.WarningStreakDays,
            StrikeWarningStartedDay = world.PayrollStrike.WarningStartedDay,
            StrikeActiveStartedDay = world.PayrollStrike.ActiveStartedDay,
            StrikeCooldownUntilDay = world.PayrollStrike.CooldownUntilDay,
            StrikeWarningMailSent = world.PayrollStrike.WarningMailSent,
            StrikeActiveAlertSent = world.PayrollStrike.ActiveAlertSent,
            ConvoyAmbushActive = world.ConvoyAmbushCrisis.Active,
            ConvoyAmbushStartedMinute = world.ConvoyAmbushCrisis.StartedMinute,
            ConvoyAmbushChoiceDeadlineMinute = world.ConvoyAmbushCrisis.ChoiceDeadlineMinute,
            ConvoyAmbushDeliveryMinute = world.ConvoyAmbushCrisis.DeliveryMinute,
            ConvoyAmbushLastCooldownDay = world.ConvoyAmbushCrisis.LastCooldownDay,
            ConvoyAmbushChoiceTaken = world.ConvoyAmbushCrisis.ChoiceTaken,
            ConvoyAmbushChoice = world.ConvoyAmbushCrisis.Choice.ToString(),
            ConvoyAmbushPendingFood = world.ConvoyAmbushCrisis.PendingFood,
            ConvoyAmbushPendingMedical = world.ConvoyAmbushCrisis.PendingMedical,
            ConvoyAmbushStartAlertSent = world.ConvoyAmbushCrisis.StartAlertSent,
            ConvoyAmbushDeliveryProcessed = world.ConvoyAmbushCrisis.DeliveryProcessed,
            BlackStarCount = world.FoundationBlackStar.BlackStarCount,
            PermanentThreatBaseline = world.FoundationBlackStar.PermanentThreatBaseline,
            BlackStarBreachDays = world.FoundationBlackStar.BreachDaysInWindow.ToList(),
            BlackStarLastAwardDay = world.FoundationBlackStar.LastAwardDay,
            RandomCrisisLastTriggerDay = world.RandomCrisisLastTriggerDay,
            SurfaceWeatherKind = world.SurfaceWeather.Kind.ToString(),
            SurfaceWeatherStartedDay = world.SurfaceWeather.StartedDay,
            SurfaceWeatherEndsAtDay = world.SurfaceWeather.EndsAtDay,
            SurfaceWeatherLastCooldownDay = world.SurfaceWeather.LastCooldownDay,
            SurfaceWeatherStartAlertSent = world.SurfaceWeather.StartAlertSent,
            SecurityAuditActive = world.RandomSecurityAudit.Active,
            SecurityAuditCheckKind = world.RandomSecurityAudit.CheckKind.ToString(),
            SecurityAuditStartedMinute = world.RandomSecurityAudit.StartedMinute,
            SecurityAuditDeadlineMinute = world.RandomSecurityAudit.DeadlineMinute,
            SecurityAuditLastCooldownDay = world.RandomSecurityAudit.LastCooldownDay,
            SecurityAuditReportSubmitted = world.RandomSecurityAudit.ReportSubmitted,
            SecurityAuditStartAlertSent = world.RandomSecurityAudit.StartAlertSent,
            SecurityAuditOperationDebuffUntilDay = world.RandomSecurityAudit.OperationDebuffUntilDay,
            SecurityAuditObservationRiskScpId = world.RandomSecurityAudit.ObservationRiskScpId,
            SecurityAuditObservationRiskUntilDay = world.RandomSecurityAudit.ObservationRiskUntilDay,
            ResearchRaceActive = world.ResearchRace.Active,
            ResearchRaceTechId = world.ResearchRace.TechId,
            ResearchRacePeerSite = world.ResearchRace.PeerSite,
            ResearchRacePeerProgressPercent = world.ResearchRace.PeerProgressPercent,
            ResearchRaceStartedDay = world.ResearchRace.StartedDay,
            ResearchRaceLastCooldownDay = world.ResearchRace.LastCooldownDay,
            ResearchRaceResolved = world.ResearchRace.Resolved,
            ResearchRacePlayerWon = world.ResearchRace.PlayerWon,
            ResearchRaceCatchUpUntilDay = world.ResearchRace.CatchUpUntilDay,
            ResearchRaceCatchUpTechId = world.ResearchRace.CatchUpTechId,
            RealityRiftActive = world.RealityRift.Active,
            RealityRiftStartedMinute = world.RealityRift.StartedMinute,
            RealityRiftChoiceDeadlineMinute = world.RealityRift.ChoiceDeadlineMinute,
            RealityRiftLastCooldownDay = world.RealityRift.LastCooldownDay,
            RealityRiftChoiceTaken = world.RealityRift.ChoiceTaken,
            RealityRiftChoice = world.RealityRift.Choice.ToString(),
            RealityRiftStartAlertSent = world.RealityRift.StartAlertSent,
            RealityRiftTimeoutPenaltyApplied = world.RealityRift.TimeoutPenaltyApplied,
            RealityRiftLastSpreadDay = world.RealityRift.LastSpreadDay,
            TimeLoopPhase = world.TimeLoopCrisis.Phase.ToString(),
            TimeLoopHintMinute = world.TimeLoopCrisis.HintMinute,
            TimeLoopActiveMinute = world.TimeLoopCrisis.ActiveMinute,
            TimeLoopDeadlineMinute = world.TimeLoopCrisis.DeadlineMinute,
            TimeLoopCompleted = world.TimeLoopCrisis.Completed,
            TimeLoopChoiceTaken = world.TimeLoopCrisis.ChoiceTaken,
            TimeLoopChoice = world.TimeLoopCrisis.Choice.ToString(),
            TimeLoopDuplicateEventLogged = world.TimeLoopCrisis.DuplicateEventLogged,
        };
    }

    /// <summary>
    /// Writes a RandomCrisisWaveSave back onto the world's existing crisis objects property by
    /// property, without replacing the objects. gameSaveVersion decides how much is read: the
    /// Scp079Cascade, epidemic and O5 inspection groups are always restored, the group from device
    /// aging through RandomCrisisLastTriggerDay only from version 78, and the group from surface
    /// weather through the time loop only from 79. For example, a version 78 save restores the
    /// first two groups, while the later five systems keep whatever state the world held before
    /// this call. No value is range-checked or clamped.
    /// </summary>
    private static void RestoreRandomCrisisWave(GameWorld world, RandomCrisisWaveSave save, int gameSaveVersion)
    {
        // The first three groups have no version gate, so any save restored through here is read
        // for all of their fields.
        var scp079 = world.Scp079Cascade;
        scp079.Active = save.Scp079CascadeActive;
        scp079.BreachSeverity = save.Scp079CascadeBreachSeverity;
        scp079.StartedMinute = save.Scp079CascadeStartedMinute;
        scp079.LastDoorCascadeMinute = save.Scp079LastDoorCascadeMinute;
        scp079.LastRelayCascadeMinute = save.Scp079LastRelayCascadeMinute;
        scp079.DoorEventsToday = save.Scp079DoorEventsToday;
        scp079.RelayEventsToday = save.Scp079RelayEventsToday;
        scp079.LastThreatBumpDay = save.Scp079LastThreatBumpDay;
        scp079.StartAlertSent = save.Scp079StartAlertSent;

        var epi = world.EpidemicQuarantine;
        epi.Active = save.EpidemicActive;
        // An unrecognised or null source string falls back to None. Enum.TryParse also
        // accepts numeric strings, so a stored "2" would parse as whatever member has that value.
        epi.Source = Enum.TryParse<EpidemicSource>(save.EpidemicSource, out var es) ? es : EpidemicSource.None;
        epi.ScopeKey = save.EpidemicScopeKey;
        epi.OriginRoomId = save.EpidemicOriginRoomId;
        epi.OriginFloor = save.EpidemicOriginFloor;
        epi.StartedMinute = save.EpidemicStartedMinute;
        epi.EndsAtMinute = save.EpidemicEndsAtMinute;
        // Same name-based parse as the source: a missing or unknown choice name leaves Choice at
        // None even when ChoiceTaken, restored next, is true.
        epi.Choice = Enum.TryParse<EpidemicChoice>(save.EpidemicChoice, out var ech) ? ech : EpidemicChoice.None;
        epi.ChoiceTaken = save.EpidemicChoiceTaken;
        epi.DailyPenaltyAppliedDay = save.EpidemicDailyPenaltyAppliedDay;
        epi.LastCooldownDay = save.EpidemicLastCooldownDay;
        epi.PurgeDaysCompleted = save.EpidemicPurgeDaysCompleted;
        epi.Scp008InfectionSinceMinute = save.Scp008InfectionSinceMinute;
        epi.AlertSent = save.EpidemicAlertSent;
        epi.SealSent = save.EpidemicSealSent;

        var o5 = world.O5SurpriseInspection;
        o5.Active = save.O5InspectionActive;
        o5.StartedMinute = save.O5InspectionStartedMinute;
        o5.ExpiresMinute = save.O5InspectionExpiresMinute;
        o5.CooldownUntilDay = save.O5InspectionCooldownUntilDay;
        // Clearing before AddRange replaces the KPI list instead of appending to it, so loading
        // into a world that already holds ids neither mixes nor duplicates them; the device aging
        // targets, failed shafts and black star breach days follow the same clear-then-fill order.
        o5.KpiIds.Clear();
        o5.KpiIds.AddRange(save.O5InspectionKpiIds);
        // These two counters come from the save rather than being recomputed from the current
        // world, so they keep the values they had when the game was saved.
        o5.BreachCountAtStart = save.O5InspectionBreachCountAtStart;
        o5.ResearchPointsAtStart = save.O5InspectionResearchPointsAtStart;
        o5.LastReminderMinute = save.O5InspectionLastReminderMinute;
        o5.StartMailSent = save.O5InspectionStartMailSent;

        // Saves older than version 78 skip this whole block, so these world objects are neither
        // restored nor reset and keep the values they had before the load.
        if (gameSaveVersion >= 78)
        {
            var v7d = world.DeviceAgingWave;
            v7d.Active = save.DeviceAgingActive;
            v7d.StartedMinute = save.DeviceAgingStartedMinute;
            v7d.EndsAtMinute = save.DeviceAgingEndsAtMinute;
            v7d.LastCooldownDay = save.DeviceAgingLastCooldownDay;
            v7d.StartAlertSent = save.DeviceAgingStartAlertSent;
            v7d.EndPenaltyApplied = save.DeviceAgingEndPenaltyApplied;
            v7d.LastDailyProgressDay = save.DeviceAgingLastDailyProgressDay;
            v7d.Targets.Clear();
            foreach (var t in save.DeviceAgingTargets)
            {
                // Each saved target becomes a new WaveMaintenanceEntry in saved order, so the live
                // list holds no DTO instances. WorkDoneMinutes is not compared with
                // WorkRequiredMinutes, and IsRepaired is taken from the save, not derived from the
                // two.
                v7d.Targets.Add(new WaveMaintenanceEntry
                {
                    StructureId = t.StructureId,
                    WorkRequiredMinutes = t.WorkRequiredMinutes,
                    WorkDoneMinutes = t.WorkDoneMinutes,
                    RepairQueued = t.RepairQueued,
                    IsRepaired = t.IsRepaired,
                });
            }
            var v7e = world.ElevatorFailureWave;
            v7e.Active = save.ElevatorFailureActive;
            v7e.StartedMinute = save.ElevatorFailureStartedMinute;
            v7e.EndsAtMinute = save.ElevatorFailureEndsAtMinute;
            v7e.LastCooldownDay = save.ElevatorFailureLastCooldownDay;
            v7e.StartAlertSent = save.ElevatorFailureStartAlertSent;
            v7e.EndPenaltyApplied = save.ElevatorFailureEndPenaltyApplied;
            v7e.FailedShafts.Clear();
            foreach (var s in save.ElevatorFailedShafts)
            {
                // Shafts are rebuilt in saved order; entries with the same LinkGroupId are not
                // merged, so each saved entry becomes its own list item.
                v7e.FailedShafts.Add(new ElevatorShaftFailureEntry
                {
                    LinkGroupId = s.LinkGroupId,
                    WorkRequiredMinutes = s.WorkRequiredMinutes,
                    WorkDoneMinutes = s.WorkDoneMinutes,
                    IsRepaired = s.IsRepaired,
                });
            }
            var v7m = world.DreamMemeticOutbreak;
            v7m.Active = save.DreamMemeticActive;
            v7m.StartedMinute = save.DreamMemeticStartedMinute;
            v7m.EndsAtMinute = save.DreamMemeticEndsAtMinute;
            v7m.LastCooldownDay = save.DreamMemeticLastCooldownDay;
            v7m.StartAlertSent = save.DreamMemeticStartAlertSent;
            v7m.ChoiceTaken = save.DreamMemeticChoiceTaken;
            v7m.Choice = Enum.TryParse<DreamMemeticChoice>(save.DreamMemeticChoice, out var dmc)
                ? dmc
                : DreamMemeticChoice.None;
            // NeglectDays, LastBroadcastStage and StableMentalDays are copied as saved, not
            // rebuilt from the current day.
            v7m.NeglectDays = save.DreamMemeticNeglectDays;
            v7m.EthicsCaseOpened = save.DreamMemeticEthicsCaseOpened;
            v7m.LastBroadcastStage = save.DreamMemeticLastBroadcastStage;
            v7m.StableMentalDays = save.DreamMemeticStableMentalDays;

            var v7s = world.PayrollStrike;
            // The strike's state lives in Phase rather than an Active flag, so a phase name that
            // StrikePhase does not define loads as StrikePhase.None while the streak, day and mail
            // fields below are still restored from the save.
            v7s.Phase = Enum.TryParse<StrikePhase>(save.PayrollStrikePhase, out var sp)
                ? sp
                : StrikePhase.None;
            v7s.WarningStreakDays = save.StrikeWarningStreakDays;
            v7s.WarningStartedDay = save.StrikeWarningStartedDay;
            v7s.ActiveStartedDay = save.StrikeActiveStartedDay;
            v7s.CooldownUntilDay = save.StrikeCooldownUntilDay;
            v7s.WarningMailSent = save.StrikeWarningMailSent;
            v7s.ActiveAlertSent = save.StrikeActiveAlertSent;

            var v7c = world.ConvoyAmbushCrisis;
            v7c.Active = save.ConvoyAmbushActive;
            v7c.StartedMinute = save.ConvoyAmbushStartedMinute;
            v7c.ChoiceDeadlineMinute = save.ConvoyAmbushChoiceDeadlineMinute;
            v7c.DeliveryMinute = save.ConvoyAmbushDeliveryMinute;
            v7c.LastCooldownDay = save.ConvoyAmbushLastCooldownDay;
            v7c.ChoiceTaken = save.ConvoyAmbushChoiceTaken;
            v7c.Choice = Enum.TryParse<ConvoyAmbushChoice>(save.ConvoyAmbushChoice, out var cac)
                ? cac
                : ConvoyAmbushChoice.None;
            // The pending food and medical amounts are restored as saved regardless of
            // DeliveryProcessed; this method only sets them and delivers nothing.
            v7c.PendingFood = save.ConvoyAmbushPendingFood;
            v7c.PendingMedical = save.ConvoyAmbushPendingMedical;
            v7c.StartAlertSent = save.ConvoyAmbushStartAlertSent;
            v7c.DeliveryProcessed = save.ConvoyAmbushDeliveryProcessed;

            var bs = world.FoundationBlackStar;
            bs.BlackStarCount = save.BlackStarCount;
            bs.PermanentThreatBaseline = save.PermanentThreatBaseline;
            // Breach days are refilled in saved order with no dedupe and no filtering against the
            // current day.
            bs.BreachDaysInWindow.Clear();
            bs.BreachDaysInWindow.AddRange(save.BlackStarBreachDays);
            bs.LastAwardDay = save.BlackStarLastAwardDay;
            // RandomCrisisLastTriggerDay sits on the world itself, not on a crisis object, yet it
            // is restored inside the version 78 gate, so older saves keep the world's current
            // value.
            world.RandomCrisisLastTriggerDay = save.RandomCrisisLastTriggerDay;
        }

        // Saves older than version 79 skip this block, so for a version 78 save the weather,
        // audit, research race, rift and time loop keep the state they had before the load.
        if (gameSaveVersion >= 79)
        {
            var wx = world.SurfaceWeather;
            // An unknown weather name falls back to None while the started, ends and cooldown
            // days are still restored from the save.
            wx.Kind = Enum.TryParse<SurfaceWeatherKind>(save.SurfaceWeatherKind, out var skw)
                ? skw
                : SurfaceWeatherKind.None;
            // The started and ends days are copied without comparing them to the current day, so a
            // weather spell whose end day has passed still loads exactly as saved.
            wx.StartedDay = save.SurfaceWeatherStartedDay;
            wx.EndsAtDay = save.SurfaceWeatherEndsAtDay;
            wx.LastCooldownDay = save.SurfaceWeatherLastCooldownDay;
            wx.StartAlertSent = save.SurfaceWeatherStartAlertSent;

            var rsa = world.RandomSecurityAudit;
            rsa.Active = save.SecurityAuditActive;
            // An unknown check kind falls back to None, even when the audit is marked
            // active.
            rsa.CheckKind = Enum.TryParse<SecurityAuditCheckKind>(save.SecurityAuditCheckKind, out var sac)
                ? sac
                : SecurityAuditCheckKind.None;
            // The start and deadline minutes are restored as saved, with no check that the
            // deadline comes after the start.
            rsa.StartedMinute = save.SecurityAuditStartedMinute;
            rsa.DeadlineMinute = save.SecurityAuditDeadlineMinute;
            rsa.LastCooldownDay = save.SecurityAuditLastCooldownDay;
            rsa.ReportSubmitted = save.SecurityAuditReportSubmitted;
            rsa.StartAlertSent = save.SecurityAuditStartAlertSent;
            // The debuff and observation risk values are restored even when Active is false, since
            // they are stored apart from the Active flag.
            rsa.OperationDebuffUntilDay = save.SecurityAuditOperationDebuffUntilDay;
            rsa.ObservationRiskScpId = save.SecurityAuditObservationRiskScpId;
            rsa.ObservationRiskUntilDay = save.SecurityAuditObservationRiskUntilDay;

            // Research race fields are plain copies with no enum parse; PeerProgressPercent is not
            // clamped, so a saved value outside 0 to 100 loads unchanged.
            var rr = world.ResearchRace;
            rr.Active = save.ResearchRaceActive;
            rr.TechId = save.ResearchRaceTechId;
            rr.PeerSite = save.ResearchRacePeerSite;
            rr.PeerProgressPercent = save.ResearchRacePeerProgressPercent;
            rr.StartedDay = save.ResearchRaceStartedDay;
            rr.LastCooldownDay = save.ResearchRaceLastCooldownDay;
            rr.Resolved = save.ResearchRaceResolved;
            rr.PlayerWon = save.ResearchRacePlayerWon;
            rr.CatchUpUntilDay = save.ResearchRaceCatchUpUntilDay;
            rr.CatchUpTechId = save.ResearchRaceCatchUpTechId;

            // The rift's timeout penalty flag and last spread day are restored as saved; this
            // method only sets properties and calls nothing on the rift, so no penalty or spread
            // runs during a load.
            var rf = world.RealityRift;
            rf.Active = save.RealityRiftActive;
            rf.StartedMinute = save.RealityRiftStartedMinute;
            rf.ChoiceDeadlineMinute = save.RealityRiftChoiceDeadlineMinute;
            rf.LastCooldownDay = save.RealityRiftLastCooldownDay;
            rf.ChoiceTaken = save.RealityRiftChoiceTaken;
            rf.Choice = Enum.TryParse<RealityRiftChoice>(save.RealityRiftChoice, out var rfc)
                ? rfc
                : RealityRiftChoice.None;
            rf.StartAlertSent = save.RealityRiftStartAlertSent;
            rf.TimeoutPenaltyApplied = save.RealityRiftTimeoutPenaltyApplied;
            rf.LastSpreadDay = save.RealityRiftLastSpreadDay;

            var tl = world.TimeLoopCrisis;
            // Phase is assigned first because the forecast check at the end of this block reads
            // tl.Phase, not the saved string.
            tl.Phase = Enum.TryParse<TimeLoopCrisisPhase>(save.TimeLoopPhase, out var tp)
                ? tp
                : TimeLoopCrisisPhase.None;
            tl.HintMinute = save.TimeLoopHintMinute;
            tl.ActiveMinute = save.TimeLoopActiveMinute;
            tl.DeadlineMinute = save.TimeLoopDeadlineMinute;
            tl.Completed = save.TimeLoopCompleted;
            tl.ChoiceTaken = save.TimeLoopChoiceTaken;
            tl.Choice = Enum.TryParse<TimeLoopResolutionChoice>(save.TimeLoopChoice, out var tc)
                ? tc
                : TimeLoopResolutionChoice.None;
            tl.DuplicateEventLogged = save.TimeLoopDuplicateEventLogged;
            // The forecast flag is derived here rather than stored: any time loop that has left
            // None means the hint has already been given, so marking it triggered keeps the hint
            // from firing again after a load. If the phase string failed to parse, the phase falls
            // back to None and the flag is left untouched.
            if (tl.Phase != TimeLoopCrisisPhase.None)
                world.Scp152Forecast.TimeLoopHintTriggered = true;
        }
    }

    /// <summary>
    /// Copies the renewal contract's flags and minute stamps into a new DTO. This method never
    /// returns null despite its nullable return type; only RestoreRenewalContract deals with a null
    /// save.
    /// </summary>
    private static RenewalContractSave? SerializeRenewalContract(RenewalContractState state)
    {
        return new RenewalContractSave
        {
            Offered = state.Offered,
            IsActive = state.IsActive,
            OfferMinute = state.OfferMinute,
            DeadlineMinute = state.DeadlineMinute,
            M1Done = state.M1Done,
            M2Done = state.M2Done,
            M3Done = state.M3Done,
            M3EthicsFailed = state.M3EthicsFailed,
            EthicsBaselineCensure = state.EthicsBaselineCensure,
            FinalRewardGranted = state.FinalRewardGranted,
            Failed = state.Failed,
        };
    }

    /// <summary>
    /// Restores the renewal contract from an optional DTO, overwriting all eleven saved fields when
    /// a save is present.
    /// </summary>
    private static void RestoreRenewalContract(GameWorld world, RenewalContractSave? save)
    {
        // Reset runs before the null check, so a null save leaves the contract in whatever state
        // Reset produces instead of keeping values left on the world before the load.
        world.RenewalContract.Reset();
        if (save is null)
            return;
        var r = world.RenewalContract;
        r.Offered = save.Offered;
        r.IsActive = save.IsActive;
        r.OfferMinute = save.OfferMinute;
        r.DeadlineMinute = save.DeadlineMinute;
        r.M1Done = save.M1Done;
        r.M2Done = save.M2Done;
        r.M3Done = save.M3Done;
        r.M3EthicsFailed = save.M3EthicsFailed;
        r.EthicsBaselineCensure = save.EthicsBaselineCensure;
        r.FinalRewardGranted = save.FinalRewardGranted;
        r.Failed = save.Failed;
    }

    /// <summary>
    /// Builds a NarrativeCampaignSave from the world's campaign state. Collections are copied into
    /// new lists, and milestones and timeline event kinds are written by enum name. Two optional
    /// values are written as null instead of a name: PendingMilestoneOverlay when it has no value,
    /// and VoteStance when it equals O5VoteStance.None.
    /// </summary>
    private static NarrativeCampaignSave SerializeNarrativeCampaign(GameWorld world)
    {
        var nc = world.NarrativeCampaign;
        // Timeline events are projected into new PendingTimelineEventSave objects that carry only
        // Kind as a name and Summary, so any other data on a live event is not part of the save.
        return new NarrativeCampaignSave
        {
            OriginActStage = nc.OriginActStage,
            OriginLastMailDay = nc.OriginLastMailDay,
            OriginChapterPending = nc.OriginChapterPending,
            OriginTutorialHookApplied = nc.OriginTutorialHookApplied,
            UnlockedCodexIds = nc.UnlockedCodexIds.ToList(),
            AchievedMilestones = nc.AchievedMilestones.Select(m => m.ToString()).ToList(),
            PendingMilestoneOverlay = nc.PendingMilestoneOverlay?.ToString(),
            ResearchNpcLastMailDay = nc.ResearchNpcLastMailDay,
            SecurityNpcLastMailDay = nc.SecurityNpcLastMailDay,
            SecurityNpcBreachTriggerDay = nc.SecurityNpcBreachTriggerDay,
            LegacyRoomIds = nc.LegacyRoomIds.ToList(),
            FormerDirectorLogFragments = nc.FormerDirectorLogFragments,
            FormerDirectorLogComplete = nc.FormerDirectorLogComplete,
            SiteTransferOfferPending = nc.SiteTransferOfferPending,
            SiteTransferOfferResolved = nc.SiteTransferOfferResolved,
            GocSupervisionOfferPending = nc.GocSupervisionOfferPending,
            GocSupervisionOfferResolved = nc.GocSupervisionOfferResolved,
            MtfTutorialFinished = nc.MtfTutorialFinished,
            EthicsTutorialFinished = nc.EthicsTutorialFinished,
            MtfTutorialStep = nc.MtfTutorialStep,
            EthicsTutorialStep = nc.EthicsTutorialStep,
            O5VotePending = nc.O5VotePending,
            O5VoteResolved = nc.O5VoteResolved,
            O5VoteStance = nc.VoteStance == O5VoteStance.None ? null : nc.VoteStance.ToString(),
            O5VoteTallyFor = nc.O5VoteTallyFor,
            O5VoteTallyAgainst = nc.O5VoteTallyAgainst,
            O5VoteTallyAbstain = nc.O5VoteTallyAbstain,
            SiteSubDesignation = nc.SiteSubDesignation,
            SubDesignationEventPending = nc.SubDesignationEventPending,
            SubDesignationEventResolved = nc.SubDesignationEventResolved,
            MemeticReaderAcknowledged = nc.MemeticReaderAcknowledged,
            ArchivistModeActive = nc.ArchivistModeActive,
            LastArchivistSummaryDay = nc.LastArchivistSummaryDay,
            PendingTimelineEvents = nc.PendingTimelineEvents
                .Select(e => new PendingTimelineEventSave
                {
                    Kind = e.Kind.ToString(),
                    Summary = e.Summary,
                })
                .ToList(),
        };
    }
}
