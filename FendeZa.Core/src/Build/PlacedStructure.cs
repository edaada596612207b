/*
 * Holds the mutable state of one room or corridor placed on a floor grid: its position and size,
 * power, containment, upgrade bonuses and construction progress. Construction is tracked as
 * WorkDoneMinutes against WorkRequiredMinutes. ConstructionKind decides whether the pending work
 * counts as a new build or as an upgrade. The same instance is checked as a room or as a corridor
 * through IsCorridor.
 */
namespace FendeZa.Core.Build;

public sealed class PlacedStructure
{
    public required string DefinitionId { get; init; }

    /// <summary>
    /// Each instance gets a new Guid unless an initializer sets one.
    /// </summary>
    public Guid InstanceId { get; init; } = Guid.NewGuid();

    public int GridX { get; set; }

    public int GridY { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    public int Rotation { get; set; }

    public bool IsCorridor { get; init; }

    public bool Powered { get; set; }

    public string? AssignedScpId { get; set; }

    public ContainmentStatus ContainmentStatus { get; set; }

    public Guid? LinkGroupId { get; set; }

    public int UpgradeLevel { get; set; }

    public long UpgradeCompleteAtMinute { get; set; }

    public ConstructionKind ConstructionKind { get; set; }

    public long WorkRequiredMinutes { get; set; }

    public long WorkDoneMinutes { get; set; }

    public int BonusPowerDraw { get; set; }

    public int BonusMaintenance { get; set; }

    public int BonusStaffRequired { get; set; }

    public float BonusResearchSpeed { get; set; }

    public long TempContainmentExpiresAtMinute { get; set; }

    public int TempDegradationLevel { get; set; }

    public EvacuationGrade EvacGrade { get; set; }

    public bool ThrottleNormallyClosed { get; set; }

    public bool HadBreachHistory { get; set; }

    public ObjectFailureKind ObjectFailureKind { get; set; }

    public long BuiltAtMinute { get; set; }

    /// <summary>
    /// The set can be read but not replaced, and its contents can still change. Ids are compared
    /// ordinally, so the comparison is case-sensitive.
    /// </summary>
    public HashSet<string> ActiveMeasureIds { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Once WorkDoneMinutes reaches WorkRequiredMinutes, IsUnderConstruction and IsUpgrading both
    /// become false, whatever ConstructionKind holds.
    /// </summary>
    public bool HasPendingWork => WorkRequiredMinutes > WorkDoneMinutes;

    public bool IsUnderConstruction
        => ConstructionKind == ConstructionKind.NewBuild && HasPendingWork;

    public bool IsUpgrading
        => ConstructionKind == ConstructionKind.Upgrade && HasPendingWork;

    /// <summary>
    /// A structure is on the Middle floor unless Floor is set.
    /// </summary>
    public SiteFloor Floor { get; set; } = SiteFloor.Middle;
}
