/*
 * Persists daily challenge results as one indented, camelCase JSON file under gameRoot/meta.
 * Records are keyed by an ordinal date string. Load always yields a usable store, and Save
 * rewrites the whole file.
 */
using System;
using System.Text.Json;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Platform;

namespace FendeZa.Core.Simulation;

public sealed class DailyChallengeRecord
{
    public int Seed { get; set; }
    public int BestScore { get; set; }
    public int BestGameDay { get; set; }
    public int BestAudit { get; set; }
    public bool Completed { get; set; }
    public DateTime LastAttemptUtc { get; set; }
}

public sealed class DailyChallengeStoreData
{
    /// <summary>
    /// Keys are compared ordinally, so the date format written by the caller must match exactly
    /// when looking a record up.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, DailyChallengeRecord> ByDate { get; set; } =
        new(StringComparer.Ordinal);
}

public static class DailyChallengeStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public static string GetPath(string gameRoot) =>
        System.IO.Path.Combine(gameRoot, "meta", "daily_challenge.json");

    public static DailyChallengeStoreData Load(string gameRoot)
    {
        var path = GetPath(gameRoot);
        // A missing file, a JSON null, or any read or parse exception all produce an empty store.
        // The next Save then overwrites the unreadable file with only the new data.
        if (!System.IO.File.Exists(path))
            return new DailyChallengeStoreData();
        try
        {
            return JsonSerializer.Deserialize<DailyChallengeStoreData>(
                System.IO.File.ReadAllText(path), Options) ?? new DailyChallengeStoreData();
        }
        catch
        {
            return new DailyChallengeStoreData();
        }
    }

    public static void Save(string gameRoot, DailyChallengeStoreData data)
    {
        var path = GetPath(gameRoot);
        // Creates the meta directory on first save, so Save works on a fresh install.
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllText(path, JsonSerializer.Serialize(data, Options));
    }
}
