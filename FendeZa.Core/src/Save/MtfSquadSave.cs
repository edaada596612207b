/*
 * Persists MTF squads and two timed bonus records. A squad lists operative ids, an optional
 * commander, its status, timing as game minutes, drill and recon fields, and its own drill
 * bonuses. Recon intel is a separate per-SCP record with an expiry minute.
 */
namespace FendeZa.Core.Save;

public sealed class MtfSquadSave
{
    public Guid Id { get; set; }
    public string Designation { get; set; } = "";
    public string Kind { get; set; } = "";
    public string? SpecialTaskForceId { get; set; }
    public List<Guid> OperativeIds { get; set; } = new();
    public string Status { get; set; } = "";
    public long AvailableAfterMinute { get; set; }
    /// <summary>
    /// A new squad defaults to the Breach loadout and the foundation.standard insignia; both are
    /// free strings, not enums.
    /// </summary>
    public string EquippedLoadout { get; set; } = "Breach";
    public int RenameRollsRemaining { get; set; }
    public int PendingReplacementSlots { get; set; }
    public Guid? CommanderId { get; set; }
    public float Fatigue { get; set; }
    public int ConsecutiveMissions { get; set; }
    public long LastMissionCompletedMinute { get; set; }
    public string? DrillTargetScpId { get; set; }
    public long DrillCompleteAtMinute { get; set; }
    public bool IsReconMission { get; set; }
    public string? ReconTargetScpId { get; set; }
    public long ReconCompleteAtMinute { get; set; }
    /// <summary>
    /// Each drill bonus applies to one SCP definition and carries its own expiry minute.
    /// </summary>
    public List<MtfSquadDrillBonusSave> DrillBonuses { get; set; } = new();
    public string InsigniaId { get; set; } = "foundation.standard";
    public bool UseVehicleByDefault { get; set; }
}

public sealed class MtfSquadDrillBonusSave
{
    public string ScpDefinitionId { get; set; } = "";
    public float Bonus { get; set; }
    public long ExpiresAtMinute { get; set; }
}

public sealed class MtfReconIntelSave
{
    public string ScpDefinitionId { get; set; } = "";
    public float CaptureBonus { get; set; }
    public long ExpiresAtMinute { get; set; }
}
