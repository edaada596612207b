/*
 * Static helpers that lay out and draw text with FontStashSharp fonts. They measure line and
 * button heights from a probe string, shorten text with a trailing ellipsis, wrap text by measured
 * width and draw it at rounded coordinates. Sizes start from reference pixel values passed through
 * UiScale.S. When the font is null, the measuring helpers fall back to those scaled values and the
 * drawing helpers draw nothing. Every wrapping path goes through the private WrapLines, which uses
 * Ellipsize for the last allowed line, so measuring and drawing the same paragraphs with the same
 * arguments gives the same line breaks.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeZa.UI;

/// <summary>
/// FontStashSharp 在整数坐标绘制，避免小数 Y 导致的行上下裁边。
/// </summary>
public static class UiText
{
    private const string Ellipsis = "…";
    /// <summary>行高探针（含汉字与上下伸字母）。</summary>
    private const string LineProbe = "国Mg";

    public static int Spacing(int refPixels) => UiScale.S(refPixels);

    /// <summary>
    /// MathF.Round rounds halves to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public static Vector2 Snap(Vector2 pos)
        => new(MathF.Round(pos.X), MathF.Round(pos.Y));

    /// <summary>字体实测行高。</summary>
    public static float MeasureLineHeight(SpriteFontBase? font)
    {
        // With no font there is nothing to measure, so the scaled 18-pixel reference stands in as
        // the line height.
        if (font == null)
            return UiScale.S(18);
        // The height of the whole probe string covers a CJK glyph plus the tallest ascender and
        // lowest descender, which one glyph alone would not.
        return font.MeasureString(LineProbe).Y;
    }

    /// <summary>单行控件高度（顶栏按钮、定位栏等），非纯栅格方块。</summary>
    public static int ButtonHeight(SpriteFontBase? font = null, int refPixels = 28)
    {
        int ui = UiScale.S(refPixels);
        if (font == null)
            return ui;
        // The font height gets S(8) of breathing room and the result can only enlarge the
        // reference height. At scale 1, a 20-pixel line gives 28 and keeps 28, while a 24-pixel
        // line gives 32.
        int fromFont = (int)MathF.Ceiling(MeasureLineHeight(font) + UiScale.S(8));
        return Math.Max(ui, fromFont);
    }

    /// <summary>按钮宽度按字宽与内边距计算（非 MapAreaWidth/N）。</summary>
    public static Point MeasureButton(SpriteFontBase? font, string label, int minWidth = 0, int refHeight = 28)
    {
        int h = ButtonHeight(font, refHeight);
        int padX = UiScale.S(16);
        // A missing font or an empty label counts as zero text width, so the button falls back to
        // its minimum width.
        int textW = font == null || string.IsNullOrEmpty(label)
            ? 0
            : (int)MathF.Ceiling(font.MeasureString(label).X);
        // Example at scale 1 with no minWidth: a 100-pixel label needs 100 + 16 * 2 = 132, which
        // beats the 80 default.
        int w = Math.Max(minWidth > 0 ? minWidth : UiScale.S(80), textW + padX * 2);
        return new Point(w, h);
    }

    /// <summary>按钮内文字自适应截断（矩形内留边）。</summary>
    public static string FitLabel(Rectangle rect, string text, SpriteFontBase? font, int paddingX = -1)
    {
        if (paddingX < 0)
            paddingX = UiScale.S(8);
        // The clamp keeps the width positive when the padding is wider than the rectangle. A
        // 10-pixel rect with 8 padding would give -6, becomes 1, and Ellipsize then returns only
        // the ellipsis.
        int maxW = Math.Max(1, rect.Width - paddingX * 2);
        return Ellipsize(font, text, maxW);
    }

    /// <summary>二级信息行高：至少 refPixels 且至少容纳一行汉字。</summary>
    public static int LineHeight(SpriteFontBase? font, int refPixels = 18)
    {
        int floor = UiScale.S(refPixels);
        // Adds 8% leading to the measured height, so a 20-pixel line becomes ceil(21.6) = 22.
        int fromFont = (int)MathF.Ceiling(MeasureLineHeight(font) * 1.08f);
        return Math.Max(floor, fromFont);
    }

    /// <summary>推进 Y 游标一行（用于说明文字列表）。</summary>
    public static float AdvanceLine(ref float y, SpriteFontBase? font, int refPixels = 18, int extraGap = 0)
    {
        // Moves the caller's cursor in place and also returns the new value.
        y += LineHeight(font, refPixels) + UiScale.S(extraGap);
        return y;
    }

    public static void DrawCrisp(SpriteBatch sb, SpriteFontBase? font, string text, Vector2 pos, Color color)
    {
        if (font == null)
            return;
        font.DrawText(sb, text, Snap(pos), color);
    }

    /// <summary>文本过长时截断并加省略号。</summary>
    public static string Ellipsize(SpriteFontBase? font, string text, float maxWidth)
    {
        if (font == null || string.IsNullOrEmpty(text))
            return text;
        // The fast path returns text that already fits unchanged, with no ellipsis.
        if (font.MeasureString(text).X <= maxWidth)
            return text;
        // Searches from the longest prefix downwards and measures each candidate, so a long string
        // that overflows costs one measurement per dropped character.
        for (var len = text.Length - 1; len > 0; len--)
        {
            var candidate = text[..len] + Ellipsis;
            if (font.MeasureString(candidate).X <= maxWidth)
                return candidate;
        }

        // Reached when even a one-character prefix plus the ellipsis is too wide. The bare
        // ellipsis is returned whether or not it fits.
        return Ellipsis;
    }

    public static void DrawEllipsized(
        SpriteBatch sb,
        SpriteFontBase? font,
        string text,
        Vector2 pos,
        float maxWidth,
        Color color)
        => DrawCrisp(sb, font, Ellipsize(font, text, maxWidth), pos, color);

    /// <summary>
    /// The horizontal padding narrows the width on both sides, while paddingY only moves the text
    /// down.
    /// </summary>
    public static void DrawEllipsized(
        SpriteBatch sb,
        SpriteFontBase? font,
        string text,
        Rectangle rect,
        Color color,
        int paddingX = 0,
        int paddingY = 0)
        => DrawEllipsized(
            sb,
            font,
            text,
            new Vector2(rect.X + paddingX, rect.Y + paddingY),
            rect.Width - paddingX * 2,
            color);

    /// <summary>按字宽折行（不拆汉字，最多 maxLines 行，超出加省略号）。</summary>
    public static List<string> WrapToLines(
        SpriteFontBase? font,
        string text,
        float maxWidth,
        int maxLines = int.MaxValue)
    {
        var lines = new List<string>();
        // Null or blank input gives an empty list, never null.
        if (font == null || string.IsNullOrWhiteSpace(text))
            return lines;

        return WrapLines(font, text.Trim(), maxWidth, maxLines);
    }

    /// <summary>保留段落换行（线索等说明文本）。</summary>
    public static List<string> WrapParagraphsToLines(
        SpriteFontBase? font,
        string? text,
        float maxWidth)
    {
        var lines = new List<string>();
        if (font == null || string.IsNullOrWhiteSpace(text))
            return lines;

        // Removing carriage returns lets CRLF and LF text split the same way. Blank paragraphs
        // stay as empty strings so the vertical gaps survive.
        foreach (var para in text.Replace("\r", "").Split('\n'))
        {
            if (string.IsNullOrWhiteSpace(para))
            {
                lines.Add("");
                continue;
            }

            lines.AddRange(WrapLines(font, para.Trim(), maxWidth, int.MaxValue));
        }

        // Only trailing blank lines are dropped. Leading and inner blank lines are kept.
        while (lines.Count > 0 && lines[^1] == "")
            lines.RemoveAt(lines.Count - 1);
        return lines;
    }

    public static void DrawWrapped(
        SpriteBatch sb,
        SpriteFontBase? font,
        string text,
        Rectangle bounds,
        Color color,
        int lineHeight = 0,
        int maxLines = 4)
    {
        if (font == null || string.IsNullOrWhiteSpace(text))
            return;

        // A lineHeight of zero or less means the 18-pixel reference. A positive value is still
        // passed through LineHeight, so a tall font can raise it.
        int lh = ResolveLineHeight(font, lineHeight);
        // With the default maxLines of 4, any text beyond three full lines is ellipsized into the
        // fourth.
        var lines = WrapLines(font, text.Trim(), bounds.Width, maxLines);
        for (int i = 0; i < lines.Count; i++)
            DrawCrisp(sb, font, lines[i], new Vector2(bounds.X, bounds.Y + i * lh), color);
    }

    public static int MeasureWrappedParagraphs(
        SpriteFontBase? font,
        IEnumerable<string> paragraphs,
        float maxWidth,
        int refLineHeight = 20)
    {
        if (font == null)
            return 0;
        int lh = LineHeight(font, refLineHeight);
        // The total height is the count of wrapped lines times one line height, with no extra gap
        // between paragraphs. A blank paragraph adds zero lines here.
        return paragraphs.Sum(p => WrapToLines(font, p, maxWidth).Count) * lh;
    }

    /// <summary>绘制已折行的多段说明，返回绘制高度。</summary>
    public static float DrawWrappedParagraphs(
        SpriteBatch sb,
        SpriteFontBase? font,
        IEnumerable<string> paragraphs,
        Vector2 pos,
        float maxWidth,
        Color color,
        int refLineHeight = 20)
    {
        if (font == null)
            return 0f;
        float y = pos.Y;
        int lh = LineHeight(font, refLineHeight);
        foreach (var para in paragraphs)
        {
            foreach (var line in WrapToLines(font, para, maxWidth))
            {
                DrawCrisp(sb, font, line, new Vector2(pos.X, y), color);
                y += lh;
            }
        }

        // Returns the height used, not the final Y.
        return y - pos.Y;
    }

    private static int ResolveLineHeight(SpriteFontBase font, int lineHeight)
    {
        if (lineHeight <= 0)
            return LineHeight(font, 18);
        return LineHeight(font, lineHeight);
    }

    private static List<string> WrapLines(
        SpriteFontBase font,
        string text,
        float maxWidth,
        int maxLines)
    {
        var lines = new List<string>();
        var remaining = text;
        // A maxLines of zero or less skips the loop and returns an empty list.
        while (remaining.Length > 0 && lines.Count < maxLines)
        {
            // The last allowed line takes all the remaining text and ellipsizes it instead of
            // wrapping. With maxLines 2, the first line breaks normally and the second holds the
            // rest.
            if (lines.Count == maxLines - 1)
            {
                lines.Add(Ellipsize(font, remaining, maxWidth));
                break;
            }

            int take = remaining.Length;
            // Shrinks one character at a time from the full remainder. take never goes below 1, so
            // a single character wider than maxWidth still gets its own line and the loop always
            // makes progress. Breaks can fall inside Latin words.
            while (take > 1 && font.MeasureString(remaining[..take]).X > maxWidth)
                take--;

            lines.Add(remaining[..take]);
            // Spaces left at the break are dropped so the next line does not start indented.
            remaining = remaining[take..].TrimStart();
        }

        return lines;
    }
}
