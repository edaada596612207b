using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public enum TimelineSourceKind
{
    Announcement,
    Log
}

/// <summary>
/// Minute holds the absolute game minute and GameDay holds the day number. The related IDs are
/// optional links, with null meaning none.
/// </summary>
public sealed record TimelineEntry(
    long Minute,
    int GameDay,
    GameEventCategory Category,
    GameEventSeverity Severity,
    string Title,
    string Summary,
    TimelineSourceKind SourceKind,
    string? RelatedScpId = null,
    Guid? RelatedRoomId = null,
    string? RelatedEthicsCaseId = null);
