/*
 * Two mutable records of in-progress operations, each linking an SCP definition id to a room Guid
 * with a HoldSeconds value that can be updated.
 */
namespace FendeZa.Core.Simulation;

public sealed class ActiveRecontainmentOperation
{
    public required string ScpDefinitionId { get; init; }
    /// <summary>
    /// Not required, so it is Guid.Empty when unset, unlike the required RoomId below.
    /// </summary>
    public Guid TargetRoomId { get; init; }
    public float HoldSeconds { get; set; }
}

public sealed class ActiveObjectRecoveryOperation
{
    public required Guid RoomId { get; init; }
    public required string ScpDefinitionId { get; init; }
    public float HoldSeconds { get; set; }
}
