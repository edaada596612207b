/*
 * Keeps one process-wide FontSystem and a FontSet of sized fonts built from it. The first Refresh
 * creates the system by loading the first candidate font file that FontStashSharp accepts. Every
 * Refresh rebuilds the FontSet so sizes follow the current UiScale, while later calls reuse the
 * same system. Until Refresh runs, Fonts is an empty FontSet whose fonts are all null.
 */
namespace FendeZa.UI;

using System.IO;
using FontStashSharp;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// 字体管理器，管理 FontSystem 的创建和字体尺寸集合。
/// </summary>
public static class FontManager
{
    /// <summary>获取当前字体集合。</summary>
    public static FontSet Fonts => _fonts;

    /// <summary>
    /// 使用当前窗口尺寸创建或刷新字体系统和字体集合。
    /// 返回新的 FontSet。
    /// </summary>
    public static FontSet Refresh()
    {
        // The font file is read only once; later calls only rebuild sizes.
        if (_system is null)
            _system = CreateFontSystem();

        _fonts = FontSet.Build(_system);
        return _fonts;
    }

    /// <summary>
    /// 创建 FontStashSharp 字体系统。
    /// </summary>
    private static FontSystem CreateFontSystem()
    {
        // Glyphs are rasterised at twice their requested resolution.
        var fontSystem = new FontSystem(new FontSystemSettings
        {
            FontResolutionFactor = 2f,
            KernelWidth = 0,
            KernelHeight = 0
        });

        foreach (var fileName in FontHelper.GetBundledFontFileNames())
        {
            var bytes = TryReadBundledFont(fileName);
            if (bytes is null || bytes.Length == 0)
                continue;
            try
            {
                fontSystem.AddFont(bytes);
                return fontSystem;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    $"内置字体 {fileName} 已读取（{bytes.Length} 字节），但加载失败：{ex.Message}", ex);
            }
        }

        // A file that exists but fails to load is skipped. The first success returns a system
        // holding just that one font.
        foreach (var path in FontHelper.GetFontCandidates())
        {
            if (!File.Exists(path))
                continue;
            try
            {
                fontSystem.AddFont(File.ReadAllBytes(path));
                return fontSystem;
            }
            catch
            {
                // 尝试下一个字体
            }
        }

        // The exception leaves Refresh with _system still null, so a later Refresh tries every
        // candidate again.
        throw new InvalidOperationException("未找到支持中文的 TrueType 字体（.ttf）。请确认 APK 已内置 simhei.ttf。");
    }

    private static byte[]? TryReadBundledFont(string fileName)
    {
        foreach (var path in FontHelper.GetFontCandidates())
        {
            if (!path.EndsWith(fileName, StringComparison.OrdinalIgnoreCase) || !File.Exists(path))
                continue;
            return File.ReadAllBytes(path);
        }

        return null;
    }

    private static FontSystem? _system;
    private static FontSet _fonts = new();
}

/// <summary>
/// 字体尺寸集合，按 UI 场景分类。
/// </summary>
public sealed class FontSet
{
    public SpriteFontBase? Title { get; init; }
    public SpriteFontBase? Body { get; init; }
    public SpriteFontBase? Small { get; init; }
    public SpriteFontBase? Tiny { get; init; }
    public SpriteFontBase? MapLabel { get; init; }

    /// <summary>首选正文字体（Body &gt; Small &gt; Title）。</summary>
    public SpriteFontBase? Primary => Body ?? Small ?? Title;

    /// <summary>
    /// 根据字体系统构建字体集合，按 UiScale 参考分辨率调整尺寸。
    /// </summary>
    public static FontSet Build(FontSystem fontSystem)
    {
        // Sizes never drop below 10; if S(11) gave 8, Tiny would still be 10.
        static int Px(int reference) => Math.Max(10, UiScale.S(reference));
        return new FontSet
        {
            Title = fontSystem.GetFont(Px(20)),
            Body = fontSystem.GetFont(Px(15)),
            Small = fontSystem.GetFont(Px(13)),
            Tiny = fontSystem.GetFont(Px(11)),
            MapLabel = fontSystem.GetFont(Px(12))
        };
    }
}
