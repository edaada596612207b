/*
 * Stores the autosave slot list, each entry holding its file name, UTC save time, game day and
 * SHA-256 text.
 */
namespace FendeZa.Core.Save;

public sealed class AutosaveIndex
{
    public List<AutosaveIndexEntry> Entries { get; set; } = new();
}

public sealed class AutosaveIndexEntry
{
    public int SlotNumber { get; set; }
    public string FileName { get; set; } = "";
    public DateTime SavedAtUtc { get; set; }
    public int GameDay { get; set; }
    public string Sha256 { get; set; } = "";
}
