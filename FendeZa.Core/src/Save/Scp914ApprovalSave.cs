/*
 * Approval state: a signature validity minute, two sign flags, a target change flag, and blocked
 * output and reminder minutes.
 */
namespace FendeZa.Core.Save;

public sealed class Scp914ApprovalSave
{
    /// <summary>
    /// All three minute fields here start at -1.
    /// </summary>
    public long SignaturesValidUntilMinute { get; set; } = -1;
    public bool EthicsSigned { get; set; }
    public bool ResearchSigned { get; set; }
    public bool TargetChangeWithoutApproval { get; set; }
    public long LastOutputBlockedMinute { get; set; } = -1;
    public long LastReminderMinute { get; set; } = -1;
}
