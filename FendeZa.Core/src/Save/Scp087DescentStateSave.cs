/*
 * Descent state: an active flag, a source room, depth in meters, trapped person Guids, a rescue
 * deadline, knocking state, completed descents and an encounter flag.
 */
using System;
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class Scp087DescentStateSave
{
    public bool Active { get; set; }
    public Guid SourceRoomId { get; set; }
    public int DepthMeters { get; set; }
    /// <summary>
    /// Starts empty; as a List it can hold the same Guid twice, since nothing here removes
    /// duplicates.
    /// </summary>
    public List<Guid> TrappedPersonIds { get; set; } = new();
    public long RescueDeadlineMinute { get; set; }
    public bool KnockingActive { get; set; }
    public long LastKnockMinute { get; set; }
    public int CompletedDescents { get; set; }
    public bool Encountered0871 { get; set; }
}
