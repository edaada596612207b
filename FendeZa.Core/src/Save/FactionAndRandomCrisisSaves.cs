/*
 * Holds faction and random-crisis state as two large flat records plus three small entry types.
 * FactionWaveSave groups its fields by prefix, one block per faction. RandomCrisisWaveSave has one
 * block per crisis, most holding an active flag or phase, start and end times, a cooldown day and
 * alert-sent flags. Times are long minute counts and cooldowns or markers are int day counts, most
 * starting at -1. Choice, stage and path fields are strings starting at "None". ShActiveTheft and
 * AwcyActiveInstallation stay null until assigned, while every list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FendeZa.Core.Save;

/// <summary>Shadowheads + Mobile Cognitive Department faction state.</summary>
public sealed class FactionWaveSave
{
    public float ShActivityLevel { get; set; }
    public int ShSuccessfulThefts { get; set; }
    public int ShThwartedAttempts { get; set; }
    public long ShLastTheftEndMinute { get; set; } = -1L;
    /// <summary>
    /// Null until a theft record is assigned. ShTheftSave is declared with the E28 records.
    /// </summary>
    public ShTheftSave ShActiveTheft { get; set; }
    public long ShMcdSpecimenBonusUntilMinute { get; set; } = -1L;

    /// <summary>
    /// The only decimal in these records, so it keeps exact base-10 values, unlike the float
    /// fields.
    /// </summary>
    public decimal HiddenMcdDebt { get; set; }
    public long McdLastCatalogMinute { get; set; } = -1L;
    public int McdTotalPurchases { get; set; }
    public int McdDeclineCount { get; set; }
    public int McdNextCatalogDueDay { get; set; } = -1;
    public int McdDeclineCooldownUntilDay { get; set; } = -1;
    public bool McdIntroMailSent { get; set; }
    public bool McdCatalogPending { get; set; }
    /// <summary>
    /// Pending goods are plain string ids in a list that starts empty. McdPendingCatalogMailId has
    /// no initializer and is null until set.
    /// </summary>
    public List<string> McdPendingGoods { get; set; } = new();
    public string McdPendingCatalogMailId { get; set; }
    public long McdMemeticBufferUntilMinute { get; set; } = -1L;
    public long McdSisterSiteIntelUntilMinute { get; set; } = -1L;
    /// <summary>
    /// The dual-auth kit pairs a nullable room id with its own until minute. A null room id means
    /// no room is recorded.
    /// </summary>
    public Guid? McdDualAuthKitRoomId { get; set; }
    public long McdDualAuthKitUntilMinute { get; set; } = -1L;
    public float McdExposureRiskBonus { get; set; }

    public bool CogResolved { get; set; }
    /// <summary>
    /// Stage and resolved path are separate strings, both "None" at start, and CogResolved is kept
    /// as its own flag.
    /// </summary>
    public string CogStage { get; set; } = "None";
    public string CogResolvedPath { get; set; } = "None";
    public float CogBias { get; set; }
    public int CogStage1Day { get; set; } = -1;
    public bool CogProposalPending { get; set; }
    public long CogBiasUntilMinute { get; set; } = -1L;
    public bool CogStage1ContactHandled { get; set; }
    public long CogO5InvestigationUntilMinute { get; set; } = -1L;
    /// <summary>
    /// CogImmunityUntilDay counts days, while CogBiasUntilMinute and CogO5InvestigationUntilMinute
    /// count minutes.
    /// </summary>
    public int CogImmunityUntilDay { get; set; } = -1;
    public bool CogSabotagePending { get; set; }

    public bool FleshResolved { get; set; }
    /// <summary>
    /// Follows the same layout as the Cog block: a stage string, a resolved-path string and a
    /// resolved flag, with a float meter starting at 0.
    /// </summary>
    public string FleshStage { get; set; } = "None";
    public string FleshResolvedPath { get; set; } = "None";
    public float FleshCultMeter { get; set; }
    public bool FleshActiveRite { get; set; }
    public long FleshRiteUntilMinute { get; set; } = -1L;
    public float FleshRiteCrossContamBonus { get; set; }
    public long FleshPurgeUntilMinute { get; set; } = -1L;
    public bool FleshProposalPending { get; set; }
    public bool FleshSynthesisUnlocked { get; set; }
    public bool FleshStage1Handled { get; set; }

    public int AwcyLastInstallationDay { get; set; } = -1;
    /// <summary>
    /// Null until an installation record is assigned. AwcyInstallationsResolved is a separate int
    /// counter.
    /// </summary>
    public AwcyInstallationSave AwcyActiveInstallation { get; set; }
    public int AwcyInstallationsResolved { get; set; }
}

/// <summary>Active AWCY installation state.</summary>
public sealed class AwcyInstallationSave
{
    public Guid RoomId { get; set; }
    public long StartedMinute { get; set; }
    public long EndsAtMinute { get; set; }
    /// <summary>
    /// The choice value and ChoiceTaken are kept in two fields, with the value starting at "None".
    /// </summary>
    public string AwcyChoice { get; set; } = "None";
    public int AuditPenaltiesApplied { get; set; }
    public bool ChoiceTaken { get; set; }
}

/// <summary>Random crisis wave E28 — SCP-079 cascade and other major events.</summary>
public sealed class RandomCrisisWaveSave
{
    public bool Scp079CascadeActive { get; set; }
    public long Scp079CascadeStartedMinute { get; set; } = -1L;
    /// <summary>
    /// Stored as a bool, so it can carry only two severity states.
    /// </summary>
    public bool Scp079CascadeBreachSeverity { get; set; }
    public long Scp079LastDoorCascadeMinute { get; set; } = -1L;
    public long Scp079LastRelayCascadeMinute { get; set; } = -1L;
    /// <summary>
    /// Per-day event counters starting at 0.
    /// </summary>
    public int Scp079DoorEventsToday { get; set; }
    public int Scp079RelayEventsToday { get; set; }
    public bool Scp079StartAlertSent { get; set; }
    public int Scp079LastThreatBumpDay { get; set; } = -1;

    public bool EpidemicActive { get; set; }
    public string EpidemicSource { get; set; } = "None";
    /// <summary>
    /// EpidemicScopeKey starts as an empty string rather than "None". EpidemicOriginRoomId is a
    /// non-nullable Guid, so it holds Guid.Empty until set.
    /// </summary>
    public string EpidemicScopeKey { get; set; } = "";
    public Guid EpidemicOriginRoomId { get; set; }
    public int EpidemicOriginFloor { get; set; }
    public long EpidemicStartedMinute { get; set; } = -1L;
    public long EpidemicEndsAtMinute { get; set; } = -1L;
    public long Scp008InfectionSinceMinute { get; set; } = -1L;
    public string EpidemicChoice { get; set; } = "None";
    public bool EpidemicChoiceTaken { get; set; }
    public int EpidemicPurgeDaysCompleted { get; set; }
    /// <summary>
    /// Both are day markers starting at -1. EpidemicPurgeDaysCompleted is a plain counter.
    /// </summary>
    public int EpidemicDailyPenaltyAppliedDay { get; set; } = -1;
    public int EpidemicLastCooldownDay { get; set; } = -1;
    public bool EpidemicAlertSent { get; set; }
    public bool EpidemicSealSent { get; set; }

    public bool O5InspectionActive { get; set; }
    public long O5InspectionStartedMinute { get; set; } = -1L;
    public long O5InspectionExpiresMinute { get; set; } = -1L;
    /// <summary>
    /// Breach count and research points are captured as ints at inspection start, so later values
    /// can be compared against them.
    /// </summary>
    public int O5InspectionBreachCountAtStart { get; set; }
    public int O5InspectionResearchPointsAtStart { get; set; }
    public int O5InspectionCooldownUntilDay { get; set; } = -1;
    /// <summary>
    /// KPI ids are plain strings in a list that starts empty.
    /// </summary>
    public List<string> O5InspectionKpiIds { get; set; } = new();
    public bool O5InspectionStartMailSent { get; set; }
    public long O5InspectionLastReminderMinute { get; set; } = -1L;

    public bool DeviceAgingActive { get; set; }
    public long DeviceAgingStartedMinute { get; set; } = -1L;
    public long DeviceAgingEndsAtMinute { get; set; } = -1L;
    public bool DeviceAgingStartAlertSent { get; set; }
    public int DeviceAgingLastCooldownDay { get; set; } = -1;
    public int DeviceAgingLastDailyProgressDay { get; set; } = -1;
    /// <summary>
    /// Each target tracks required and done work minutes plus repair flags. See
    /// WaveMaintenanceEntrySave.
    /// </summary>
    public List<WaveMaintenanceEntrySave> DeviceAgingTargets { get; set; } = new();
    public bool DeviceAgingEndPenaltyApplied { get; set; }

    public bool ElevatorFailureActive { get; set; }
    public long ElevatorFailureStartedMinute { get; set; } = -1L;
    public long ElevatorFailureEndsAtMinute { get; set; } = -1L;
    public bool ElevatorFailureStartAlertSent { get; set; }
    public int ElevatorFailureLastCooldownDay { get; set; } = -1;
    /// <summary>
    /// Failed shafts are listed by link group. See ElevatorShaftFailureEntrySave.
    /// </summary>
    public List<ElevatorShaftFailureEntrySave> ElevatorFailedShafts { get; set; } = new();
    public bool ElevatorFailureEndPenaltyApplied { get; set; }

    public bool DreamMemeticActive { get; set; }
    public long DreamMemeticStartedMinute { get; set; } = -1L;
    public long DreamMemeticEndsAtMinute { get; set; } = -1L;
    public bool DreamMemeticStartAlertSent { get; set; }
    public int DreamMemeticLastCooldownDay { get; set; } = -1;
    public int DreamMemeticNeglectDays { get; set; }
    /// <summary>
    /// An int, not a bool, so it can hold a count rather than just on or off.
    /// </summary>
    public int DreamMemeticEthicsCaseOpened { get; set; }
    public int DreamMemeticLastBroadcastStage { get; set; }
    public string DreamMemeticChoice { get; set; } = "None";
    public bool DreamMemeticChoiceTaken { get; set; }
    public int DreamMemeticStableMentalDays { get; set; }

    /// <summary>
    /// The strike uses a single phase string starting at "None", with separate start days for the
    /// warning and active phases and a streak counter.
    /// </summary>
    public string PayrollStrikePhase { get; set; } = "None";
    public int StrikeWarningStartedDay { get; set; } = -1;
    public int StrikeActiveStartedDay { get; set; } = -1;
    public int StrikeCooldownUntilDay { get; set; } = -1;
    public int StrikeWarningStreakDays { get; set; }
    public bool StrikeWarningMailSent { get; set; }
    public bool StrikeActiveAlertSent { get; set; }

    public bool ConvoyAmbushActive { get; set; }
    public long ConvoyAmbushStartedMinute { get; set; } = -1L;
    public long ConvoyAmbushChoiceDeadlineMinute { get; set; } = -1L;
    public long ConvoyAmbushDeliveryMinute { get; set; } = -1L;
    public int ConvoyAmbushLastCooldownDay { get; set; } = -1;
    public string ConvoyAmbushChoice { get; set; } = "None";
    public bool ConvoyAmbushChoiceTaken { get; set; }
    /// <summary>
    /// Pending food and medical amounts are int counts starting at 0, with delivery timed by
    /// ConvoyAmbushDeliveryMinute.
    /// </summary>
    public int ConvoyAmbushPendingFood { get; set; }
    public int ConvoyAmbushPendingMedical { get; set; }
    public bool ConvoyAmbushStartAlertSent { get; set; }
    public bool ConvoyAmbushDeliveryProcessed { get; set; }

    /// <summary>
    /// A list of int day numbers, empty at start. BlackStarCount is a separate counter and is not
    /// read from this list's length.
    /// </summary>
    public List<int> BlackStarBreachDays { get; set; } = new();
    public int BlackStarLastAwardDay { get; set; } = -1;
    public int BlackStarCount { get; set; }

    public int RandomCrisisLastTriggerDay { get; set; } = -1;
    /// <summary>
    /// An int baseline starting at 0, unlike the -1 markers around it.
    /// </summary>
    public int PermanentThreatBaseline { get; set; }

    /// <summary>
    /// Weather is timed in days, unlike most crises here, which use minutes. Its kind is a string
    /// starting at "None".
    /// </summary>
    public string SurfaceWeatherKind { get; set; } = "None";
    public int SurfaceWeatherStartedDay { get; set; } = -1;
    public int SurfaceWeatherEndsAtDay { get; set; } = -1;
    public int SurfaceWeatherLastCooldownDay { get; set; } = -1;
    public bool SurfaceWeatherStartAlertSent { get; set; }

    public bool SecurityAuditActive { get; set; }
    public string SecurityAuditCheckKind { get; set; } = "None";
    public long SecurityAuditStartedMinute { get; set; } = -1L;
    public long SecurityAuditDeadlineMinute { get; set; } = -1L;
    public int SecurityAuditLastCooldownDay { get; set; } = -1;
    public bool SecurityAuditReportSubmitted { get; set; }
    /// <summary>
    /// The two debuff ends are day markers. SecurityAuditObservationRiskScpId has no initializer
    /// and is null until set.
    /// </summary>
    public int SecurityAuditOperationDebuffUntilDay { get; set; } = -1;
    public int SecurityAuditObservationRiskUntilDay { get; set; } = -1;
    public string SecurityAuditObservationRiskScpId { get; set; }
    public bool SecurityAuditStartAlertSent { get; set; }

    public bool ResearchRaceActive { get; set; }
    /// <summary>
    /// The tech and peer-site strings start empty rather than "None". ResearchRaceCatchUpTechId has
    /// no initializer and starts null.
    /// </summary>
    public string ResearchRaceTechId { get; set; } = "";
    public string ResearchRacePeerSite { get; set; } = "";
    public int ResearchRaceStartedDay { get; set; } = -1;
    /// <summary>
    /// Peer progress is an int percent starting at 0.
    /// </summary>
    public int ResearchRacePeerProgressPercent { get; set; }
    public int ResearchRaceLastCooldownDay { get; set; } = -1;
    public bool ResearchRaceResolved { get; set; }
    public bool ResearchRacePlayerWon { get; set; }
    public string ResearchRaceCatchUpTechId { get; set; }
    public int ResearchRaceCatchUpUntilDay { get; set; } = -1;

    public bool RealityRiftActive { get; set; }
    public long RealityRiftStartedMinute { get; set; } = -1L;
    public long RealityRiftChoiceDeadlineMinute { get; set; } = -1L;
    public int RealityRiftLastCooldownDay { get; set; } = -1;
    public string RealityRiftChoice { get; set; } = "None";
    public bool RealityRiftChoiceTaken { get; set; }
    public bool RealityRiftStartAlertSent { get; set; }
    public bool RealityRiftTimeoutPenaltyApplied { get; set; }
    /// <summary>
    /// RealityRiftLastSpreadDay counts days, while the rift's start and choice deadline count
    /// minutes.
    /// </summary>
    public int RealityRiftLastSpreadDay { get; set; } = -1;

    /// <summary>
    /// The phase is a string starting at "None", with separate hint, active and deadline minutes,
    /// each starting at -1.
    /// </summary>
    public string TimeLoopPhase { get; set; } = "None";
    public long TimeLoopHintMinute { get; set; } = -1L;
    public long TimeLoopActiveMinute { get; set; } = -1L;
    public long TimeLoopDeadlineMinute { get; set; } = -1L;
    public bool TimeLoopCompleted { get; set; }
    public string TimeLoopChoice { get; set; } = "None";
    public bool TimeLoopChoiceTaken { get; set; }
    public bool TimeLoopDuplicateEventLogged { get; set; }
}

public sealed class WaveMaintenanceEntrySave
{
    /// <summary>
    /// Work is counted in whole minutes, both starting at 0. RepairQueued and IsRepaired are
    /// separate flags and are not derived from the minute counts.
    /// </summary>
    public Guid StructureId { get; set; }
    public int WorkRequiredMinutes { get; set; }
    public int WorkDoneMinutes { get; set; }
    public bool RepairQueued { get; set; }
    public bool IsRepaired { get; set; }
}

public sealed class ElevatorShaftFailureEntrySave
{
    /// <summary>
    /// Keyed by link group id rather than a structure id, and has no RepairQueued flag, unlike
    /// WaveMaintenanceEntrySave.
    /// </summary>
    public Guid LinkGroupId { get; set; }
    public int WorkRequiredMinutes { get; set; }
    public int WorkDoneMinutes { get; set; }
    public bool IsRepaired { get; set; }
}
