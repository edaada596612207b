/*
 * Holds one immutable CASSIE announcement. FullText joins headline and message with a space, or
 * returns the message alone when the headline is null or empty.
 */
namespace FendeZa.Core.Cassie;

/// <summary>单条 CASSIE 通告。</summary>
public sealed class CassieAnnouncement
{
    public required string Code { get; init; }

    public required string Headline { get; init; }

    public required string Message { get; init; }

    public CassiePriority Priority { get; init; }

    public long GameMinute { get; init; }

    public string? AutonomousAction { get; init; }

    public string FullText => string.IsNullOrEmpty(Headline)
        ? Message
        : $"{Headline} {Message}";

    public float HoldSeconds { get; init; } = 4f;
}
