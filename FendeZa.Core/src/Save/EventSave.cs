/*
 * One logged event with a Guid, a title, a message, severity and category as text, and the game
 * minute it belongs to.
 */
namespace FendeZa.Core.Save;

public sealed class EventSave
{
    public System.Guid Id { get; set; }
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public string Severity { get; set; } = "";
    public string Category { get; set; } = "";
    public long GameMinute { get; set; }
}
