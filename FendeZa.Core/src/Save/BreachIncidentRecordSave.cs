/*
 * Plain record of one breach incident: ids, start and end minutes, peak stage, casualties, an
 * integer resolution code and a decimal fine.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class BreachIncidentRecordSave
{
    public Guid IncidentId { get; set; }
    public string ScpId { get; set; } = "";
    public string SectorKey { get; set; } = "";
    public Guid RoomId { get; set; }
    public string ScpName { get; set; } = "";
    public long StartedMinute { get; set; }
    public long EndedMinute { get; set; }
    public int PeakEscalationStage { get; set; }
    public int StaffCasualties { get; set; }
    /// <summary>
    /// Stored as a bare int, so its meaning comes only from the code that writes it.
    /// </summary>
    public int ResolutionMethod { get; set; }
    public decimal FineAmount { get; set; }
    public bool IsClosed { get; set; }
}
