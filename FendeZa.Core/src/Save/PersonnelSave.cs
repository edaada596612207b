/*
 * Data holder for one staff member: identity and type, needs and health as floats, floor and
 * position with a move target, text state fields with defaults, optional room and squad links as
 * nullable Guids, and many minute stamps. It has no behavior. The defaults on a fresh object are
 * the only rules it sets.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class PersonnelSave
{
    public System.Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
    /// <summary>
    /// Health and MentalState start at 100, while Hunger, Fatigue and Hygiene start at 0; nothing
    /// here clamps any of them to a range.
    /// </summary>
    public float Health { get; set; } = 100f;
    public string Injury { get; set; } = "None";
    public float Hunger { get; set; }
    public float Fatigue { get; set; }
    public float Hygiene { get; set; }
    public float MentalState { get; set; } = 100f;
    public int Salary { get; set; }
    /// <summary>
    /// Floor and NativeFloor both start at 1, and position and target both start at 0,0.
    /// </summary>
    public int Floor { get; set; } = 1;
    public float PosX { get; set; }
    public float PosY { get; set; }
    public float TargetX { get; set; }
    public float TargetY { get; set; }
    public string State { get; set; } = "Idle";
    public bool Evacuated { get; set; }
    public string CassieDirective { get; set; } = "None";
    /// <summary>
    /// In these nullable Guid links, null is a different value from Guid.Empty.
    /// </summary>
    public System.Guid? AssignedRoomId { get; set; }
    public System.Guid? HomeRoomId { get; set; }
    public float MtfReadiness { get; set; } = 50f;
    public string SecurityRank { get; set; } = "L1";
    public string Specialty { get; set; } = "General";
    public string Trauma { get; set; } = "None";
    public string AssignedShift { get; set; } = "Morning";
    public string ScientistRank { get; set; } = "Junior";
    public string MemeticResistanceTier { get; set; } = "None";
    public int NativeFloor { get; set; } = 1;
    public string LeaveReason { get; set; } = "None";
    /// <summary>
    /// This list and ClassifiedScpExposure both start empty, not null.
    /// </summary>
    public List<string> MtfMemeticCertifiedScpIds { get; set; } = new();
    public string MtfCommanderTrait { get; set; } = "None";
    public string Clearance { get; set; } = "Unclassified";
    public List<string> ClassifiedScpExposure { get; set; } = new();
    public string DClassBackground { get; set; } = "General";
    /// <summary>
    /// This is the only minute stamp that starts at -1; every other long here starts at 0.
    /// </summary>
    public long DefectorUntilMinute { get; set; } = -1L;
    public bool HasManualOrder { get; set; }
    public System.Guid? InterceptTargetInstanceId { get; set; }
    public long CriticalInjuryOnsetMinute { get; set; }
    public float MtfTrainingProgress { get; set; }
    public long MtfPromotedAtMinute { get; set; }
    public System.Guid? MtfSquadId { get; set; }
    public bool MtfReplacementTrainee { get; set; }
    public System.Guid? MtfReplacementTargetSquadId { get; set; }
    public string? TraumaSourceScpId { get; set; }
    public long TraumaOnsetMinute { get; set; }
    public int TraumaTreatmentProgress { get; set; }
    public bool OnMandatoryLeave { get; set; }
    public long CrossFloorSinceMinute { get; set; }
    public bool IsContractor { get; set; }
    public long ContractExpiresMinute { get; set; }
    public System.Guid? CriticalBackupForRoomId { get; set; }
    public long HiredAtMinute { get; set; }
    public long MemeticTrainingCompleteAtMinute { get; set; }
    public long EthicsTrainingCompleteAtMinute { get; set; }
    public long MandatoryLeaveUntilMinute { get; set; }
    public long LowMentalSinceMinute { get; set; }
    public long MtfMemeticCombatCompleteAtMinute { get; set; }
    public bool HasFamilyOnSite { get; set; }
    public bool IsCiSleeper { get; set; }
    public int SleeperSuspicionLevel { get; set; }
    public long SleeperLastActionMinute { get; set; }
    public bool IsCiDefector { get; set; }
}
