/*
 * A pending dual-authorization request; only its window end minute can change after it is created.
 */
namespace FendeZa.Core.Simulation;

public sealed class DualAuthPendingEntry
{
    public Guid RoomId { get; init; }
    public Guid FirstSecurityId { get; init; }
    public long WindowEndsAtMinute { get; set; }
    public DualAuthReason Reason { get; init; }
    public string? ScpId { get; init; }
}
