/*
 * Flat store of story progress: act stage, paired pending and resolved offer flags, tutorial
 * steps, O5 vote tallies, codex and milestone id lists, legacy room ids and queued timeline
 * events. Day markers default to -1, so an untouched save differs from one stamped on day 0, and
 * every list starts empty.
 */
namespace FendeZa.Core.Save;

public sealed class NarrativeCampaignSave
{
    public int OriginActStage { get; set; }
    public long OriginLastMailDay { get; set; } = -1;
    public bool OriginChapterPending { get; set; }
    public bool OriginTutorialHookApplied { get; set; }
    public string? PendingMilestoneOverlay { get; set; }
    public int FormerDirectorLogFragments { get; set; }
    public bool FormerDirectorLogComplete { get; set; }
    /// <summary>
    /// Each offer is stored as separate pending and resolved booleans, both false on a new save.
    /// </summary>
    public bool SiteTransferOfferPending { get; set; }
    public bool SiteTransferOfferResolved { get; set; }
    public bool GocSupervisionOfferPending { get; set; }
    public bool GocSupervisionOfferResolved { get; set; }
    public List<string> UnlockedCodexIds { get; set; } = new();
    public List<string> AchievedMilestones { get; set; } = new();
    public long ResearchNpcLastMailDay { get; set; } = -1;
    public long SecurityNpcLastMailDay { get; set; } = -1;
    public int SecurityNpcBreachTriggerDay { get; set; } = -1;
    public List<Guid> LegacyRoomIds { get; set; } = new();
    public bool MtfTutorialFinished { get; set; }
    public bool EthicsTutorialFinished { get; set; }
    public int MtfTutorialStep { get; set; }
    public int EthicsTutorialStep { get; set; }
    public bool O5VotePending { get; set; }
    public bool O5VoteResolved { get; set; }
    public string? O5VoteStance { get; set; }
    /// <summary>
    /// The three tallies are independent counters starting at 0; the stance is optional text.
    /// </summary>
    public int O5VoteTallyFor { get; set; }
    public int O5VoteTallyAgainst { get; set; }
    public int O5VoteTallyAbstain { get; set; }
    public string? SiteSubDesignation { get; set; }
    public bool SubDesignationEventPending { get; set; }
    public bool SubDesignationEventResolved { get; set; }
    public int LastArchivistSummaryDay { get; set; } = -1;
    /// <summary>
    /// Timeline events wait here as pairs of kind and summary text.
    /// </summary>
    public List<PendingTimelineEventSave> PendingTimelineEvents { get; set; } = new();
    public bool MemeticReaderAcknowledged { get; set; }
    public bool ArchivistModeActive { get; set; }
}
