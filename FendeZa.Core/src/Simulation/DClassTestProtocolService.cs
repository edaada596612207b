/*
 * Plain data for the D-class test protocol: per-SCP schedule entries, an archive of test records,
 * and one state object. The state object holds protocol flags, monthly counters and the
 * survivor-anomaly threat, response and debuff fields. Days and months defaulting to -1 mean
 * nothing has happened yet.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public sealed class ScpTestScheduleEntry
{
    public required string ScpId { get; init; }
    public int LastTestDay { get; set; }
    public int NextDueDay { get; set; }
    public int OverdueDays { get; set; }
    public int LastOverduePenaltyDay { get; set; } = -1;
    public int LastAutoAttemptDay { get; set; } = -1;
    public int LastDueAlertDay { get; set; } = -1;
}

public sealed class DClassTestRecord
{
    public int Day { get; init; }
    public required string ScpId { get; init; }
    public required string Outcome { get; init; }
    public bool Manual { get; init; }
    public string? SubjectName { get; init; }
    public string TestMethod { get; init; } = "LiveDClass";
    public bool IsolationCompliant { get; init; }
    public bool AnomalyTriggered { get; init; }
    public bool SkillMatched { get; init; }
}

public sealed class DClassTestProtocolState
{
    public List<ScpTestScheduleEntry> Schedules { get; } = new();
    public List<DClassTestRecord> Archive { get; } = new();
    public int LastProcessedDay { get; set; }
    public int LastTst01AlertDay { get; set; } = -1;
    public bool AlternativeTestingEnabled { get; set; }
    public bool VolunteerTestingEnabled { get; set; }
    public int MonthlyCasualtyCount { get; set; }
    public int LastMonthlyReportMonth { get; set; } = -1;
    /// <summary>
    /// 0 means no threat bonus is active; the anomaly Update acts only on values above 0.
    /// </summary>
    public int SurvivorAnomalyThreatUntilDay { get; set; }
    public bool AnomalyResponseActive { get; set; }
    public float AnomalyResponseProgress { get; set; }
    /// <summary>
    /// Default matches the 240 minutes set when a security response starts.
    /// </summary>
    public float AnomalyResponseRequiredMinutes { get; set; } = 240;
    public long MentalDebuffUntilMinute { get; set; }

    /// <summary>
    /// The lists are get-only, so Reset clears them in place and restores the listed fields to
    /// their defaults and sentinels.
    /// </summary>
    public void Reset()
    {
        Schedules.Clear();
        Archive.Clear();
        LastProcessedDay = 0;
        LastTst01AlertDay = -1;
        AlternativeTestingEnabled = false;
        VolunteerTestingEnabled = false;
        MonthlyCasualtyCount = 0;
        LastMonthlyReportMonth = -1;
        SurvivorAnomalyThreatUntilDay = 0;
        AnomalyResponseActive = false;
        AnomalyResponseProgress = 0f;
        MentalDebuffUntilMinute = 0;
    }
}
