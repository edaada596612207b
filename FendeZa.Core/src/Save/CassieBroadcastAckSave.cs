/*
 * Persists broadcast acknowledgement tracking: a top-level record with an optional active wave.
 * Each wave lists per-person entries with a due minute and acknowledged and overdue flags.
 */
namespace FendeZa.Core.Save;

public sealed class CassieBroadcastAckSave
{
    public int LastOverdueCount { get; set; }
    /// <summary>
    /// The multiplier and the rate both default to 1, the neutral value for a multiplier, instead
    /// of the 0 a float would otherwise take.
    /// </summary>
    public float ResponseDebuffMultiplier { get; set; } = 1.0f;
    public float LastResponseRate { get; set; } = 1f;
    public BroadcastAckWaveSave? ActiveWave { get; set; }
    public long LastLateAlertMinute { get; set; } = -1;
}

public sealed class BroadcastAckWaveSave
{
    public Guid Id { get; set; }
    public long StartMinute { get; set; }
    public string TriggerCode { get; set; } = "";
    public string TriggerSummary { get; set; } = "";
    public bool Resolved { get; set; }
    public bool LateAlertSent { get; set; }
    public long LastLateAlertMinute { get; set; } = -1;
    public List<PersonnelAckEntrySave> Targets { get; set; } = new();
}

public sealed class PersonnelAckEntrySave
{
    public Guid PersonnelId { get; set; }
    public long DueMinute { get; set; }
    public bool Acknowledged { get; set; }
    public bool Overdue { get; set; }
    public int DelayMinutes { get; set; }
}
