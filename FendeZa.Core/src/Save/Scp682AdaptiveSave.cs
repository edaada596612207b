/*
 * Adaptive state in two classes: the main record keeps a list of attempt records, two
 * name-to-float resistance maps, day counters and window flags, and each attempt holds a minute,
 * method text and a summary.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class Scp682AdaptiveSave
{
    public List<Scp682ExecutionAttemptSave> ExecutionAttempts { get; set; } = new();
    /// <summary>
    /// The default string comparer makes lookups case-sensitive, so a method name in different case
    /// finds nothing.
    /// </summary>
    public Dictionary<string, float> MethodResistance { get; set; } = new();
    public Dictionary<string, float> MtfTacticResistance { get; set; } = new();
    public int AttemptsLast30Days { get; set; }
    public float ThreatBonusAccumulated { get; set; }
    /// <summary>
    /// This and the next three day fields start at -1 instead of 0.
    /// </summary>
    public int LastAttemptDay { get; set; } = -1;
    public int NextExecutionWindowDay { get; set; } = -1;
    public int WindowOpenUntilDay { get; set; } = -1;
    public int WindowMissedCount { get; set; }
    public int LastCalendarClosedDay { get; set; } = -1;
    public bool WindowOpen { get; set; }
    public bool WindowWarningMailSent { get; set; }
    public bool WindowMandateMailSent { get; set; }
    public bool WindowAttemptLoggedThisMonth { get; set; }
}

public sealed class Scp682ExecutionAttemptSave
{
    public long GameMinute { get; set; }
    public string Method { get; set; } = "";
    public string Summary { get; set; } = "";
}
