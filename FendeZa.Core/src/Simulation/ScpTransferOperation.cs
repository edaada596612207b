/*
 * Holds the balance rules for escorting an SCP inside the site, plus the state of the single
 * transfer in progress, which is stored in world.ActiveScpTransfer.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

public static class ScpTransferBalance
{
    public const int TempContainmentDurationMinutes = 20;
    public const int MaxTempRoomsPerZone = 3;

    public static int GetRequiredSecurity(ScpDefinition scp)
    {
        // Every two threat levels add one guard. For example, threat 5 needs 4 guards, and threat
        // 9 or above needs 6.
        return scp.ThreatLevel switch
        {
            <= 2 => 2,
            <= 4 => 3,
            <= 6 => 4,
            <= 8 => 5,
            _ => 6
        };
    }
}

public sealed class ScpTransferOperation
{
    public Guid SourceRoomId { get; set; }
    public Guid TargetRoomId { get; set; }
    public string ScpId { get; set; } = "";
    public int RequiredSecurity { get; set; }
    /// <summary>
    /// False while escorts walk to the source room, and true once the SCP has been ordered to the
    /// target.
    /// </summary>
    public bool ScpEnRoute { get; set; }
    /// <summary>
    /// Filled once at start. Arrival checks and release both use this list.
    /// </summary>
    public List<Guid> EscortStaffIds { get; set; } = new();
}
