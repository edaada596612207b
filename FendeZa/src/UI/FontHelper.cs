/*
 * Lists font files to try in priority order. Copies under assets/fonts beside the executable come
 * first, then CJK fonts in the system fonts folder, and the list ends with the Latin fonts arial
 * and segoeui.
 */
namespace FendeZa.UI;

using System.IO;
using FontStashSharp;

/// <summary>TTF/OTF font candidates for CJK and Latin text (MonoGame / FontStashSharp).</summary>
public static class FontHelper
{
    public static IEnumerable<string> GetBundledFontFileNames()
    {
        yield break;
    }

    /// <summary>
    /// Paths are not checked here. The caller tests File.Exists and keeps the first file that
    /// loads, so yield order sets priority.
    /// </summary>
    public static IEnumerable<string> GetFontCandidates()
    {
        yield return Path.Combine(AppContext.BaseDirectory, "assets", "fonts", "NotoSansSC-Regular.otf");
        yield return Path.Combine(AppContext.BaseDirectory, "assets", "fonts", "msyh.ttc");
        yield return Path.Combine(AppContext.BaseDirectory, "assets", "fonts", "simhei.ttf");
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "msyh.ttc");
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "msyhbd.ttc");
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "simhei.ttf");
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "simsun.ttc");
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "simfang.ttf");
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf");
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts", "segoeui.ttf");
    }
}
