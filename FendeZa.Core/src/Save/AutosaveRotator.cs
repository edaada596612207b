/*
 * Copies the latest autosave into a numbered ring of files in the autosave folder under the saves
 * directory, and records them in a JSON index. RotateAfterSave reads the source save for its
 * timestamp, game day and SHA-256 hash. It then picks the slot after the newest index entry,
 * wrapping to 1 past the clamped count, copies the file into that slot and replaces that slot's
 * index entry. Finally it trims the oldest entries beyond the count and writes the index.
 * LoadIndex falls back to an empty index, and ListRotatedSlots lists the index newest first,
 * skipping entries whose files are gone.
 */
using System.Text.Json;

namespace FendeZa.Core.Save;

/// <summary>
/// 自动备份轮转管理。
/// 存档目录结构：saves/autosave/autosave-001.json ~ autosave-{N}.json + index.json。
/// 数量可配置（范围 3~10，默认 5）。
/// 手动槽位不受影响。
/// </summary>
public static class AutosaveRotator
{
    public const int DefaultRotationCount = 5;
    public const int MinRotationCount = 3;
    public const int MaxRotationCount = 10;

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static string GetAutosaveDirectory(string gameRoot) =>
        Path.Combine(SavePaths.GetSavesDirectory(gameRoot), "autosave");

    public static string GetIndexPath(string gameRoot) =>
        Path.Combine(GetAutosaveDirectory(gameRoot), "index.json");

    public static string GetRotatedFilePath(string gameRoot, int slotNumber) =>
        Path.Combine(GetAutosaveDirectory(gameRoot), $"autosave-{slotNumber:D3}.json");

    /// <summary>
    /// 将最新的 autosave.json 轮转写入轮转槽位目录。
    /// 若槽位已满则覆盖最老的槽位。
    /// rotationCount 控制最大保留数量（3~10）。
    /// </summary>
    public static void RotateAfterSave(string gameRoot, string latestAutosavePath, int rotationCount)
    {
        // Out-of-range counts are clamped rather than rejected, so 12 becomes 10 and 0 becomes 3.
        rotationCount = Math.Clamp(rotationCount, MinRotationCount, MaxRotationCount);
        if (!File.Exists(latestAutosavePath))
        {
            // With no source file, nothing is copied and the index is left unchanged.
            return;
        }

        var autosaveDir = GetAutosaveDirectory(gameRoot);
        Directory.CreateDirectory(autosaveDir);

        // 读取保存数据以获取元信息
        var json = SaveFileWriter.ReadGameSave(latestAutosavePath);
        var hash = SaveFileWriter.ComputeSha256(json);

        GameSave? save;
        try
        {
            // A save that fails to parse is still rotated; only its metadata falls back, to the
            // file's write time and game day 0.
            save = JsonSerializer.Deserialize<GameSave>(json, SaveManager.SerializerOptions);
        }
        catch
        {
            save = null;
        }

        var savedAtUtc = save?.SavedAtUtc ?? File.GetLastWriteTimeUtc(latestAutosavePath);
        // A default timestamp is replaced with the current time so the new entry sorts as the
        // newest.
        if (savedAtUtc == default)
        {
            savedAtUtc = DateTime.UtcNow;
        }
        // Days are 1440 minutes and counted from 1, so GameMinute 2000 gives 2000 / 1440 = 1, then
        // day 2.
        var gameDay = save == null ? 0 : (int)(save.GameMinute / 1440L) + 1;

        // 加载或创建索引
        var index = LoadIndex(gameRoot);

        // 计算下一个槽位号（取 index 中最新条目的槽位号 +1）
        var nextSlot = index.Entries.Count == 0
            ? 1
            : index.Entries.OrderBy(e => e.SavedAtUtc).Last().SlotNumber + 1;

        // 如果超过滚动上限，从 1 重新开始覆盖
        if (nextSlot > rotationCount)
        {
            // With count 5 and the newest entry in slot 5, the next copy goes to slot 1 and
            // overwrites it. Lowering the count from 10 to 5 while the newest entry is in slot 7
            // also wraps to slot 1.
            nextSlot = 1;
        }

        // 写入轮转文件
        var rotatedPath = GetRotatedFilePath(gameRoot, nextSlot);
        File.Copy(latestAutosavePath, rotatedPath, overwrite: true);

        // 移除旧的同槽位入口（如果是覆盖）
        index.Entries.RemoveAll(e => e.SlotNumber == nextSlot);

        // 添加索引条目
        index.Entries.Add(new AutosaveIndexEntry
        {
            SlotNumber = nextSlot,
            FileName = Path.GetFileName(rotatedPath),
            SavedAtUtc = savedAtUtc,
            GameDay = gameDay,
            Sha256 = hash
        });

        // 清理超出数量限制的老条目
        while (index.Entries.Count > rotationCount)
        {
            // Entries can exceed the count after the count is lowered; they are dropped oldest
            // first by SavedAtUtc.
            var oldest = index.Entries.OrderBy(e => e.SavedAtUtc).First();
            var oldPath = Path.Combine(autosaveDir, oldest.FileName);
            if (File.Exists(oldPath))
            {
                try
                {
                    // A failed delete is ignored, and the entry is still removed, leaving the file
                    // unlisted on disk.
                    File.Delete(oldPath);
                }
                catch
                {
                    // 删除旧文件失败不影响保存
                }
            }

            index.Entries.Remove(oldest);
        }

        // The index is written last, after the copy and the trimming.
        SaveIndex(gameRoot, index);
    }

    /// <summary>加载自动备份索引。</summary>
    public static AutosaveIndex LoadIndex(string gameRoot)
    {
        var path = GetIndexPath(gameRoot);
        if (!File.Exists(path))
        {
            return new AutosaveIndex();
        }

        try
        {
            var json = File.ReadAllText(path);
            // A missing, unreadable or null-deserialising index all yield an empty index, so the
            // next rotation starts at slot 1.
            return JsonSerializer.Deserialize<AutosaveIndex>(json, Options) ?? new AutosaveIndex();
        }
        catch
        {
            return new AutosaveIndex();
        }
    }

    /// <summary>保存自动备份索引。</summary>
    public static void SaveIndex(string gameRoot, AutosaveIndex index)
    {
        var path = GetIndexPath(gameRoot);
        var dir = Path.GetDirectoryName(path)!;
        Directory.CreateDirectory(dir);
        SaveFileWriter.WriteAtomic(path, JsonSerializer.Serialize(index, Options));
    }

    /// <summary>列出可用的自动备份槽位（从最新到最老）。</summary>
    public static IReadOnlyList<SaveSlotInfo> ListRotatedSlots(string gameRoot)
    {
        var autosaveDir = GetAutosaveDirectory(gameRoot);
        var index = LoadIndex(gameRoot);
        var result = new List<SaveSlotInfo>();

        foreach (var entry in index.Entries.OrderByDescending(e => e.SavedAtUtc))
        {
            var filePath = Path.Combine(autosaveDir, entry.FileName);
            if (!File.Exists(filePath))
            {
                // Entries whose file is missing are skipped but stay in the index.
                continue;
            }

            var info = SaveManager.ReadSlotInfoFromPath(
                $"自动备份 #{entry.SlotNumber:D3}",
                filePath);
            result.Add(info);
        }

        return result;
    }
}
