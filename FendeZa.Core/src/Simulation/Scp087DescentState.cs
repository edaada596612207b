/*
 * Holds the mutable state for one SCP-087 descent run and its knocking timer, with no logic of its
 * own; the trapped-person list has no setter, so it is edited in place rather than replaced.
 */
using System;
using System.Collections.Generic;
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-087 active descent run state.</summary>
public sealed class Scp087DescentState
{
    public bool Active { get; set; }
    public Guid SourceRoomId { get; set; }
    public int DepthMeters { get; set; }
    public long RescueDeadlineMinute { get; set; }
    public List<Guid> TrappedPersonIds { get; } = new();
    public bool KnockingActive { get; set; }
    public long LastKnockMinute { get; set; }
    public int CompletedDescents { get; set; }
    public bool Encountered0871 { get; set; }
}
