/*
 * Per-structure powerline state: build minute, shorted and repair-queued flags, and work required
 * versus work done in minutes.
 */
namespace FendeZa.Core.Save;

public sealed class PowerlineSegmentSave
{
    public Guid StructureId { get; set; }
    public long BuiltAtMinute { get; set; }
    public bool IsShorted { get; set; }
    public bool RepairQueued { get; set; }
    public long WorkRequiredMinutes { get; set; }
    public long WorkDoneMinutes { get; set; }
}
