/*
 * Holds two data shapes for saves: a read-only summary of one slot for listing, and mutable
 * metadata for a named slot.
 */
namespace FendeZa.Core.Save;

/// <summary>
/// Label and Path are required at construction. Every other property keeps its default unless set
/// in the initializer.
/// </summary>
public sealed class SaveSlotInfo
{
    public required string Label { get; init; }
    public required string Path { get; init; }
    public int GameDay { get; init; }
    public decimal Balance { get; init; }
    public int SiteThreatLevel { get; init; }
    public string SiteSubDesignation { get; init; }
    public DateTime SavedAtUtc { get; init; }
    public bool Exists { get; init; }
    public int ModCount { get; init; }
    public bool HasModMismatch { get; init; }
    public string? SaveSlotId { get; init; }
    /// <summary>
    /// Defaults to an empty list rather than null, so callers can enumerate it without a check.
    /// </summary>
    public IReadOnlyList<string> PlayerTags { get; init; } = Array.Empty<string>();
    public bool IsRotatedAutosave { get; init; }
    public bool IsLibrarySlot { get; init; }
    public string? DifficultyPresetLabel { get; init; }
    public bool IronmanEnabled { get; init; }
}

/// <summary>
/// Ids and names default to empty strings. Both timestamps take the current UTC time when an
/// instance is created, unless they are set afterwards.
/// </summary>
public sealed class SaveSlotMeta
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string? Notes { get; set; }
    public string? ThumbnailPath { get; set; }
    public List<string> Tags { get; set; } = new();
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
