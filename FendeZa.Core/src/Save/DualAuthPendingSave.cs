/*
 * Pending dual-authorization record: a room, an optional SCP id, reason text defaulting to
 * ManualEntry, the first security Guid and a window end minute.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class DualAuthPendingSave
{
    public Guid RoomId { get; set; }
    public string? ScpId { get; set; }
    public string Reason { get; set; } = "ManualEntry";
    public Guid FirstSecurityId { get; set; }
    public long WindowEndsAtMinute { get; set; }
}
