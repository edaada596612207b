/*
 * Stores the custom protocol switch, the rule list and a newest-first execution log capped at
 * MaxHistory entries.
 */
namespace FendeZa.Core.Cassie.Protocol;

public sealed class CassieProtocolState
{
    public const int MaxRules = 12;
    public const int MaxHistory = 50;

    public bool CustomProtocolEnabled { get; set; }

    public List<CassieProtocolRule> Rules { get; } = [];
    public List<CassieProtocolExecutionEntry> History { get; } = [];

    /// <summary>
    /// Reset clears the rules and history and turns the custom protocol off.
    /// </summary>
    public void Reset()
    {
        Rules.Clear();
        CustomProtocolEnabled = false;
        History.Clear();
    }

    public void RecordExecution(long minute, string ruleSummary, string actionLabel, bool executed)
    {
        // New entries go to the front, so History[0] is always the latest one.
        History.Insert(0, new CassieProtocolExecutionEntry
        {
            GameMinute = minute,
            RuleSummary = ruleSummary,
            ActionLabel = actionLabel,
            Executed = executed,
        });

        // Trims from the end, dropping the oldest entries once the log exceeds 50.
        while (History.Count > MaxHistory)
            History.RemoveAt(History.Count - 1);
    }
}
