/*
 * Records a room whose relay stays disabled until the given game minute.
 */
namespace FendeZa.Core.Save;

public sealed class RelayDisabledSave
{
    public Guid RoomId { get; set; }
    public long DisabledUntilMinute { get; set; }
}
