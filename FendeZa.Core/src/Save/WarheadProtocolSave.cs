/*
 * Protocol state that owns a list of active warhead entries, plus flags, mode and trigger text
 * defaulting to None, an evacuated staff list, a survival rate starting at 1.0 and a failed
 * attempt count.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class WarheadProtocolSave
{
    public bool Active { get; set; }
    public long ManualCooldownUntil { get; set; }
    public string Mode { get; set; } = "None";
    public string Trigger { get; set; } = "None";
    public bool EvacuationActive { get; set; }
    public List<System.Guid> EvacuatedStaffIds { get; set; } = new();
    public double LastSurvivalRate { get; set; } = 1.0;

    public string? LastTriggerReason { get; set; }

    public long BannerIntroStartedAtMinute { get; set; }

    public int FailedSingleAttempts { get; set; }

    /// <summary>
    /// LaunchOrder holds strings while ActiveWarheads holds entry objects; nothing here links the
    /// two lists.
    /// </summary>
    public List<string> LaunchOrder { get; set; } = new();

    public List<ActiveWarheadEntrySave> ActiveWarheads { get; set; } = new();
}
