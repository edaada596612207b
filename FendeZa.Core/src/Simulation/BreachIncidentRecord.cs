/*
 * Holds one SCP's breach incident. It is created when the breach starts, kept in the world's
 * active set by ScpId, and closed and moved into the archive when resolved. Start and end are game
 * minutes, and the peak stage only rises.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>Active breach dossier while an SCP is roaming; archived on resolution.</summary>
public sealed class BreachIncidentRecord
{
    public required Guid IncidentId { get; init; }
    public required string ScpId { get; init; }
    public required Guid RoomId { get; init; }
    public long StartedMinute { get; set; }
    public long EndedMinute { get; set; }
    public int PeakEscalationStage { get; set; }
    public int StaffCasualties { get; set; }
    public BreachResolutionMethod ResolutionMethod { get; set; }
    public decimal FineAmount { get; set; }
    public bool IsClosed { get; set; }
    public string SectorKey { get; set; } = "";
    public string ScpName { get; set; } = "";
}
