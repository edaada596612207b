/*
 * Holds one ethics case: its identity and text, its opening and deadline minutes, optional links
 * to an SCP, a tech or a person, and whether it needs a hearing. The statement, ContextValue,
 * IsResolved and Resolution are settable and are filled in as the case is worked; the other fields
 * are fixed when the case is created.
 */
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public sealed class EthicsCase
{
    public required string Id { get; init; }
    public EthicsCaseType Type { get; init; }
    public required string Title { get; init; }
    public required string Description { get; init; }
    public long DeadlineMinute { get; init; }
    public string? SourceEvent { get; init; }
    public string? RelatedScpId { get; init; }
    public string? RelatedTechId { get; init; }
    public string? RelatedPersonName { get; init; }
    public int ContextValue { get; set; }
    public bool RequiresHearing { get; init; }
    public EthicsHearingStatement? SelectedStatement { get; set; }
    public bool IsResolved { get; set; }
    public EthicsResolution Resolution { get; set; }
    public long OpenedAtMinute { get; init; }
    public GameEventSeverity Severity { get; init; } = GameEventSeverity.Warning;
}
