/*
 * Holds the mutable record for one staff member: type, state and injury, room and floor
 * assignments, needs meters, map position and move target, and many flags and timestamps for
 * training, leave, trauma, MTF service, contracts and infiltration.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Mtf;

namespace FendeZa.Core.Personnel;

public sealed class StaffMember
{
    /// <summary>
    /// The Id is a new GUID per instance unless an initializer supplies one.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();
    public required string Name { get; init; }
    /// <summary>
    /// Type has a setter rather than init, so a person's type can change after creation.
    /// </summary>
    public PersonnelType Type { get; set; }
    public PersonnelState State { get; set; }
    public InjuryLevel Injury { get; set; }
    public Guid? AssignedRoomId { get; set; }
    public Guid? HomeRoomId { get; set; }

    public Guid? ObservationDutyRoomId { get; set; }
    public Guid? CriticalBackupForRoomId { get; set; }
    /// <summary>
    /// Fields ending in Minute are absolute game minutes held as long. Most default to 0.
    /// </summary>
    public long HiredAtMinute { get; set; }
    public long MemeticTrainingCompleteAtMinute { get; set; }
    public long EthicsTrainingCompleteAtMinute { get; set; }
    public MandatoryLeaveReason LeaveReason { get; set; }
    public long MandatoryLeaveUntilMinute { get; set; }
    public long LowMentalSinceMinute { get; set; }
    /// <summary>
    /// Hunger, fatigue, health and mental state all start at 100. MTF readiness starts lower, at
    /// 50.
    /// </summary>
    public float Hunger { get; set; } = 100f;
    public float Fatigue { get; set; } = 100f;
    public float Health { get; set; } = 100f;
    public float MentalState { get; set; } = 100f;
    /// <summary>
    /// Floor and NativeFloor both start at Middle, so a new person begins on their own floor.
    /// </summary>
    public FendeZa.Core.Build.SiteFloor Floor { get; set; } = FendeZa.Core.Build.SiteFloor.Middle;
    public float MtfReadiness { get; set; } = 50f;
    public int Salary { get; set; }
    public float PosX { get; set; }
    public float PosY { get; set; }
    public float TargetX { get; set; }
    public float TargetY { get; set; }
    public bool HasManualOrder { get; set; }
    public CassieDirective CassieDirective { get; set; }
    public Guid? InterceptTargetInstanceId { get; set; }
    public long CriticalInjuryOnsetMinute { get; set; }
    public bool Evacuated { get; set; }
    public float NavigationPauseTimer { get; set; }
    public float MtfTrainingProgress { get; set; }
    public long MtfPromotedAtMinute { get; set; }
    public Guid? MtfSquadId { get; set; }
    public bool MtfReplacementTrainee { get; set; }
    public Guid? MtfReplacementTargetSquadId { get; set; }
    public FendeZa.Core.Build.SiteFloor NativeFloor { get; set; } = FendeZa.Core.Build.SiteFloor.Middle;
    public SecurityRank SecurityRank { get; set; }
    public ResearchSpecialty Specialty { get; set; }
    public TraumaSeverity Trauma { get; set; }
    public string? TraumaSourceScpId { get; set; }
    public long TraumaOnsetMinute { get; set; }
    public int TraumaTreatmentProgress { get; set; }
    public bool OnMandatoryLeave { get; set; }
    public WorkShift AssignedShift { get; set; }
    public ScientistRank ScientistRank { get; set; }
    public MemeticResistanceTier MemeticResistanceTier { get; set; }
    public long CrossFloorSinceMinute { get; set; }
    public bool IsContractor { get; set; }
    public long ContractExpiresMinute { get; set; }
    /// <summary>
    /// Unlike the other minute fields, this one starts at -1, so a fresh record does not carry the
    /// 0 that the other minute fields default to.
    /// </summary>
    public long DefectorUntilMinute { get; set; } = -1;
    /// <summary>
    /// Both lists are get-only and created per instance, so callers change their contents but never
    /// replace them.
    /// </summary>
    public List<string> MtfMemeticCertifiedScpIds { get; } = new();
    public List<string> ClassifiedScpExposure { get; } = new();

    public long MtfMemeticCombatCompleteAtMinute { get; set; }
    public MtfCommanderTrait MtfCommanderTrait { get; set; }
    public bool ViolentEpisode { get; set; }
    public bool PossessedBy035 { get; set; }
    public PersonnelFileClearance Clearance { get; set; }
    public bool HasFamilyOnSite { get; set; }
    public DClassBackground Background { get; set; }
    public bool IsCiSleeper { get; set; }
    public int SleeperSuspicionLevel { get; set; }
    public long SleeperLastActionMinute { get; set; }
    public bool IsCiDefector { get; set; }
}
