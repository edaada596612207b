/*
 * Holds a changelog split by version: a section keeps one version heading's title and its parsed
 * blocks, and a page keeps that version's wrapped lines with their heights and the total height.
 */
using System.Collections.Generic;
using FontStashSharp;
using Microsoft.Xna.Framework;

namespace FendeZa.UI.Markdown;

/// <summary>按版本拆分的分块</summary>
public sealed class ChangelogVersionSection
{
    public string Title { get; init; } = "";
    public List<MarkdownBlock> Blocks { get; init; } = new();
}

/// <summary>某个版本的横向滑动页</summary>
public sealed class ChangelogVersionPage
{
    public string Title { get; init; } = "";
    public List<MarkdownLineLayout> Lines { get; init; } = new();
    public List<int> LineHeights { get; init; } = new();
    public int ContentHeight { get; init; }
}
