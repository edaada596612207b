/*
 * Serializable records for automated CASSIE state. A top-level automation object owns a list of
 * lockdown episodes, a list of pending advisories and a zone-policy map, and a separate
 * command-history record sits alongside it. Every collection starts as an empty instance, so a
 * newly constructed object never exposes a null list or dictionary.
 */
namespace FendeZa.Core.Save;

public sealed class CassieAutomationSave
{
    public float LockdownFatigueLevel { get; set; }
    public int RollingLockdownCount7d { get; set; }
    public int FalseAlarmCount7d { get; set; }
    public bool AutoObservationFillEnabled { get; set; }
    public bool LockdownActiveTracked { get; set; }
    public long CurrentLockdownStartMinute { get; set; }
    public bool CurrentLockdownHadLooseAtStart { get; set; }
    public int CurrentLockdownMaxLoose { get; set; }
    /// <summary>
    /// These day and minute markers start at -1 instead of 0, so a new instance cannot be mistaken
    /// for one stamped at day or minute 0.
    /// </summary>
    public int LastFatigueMoralePenaltyDay { get; set; } = -1;
    public long LastHighFatigueAlertMinute { get; set; } = -1;
    public List<LockdownEpisodeSave> LockdownHistory { get; set; } = new();
    public Dictionary<string, string> ZonePolicies { get; set; } = new();
    public List<CassiePendingAdvisorySave> PendingAdvisories { get; set; } = new();
}

public sealed class LockdownEpisodeSave
{
    public long StartMinute { get; set; }
    public long EndMinute { get; set; }
    public bool HadLooseAtStart { get; set; }
    public int MaxLooseDuring { get; set; }
    public bool WasFalseAlarm { get; set; }
}

public sealed class CassiePendingAdvisorySave
{
    public Guid Id { get; set; }
    public long GameMinute { get; set; }
    /// <summary>
    /// Unless set, a new advisory carries this code, the Unassigned zone and All wings.
    /// </summary>
    public string Code { get; set; } = "SUG-ZONE-01";
    public string Zone { get; set; } = "Unassigned";
    public string Wing { get; set; } = "All";
    public string ActionLabel { get; set; } = "";
    public string Detail { get; set; } = "";
}

public sealed class CassieCommandHistorySave
{
    public long GameMinute { get; set; }
    public int GameDay { get; set; }
    public string Code { get; set; } = "";
    public string Category { get; set; } = "";
    public string Summary { get; set; } = "";
    public string? Detail { get; set; }
    public bool WasDeceptive { get; set; }
}
