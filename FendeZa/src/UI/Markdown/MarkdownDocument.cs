/*
 * Turns parsed Markdown blocks into display lines that fit a width. BuildLines picks a font for
 * each block kind, falling back to the body font, and hands each block's inline segments to
 * WrapSegments, which breaks them character by character. Bullets gain a marker on their first
 * line and blank indent on the rest. Each line keeps its block kind so that callers can choose its
 * font and height, with LineHeight giving a per-kind approximation.
 */
using System.Collections.Generic;
using FontStashSharp;
using Microsoft.Xna.Framework;

namespace FendeZa.UI.Markdown;

/// <summary>Markdown 分块</summary>
public sealed class MarkdownBlock
{
    public MarkdownBlockKind Kind { get; init; }
    public string Text { get; init; } = "";
}

/// <summary>带样式的行内文字片段</summary>
public readonly struct MarkdownSegment
{
    public MarkdownSegment(string text, MarkdownSegmentStyle style)
    {
        Text = text;
        Style = style;
    }

    public string Text { get; }
    public MarkdownSegmentStyle Style { get; }
}

/// <summary>单行可见的 Markdown 分块（换行后的每一行）</summary>
public sealed class MarkdownLineLayout
{
    public required List<MarkdownSegment> Segments { get; init; }
    public MarkdownBlockKind BlockKind { get; init; }
}

/// <summary>将分块排版为可换行的行布局</summary>
public static class MarkdownLayout
{
    public static List<MarkdownLineLayout> BuildLines(
        SpriteFontBase? titleFont,
        SpriteFontBase? heading2Font,
        SpriteFontBase? heading3Font,
        SpriteFontBase? bodyFont,
        IEnumerable<MarkdownBlock> blocks,
        float maxWidth)
    {
        var lines = new List<MarkdownLineLayout>();
        if (bodyFont is null)
            return lines;

        foreach (var block in blocks)
        {
            switch (block.Kind)
            {
                case MarkdownBlockKind.Spacer:
                    lines.Add(SpacerLine());
                    break;
                case MarkdownBlockKind.DocumentTitle:
                    // A document title equal to this fixed literal is dropped, together with the
                    // spacer that would follow it.
                    if (string.Equals(block.Text, "更新日志", StringComparison.Ordinal))
                        break;
                    AddWrappedBlock(lines, block, titleFont ?? bodyFont, maxWidth);
                    lines.Add(SpacerLine());
                    break;
                case MarkdownBlockKind.Heading2:
                    AddWrappedBlock(lines, block, heading2Font ?? bodyFont, maxWidth);
                    lines.Add(SpacerLine());
                    break;
                // Level-3 headings get no spacer after them, unlike titles and level-2 headings.
                case MarkdownBlockKind.Heading3:
                    AddWrappedBlock(lines, block, heading3Font ?? bodyFont, maxWidth);
                    break;
                case MarkdownBlockKind.Bullet:
                    AddBulletBlock(lines, block, bodyFont, maxWidth);
                    break;
                default:
                    AddWrappedBlock(lines, block, bodyFont, maxWidth);
                    break;
            }
        }

        // Spacers added after headings or read from blank lines would otherwise leave empty space
        // at the end.
        while (lines.Count > 0 && lines[^1].BlockKind == MarkdownBlockKind.Spacer)
            lines.RemoveAt(lines.Count - 1);

        return lines;
    }

    /// <summary>单行近似行高（用于滚动范围估算）</summary>
    public static int LineHeight(SpriteFontBase font, MarkdownBlockKind kind)
    {
        // Spacer height is a scaled constant that ignores the font, and every other kind asks
        // UiText for a height using a kind-specific value.
        return kind switch
        {
            MarkdownBlockKind.DocumentTitle => UiText.LineHeight(font, 24),
            MarkdownBlockKind.Heading2 => UiText.LineHeight(font, 22),
            MarkdownBlockKind.Heading3 => UiText.LineHeight(font, 20),
            MarkdownBlockKind.Spacer => UiScale.S(8),
            _ => UiText.LineHeight(font, 20)
        };
    }

