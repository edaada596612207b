/*
 * A room id paired with the game minute its stabilization lasts until.
 */
namespace FendeZa.Core.Save;

public sealed class StabilizedRoomSave
{
    public Guid RoomId { get; set; }
    public long UntilMinute { get; set; }
}
