/*
 * Checks a map bookmark before it is placed. TryValidate returns false with a user-facing message
 * in error for a blank name, an over-long name or a cell off the map, and CanAdd enforces the
 * count limit.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>站点地图书签放置上限与合法性校验。</summary>
public static class MapBookmarkValidator
{
    public const int MaxBookmarks = 8;
    public const int MaxNameLength = 16;

    public static bool TryValidate(
        string name,
        SiteFloor floor,
        int gridX,
        int gridY,
        int mapWidth,
        int mapHeight,
        out string error)
    {
        error = null;

        if (string.IsNullOrWhiteSpace(name))
        {
            error = "书签名称不能为空。";
            return false;
        }

        // The length is measured after trimming, so padding spaces do not count toward the
        // 16-character limit.
        if (name.Trim().Length > MaxNameLength)
        {
            error = $"书签名称最多 {MaxNameLength} 字。";
            return false;
        }

        // Upper bounds are exclusive: on a 64-wide map, gridX 63 passes and 64 fails.
        if (gridX < 0 || gridY < 0 || gridX >= mapWidth || gridY >= mapHeight)
        {
            error = "坐标超出当前楼层地图范围。";
            return false;
        }

        return true;
    }

    public static bool CanAdd(int bookmarkCount) => bookmarkCount < MaxBookmarks;
}
