/*
 * Tracks one burning cell: its progress, the room it started from, and suppression work counted
 * against a default of 120 minutes.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public sealed class FireCellState
{
    public int Progress { get; set; }
    public Guid SourceRoomId { get; set; }
    public int WorkRequiredMinutes { get; set; } = 120;
    public int WorkDoneMinutes { get; set; }
    public bool SuppressQueued { get; set; }
}
