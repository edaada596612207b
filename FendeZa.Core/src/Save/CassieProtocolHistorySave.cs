/*
 * A single history entry that pairs a game minute with a rule summary, an action label and an
 * executed flag.
 */
namespace FendeZa.Core.Save;

public sealed class CassieProtocolHistorySave
{
    public long GameMinute { get; set; }
    public string RuleSummary { get; set; } = "";
    public string ActionLabel { get; set; } = "";
    public bool Executed { get; set; }
}
