/*
 * Silo maintenance state for one room: a next due minute, an optional scheduled start, a
 * maintenance end minute, three warning flags and a deactivated flag.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class WarheadSiloMaintenanceSave
{
    public Guid RoomId { get; set; }
    public long NextDueMinute { get; set; }
    /// <summary>
    /// Nullable, so null stands apart from minute 0.
    /// </summary>
    public long? ScheduledStartMinute { get; set; }
    public long InMaintenanceUntilMinute { get; set; }
    public bool Warning14Sent { get; set; }
    public bool Warning7Sent { get; set; }
    public bool Warning3Sent { get; set; }
    public bool Deactivated { get; set; }
}
