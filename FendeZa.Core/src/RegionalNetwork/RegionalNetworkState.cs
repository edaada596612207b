/*
 * Holds every mutable flag, timer and offer for the regional network on one object, reached
 * through GameWorld.RegionalNetwork. The fields are grouped for inbound transfer, map, merge,
 * loan, joint breach and backup evacuation. Day and minute markers use -1 for not set, both in
 * their initializers and in Reset. RegionalMapSystem reads RegionalMapUnlocked,
 * Site19MergedFlavor, JointBreachActive and JointBreachSourceSite to build node statuses.
 */
namespace FendeZa.Core.RegionalNetwork;

public sealed class RegionalNetworkState
{
    public InboundTransferPhase InboundPhase { get; set; }
    public string? InboundScpId { get; set; }
    public string? InboundSourceSite { get; set; }
    /// <summary>
    /// Minute markers are long game minutes, unlike the int day markers below.
    /// </summary>
    public long InboundProposalDeadlineMinute { get; set; } = -1;
    public long InboundArrivalMinute { get; set; } = -1;
    public decimal InboundLogisticsCost { get; set; }
    public int InboundEventsTriggered { get; set; }
    public InboundTransferEventKind PendingEventKind { get; set; }
    public bool PendingEventChoiceTaken { get; set; }
    public InboundEventChoice PendingEventChoice { get; set; }
    public int InboundArrivalRiskUntilDay { get; set; } = -1;
    /// <summary>
    /// The SCP that the arrival risk window applies to; it outlives InboundScpId, which arrival
    /// clears.
    /// </summary>
    public string? InboundArrivalRiskScpId { get; set; }
    public int LastInboundCompletedDay { get; set; } = -1;
    public bool InboundTransferFailed { get; set; }

    /// <summary>
    /// RegionalMapSystem.Update sets this to true, and from then on IsUnlocked returns true
    /// regardless of day or milestones; Reset clears it.
    /// </summary>
    public bool RegionalMapUnlocked { get; set; }
    /// <summary>
    /// When true, Site-19 reports MergedFlavor ahead of any joint breach status.
    /// </summary>
    public bool Site19MergedFlavor { get; set; }

    public bool MergeOfferPending { get; set; }
    public bool MergeOfferResolved { get; set; }
    public bool MergeAccepted { get; set; }
    public decimal MergeIncomeBonus { get; set; }

    public bool LoanOfferPending { get; set; }
    public SisterSiteLoanExpertKind LoanOfferKind { get; set; }
    public bool LoanActive { get; set; }
    public SisterSiteLoanExpertKind ActiveLoanKind { get; set; }
    public int LoanSignedDay { get; set; } = -1;
    public int LoanExpiresDay { get; set; } = -1;
    public int LoanCooldownUntilDay { get; set; } = -1;
    public string? LoanSourceSite { get; set; }

    /// <summary>
    /// While this is true, the node named by JointBreachSourceSite and the "Site-██" node both show
    /// Crisis. A null or unknown source marks only the latter.
    /// </summary>
    public bool JointBreachActive { get; set; }
    public int JointBreachUntilDay { get; set; } = -1;
    public int JointBreachThreatBonus { get; set; }
    public string? JointBreachSourceSite { get; set; }
    public int LastJointBreachDay { get; set; } = -1;
    public bool JointBreachMailPending { get; set; }

    public bool BackupEvacOfferPending { get; set; }
    public bool BackupEvacOfferResolved { get; set; }
    public int BackupEvacCooldownUntilDay { get; set; } = -1;
    public int BackupEvacScpEvacuated { get; set; }
    public int BackupEvacStaffEvacuated { get; set; }

    /// <summary>
    /// Puts all 39 properties back to their starting values: -1 for day and minute markers, null
    /// strings, zero counts and money, false flags, and None for enums. This also locks the
    /// regional map again.
    /// </summary>
    public void Reset()
    {
        InboundPhase = InboundTransferPhase.None;
        InboundScpId = null;
        InboundSourceSite = null;
        InboundProposalDeadlineMinute = -1;
        InboundArrivalMinute = -1;
        InboundLogisticsCost = 0m;
        InboundEventsTriggered = 0;
        PendingEventKind = InboundTransferEventKind.None;
        PendingEventChoiceTaken = false;
        PendingEventChoice = InboundEventChoice.None;
        InboundArrivalRiskUntilDay = -1;
        InboundArrivalRiskScpId = null;
        LastInboundCompletedDay = -1;
        InboundTransferFailed = false;

        RegionalMapUnlocked = false;
        Site19MergedFlavor = false;

        MergeOfferPending = false;
        MergeOfferResolved = false;
        MergeAccepted = false;
        MergeIncomeBonus = 0m;

        LoanOfferPending = false;
        LoanOfferKind = SisterSiteLoanExpertKind.None;
        LoanActive = false;
        ActiveLoanKind = SisterSiteLoanExpertKind.None;
        LoanSignedDay = -1;
        LoanExpiresDay = -1;
        LoanCooldownUntilDay = -1;
        LoanSourceSite = null;

        JointBreachActive = false;
        JointBreachUntilDay = -1;
        JointBreachThreatBonus = 0;
        JointBreachSourceSite = null;
        LastJointBreachDay = -1;
        JointBreachMailPending = false;

        BackupEvacOfferPending = false;
        BackupEvacOfferResolved = false;
        BackupEvacCooldownUntilDay = -1;
        BackupEvacScpEvacuated = 0;
        BackupEvacStaffEvacuated = 0;
    }
}
