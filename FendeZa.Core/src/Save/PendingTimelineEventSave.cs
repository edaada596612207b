/*
 * A queued timeline entry, reduced to kind and summary strings.
 */
namespace FendeZa.Core.Save;

public sealed class PendingTimelineEventSave
{
    public string Kind { get; set; } = "";
    public string Summary { get; set; } = "";
}