    private static void AddWrappedBlock(
        List<MarkdownLineLayout> lines,
        MarkdownBlock block,
        SpriteFontBase font,
        float maxWidth)
    {
        // A block whose inline text is empty yields no segments, so it adds no lines at all.
        var parsed = MarkdownParser.ParseInline(block.Text);
        foreach (var wrapped in WrapSegments(font, parsed, maxWidth))
        {
            lines.Add(new MarkdownLineLayout
            {
                BlockKind = block.Kind,
                Segments = wrapped
            });
        }
    }

    private static void AddBulletBlock(
        List<MarkdownLineLayout> lines,
        MarkdownBlock block,
        SpriteFontBase font,
        float maxWidth)
    {
        const string bullet = "· ";
        // Wrapping uses only the width left after the marker.
        var bulletWidth = font.MeasureString(bullet).X;
        var first = true;
        foreach (var wrapped in WrapSegments(font, MarkdownParser.ParseInline(block.Text), maxWidth - bulletWidth))
        {
            var line = new List<MarkdownSegment>();
            if (first)
            {
                line.Add(new MarkdownSegment(bullet, MarkdownSegmentStyle.Normal));
                first = false;
            }
            else
            {
                // Continuation lines start with as many spaces as the marker has characters.
                line.Add(new MarkdownSegment(new string(' ', bullet.Length), MarkdownSegmentStyle.Normal));
            }

            line.AddRange(wrapped);
            lines.Add(new MarkdownLineLayout
            {
                BlockKind = MarkdownBlockKind.Bullet,
                Segments = line
            });
        }
    }

    /// <summary>
    /// Carries one empty segment, so Segments is never empty even for a spacer.
    /// </summary>
    private static MarkdownLineLayout SpacerLine() =>
        new()
        {
            BlockKind = MarkdownBlockKind.Spacer,
            Segments = [new MarkdownSegment("", MarkdownSegmentStyle.Normal)]
        };

    private static IEnumerable<List<MarkdownSegment>> WrapSegments(
        SpriteFontBase font,
        IReadOnlyList<MarkdownSegment> segments,
        float maxWidth)
    {
        var line = new List<MarkdownSegment>();
        var lineWidth = 0f;

        foreach (var segment in segments)
        {
            var text = segment.Text;
            // Widths are summed per character, so a word may be split across lines, and style
            // boundaries don't force a break.
            for (var i = 0; i < text.Length; i++)
            {
                var piece = text[i].ToString();
                var pieceWidth = font.MeasureString(piece).X;

                // Breaking needs a non-empty line, so every line holds at least one character even
                // when that character alone exceeds maxWidth; with maxWidth 10 and characters 6
                // wide, 'abc' yields 'a', 'b' and 'c'.
                if (line.Count > 0 && lineWidth + pieceWidth > maxWidth)
                {
                    // Lines are produced lazily, and the yielded list is replaced rather than
                    // cleared, so earlier lines stay intact.
                    yield return line;
                    line = new List<MarkdownSegment>();
                    lineWidth = 0f;
                }

                AppendPiece(line, piece, segment.Style, ref lineWidth, font);
            }
        }

        if (line.Count > 0)
            yield return line;
    }

    private static void AppendPiece(
        List<MarkdownSegment> line,
        string piece,
        MarkdownSegmentStyle style,
        ref float lineWidth,
        SpriteFontBase font)
    {
        // Consecutive characters of one style merge into a single segment, so a wrapped line has
        // one segment per style run.
        if (line.Count > 0 && line[^1].Style == style)
            line[^1] = new MarkdownSegment(line[^1].Text + piece, style);
        else
            line.Add(new MarkdownSegment(piece, style));

        lineWidth += font.MeasureString(piece).X;
    }
}
