/*
 * Holds compile-time tuning numbers for the random crisis modules: game-clock units, per-minute
 * and per-day trigger chances with their bonuses, minimum start days, cooldowns, durations, costs,
 * and effects on audit, morale, fatigue and efficiency. Because they are const, callers compile
 * these values in, so a change takes effect only when those callers are rebuilt. The security
 * audit shows how the pieces combine: it adds its bonus to the base daily chance, then scales the
 * sum through RandomCrisisTriggerCoordinator.ScaleDailyChance before rolling. Several durations
 * are built from MinutesPerGameHour so they follow the clock unit.
 */
namespace FendeZa.Core.RandomCrises;

/// <summary>
/// Manual tuning levers for random crisis modules. Edit constants here for balance passes.
/// </summary>
public static class RandomCrisisBalance
{
    // --- Time (game clock) ---
    public const int MinutesPerGameDay = 24 * 60;
    /// <summary>
    /// Hours are the unit that audit windows and deadlines are multiplied by. The day length above,
    /// 1440, is the divisor RandomSecurityAuditSystem.Update uses, so it attempts a trigger only
    /// when GameMinute sits exactly on a day boundary.
    /// </summary>
    public const int MinutesPerGameHour = 60;

    // --- Door GCC (lockdown cascade) ---
    /// <summary>Base probability per minute while modeling a post-lockdown door cascade window.</summary>
    public const double DoorCascadeRatePerMinute = 0.0012d;
    /// <summary>Base probability per minute for a single-relay GCC deviation.</summary>
    public const double RelayCascadeRatePerMinute = 0.0008d;
    /// <summary>
    /// If a caller stacked the breach and CI factors on the door rate, 0.0012 × 2.5 × 1.3 would
    /// give 0.0039 per minute. Applied once per minute, 0.0012 alone gives about 1 − (1 −
    /// 0.0012)^60 ≈ 6.9% per game hour.
    /// </summary>
    public const float BreachSeverityMultiplier = 2.5f;
    public const float BreachRelayMultiplier = 2.0f;
    public const float CiResonanceCascadeMultiplier = 1.3f;
    /// <summary>Reduces cascade frequency when Joint 035-079 ritual is already degrading.</summary>
    public const float Joint035079CascadeMultiplier = 0.85f;
    /// <summary>
    /// These bounds are in game hours. Converted with MinutesPerGameHour, 2 to 4 hours is 120 to
    /// 240 minutes.
    /// </summary>
    public const int RelayCascadeDurationMinHours = 2;
    public const int RelayCascadeDurationMaxHours = 4;
    /// <summary>Minimum game time between new door cascades.</summary>
    public const int DoorCascadeCooldownMinutes = 45;
    /// <summary>
    /// Both cascade cooldowns are in game minutes, unlike the day-based cooldowns below. The relay
    /// cooldown is twice the 45-minute door cooldown.
    /// </summary>
    public const int RelayCascadeCooldownMinutes = 90;

