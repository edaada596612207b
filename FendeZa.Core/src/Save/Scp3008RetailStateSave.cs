/*
 * Single retail-event record: active flag, source room, trapped person ids, rescue deadline minute
 * and hostile-phase flag.
 */
namespace FendeZa.Core.Save;

public sealed class Scp3008RetailStateSave
{
    public bool Active { get; set; }
    public Guid SourceRoomId { get; set; }
    public List<Guid> TrappedPersonIds { get; set; } = new();
    public long RescueDeadlineMinute { get; set; }
    public bool HostilePhase { get; set; }
}
