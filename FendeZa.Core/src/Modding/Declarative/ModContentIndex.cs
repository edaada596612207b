/*
 * Lists what a mod's content folder declares without registering anything. Each subfolder under
 * "content" maps to one content kind, and YAML and JSON files in it are parsed only to read an id.
 * Locale entries come from file names alone. Scan calls the folder scanners in a fixed order,
 * which sets the order of Entries. Each SCP file yields two entries with the same id, Scp and
 * ScpBehavior, matching the two registrations ModContentLoader makes from one SCP file.
 */
namespace FendeZa.Core.Modding.Declarative;

public sealed class ModContentIndexEntry
{
    /// <summary>
    /// Kind and ContentId must be set at creation; SourceFile is the path of the file the id was
    /// read from.
    /// </summary>
    public required ModContentKind Kind { get; init; }
    public required string ContentId { get; init; }
    public string? SourceFile { get; init; }
}

public sealed class ModContentIndex
{
    public required string ModId { get; init; }
    public List<ModContentIndexEntry> Entries { get; } = new();

    /// <summary>
    /// A missing "content" folder gives an index with ModId set and no entries; missing subfolders
    /// are skipped one by one.
    /// </summary>
    public static ModContentIndex Scan(string modId, string modDirectory)
    {
        var index = new ModContentIndex { ModId = modId };
        var contentRoot = Path.Combine(modDirectory, "content");
        if (!Directory.Exists(contentRoot))
            return index;

        ScanFolder(index, Path.Combine(contentRoot, "scp"), ModContentKind.Scp, ExtractScpId);
        ScanFolder(index, Path.Combine(contentRoot, "events"), ModContentKind.Event, ExtractEventId);
        ScanFolder(index, Path.Combine(contentRoot, "rooms"), ModContentKind.Room, doc => DeclarativeDocumentParser.GetString(doc, "id"));
        ScanFolder(index, Path.Combine(contentRoot, "corridors"), ModContentKind.Corridor, doc => DeclarativeDocumentParser.GetString(doc, "id"));
        ScanFolder(index, Path.Combine(contentRoot, "tech"), ModContentKind.Tech, doc => DeclarativeDocumentParser.GetString(doc, "id"));
        ScanFolder(index, Path.Combine(contentRoot, "measures"), ModContentKind.ContainmentMeasure, doc => DeclarativeDocumentParser.GetString(doc, "id"));
        ScanLocaleFolder(index, Path.Combine(contentRoot, "locale"));
        ScanFolder(index, Path.Combine(contentRoot, "packages"), ModContentKind.EventPackage, doc => DeclarativeDocumentParser.GetString(doc, "id"));

        return index;
    }

    /// <summary>
    /// Walks subfolders too and matches extensions case-insensitively, so "a/b.YML" is included;
    /// idExtractor decides the entry's id.
    /// </summary>
    private static void ScanFolder(
        ModContentIndex index,
        string folder,
        ModContentKind kind,
        Func<Dictionary<string, object?>, string?> idExtractor)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
                     .Where(f => f.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase)
                                 || f.EndsWith(".yml", StringComparison.OrdinalIgnoreCase)
                                 || f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)))
        {
            // Any exception while parsing or reading the id skips this file with no entry and no
            // message; later files are still scanned.
            try
            {
                var doc = DeclarativeDocumentParser.ParseFile(file);
                var id = idExtractor(doc);
                if (kind == ModContentKind.Scp && string.IsNullOrEmpty(id))
                {
                    var scpNode = DeclarativeDocumentParser.GetDict(doc, "scp");
                    id = DeclarativeDocumentParser.GetString(scpNode ?? doc, "id");
                }

                // Files with no id, or an id of only whitespace, add no entry.
                if (string.IsNullOrWhiteSpace(id))
                    continue;

                index.Entries.Add(new ModContentIndexEntry
                {
                    Kind = kind,
                    ContentId = id,
                    SourceFile = file
                });

                if (kind == ModContentKind.Scp)
                {
                    index.Entries.Add(new ModContentIndexEntry
                    {
                        Kind = ModContentKind.ScpBehavior,
                        ContentId = id,
                        SourceFile = file
                    });
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// When a "scp" map exists its id is used even if missing, and the top-level "id" is read only
    /// when there is no such map: {scp:{id:a}} gives a, {id:b} gives b.
    /// </summary>
    private static string? ExtractScpId(Dictionary<string, object?> doc)
    {
        var scp = DeclarativeDocumentParser.GetDict(doc, "scp");
        if (scp == null)
            return DeclarativeDocumentParser.GetString(doc, "id");
        return DeclarativeDocumentParser.GetString(scp, "id");
    }

    private static string? ExtractEventId(Dictionary<string, object?> doc)
        => DeclarativeDocumentParser.GetString(doc, "id");

    /// <summary>
    /// Files are not opened: "locale/en.yaml" becomes locale id en, so en.yaml and en.json both add
    /// an en entry, and files in subfolders are listed by file name alone.
    /// </summary>
    private static void ScanLocaleFolder(ModContentIndex index, string folder)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
                     .Where(f => f.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase)
                                 || f.EndsWith(".yml", StringComparison.OrdinalIgnoreCase)
                                 || f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)))
        {
            var locale = Path.GetFileNameWithoutExtension(file);
            if (!string.IsNullOrWhiteSpace(locale))
            {
                index.Entries.Add(new ModContentIndexEntry
                {
                    Kind = ModContentKind.Locale,
                    ContentId = locale,
                    SourceFile = file
                });
            }
        }
    }
}
