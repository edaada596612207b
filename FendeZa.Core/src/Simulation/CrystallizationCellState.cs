/*
 * Holds mutable per-cell crystallization state. Work minutes accumulate toward a required total
 * that defaults to 360, and HasPendingWork stays true until that total is reached.
 */
using System;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public sealed class CrystallizationCellState
{
    public int Progress { get; set; }
    public long WorkRequiredMinutes { get; set; } = 360;
    public Guid SourceRoomId { get; set; }
    public long WorkDoneMinutes { get; set; }
    public bool PurgeQueued { get; set; }

    public bool HasPendingWork => WorkDoneMinutes < WorkRequiredMinutes;
}