    // --- SCP-008 epidemic ---
    public const int EpidemicMinGameDay = 20;
    public const int EpidemicCooldownDays = 40;
    /// <summary>
    /// If a caller added every epidemic bonus to the base, the daily chance would be 0.018 + 0.01 +
    /// 0.015 + 0.02 + 0.008 = 0.071 before difficulty scaling.
    /// </summary>
    public const double EpidemicBaseDailyChance = 0.018d;
    public const double EpidemicBioScpBonus = 0.01d;
    public const double EpidemicLowHygieneBonus = 0.015d;
    public const double EpidemicWaterCrisisBonus = 0.02d;
    public const double EpidemicCiPoisonBonus = 0.008d;
    public const int Scp008EscalationHours = 6;
    public const int EpidemicMaxDays = 7;
    public const int AcceleratedPurgeDays = 5;
    /// <summary>
    /// Kept as decimal so currency stays exact. Charged on each of the 5 purge days, it would total
    /// 90,000.
    /// </summary>
    public const decimal AcceleratedPurgeDailyCost = 18_000m;
    public const int AcceleratedPurgeEngineers = 2;
    public const int AcceleratedPurgeMedics = 1;
    public const float EpidemicZoneCrossContamMultiplier = 1.6f;
    public const float EpidemicZoneHygienePenalty = 8f;
    public const float EpidemicOuterHygienePenalty = 2f;
    public const int EpidemicMedicalDrainPerDay = 3;
    /// <summary>
    /// The security audit values that follow are the ones RandomSecurityAuditSystem reads. No roll
    /// happens before day 12, and after an audit starts on day 12 the next becomes possible on day
    /// 40, because the gap must reach 28.
    /// </summary>
    public const int SecurityAuditMinGameDay = 12;
    public const int SecurityAuditCooldownDays = 28;
    public const double SecurityAuditBaseDailyChance = 0.012d;
    /// <summary>
    /// A roster of at least SecurityAuditMinSecurity + 2 = 5 security staff adds this bonus, giving
    /// 0.012 + 0.004 = 0.016 per daily roll before difficulty scaling.
    /// </summary>
    public const double SecurityAuditSecurityBonusChance = 0.004d;
    /// <summary>
    /// TryTrigger compares this minimum against non-evacuated security staff only.
    /// IsForecastCandidate compares it against all security staff, including evacuated ones.
    /// </summary>
    public const int SecurityAuditMinSecurity = 3;
    /// <summary>
    /// The deadline is the start minute plus 24 × 60 = 1440 minutes. Once it passes, Update submits
    /// automatically, and a failed result is logged as a timeout.
    /// </summary>
    public const int SecurityAuditWindowHours = 24;
    /// <summary>
    /// Pass gains and fail penalties are audit-rating points, paired by check kind. The
    /// ShiftCoverage pass value also serves as the fallback gain for any unlisted kind.
    /// </summary>
    public const int SecurityAuditPassAuditKeyPost = 2;
    public const int SecurityAuditPassAuditObservation = 2;
    public const int SecurityAuditPassAuditEthics = 1;
    public const int SecurityAuditPassAuditShift = 1;
    public const int SecurityAuditFailAuditKeyPost = 4;
    public const int SecurityAuditFailAuditObservation = 5;
    public const int SecurityAuditFailAuditEthics = 3;
    public const int SecurityAuditFailAuditShift = 3;
    /// <summary>
    /// The debuff end day is set to GameDay + 1 and applies only while GameDay is below it, so it
    /// covers just the rest of the failing day.
    /// </summary>
    public const int SecurityAuditDebuffDays = 1;
    /// <summary>
    /// A factor of 0.90 means operation efficiency is 10% lower while the KeyPostBackup debuff is
    /// live.
    /// </summary>
    public const float SecurityAuditFailEfficiencyMultiplier = 0.90f;
    /// <summary>
    /// The risk factor becomes 1 + 0.15 = 1.15 for one SCP. Because that check uses &lt;=, a value
    /// of 1 day covers both the failing day and the next.
    /// </summary>
    public const float SecurityAuditObservationRiskBonus = 0.15f;
    public const int SecurityAuditObservationRiskDays = 1;
    /// <summary>
    /// On a ShiftCoverage failure this is added to every non-evacuated person's fatigue, capped at
    /// 100, so a fatigue of 99 becomes 100.
    /// </summary>
    public const float SecurityAuditFailFatigue = 2f;
    /// <summary>
    /// Shift coverage tolerates this many understaffed shift-and-type slots: one empty slot still
    /// passes, two fail.
    /// </summary>
    public const int SecurityAuditMaxUnderstaffedSlots = 1;
    public const int ResearchRaceMinGameDay = 25;
    public const int ResearchRaceCooldownDays = 50;
    public const double ResearchRaceTriggerChance = 0.18d;
    public const int ResearchRaceMinCost = 5000;
    /// <summary>
    /// Peer progress runs from 8 to 15 per day. The catch-up factor of 1.12 sits 12% above base and
    /// lasts 10 days.
    /// </summary>
    public const int ResearchRacePeerDailyMin = 8;
    public const int ResearchRacePeerDailyMax = 15;
    public const int ResearchRaceWinAuditBonus = 3;
    public const int ResearchRaceLoseAuditPenalty = 2;
    public const float ResearchRaceCatchUpMultiplier = 1.12f;
    public const int ResearchRaceCatchUpDays = 10;
    public const float ResearchRaceCatchUpMorale = 3f;
    public const int RiftMinGameDay = 40;
    public const int RiftCooldownDays = 55;
    public const double RiftBaseDailyChance = 0.009d;
    public const double RiftGaiBonus = 0.004d;
    public const double RiftRecentBreachBonus = 0.003d;
    public const float RiftGaiThreshold = 45f;
    public const int RiftMinCorridors = 10;
    public const int RiftMinCells = 2;
    public const int RiftMaxCells = 4;
    public const int RiftChoiceHours = 48;
    /// <summary>
    /// 360 minutes is 6 game hours per cell, so a four-cell rift needs 1440 minutes, a full game
    /// day, of sealing work.
    /// </summary>
    public const int RiftSealWorkMinutesPerCell = 360;
    public const int RiftEngineersRequired = 2;
    public const decimal RiftO5Cost = 30_000m;
    public const int RiftO5AuditPenalty = 5;
    public const int RiftTimeoutDays = 7;
    public const int RiftTimeoutAuditPenalty = 6;
    public const int RiftSpreadIntervalDays = 2;
    public const double RiftSpreadChance = 0.5d;
    /// <summary>
    /// The spread cap is three times RiftMaxCells. A 0.5 chance every 2 days averages one
    /// successful spread per 4 days.
    /// </summary>
    public const int RiftMaxSpreadCells = 12;
    public const int DreamMemeticMinGameDay = 20;
    public const int DreamMemeticCooldownDays = 50;
    public const double DreamMemeticBaseDailyChance = 0.012d;
    public const float DreamMemeticMentalThreshold = 50f;
    public const float DreamMemeticLockdownFatigueThreshold = 25f;
    public const int DreamMemeticDurationDays = 5;
    /// <summary>
    /// If subtracted from the 5-day duration, the firewall would leave a 3-day episode.
    /// </summary>
    public const int DreamMemeticFirewallDurationReductionDays = 2;
    public const float DreamMemeticDailyMentalDrain = 1.5f;
    public const float DreamMemeticClinicReduction = 0.5f;
    public const float DreamMemeticEfficiencyMultiplier = 0.88f;
    public const float DreamMemeticFirewallMentalMultiplier = 0.70f;
    public const int DreamMemeticMedicalDrainPerDay = 5;
    public const int DreamMemeticNeglectAuditPerDay = 2;
    public const int DreamMemeticNeglectEthicsAfterDays = 3;
    /// <summary>
    /// The stable threshold of 55 sits 5 points above the mental threshold of 50 used for
    /// triggering.
    /// </summary>
    public const float DreamMemeticStableMentalThreshold = 55f;
    public const int DreamMemeticStableDaysToResolve = 2;
    /// <summary>
    /// The 24-hour hint lead plus the 48-hour choice window spans 72 game hours, or 4320 minutes.
    /// </summary>
    public const int TimeLoopHintToActiveHours = 24;
    public const int TimeLoopChoiceHours = 48;
    public const float TimeLoopAbortMentalPenalty = 2f;
    public const int TimeLoopArchiveAuditBonus = 1;
    public const int TimeLoopNeglectAuditPenalty = 3;
    public const int TimeLoopNeglectRescuePenaltyMinutes = 15;
    public const double TimeLoopHintChance = 0.25d;
    public const int BlackStarWindowDays = 14;
    public const int BlackStarBreachThreshold = 3;
    public const float BlackStarPeerKpiPenalty = 0.05f;
    public const int StrikeAuditWarningThreshold = 45;
    public const int StrikeMoraleWarningThreshold = 45;
    public const int StrikeWarningStreakDays = 5;
    /// <summary>
    /// The active audit threshold of 40 lies five below the warning threshold of 45. The warning
    /// needs a 5-day streak, and escalation needs 7 more days.
    /// </summary>
    public const int StrikeActiveAuditThreshold = 40;
    public const int StrikeWarningToActiveDays = 7;
    public const int StrikeCooldownDays = 30;
    public const float StrikeEfficiencyMultiplier = 0.75f;
    public const int StrikeDailyAuditPenalty = 1;
    public const decimal StrikeEmergencyPayCost = 25_000m;
    public const int StrikeEmergencyPayAuditCost = 3;
    public const int StrikeArbitrationAuditCost = 5;
    public const float StrikeArbitrationMoraleBonus = 8f;
    public const int StrikeForcedResumeAuditCost = 8;
    public const int WeatherMinGameDay = 15;
    public const int WeatherCooldownDays = 35;
    public const double WeatherBaseDailyChance = 0.01d;
    public const double WeatherAttentionBonusChance = 0.004d;
    public const float WeatherAttentionBonusThreshold = 40f;
    public const int WeatherMinDurationDays = 3;
    public const int WeatherMaxDurationDays = 5;
    public const float WeatherRainAttentionMultiplier = 1.5f;
    public const float WeatherRainMobilityMultiplier = 0.70f;
    public const float WeatherHeatwaveDailyAttention = 1.5f;
    public const float WeatherHeatwaveSurfaceFatiguePerDay = 0.5f;
    public const float WeatherHeatwaveSilenceMultiplier = 1.2f;
    public const int ConvoyAmbushMinGameDay = 15;
    public const int ConvoyAmbushCooldownDays = 40;
    public const double ConvoyAmbushBaseDailyChance = 0.011d;
    public const double ConvoyAmbushGaiBonus = 0.006d;
    public const double ConvoyAmbushCiBonus = 0.005d;
    public const float ConvoyAmbushGaiThreshold = 40f;
    public const float ConvoyAmbushCiThreshold = 35f;
    public const int ConvoyAmbushChoiceHours = 48;
    public const decimal ConvoyAmbushMtfCost = 35_000m;
    public const float ConvoyAmbushMtfFatigue = 15f;
    /// <summary>
    /// Recovery ratios fall from 0.80 for MTF to 0.70 for reroute and 0.40 for abandon. Reroute and
    /// abandon delays are 8 and 12 days.
    /// </summary>
    public const float ConvoyAmbushMtfRecoveryRatio = 0.80f;
    public const int ConvoyAmbushRerouteDelayDays = 8;
    public const float ConvoyAmbushRerouteRecoveryRatio = 0.70f;
    public const int ConvoyAmbushAbandonDelayDays = 12;
    public const float ConvoyAmbushAbandonRecoveryRatio = 0.40f;
    public const int ConvoyAmbushAbandonAuditPenalty = 5;
    public const float ConvoyAmbushAirdropPenalty = 0.80f;
    public const int O5InspectionMinGameDay = 15;
    public const int O5InspectionCooldownDays = 30;
    public const double O5InspectionBaseDailyChance = 0.012d;
    public const double O5InspectionHighAuditBonus = 0.015d;
    public const int O5InspectionHighAuditThreshold = 70;
    public const int O5InspectionNoBreachWindowDays = 30;
    public const decimal O5InspectionIncomeBonus = 0.02m;
    /// <summary>
    /// Both values are built from MinutesPerGameHour. The inspection lasts 24 × 60 = 1440 minutes
    /// with reminders every 6 × 60 = 360 minutes, so four reminder intervals fit in one inspection.
    /// </summary>
    public const int O5InspectionDurationMinutes = 24 * MinutesPerGameHour;
    public const int O5InspectionReminderIntervalMinutes = 6 * MinutesPerGameHour;
    public const int O5KpiPassAuditBonus = 3;
    public const int O5KpiFailAuditPenalty = 8;
    public const int O5AllFailExtraPenalty = 10;
    public const int O5AllPassBonusAudit = 5;
    public const int O5InspectionBonusDays = 30;
    public const int O5KpiAuditFloor = 58;
    public const int O5KpiResearchProgressTarget = 120;
    public const float O5KpiDClassStableThreshold = 70f;
    public const int DeviceAgingMinGameDay = 30;
    public const int DeviceAgingCooldownDays = 45;
    public const double DeviceAgingBaseDailyChance = 0.014d;
    public const float DeviceAgingMaintenanceMultiplierThreshold = 1.12f;
    public const int DeviceAgingMinStructures = 15;
    public const int DeviceAgingAvgAgeDays = 100;
    public const int DeviceAgingMinTargets = 4;
    public const int DeviceAgingMaxTargets = 8;
    public const int DeviceAgingDurationDays = 7;
    /// <summary>
    /// Repair takes 4 × 60 = 240 minutes per target, so the maximum of 8 targets would need 1920
    /// minutes in total.
    /// </summary>
    public const int DeviceAgingRepairWorkMinutes = 4 * MinutesPerGameHour;
    public const float DeviceAgingEngineerProximity = 200f;
    public const int DeviceAgingUnrepairedRelayThreshold = 3;
    public const int DeviceAgingFailAuditPenalty = 4;
    public const int ElevatorFailureMinGameDay = 25;
    public const int ElevatorFailureCooldownDays = 35;
    public const double ElevatorFailureBaseDailyChance = 0.016d;
    public const double ElevatorFailureConstructionBonus = 0.008d;
    public const int ElevatorFailureDurationDays = 5;
    /// <summary>
    /// Repair takes 3 × 60 = 180 minutes.
    /// </summary>
    public const int ElevatorFailureRepairWorkMinutes = 3 * MinutesPerGameHour;
    public const int ElevatorFailureEngineersRequired = 2;
    public const int ElevatorFailureFailAuditPenalty = 6;
    public const float ElevatorFailureFailMoralePenalty = 5f;
    /// <summary>
    /// RandomCrisisTriggerCoordinator admits a crisis only when none was marked on the current
    /// GameDay, which amounts to one per day.
    /// </summary>
    public const int MaxConcurrentTriggersPerDay = 1;
}
