/*
 * Holds one logged protocol outcome: the game minute, the rule summary, the action label and
 * whether it ran.
 */
namespace FendeZa.Core.Cassie.Protocol;

public sealed class CassieProtocolExecutionEntry
{
    public long GameMinute { get; set; }
    public string RuleSummary { get; set; } = "";
    public string ActionLabel { get; set; } = "";
    public bool Executed { get; set; }
}
