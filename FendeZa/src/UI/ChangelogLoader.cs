/*
 * Finds and reads the changelog beside the executable, preferring a mobile-specific file on mobile
 * platforms.
 */
using FendeZa.Platform;

namespace FendeZa.UI;

/// <summary>从输出目录加载 <c>CHANGELOG.md</c>。</summary>
public static class ChangelogLoader
{
    public const string MobileChangelogFileName = "CHANGELOG.mobile.md";

    /// <summary>桌面优先读 <c>CHANGELOG.md</c>；移动端优先 <c>CHANGELOG.mobile.md</c>，缺失时回退桌面版。</summary>
    public static string GetChangelogPath()
    {
        if (GamePlatform.IsMobile)
        {
            var mobilePath = Path.Combine(AppContext.BaseDirectory, MobileChangelogFileName);
            if (File.Exists(mobilePath))
                return mobilePath;
        }

        return Path.Combine(AppContext.BaseDirectory, "CHANGELOG.md");
    }

    public static bool TryRead(out string markdown, out string path)
    {
        path = GetChangelogPath();
        // A missing file yields empty text and false, with path still set to the location that was
        // checked.
        if (!File.Exists(path))
        {
            markdown = "";
            return false;
        }

        markdown = File.ReadAllText(path);
        return true;
    }

    /// <summary>
    /// Returning DateTime.MinValue for a missing file lets callers compare timestamps without
    /// checking existence first.
    /// </summary>
    public static DateTime GetLastWriteUtc(string path) =>
        File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
}
