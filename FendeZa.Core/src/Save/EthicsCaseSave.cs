/*
 * One ethics case held as text fields, optional related ids and names, deadline and opening
 * minutes, and flags.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class EthicsCaseSave
{
    public string Id { get; set; } = "";
    public string Type { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Severity { get; set; } = "";
    public long DeadlineMinute { get; set; }
    /// <summary>
    /// Resolution starts as the text None and is stored apart from IsResolved; nothing here keeps
    /// the two in step.
    /// </summary>
    public string Resolution { get; set; } = "None";
    public string? SourceEvent { get; set; }
    public string? RelatedScpId { get; set; }
    public string? RelatedTechId { get; set; }
    public string? RelatedPersonName { get; set; }
    public bool IsResolved { get; set; }
    public long OpenedAtMinute { get; set; }
    public int ContextValue { get; set; }
    public bool RequiresHearing { get; set; }
    public string? SelectedStatement { get; set; }
}
