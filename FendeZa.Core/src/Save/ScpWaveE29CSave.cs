/*
 * One container holds two state records, and both start out created so a new container has no null
 * members. The records only hold fields; day and minute markers start at -1.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class ScpWaveE29CSave
{
    public Scp001ExFactorySave Scp001ExFactory { get; set; } = new();
    public Scp4000NamingSave Scp4000Naming { get; set; } = new();
}

public sealed class Scp001ExFactorySave
{
    public int MailStage { get; set; }
    /// <summary>
    /// Held as a long, while LastChoiceDay below is an int; both start at -1.
    /// </summary>
    public long LastMailDay { get; set; } = -1;
    public bool ChoiceTaken { get; set; }
    /// <summary>
    /// Starts as the text "None".
    /// </summary>
    public string FeedingMode { get; set; } = "None";
    public int HiddenLiability { get; set; }
    public int LastChoiceDay { get; set; } = -1;
    public bool ChoiceMailSent { get; set; }
    public bool CrossNarrativeMailSent { get; set; }
    public int NextProposalDay { get; set; } = -1;
    public int MonthlyEventCooldownDay { get; set; } = -1;
}

public sealed class Scp4000NamingSave
{
    /// <summary>
    /// Holds integer hashes rather than the epithet strings themselves.
    /// </summary>
    public List<int> RecentEpithetHashes { get; set; } = new();
    public int ViolationCount { get; set; }
    public long LastViolationMinute { get; set; } = -1;
    public int EpithetRotationIndex { get; set; }
    public float NomenclaturePressure { get; set; }
    public bool EpithetRotatorUnlocked { get; set; }
    /// <summary>
    /// Starts at -1, which is distinct from minute 0.
    /// </summary>
    public long EshuProtocolCooldownUntil { get; set; } = -1;
    public int LastEpithetRecordDay { get; set; } = -1;
}
