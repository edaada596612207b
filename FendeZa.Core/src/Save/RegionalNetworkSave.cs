/*
 * Flat persistence for the regional network. It covers an inbound SCP transfer with its phase,
 * deadlines and pending event choice, then a merge offer, a sister-site expert loan, joint
 * breaches and backup evacuation. Enum state is kept as member-name strings defaulting to None,
 * and day or minute markers default to -1, so an unset value differs from day or minute 0.
 */
namespace FendeZa.Core.Save;

public sealed class RegionalNetworkSave
{
    public string InboundPhase { get; set; } = nameof(RegionalNetwork.InboundTransferPhase.None);
    public string? InboundScpId { get; set; }
    public string? InboundSourceSite { get; set; }
    public long InboundProposalDeadlineMinute { get; set; } = -1;
    public long InboundArrivalMinute { get; set; } = -1;
    /// <summary>
    /// Logistics cost is a decimal, like the other money values in the save.
    /// </summary>
    public decimal InboundLogisticsCost { get; set; }
    public int InboundEventsTriggered { get; set; }
    public string PendingEventKind { get; set; } = nameof(RegionalNetwork.InboundTransferEventKind.None);
    public string PendingEventChoice { get; set; } = nameof(RegionalNetwork.InboundEventChoice.None);
    public bool PendingEventChoiceTaken { get; set; }
    public int InboundArrivalRiskUntilDay { get; set; } = -1;
    public string? InboundArrivalRiskScpId { get; set; }
    public bool InboundTransferFailed { get; set; }
    public bool RegionalMapUnlocked { get; set; }
    public bool Site19MergedFlavor { get; set; }
    public int LastInboundCompletedDay { get; set; } = -1;

    /// <summary>
    /// The merge offer uses pending, resolved and accepted flags together with a decimal income
    /// bonus.
    /// </summary>
    public bool MergeOfferPending { get; set; }
    public bool MergeOfferResolved { get; set; }
    public bool MergeAccepted { get; set; }
    public decimal MergeIncomeBonus { get; set; }
    public string LoanOfferKind { get; set; } = nameof(RegionalNetwork.SisterSiteLoanExpertKind.None);
    public bool LoanOfferPending { get; set; }
    /// <summary>
    /// The offered and active loan kinds are stored separately, so a new offer can exist beside an
    /// active loan.
    /// </summary>
    public string ActiveLoanKind { get; set; } = nameof(RegionalNetwork.SisterSiteLoanExpertKind.None);
    public bool LoanActive { get; set; }
    public string? LoanSourceSite { get; set; }
    public int LoanSignedDay { get; set; } = -1;
    public int LoanExpiresDay { get; set; } = -1;
    public int LoanCooldownUntilDay { get; set; } = -1;
    public bool JointBreachActive { get; set; }
    public int JointBreachUntilDay { get; set; } = -1;
    public int JointBreachThreatBonus { get; set; }
    public string? JointBreachSourceSite { get; set; }
    public int LastJointBreachDay { get; set; } = -1;
    public bool JointBreachMailPending { get; set; }
    public bool BackupEvacOfferPending { get; set; }
    public bool BackupEvacOfferResolved { get; set; }
    public int BackupEvacCooldownUntilDay { get; set; } = -1;
    /// <summary>
    /// Evacuation results are two separate int tallies, one for SCPs and one for staff.
    /// </summary>
    public int BackupEvacScpEvacuated { get; set; }
    public int BackupEvacStaffEvacuated { get; set; }
}
