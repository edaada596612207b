/*
 * Plain serializable records for isolation zones, drills, faction raids, observers, audits and
 * theft events. Each type is a sealed class of public get/set properties with no behavior, so the
 * code that owns the game state fills them before saving and reads them back after loading. Time
 * is kept in two units, long minute counts and int day counts, and many of these start at -1 so an
 * untouched record differs from one set to minute or day 0. Nested records such as ActiveRaid,
 * ActiveBomb, ActiveTheft and ActivePoison have no initializer and stay null until assigned, while
 * lists start empty. Stage, review and choice fields are plain strings, most starting at "None".
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FendeZa.Core.Save;

/// <summary>Isolation zone overlay save record.</summary>
public sealed class IsolationZoneSave
{
    public Guid ZoneId { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new zone has no null Cells. A deserializer that creates the
    /// object first and sets only the keys present, as System.Text.Json does, keeps this empty list
    /// when the key is absent.
    /// </summary>
    public List<IsolationZoneCellSave> Cells { get; set; } = new();
    public int Floor { get; set; }
    public long DeployStartedMinute { get; set; }
    /// <summary>
    /// Unlike the -1 markers used elsewhere, ActiveUntilMinute starts at 0, so a new zone reads as
    /// ending at minute 0 until it is set.
    /// </summary>
    public long ActiveUntilMinute { get; set; }
    /// <summary>
    /// DeployComplete and ExpiryAlertSent are stored as their own flags and are not derived here
    /// from the minute fields above.
    /// </summary>
    public bool DeployComplete { get; set; }
    public bool ExpiryAlertSent { get; set; }
}

/// <summary>Isolation zone cell tile coordinate.</summary>
public sealed class IsolationZoneCellSave
{
    public int X { get; set; }
    public int Y { get; set; }
}

/// <summary>Containment breach drill progress and readiness state.</summary>
public sealed class BreachDrillSave
{
    public bool InProgress { get; set; }
    public long StartedMinute { get; set; }
    public long CompletesAtMinute { get; set; }
    /// <summary>
    /// LastCompletedMinute starts at -1 while the other times start at 0, so a drill that never
    /// completed differs from one completed at minute 0. CompletedCount is a separate counter.
    /// </summary>
    public long LastCompletedMinute { get; set; } = -1L;
    public long ReadinessUntilMinute { get; set; }
    public int CompletedCount { get; set; }
}

/// <summary>Joint exercise participation and audit buff timers.</summary>
public sealed class JointExerciseSave
{
    public bool InProgress { get; set; }
    public List<Guid> ParticipatingSquadIds { get; set; } = new();
    public long StartedMinute { get; set; }
    public long CompletesAtMinute { get; set; }
    public long LastCompletedMinute { get; set; } = -1L;
    /// <summary>
    /// AuditBuffUntilMinute starts at 0, unlike LastCompletedMinute's -1.
    /// </summary>
    public long AuditBuffUntilMinute { get; set; }
}

/// <summary>Chaos Insurgency faction wave SH-2 state.</summary>
public sealed class CiInsurgencySave
{
    /// <summary>
    /// ActiveReview and LastCompletedReviewDepth are free strings starting at "None". The values
    /// they may hold are fixed by whatever code compares them.
    /// </summary>
    public string ActiveReview { get; set; } = "None";
    public long LastReviewStartedMinute { get; set; } = -1L;
    public long ReviewCompleteMinute { get; set; } = -1L;
    /// <summary>
    /// Guid? defaults to null, so with no locked or accused person these two ids are null rather
    /// than Guid.Empty.
    /// </summary>
    public Guid? ReviewLockedPersonId { get; set; }
    public Guid? PendingAccusationPersonId { get; set; }
    /// <summary>
    /// Starts at 1f, the neutral value for a multiplier.
    /// </summary>
    public float RaidWeightMultiplier { get; set; } = 1f;
    public int SuccessfulThefts { get; set; }
    /// <summary>
    /// The day markers here are long, while NextPropagandaDueDay below is int. All of them start at
    /// -1.
    /// </summary>
    public long LastRetroactivePlantDay { get; set; } = -1L;
    public bool SoftLoseVariantTriggered { get; set; }
    public long LastRaidEndMinute { get; set; } = -1L;
    public string LastCompletedReviewDepth { get; set; } = "None";
    /// <summary>
    /// No initializer, so ActiveRaid, ActiveBomb, ActiveTheft and ActivePoison are null on a new
    /// record, and readers must check for null before using them.
    /// </summary>
    public CiArmedRaidSave ActiveRaid { get; set; }
    public long LastPoisonDay { get; set; } = -1L;
    public long LastPropagandaDay { get; set; } = -1L;
    public long LastDefectionDay { get; set; } = -1L;
    public int NextPropagandaDueDay { get; set; } = -1;
    public CiBombThreatSave ActiveBomb { get; set; }
    public CiTheftObjectiveSave ActiveTheft { get; set; }
    public CiSupplyPoisonSave ActivePoison { get; set; }
    public float PressurePeak { get; set; }
    public Guid? PendingDoubleAgentInquiryPersonId { get; set; }
    /// <summary>
    /// Has no initializer, so it is null until set, unlike the "None" strings above.
    /// </summary>
    public string PendingDoubleAgentPersonName { get; set; }
    public long DoubleAgentRevealMinute { get; set; } = -1L;
    public bool DecoySleeperPending { get; set; }
    public long DecoySleeperRevealMinute { get; set; } = -1L;
}

/// <summary>Staged assault on headquarters.</summary>
public sealed class CiArmedRaidSave
{
    /// <summary>
    /// A new raid record starts in phase 1, with RaidHp and CiPerimeterHp both at 100.
    /// </summary>
    public int Phase { get; set; } = 1;

    public long StartedMinute { get; set; }
    public long PhaseStartedMinute { get; set; }
    public float RaidHp { get; set; } = 100f;
    public float CiPerimeterHp { get; set; } = 100f;
    public bool GateASealed { get; set; }
    public bool EmpTriggered { get; set; }
    public bool LowHpAlertSent { get; set; }
}

/// <summary>
/// One bomb threat: a target room, a deadline minute, a float progress starting at 0, one optional
/// engineer id, and a list of guard ids that starts empty.
/// </summary>
public sealed class CiBombThreatSave
{
    public Guid TargetRoomId { get; set; }
    public long DeadlineMinute { get; set; }
    public float DefuseProgress { get; set; }
    public Guid? AssignedEngineerId { get; set; }
    public List<Guid> AssignedGuardIds { get; set; } = new();
    public long StartedMinute { get; set; }
}

public sealed class CiTheftObjectiveSave
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a new record can be passed to string
    /// methods without a null check.
    /// </summary>
    public string TargetScpId { get; set; } = "";
    public Guid TargetRoomId { get; set; }
    public long WindowEndMinute { get; set; }
    public long StartedMinute { get; set; }
    public bool Resolved { get; set; }
}

public sealed class CiSupplyPoisonSave
{
    public bool Detected { get; set; }
    public bool Investigating { get; set; }
    public float InvestigationProgress { get; set; }
    public long StartedMinute { get; set; }
    public long ResolveDeadlineMinute { get; set; }
    /// <summary>
    /// Category defaults to "Food". InjuryCount and InvestigationProgress start at 0.
    /// </summary>
    public string Category { get; set; } = "Food";
    public int InjuryCount { get; set; }
}

/// <summary>GoC faction wave E28 — observer deployment.</summary>
public sealed class GocObserverSave
{
    public bool Active { get; set; }
    /// <summary>
    /// DeployedMinute and LastLiftMinute count minutes, while CooldownUntilDay counts days. All
    /// three start at -1.
    /// </summary>
    public long DeployedMinute { get; set; } = -1L;
    public string DeployReason { get; set; } = "None";
    public long LastLiftMinute { get; set; } = -1L;
    public int CooldownUntilDay { get; set; } = -1;
}

/// <summary>Wave B SH-4 / SH-5 / Mobile Unit state.</summary>
public sealed class GocWaveBSave
{
    public bool SatelliteScanActive { get; set; }
    /// <summary>
    /// Wave B mixes long minute deadlines with int day markers. Every time field here starts at -1.
    /// </summary>
    public long SatelliteScanWindowEndsAtMinute { get; set; } = -1L;
    public int SatelliteScanLastScanDay { get; set; } = -1;
    public bool SatelliteScanOutcomeResolved { get; set; }
    public long DisguiseReinforcementUntilMinute { get; set; } = -1L;
    public long SurfaceBlackoutUntilMinute { get; set; } = -1L;
    public bool StrikeCountdownActive { get; set; }
    /// <summary>
    /// No initializer, so the strike target is null until one is set, even though
    /// StrikeCountdownActive is a separate flag.
    /// </summary>
    public string StrikeTargetScpId { get; set; }
    public int SatelliteScanCooldownUntilDay { get; set; } = -1;
    public int StrikeExpiresDay { get; set; } = -1;
    public bool UnContactPending { get; set; }
    public int UnLastContactDay { get; set; } = -1;
    public int UnImmunityUntilDay { get; set; } = -1;
}

/// <summary>Wave C SH-6 / SH-7 state.</summary>
public sealed class GocWaveCSave
{
    public bool InfoShareActive { get; set; }
    /// <summary>
    /// InfoShareTier is a string starting at "None". InfoShareActive is stored separately from it.
    /// </summary>
    public string InfoShareTier { get; set; } = "None";
    public int InfoShareExpiresDay { get; set; } = -1;
    public int IntelLeakDebt { get; set; }
    public bool InfoShareProposalPending { get; set; }
    public int InfoShareLastProposalDay { get; set; } = -1;
    public int LastRansomDay { get; set; } = -1;
    /// <summary>
    /// Ransom counts are kept as a list of ScpId/Count pairs, empty at start, rather than as a map
    /// keyed by id.
    /// </summary>
    public List<GocRansomEntrySave> RansomCounts { get; set; } = new();
    public bool JointOpActive { get; set; }
    public string JointOpTargetScpId { get; set; }
    /// <summary>
    /// The five joint-operation times share the long minute unit and all start at -1.
    /// JointOpTargetScpId and JointOpPendingTargetScpId are null until set.
    /// </summary>
    public long JointOpStartedMinute { get; set; } = -1L;
    public long JointOpArrivesAtMinute { get; set; } = -1L;
    public long JointOpCompletesAtMinute { get; set; } = -1L;
    public long JointOpStageFreezeUntilMinute { get; set; } = -1L;
    public long JointOpLastUsedMinute { get; set; } = -1L;
    public int JointOpUseCount { get; set; }
    public bool JointOpProposalPending { get; set; }
    public string JointOpPendingTargetScpId { get; set; }
    public bool JointOpEngaged { get; set; }
}

/// <summary>
/// One entry of RansomCounts: an id string that starts empty and its int count.
/// </summary>
public sealed class GocRansomEntrySave
{
    public string ScpId { get; set; } = "";
    public int Count { get; set; }
}

/// <summary>Headquarters internal audit state.</summary>
public sealed class HeadquartersAuditSave
{
    public bool Active { get; set; }
    /// <summary>
    /// The day fields start at -1. Each window counter below is paired with its own window start
    /// day.
    /// </summary>
    public int DeployedDay { get; set; } = -1;
    public int ExpiresDay { get; set; } = -1;
    public int AuditRatingAtDeploy { get; set; }
    public string DeployReason { get; set; } = "None";
    public int CooldownUntilDay { get; set; } = -1;
    public int BreachCountWindow { get; set; }
    public int BreachWindowStartDay { get; set; } = -1;
    public int LowAuditStreakDays { get; set; }
    public int FoundationReviewCountWindow { get; set; }
    public int FoundationReviewWindowStartDay { get; set; } = -1;
    public bool ReminderSent { get; set; }
}

/// <summary>Shadowheads theft event runtime state.</summary>
public sealed class ShTheftSave
{
    public string TargetScpId { get; set; } = "";
    public Guid TargetRoomId { get; set; }
    /// <summary>
    /// Phase is stored as a string and starts at "PerimeterBreach" rather than "None".
    /// </summary>
    public string Phase { get; set; } = "PerimeterBreach";
    public long PhaseStartedMinute { get; set; }
    public long PhaseEndsAtMinute { get; set; }
    public bool Resolved { get; set; }
    public bool PerimeterAlertRaised { get; set; }
    public bool MtfSuggested { get; set; }
    public bool AccessWindowOpened { get; set; }
}
