/*
 * Holds SCP-682 execution-adaptation state: attempt counts, the accumulated threat bonus, the
 * execution-window schedule and its mail flags, the attempt log, and resistance values keyed by
 * method and by MTF tactic name with ordinal comparison.
 */
using System.Text.Json.Serialization;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-682 处决适应状态（累积 30 天窗口内）。</summary>
public sealed class Scp682AdaptiveState
{
    public int AttemptsLast30Days { get; set; }
    public int LastAttemptDay { get; set; } = -1;
    public float ThreatBonusAccumulated { get; set; }
    public int NextExecutionWindowDay { get; set; } = -1;
    public int WindowOpenUntilDay { get; set; } = -1;
    public int WindowMissedCount { get; set; }
    public bool WindowOpen { get; set; }
    public bool WindowWarningMailSent { get; set; }
    public bool WindowMandateMailSent { get; set; }
    public bool WindowAttemptLoggedThisMonth { get; set; }
    public int LastCalendarClosedDay { get; set; } = -1;

    /// <summary>
    /// These collections are get-only, so Reset clears them in place rather than replacing them.
    /// </summary>
    public List<Scp682ExecutionAttempt> ExecutionAttempts { get; } = new();

    public Dictionary<string, float> MethodResistance { get; } = new(StringComparer.Ordinal);

    public Dictionary<string, float> MtfTacticResistance { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Returns every field to its starting value: counts to 0, day markers to -1 and flags to
    /// false.
    /// </summary>
    public void Reset()
    {
        ExecutionAttempts.Clear();
        MethodResistance.Clear();
        MtfTacticResistance.Clear();
        AttemptsLast30Days = 0;
        LastAttemptDay = -1;
        ThreatBonusAccumulated = 0f;
        NextExecutionWindowDay = -1;
        WindowOpenUntilDay = -1;
        WindowMissedCount = 0;
        WindowOpen = false;
        WindowWarningMailSent = false;
        WindowMandateMailSent = false;
        WindowAttemptLoggedThisMonth = false;
        LastCalendarClosedDay = -1;
    }
}
