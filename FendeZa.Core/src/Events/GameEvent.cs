/*
 * Record of one posted event. Only IsRead can change after creation, and each instance gets a
 * fresh Guid unless Id is set.
 */
namespace FendeZa.Core.Events;

public sealed class GameEvent
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public required string Title { get; init; }
    public required string Message { get; init; }
    public GameEventSeverity Severity { get; init; }
    public GameEventCategory Category { get; init; }
    public long GameMinute { get; init; }
    public bool IsRead { get; set; }
}
