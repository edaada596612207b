/*
 * Two data classes: a per-SCP test schedule with day counters, and one D-class test record with
 * outcome text, flags and a method defaulting to LiveDClass.
 */
namespace FendeZa.Core.Save;

public sealed class ScpTestScheduleSave
{
    public string ScpId { get; set; } = "";
    public int LastTestDay { get; set; }
    public int NextDueDay { get; set; }
    public int OverdueDays { get; set; }
    /// <summary>
    /// This and the next two markers start at -1, while LastTestDay and NextDueDay start at 0.
    /// </summary>
    public int LastOverduePenaltyDay { get; set; } = -1;
    public int LastAutoAttemptDay { get; set; } = -1;
    public int LastDueAlertDay { get; set; } = -1;
}

public sealed class DClassTestRecordSave
{
    public string ScpId { get; set; } = "";
    public int Day { get; set; }
    public string Outcome { get; set; } = "";
    public bool Manual { get; set; }
    public string? SubjectName { get; set; }
    public bool IsolationCompliant { get; set; }
    public bool AnomalyTriggered { get; set; }
    public bool SkillMatched { get; set; }
    public string TestMethod { get; set; } = "LiveDClass";
}
