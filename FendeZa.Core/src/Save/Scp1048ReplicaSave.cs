/*
 * Tracks the replica count held for one room.
 */
namespace FendeZa.Core.Save;

public sealed class Scp1048ReplicaSave
{
    public Guid RoomId { get; set; }
    public int ReplicaCount { get; set; }
}
