/*
 * Defines the messages used in co-op play. A command envelope carries a command type, the sending
 * player, a client tick and a loose payload. Two MessagePack records carry audit entries and
 * broadcast events; their integer keys fix each field's position in the serialized form.
 */
using MessagePack;

namespace FendeZa.Platform.Multiplayer.Coop;

public sealed class CoopCommandEnvelope
{
    public required string Type { get; init; }

    public required string PlayerId { get; init; }

    public long ClientTick { get; init; }

    /// <summary>
    /// Payload keys are matched with ordinal comparison, so keys that differ only in letter case
    /// are separate entries.
    /// </summary>
    public Dictionary<string, object?> Payload { get; init; } = new(StringComparer.Ordinal);
}

/// <summary>
/// Amount is nullable, so an entry can record an action with no money value.
/// </summary>
[MessagePackObject]
public sealed class CoopAuditEntry
{
    [Key(0)] public long TickId { get; set; }

    [Key(1)] public long GameMinute { get; set; }

    [Key(2)] public required string PlayerId { get; set; }

    [Key(3)] public required string DisplayName { get; set; }

    [Key(4)] public required string Action { get; set; }

    [Key(5)] public string? Detail { get; set; }

    [Key(6)] public decimal? Amount { get; set; }
}

[MessagePackObject]
public sealed class CoopEventMessage
{
    [Key(0)] public required string EventType { get; set; }

    [Key(1)] public long TickId { get; set; }

    [Key(2)] public long GameMinute { get; set; }

    [Key(3)] public string? Headline { get; set; }

    [Key(4)] public string? Body { get; set; }

    [Key(5)] public string? JsonPayload { get; set; }
}
