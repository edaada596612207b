/*
 * Holds one task force squad's roster, status, fatigue and timers. It also carries per-mission
 * fields, such as the recon fields that MtfReconSystem sets and clears.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Mtf;

/// <summary>MTF 编队（站点自主培养）。</summary>
public sealed class MtfSquad
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public required string Designation { get; set; }
    public MtfTaskForceKind Kind { get; set; }
    public string? SpecialTaskForceId { get; set; }
    /// <summary>
    /// The list is get-only, so its instance is fixed and operatives are added or removed in place.
    /// </summary>
    public List<Guid> OperativeIds { get; } = [];
    public Guid? CommanderId { get; set; }
    /// <summary>
    /// Each new squad starts with two rename rolls.
    /// </summary>
    public int RenameRollsRemaining { get; set; } = 2;
    public MtfSquadStatus Status { get; set; }
    public long AvailableAfterMinute { get; set; }
    public float Fatigue { get; set; }
    public int ConsecutiveMissions { get; set; }
    public long LastMissionCompletedMinute { get; set; }
    public Guid? ActiveDeploymentTargetScpId { get; set; }
    public string? DrillTargetScpId { get; set; }
    public long DrillCompleteAtMinute { get; set; }
    public List<MtfSquadDrillBonus> DrillBonuses { get; } = [];
    public bool IsReconMission { get; set; }
    public string? ReconTargetScpId { get; set; }
    /// <summary>
    /// TryStartRecon sets this to the start minute plus 2880, and it is reset to 0 when the recon
    /// completes.
    /// </summary>
    public long ReconCompleteAtMinute { get; set; }
    public bool UseVehicleByDefault { get; set; }
    public MtfEquipmentLoadout? EquippedLoadout { get; set; }
    public string InsigniaId { get; set; } = "foundation.standard";
    /// <summary>
    /// Each successful replacement request decrements this value, and requests are refused when it
    /// is 0 or less.
    /// </summary>
    public int PendingReplacementSlots { get; set; }
}

/// <summary>特遣队战术演练加成。</summary>
public sealed class MtfSquadDrillBonus
{
    public required string ScpDefinitionId { get; init; }
    public float Bonus { get; set; }
    public long ExpiresAtMinute { get; set; }
}
