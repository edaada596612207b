using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

#if DUPLICATE_COPY // a second declaration of this type; the built one is named in the README
public enum TimelineSourceKind
{
    Announcement,
    Log
}
#endif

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
