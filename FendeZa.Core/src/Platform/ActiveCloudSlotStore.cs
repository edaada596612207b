/*
 * Stores which manual cloud slot is active in a small JSON file in the game root's meta folder. A
 * read falls back to the default when the file is missing or unreadable, or when it lacks the
 * slotIndex property. Both reads and writes clamp the index to the five slots.
 */
using System.Text.Json;

namespace FendeZa.Core.Platform;

/// <summary>当前活跃手动槽位（0..4）。</summary>
public static class ActiveCloudSlotStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    public static int GetActiveSlotIndex(string gameRoot, int defaultIndex = 0)
    {
        var path = GetPath(gameRoot);
        if (File.Exists(path))
        {
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty("slotIndex", out var el))
                    return Math.Clamp(el.GetInt32(), 0, 4);
            }
            catch { /* fallback */ }
        }

        return Math.Clamp(defaultIndex, 0, 4);
    }

    /// <summary>
    /// The slot id passed to providers as a slot key is the index as text, for example "2".
    /// </summary>
    public static string GetActiveSlotId(string gameRoot) => GetActiveSlotIndex(gameRoot).ToString();

    public static void SetActiveSlotIndex(string gameRoot, int slotIndex)
    {
        var path = GetPath(gameRoot);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var payload = new { slotIndex = Math.Clamp(slotIndex, 0, 4), updatedUtc = DateTime.UtcNow };
        File.WriteAllText(path, JsonSerializer.Serialize(payload, Options));
    }

    private static string GetPath(string gameRoot) => Path.Combine(gameRoot, "meta", "active_cloud_slot.json");
}
