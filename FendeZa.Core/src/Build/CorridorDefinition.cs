/*
 * Describes one kind of corridor as an immutable record, tagged Corridor by default. Carrying
 * power and blocking movement are read from separate flags. A corridor tagged both Corridor and
 * NonTraversable therefore carries power but cannot be walked through.
 */
namespace FendeZa.Core.Build;

public sealed record CorridorDefinition
{
    public required string Id { get; init; }

    public required string Name { get; init; }

    public string Description { get; init; } = "";

    public int Cost { get; init; }

    public int BuildDurationMinutes { get; init; }

    public RoomTags Tags { get; init; } = RoomTags.Corridor;

    public string? UnlockTechId { get; init; }

    public string ColorHex { get; init; } = "#718096";

    public string? ModId { get; init; }

    public bool TransmitsPower => Tags.HasFlag(RoomTags.CompositeCorridor) || Tags.HasFlag(RoomTags.Corridor);

    public bool BlocksMovement => Tags.HasFlag(RoomTags.NonTraversable);
}
