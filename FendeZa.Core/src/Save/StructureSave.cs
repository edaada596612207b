/*
 * Snapshot of one placed structure: grid position, floor (default 1), size and rotation, SCP
 * assignment and containment status, power and upgrade state, construction work, active measure
 * ids, bonus modifiers, temporary containment and failure fields. Unlike most save records,
 * ContainmentStatus is held as the enum type itself rather than as its name.
 */
namespace FendeZa.Core.Save;

public sealed class StructureSave
{
    public Guid InstanceId { get; set; }
    public string DefinitionId { get; set; } = "";
    public int GridX { get; set; }
    public int GridY { get; set; }
    public int Floor { get; set; } = 1;
    public int Width { get; set; }
    public int Height { get; set; }
    public int Rotation { get; set; }
    public bool IsCorridor { get; set; }
    public string? AssignedScpId { get; set; }
    public Build.ContainmentStatus ContainmentStatus { get; set; }
    public Guid? LinkGroupId { get; set; }
    public bool Powered { get; set; }
    public int UpgradeLevel { get; set; }
    public long UpgradeCompleteAtMinute { get; set; }
    /// <summary>
    /// ConstructionKind and ObjectFailureKind are plain ints, not enums or names.
    /// </summary>
    public int ConstructionKind { get; set; }
    public long WorkRequiredMinutes { get; set; }
    public long WorkDoneMinutes { get; set; }
    public List<string> ActiveMeasureIds { get; set; } = new();
    public int BonusPowerDraw { get; set; }
    public int BonusMaintenance { get; set; }
    public int BonusStaffRequired { get; set; }
    public float BonusResearchSpeed { get; set; }
    public long TempContainmentExpiresAtMinute { get; set; }
    public int TempDegradationLevel { get; set; }
    public int EvacGrade { get; set; }
    public bool ThrottleNormallyClosed { get; set; }
    public bool HadBreachHistory { get; set; }
    public int ObjectFailureKind { get; set; }
    public long BuiltAtMinute { get; set; }
}
