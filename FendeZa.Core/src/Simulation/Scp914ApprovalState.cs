/*
 * Holds SCP-914 approval state: the ethics and research signatures, the minute until which they
 * stay valid, reminder and blocked-output minutes, and a flag for a target change made without
 * approval.
 */
namespace FendeZa.Core.Simulation;

/// <summary>SCP-914 生产流程审批状态。</summary>
public sealed class Scp914ApprovalState
{
    public bool EthicsSigned { get; set; }
    public bool ResearchSigned { get; set; }
    public long SignaturesValidUntilMinute { get; set; } = -1;
    public long LastOutputBlockedMinute { get; set; } = -1;
    public long LastReminderMinute { get; set; } = -1;
    public bool TargetChangeWithoutApproval { get; set; }

    /// <summary>
    /// Clears both signatures and the flag, and sets every minute marker back to -1.
    /// </summary>
    public void Reset()
    {
        EthicsSigned = false;
        ResearchSigned = false;
        SignaturesValidUntilMinute = -1;
        LastOutputBlockedMinute = -1;
        LastReminderMinute = -1;
        TargetChangeWithoutApproval = false;
    }
}
