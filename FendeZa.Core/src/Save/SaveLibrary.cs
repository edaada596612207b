/*
 * Keeps a library of named save slots, one folder per slot under the saves directory; every path
 * comes from GetLibraryDirectory, so all methods agree on the layout. CreateSlot checks the slot
 * count through ListSlots, creates the folder and writes metadata through SaveMeta. ListSlots
 * reads each folder's metadata with LoadMeta and pairs it with info read from that slot's save
 * file. Search filters what ListSlots returns.
 */
using System.Text.Json;
using FendeZa.Core.Save;

namespace FendeZa.Core.Save;

/// <summary>Named save library.</summary>
public static class SaveLibrary
{
    /// <summary>
    /// Only CreateSlot enforces this, and it counts only folders whose metadata loads, because
    /// ListSlots skips the others.
    /// </summary>
    public const int MaxNamedSlots = 20;

    /// <summary>
    /// The same options are used to write and read metadata, so camelCase property names
    /// round-trip.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static string GetLibraryDirectory(string gameRoot)
        => Path.Combine(SavePaths.GetSavesDirectory(gameRoot), "library");

    public static string GetSlotDirectory(string gameRoot, string slotId)
        => Path.Combine(GetLibraryDirectory(gameRoot), slotId);

    public static string GetSavePath(string gameRoot, string slotId)
        => Path.Combine(GetSlotDirectory(gameRoot, slotId), "save.json");

    public static string GetMetaPath(string gameRoot, string slotId)
        => Path.Combine(GetSlotDirectory(gameRoot, slotId), "meta.json");

    public static string GetThumbnailPath(string gameRoot, string slotId)
        => Path.Combine(GetSlotDirectory(gameRoot, slotId), "thumbnail.png");

    public static string CreateSlot(string gameRoot, string displayName, IEnumerable<string>? tags = null)
    {
        var slots = ListSlots(gameRoot);
        if (slots.Count >= MaxNamedSlots)
            throw new InvalidOperationException($"命名存档已达上限（{MaxNamedSlots}）。");

        // The first 12 hex characters of a hyphen-free GUID become both the slot id and the folder
        // name.
        var id = Guid.NewGuid().ToString("N")[..12];
        var dir = GetSlotDirectory(gameRoot, id);
        Directory.CreateDirectory(dir);

        var meta = new SaveSlotMeta
        {
            Id = id,
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? $"存档 {slots.Count + 1}" : displayName.Trim(),
            Tags = tags?.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Take(8).ToList()
                   ?? [],
            CreatedAtUtc = DateTime.UtcNow,
            UpdatedAtUtc = DateTime.UtcNow
        };
        // SaveMeta stamps UpdatedAtUtc again, so it ends at or after CreatedAtUtc.
        SaveMeta(gameRoot, meta);
        return id;
    }

    public static void SaveMeta(string gameRoot, SaveSlotMeta meta)
    {
        // Every write refreshes the update time, which ListSlots uses to order slots that have no
        // save file.
        meta.UpdatedAtUtc = DateTime.UtcNow;
        var path = GetMetaPath(gameRoot, meta.Id);
        // Creating the folder here lets SaveMeta work for ids that did not come from CreateSlot.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        SaveFileWriter.WriteAtomic(path, JsonSerializer.Serialize(meta, Options));
    }

    public static SaveSlotMeta? LoadMeta(string gameRoot, string slotId)
    {
        var path = GetMetaPath(gameRoot, slotId);
        if (!File.Exists(path))
            return null;
        try
        {
            return JsonSerializer.Deserialize<SaveSlotMeta>(File.ReadAllText(path), Options);
        }
        catch
        {
            // Any read or parse failure is treated like a missing file, so ListSlots skips the
            // slot instead of failing.
            return null;
        }
    }

    public static void DeleteSlot(string gameRoot, string slotId)
    {
        var dir = GetSlotDirectory(gameRoot, slotId);
        if (!Directory.Exists(dir))
            return;
        // The recursive delete removes the save, the metadata and anything else in the slot
        // folder.
        Directory.Delete(dir, recursive: true);
    }

    public static IReadOnlyList<(SaveSlotMeta Meta, SaveSlotInfo Info)> ListSlots(string gameRoot)
    {
        var libraryDir = GetLibraryDirectory(gameRoot);
        if (!Directory.Exists(libraryDir))
            return [];

        var results = new List<(SaveSlotMeta Meta, SaveSlotInfo Info)>();
        foreach (var dir in Directory.GetDirectories(libraryDir))
        {
            // The folder name is taken as the slot id.
            var id = Path.GetFileName(dir);
            var meta = LoadMeta(gameRoot, id);
            if (meta == null)
                continue;
            var savePath = GetSavePath(gameRoot, id);
            // A slot with metadata but no save file is still listed, with Exists set to false.
            var info = File.Exists(savePath)
                ? SaveManager.ReadSlotInfoFromPath(meta.DisplayName, savePath)
                : new SaveSlotInfo { Label = meta.DisplayName, Path = savePath, Exists = false };
            results.Add((meta, info));
        }

        // Newest first, keyed by the save time when the save file exists and otherwise by the
        // metadata update time.
        return results
            .OrderByDescending(r => r.Info.Exists ? r.Info.SavedAtUtc : r.Meta.UpdatedAtUtc)
            .ToList();
    }

    public static IReadOnlyList<(SaveSlotMeta Meta, SaveSlotInfo Info)> Search(
        string gameRoot,
        string? query,
        string? tagFilter = null)
    {
        var all = ListSlots(gameRoot);
        // When both filters are blank, the full sorted list is returned unchanged.
        if (string.IsNullOrWhiteSpace(query) && string.IsNullOrWhiteSpace(tagFilter))
            return all;

        query = query?.Trim();
        tagFilter = tagFilter?.Trim();

        return all.Where(s =>
        {
            // A tag filter matches any tag containing it, ignoring case, so "boss" matches
            // "Bossfight".
            if (!string.IsNullOrWhiteSpace(tagFilter)
                && !s.Meta.Tags.Any(t => t.Contains(tagFilter, StringComparison.OrdinalIgnoreCase)))
                return false;
            if (string.IsNullOrWhiteSpace(query))
                return true;
            return s.Meta.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)
                || (s.Meta.Notes?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false)
                || s.Meta.Tags.Any(t => t.Contains(query, StringComparison.OrdinalIgnoreCase))
                || s.Info.GameDay.ToString().Contains(query, StringComparison.Ordinal)
                || (s.Info.SiteSubDesignation?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false);
        }).ToList();
    }
}
