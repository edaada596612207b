/*
 * Reads Markdown text into blocks by line prefix, groups those blocks into changelog sections at
 * version headings, and turns a block's text into styled inline segments. ParseBlocks handles only
 * whole-line markers, and ParseInline then handles bold, code and links within a line.
 * Unrecognized syntax stays as plain text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace FendeZa.UI.Markdown;

/// <summary>Markdown 解析（支持版本分页）</summary>
public static partial class MarkdownParser
{
    public static List<MarkdownBlock> ParseBlocks(string markdown)
    {
        var blocks = new List<MarkdownBlock>();
        if (string.IsNullOrWhiteSpace(markdown))
            return blocks;

        // Carriage returns are dropped so that CRLF and LF input split the same way.
        var lines = markdown.Replace("\r", "").Split('\n');
        foreach (var raw in lines)
        {
            // Only trailing whitespace is cut here, so an indented '- item' is not a bullet and
            // becomes a paragraph, and whitespace-only lines become spacers.
            var line = raw.TrimEnd();
            if (line.Length == 0)
            {
                blocks.Add(new MarkdownBlock { Kind = MarkdownBlockKind.Spacer });
                continue;
            }

            // Any line starting with three dashes, such as a horizontal rule, is skipped and
            // leaves no spacer.
            if (line.StartsWith("---", StringComparison.Ordinal))
                continue;

            // '## ' can't match '# ' because its second character is '#', so the order of these
            // checks keeps each heading level distinct.
            if (line.StartsWith("# ", StringComparison.Ordinal))
                blocks.Add(new MarkdownBlock
                {
                    Kind = MarkdownBlockKind.DocumentTitle,
                    Text = line[2..].Trim()
                });
            else if (line.StartsWith("## ", StringComparison.Ordinal))
                blocks.Add(new MarkdownBlock
                {
                    Kind = MarkdownBlockKind.Heading2,
                    Text = line[3..].Trim()
                });
            else if (line.StartsWith("### ", StringComparison.Ordinal))
                blocks.Add(new MarkdownBlock
                {
                    Kind = MarkdownBlockKind.Heading3,
                    Text = line[4..].Trim()
                });
            else if (line.StartsWith("- ", StringComparison.Ordinal))
                blocks.Add(new MarkdownBlock
                {
                    Kind = MarkdownBlockKind.Bullet,
                    Text = line[2..].Trim()
                });
            else
                blocks.Add(new MarkdownBlock
                {
                    Kind = MarkdownBlockKind.Paragraph,
                    Text = line.Trim()
                });
        }

        // Leading spacers are removed here, while trailing ones remain for BuildLines to trim.
        while (blocks.Count > 0 && blocks[0].Kind == MarkdownBlockKind.Spacer)
            blocks.RemoveAt(0);

        return blocks;
    }

    /// <summary>## 开头且含版本号（如 [4.1.0]）视为版本分页</summary>
    public static List<ChangelogVersionSection> SplitVersionSections(IReadOnlyList<MarkdownBlock> blocks)
    {
        var sections = new List<ChangelogVersionSection>();
        ChangelogVersionSection? current = null;

        foreach (var block in blocks)
        {
            // The heading block itself opens the new section, so each section's first block is its
            // version heading; blocks before the first version heading belong to no section and
            // are dropped.
            if (block.Kind == MarkdownBlockKind.Heading2 && IsVersionHeading(block.Text))
            {
                if (current is not null && current.Blocks.Count > 0)
                    sections.Add(current);
                current = new ChangelogVersionSection { Title = block.Text, Blocks = [block] };
            }
            else if (current is not null)
            {
                current.Blocks.Add(block);
            }
        }

        if (current is not null && current.Blocks.Count > 0)
            sections.Add(current);

        return sections;
    }

    private static bool IsVersionHeading(string text) =>
        VersionHeadingRegex().IsMatch(text.Trim());

    public static bool IsVersionHeadingBlock(MarkdownBlock block) =>
        block.Kind == MarkdownBlockKind.Heading2 && IsVersionHeading(block.Text);

    /// <summary>
    /// Matches a bracketed three-part number anywhere in the heading, e.g. '[1.2.3]', but not
    /// '[1.2]'.
    /// </summary>
    [GeneratedRegex(@"\[\d+\.\d+\.\d+\]")]
    private static partial Regex VersionHeadingRegex();

    /// <summary>行内样式：**粗体** `代码` [文字](链接) → 文字</summary>
    public static List<MarkdownSegment> ParseInline(string text)
    {
        if (string.IsNullOrEmpty(text))
            return new List<MarkdownSegment>();

        // Links are reduced to their text before scanning, so a link inside bold still shows as
        // plain bold text.
        text = LinkRegex().Replace(text, m => m.Groups[1].Value);
        var segments = new List<MarkdownSegment>();
        var i = 0;

        while (i < text.Length)
        {
            var boldStart = text.IndexOf("**", i, StringComparison.Ordinal);
            var codeStart = text.IndexOf('`', i);

            if (boldStart < 0 && codeStart < 0)
            {
                AppendText(segments, text[i..], MarkdownSegmentStyle.Normal);
                break;
            }

            // Whichever marker comes first wins, and the text inside it is not scanned again, so
            // code inside bold stays bold.
            if (boldStart >= 0 && (codeStart < 0 || boldStart <= codeStart))
            {
                if (boldStart > i)
                    AppendText(segments, text[i..boldStart], MarkdownSegmentStyle.Normal);

                var boldEnd = text.IndexOf("**", boldStart + 2, StringComparison.Ordinal);
                // An unclosed marker turns the rest of the text, marker included, into normal
                // text.
                if (boldEnd < 0)
                {
                    AppendText(segments, text[boldStart..], MarkdownSegmentStyle.Normal);
                    break;
                }

                AppendText(segments, text[(boldStart + 2)..boldEnd], MarkdownSegmentStyle.Bold);
                // Example: '**a****b**' gives bold 'a' and then bold 'b', which AppendText merges
                // into one bold 'ab'.
                i = boldEnd + 2;
                continue;
            }

            if (codeStart > i)
                AppendText(segments, text[i..codeStart], MarkdownSegmentStyle.Normal);

            var codeEnd = text.IndexOf('`', codeStart + 1);
            if (codeEnd < 0)
            {
                AppendText(segments, text[codeStart..], MarkdownSegmentStyle.Normal);
                break;
            }

            AppendText(segments, text[(codeStart + 1)..codeEnd], MarkdownSegmentStyle.Code);
            i = codeEnd + 1;
        }

        return segments;
    }

    private static void AppendText(
        List<MarkdownSegment> segments,
        string text,
        MarkdownSegmentStyle style)
    {
        if (text.Length == 0)
            return;

        // Empty pieces are skipped and adjacent pieces of one style are merged, so empty pairs
        // like '****' add nothing.
        if (segments.Count > 0 && segments[^1].Style == style)
            segments[^1] = new MarkdownSegment(segments[^1].Text + text, style);
        else
            segments.Add(new MarkdownSegment(text, style));
    }

    /// <summary>
    /// Group 1 is the link text, and the URL part runs to the first ')'.
    /// </summary>
    [GeneratedRegex(@"\[([^\]]+)\]\([^)]+\)")]
    private static partial Regex LinkRegex();
}
