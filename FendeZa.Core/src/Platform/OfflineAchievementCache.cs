/*
 * Keeps achievement state on disk as indented camelCase JSON at gameRoot/meta/steam_profile.json.
 * The profile holds the tutorial flag, unlocked names, progress, stats and held unlocks, all with
 * ordinal keys.
 */
using System.Text.Json;

namespace FendeZa.Core.Platform;

public sealed class OfflineAchievementProfile
{
    public bool TutorialCompleted { get; set; }
    public HashSet<string> Unlocked { get; set; } = new(StringComparer.Ordinal);
    public Dictionary<string, int> Progress { get; set; } = new(StringComparer.Ordinal);
    public Dictionary<string, int> Stats { get; set; } = new(StringComparer.Ordinal);
    public HashSet<string> PendingUnlocks { get; set; } = new(StringComparer.Ordinal);
}

public static class OfflineAchievementStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public static string GetPath(string gameRoot)
        => Path.Combine(gameRoot, "meta", "steam_profile.json");

    /// <summary>
    /// A missing file, a null result or any read or parse error gives an empty profile. The next
    /// Save then overwrites the old file with that empty profile.
    /// </summary>
    public static OfflineAchievementProfile Load(string gameRoot)
    {
        var path = GetPath(gameRoot);
        if (!File.Exists(path))
            return new OfflineAchievementProfile();

        try
        {
            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize<OfflineAchievementProfile>(json, Options) ?? new OfflineAchievementProfile();
        }
        catch
        {
            return new OfflineAchievementProfile();
        }
    }

    /// <summary>
    /// The meta directory is created first, so saving works under a fresh game root. The whole file
    /// is rewritten on each call.
    /// </summary>
    public static void Save(string gameRoot, OfflineAchievementProfile profile)
    {
        var path = GetPath(gameRoot);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(profile, Options));
    }
}
