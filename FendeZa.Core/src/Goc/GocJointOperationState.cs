/*
 * Holds one joint GOC and MTF reconnaissance operation: its target, minute stamps for its start,
 * arrival, completion and stage-freeze end, a pending proposal and its target, and usage history.
 * Minute fields use -1 for unset.
 */
namespace FendeZa.Core.Goc;

/// <summary>GOC+MTF 联合侦查状态。</summary>
public sealed class GocJointOperationState
{
    public bool Active { get; set; }
    public string TargetScpId { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long ArrivesAtMinute { get; set; } = -1;
    public long CompletesAtMinute { get; set; } = -1;
    public long StageFreezeUntilMinute { get; set; } = -1;
    /// <summary>
    /// LastUsedMinute and UseCount survive ClearActive, so usage history outlasts a finished
    /// operation.
    /// </summary>
    public long LastUsedMinute { get; set; } = -1;
    public int UseCount { get; set; }
    public bool ProposalPending { get; set; }
    public string PendingTargetScpId { get; set; }
    public bool Engaged { get; set; }

    /// <summary>
    /// Returns every field to its initial value, usage history included.
    /// </summary>
    public void Reset()
    {
        Active = false;
        TargetScpId = null;
        StartedMinute = -1;
        ArrivesAtMinute = -1;
        CompletesAtMinute = -1;
        StageFreezeUntilMinute = -1;
        LastUsedMinute = -1;
        UseCount = 0;
        ProposalPending = false;
        PendingTargetScpId = null;
        Engaged = false;
    }

    /// <summary>
    /// Ends the current operation and any pending proposal but keeps LastUsedMinute and UseCount.
    /// </summary>
    public void ClearActive()
    {
        Active = false;
        TargetScpId = null;
        StartedMinute = -1;
        ArrivesAtMinute = -1;
        CompletesAtMinute = -1;
        StageFreezeUntilMinute = -1;
        ProposalPending = false;
        PendingTargetScpId = null;
        Engaged = false;
    }
}
