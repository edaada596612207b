/*
 * Draws one laid-out Markdown line as coloured text runs placed left to right from pos. Each run
 * is advanced by its measured width, and its colour comes from the line's block kind or the run's
 * style.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.UI.Markdown;

namespace FendeZa.UI;

/// <summary>将 Markdown 布局行逐段绘制为文本。</summary>
public static class MarkdownRenderer
{
    public static void DrawLine(
        SpriteBatch sb,
        SpriteFontBase font,
        MarkdownLineLayout line,
        Vector2 pos,
        Color normal,
        Color bold,
        Color code,
        Color heading2,
        Color heading3,
        Color title)
    {
        if (font == null || line.Segments.Count == 0)
            return;

        float x = pos.X;
        foreach (var seg in line.Segments)
        {
            // Empty runs are skipped; they would draw nothing and add no width.
            if (seg.Text.Length == 0)
                continue;
            // Title and heading lines colour every run by block kind, ignoring bold or code
            // styling. Other lines use the run's style.
            var tint = line.BlockKind switch
            {
                MarkdownBlockKind.DocumentTitle => title,
                MarkdownBlockKind.Heading2 => heading2,
                MarkdownBlockKind.Heading3 => heading3,
                _ => seg.Style switch
                {
                    MarkdownSegmentStyle.Bold => bold,
                    MarkdownSegmentStyle.Code => code,
                    _ => normal,
                },
            };
            UiText.DrawCrisp(sb, font, seg.Text, new Vector2(x, pos.Y), tint);
            // The next run starts at this run's measured width, so runs join with no gap.
            x += font.MeasureString(seg.Text).X;
        }
    }
}
