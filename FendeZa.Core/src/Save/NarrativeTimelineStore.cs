/*
 * Keeps an append-only JSON log of narrative events at gameRoot/meta/narrative_timeline.json.
 * FlushPending drains the world's queued events into entries that share a run id hashed from the
 * save path, along with the site label, game day, audit rating and version. Each entry goes
 * through AppendEntry, which re-reads and rewrites the whole file once per entry. The queue is
 * cleared afterwards. Load treats an unreadable file as an empty timeline, while AppendEntry skips
 * writing so that it does not overwrite one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FendeZa.Core.Save;

public sealed class NarrativeTimelineEntry
{
    public string RunId { get; set; } = "";
    public string SaveLabel { get; set; } = "";
    public string SiteLabel { get; set; } = "";
    public int GameDay { get; set; }
    public string EventKind { get; set; } = "";
    public string Summary { get; set; } = "";
    public int AuditSnapshot { get; set; }
    public string GameVersion { get; set; } = "";
    public DateTime RecordedAtUtc { get; set; }
}

public sealed class NarrativeTimelineFile
{
    public int Version { get; set; } = 1;
    public List<NarrativeTimelineEntry> Entries { get; set; } = new();
}

public static class NarrativeTimelineStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    public static string GetTimelinePath(string gameRoot) =>
        Path.Combine(gameRoot, "meta", "narrative_timeline.json");

    public static string? GetGameRootFromSavePath(string savePath)
    {
        if (string.IsNullOrWhiteSpace(savePath))
        {
            return null;
        }

        // The save file is expected two levels below the root. For example,
        // C:\Game\saves\slot1.json gives C:\Game\saves here and C:\Game at the return. A bare file
        // name yields an empty directory and therefore null.
        var saves = Path.GetDirectoryName(savePath);
        if (string.IsNullOrWhiteSpace(saves))
        {
            return null;
        }

        return Path.GetDirectoryName(saves);
    }

    public static string ComputeRunId(string savePath)
    {
        if (string.IsNullOrWhiteSpace(savePath))
        {
            return "unknown";
        }

        // Taking the full path and lowercasing it gives every spelling or casing of the same file
        // one id. The id is the first 16 uppercase hex characters, which is 8 bytes of the SHA-256
        // digest.
        var normalized = Path.GetFullPath(savePath).ToLowerInvariant();
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(normalized));
        return Convert.ToHexString(bytes)[..16];
    }

    public static NarrativeTimelineFile Load(string gameRoot)
    {
        var path = GetTimelinePath(gameRoot);
        if (!File.Exists(path))
        {
            return new NarrativeTimelineFile();
        }

        // A corrupt or unreadable file reads as an empty timeline; AppendEntry leaves such a file
        // untouched.
        try
        {
            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize<NarrativeTimelineFile>(json, Options) ?? new NarrativeTimelineFile();
        }
        catch
        {
            return new NarrativeTimelineFile();
        }
    }

    public static void Save(string gameRoot, NarrativeTimelineFile file)
    {
        var path = GetTimelinePath(gameRoot);
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // The whole file is replaced with indented camelCase JSON on each call.
        File.WriteAllText(path, JsonSerializer.Serialize(file, Options));
    }

    public static void AppendEntry(string gameRoot, NarrativeTimelineEntry entry)
    {
        var path = GetTimelinePath(gameRoot);
        NarrativeTimelineFile file;
        try
        {
            // A file holding only null deserializes to null and is replaced by an empty timeline.
            // Read or parse errors fall through to the catch below.
            file = File.Exists(path)
                ? JsonSerializer.Deserialize<NarrativeTimelineFile>(File.ReadAllText(path), Options) ?? new NarrativeTimelineFile()
                : new NarrativeTimelineFile();
        }
        catch
        {
            // An unreadable file is left as it is rather than saved over; the entry is not written.
            return;
        }

        file.Entries.Add(entry);
        Save(gameRoot, file);
    }

    public static void FlushPending(
        Simulation.GameWorld world,
        string gameRoot,
        string? savePath,
        string saveLabel)
    {
        var campaign = world.NarrativeCampaign;
        if (campaign.PendingTimelineEvents.Count == 0)
        {
            return;
        }

        // When savePath is null the world's ActiveSavePath is hashed instead. If that is empty
        // too, the run id becomes "unknown".
        var runId = ComputeRunId(savePath ?? world.ActiveSavePath);
        var site = NarrativeCatalog.FormatSiteReference(world);
        foreach (var pending in campaign.PendingTimelineEvents)
        {
            // All entries from one flush share the run id, site, day and audit snapshot; only
            // RecordedAtUtc is taken separately for each entry.
            AppendEntry(gameRoot, new NarrativeTimelineEntry
            {
                RunId = runId,
                SaveLabel = saveLabel ?? world.LastSaveLabel ?? "",
                SiteLabel = site,
                GameDay = world.GameDay,
                EventKind = pending.Kind.ToString(),
                Summary = pending.Summary,
                AuditSnapshot = world.SiteAuditRating,
                GameVersion = GameMetadata.Version,
                RecordedAtUtc = DateTime.UtcNow
            });
        }

        // Clearing after the loop keeps the next flush from appending the same events again.
        campaign.PendingTimelineEvents.Clear();
    }
}
