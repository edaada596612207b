/*
 * Holds one tutorial step's data: required title and body lines, an optional task, highlight
 * targets, a trigger and an entry action; manual advance defaults to allowed.
 */
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.UI;

/// <summary>单步教程定义。</summary>
public sealed class TutorialStepDef
{
    public required string Title { get; init; }
    public required string[] Body { get; init; }
    public string? Task { get; init; }
    public TutorialHighlight Highlight { get; init; }
    public DepartmentTab? HighlightTab { get; init; }
    public TutorialTrigger Trigger { get; init; }
    public TutorialEnterAction? OnEnter { get; init; }
    public bool AllowManualAdvance { get; init; } = true;
}
