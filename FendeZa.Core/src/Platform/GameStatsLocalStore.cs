/*
 * Keeps aggregate play statistics and the names of unlocked achievements in meta/game_stats.json.
 * Load returns fresh stats when the file is missing or unreadable. AccumulateSessionTime moves
 * elapsed wall-clock time into the session and total counters, and MergeFromProfile folds in the
 * offline achievement counters. Save writes the whole object back as indented JSON.
 */
using System.Text.Json;

namespace FendeZa.Core.Platform;

/// <summary>game_stats.json 聚合统计。</summary>
public sealed class GameStatsLocalStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    /// <summary>
    /// Captured once per process by static initialization; it is the earliest SessionStartUtc a
    /// loaded file can keep.
    /// </summary>
    private static readonly DateTime ProcessStartUtc = DateTime.UtcNow;

    public int TotalPlayTimeSec { get; set; }
    public int TotalContainedScps { get; set; }
    public int TotalContractsCompleted { get; set; }
    public int TotalEthicsReprimands { get; set; }
    public int SessionPlayTimeSec { get; set; }

    public HashSet<string> UnlockedAchievements { get; set; } = new(StringComparer.Ordinal);
    public DateTime SessionStartUtc { get; set; } = DateTime.UtcNow;
    public DateTime LastSyncUtc { get; set; } = DateTime.MinValue;

    public static string GetPath(string gameRoot) =>
        Path.Combine(gameRoot, "meta", "game_stats.json");

    public static GameStatsLocalStore Load(string gameRoot)
    {
        var path = GetPath(gameRoot);
        if (!File.Exists(path))
            return new GameStatsLocalStore { SessionStartUtc = DateTime.UtcNow };

        try
        {
            var loaded = JsonSerializer.Deserialize<GameStatsLocalStore>(File.ReadAllText(path), Options)
                   ?? new GameStatsLocalStore();
            // A start stored by an earlier run is moved up to this run's start, so time the game
            // was closed is not counted.
            if (loaded.SessionStartUtc < ProcessStartUtc)
                loaded.SessionStartUtc = ProcessStartUtc;
            return loaded;
        }
        catch
        {
            return new GameStatsLocalStore();
        }
    }

    public void Save(string gameRoot)
    {
        var path = GetPath(gameRoot);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, Options));
    }

    public void AccumulateSessionTime()
    {
        // Only whole seconds count: 90.7 s adds 90 and restarts the clock, dropping 0.7 s. Under
        // one second changes nothing and the start stays put, and so does a clock that moved
        // backwards.
        var sec = (int)Math.Max(0, (DateTime.UtcNow - SessionStartUtc).TotalSeconds);
        if (sec > 0)
        {
            SessionPlayTimeSec += sec;
            TotalPlayTimeSec += sec;
            SessionStartUtc = DateTime.UtcNow;
        }
    }

    public void MergeFromProfile(OfflineAchievementProfile profile)
    {
        // Taking the maximum means a counter never decreases. Achievements merge as a union, so
        // merging the same profile twice does no harm.
        if (profile.Stats.TryGetValue("STAT_TOTAL_CONTAINED", out var contained))
            TotalContainedScps = Math.Max(TotalContainedScps, contained);
        if (profile.Stats.TryGetValue("STAT_ETHICS_CENSURES", out var cens))
            TotalEthicsReprimands = Math.Max(TotalEthicsReprimands, cens);
        if (profile.Stats.TryGetValue("STAT_CONTRACTS_COMPLETE", out var con))
            TotalContractsCompleted = Math.Max(TotalContractsCompleted, con);
        foreach (var api in profile.Unlocked)
            UnlockedAchievements.Add(api);
    }
}
