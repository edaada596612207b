/*
 * One SCP transfer between two rooms, with escort staff ids, a required security value and an
 * en-route flag.
 */
namespace FendeZa.Core.Save;

public sealed class ScpTransferSave
{
    public string ScpId { get; set; } = "";
    public Guid SourceRoomId { get; set; }
    public Guid TargetRoomId { get; set; }
    public List<Guid> EscortStaffIds { get; set; } = new();
    public int RequiredSecurity { get; set; }
    public bool ScpEnRoute { get; set; }
}
