/*
 * Holds the mutable narrative progress of one campaign. This covers origin-act progress, unlocked
 * codex entries, milestones, NPC mail timers, offers, the O5 vote, tutorial steps and queued
 * timeline events. Day fields start at -1 as their unset value, while counters start at zero and
 * flags at false. Reset returns all of them to these starting values.
 */
namespace FendeZa.Core.Simulation;

/// <summary>叙事运行时状态。</summary>
public sealed class NarrativeCampaignState
{
    public int OriginActStage { get; set; }

    public bool OriginChapterPending { get; set; }

    public bool OriginTutorialHookApplied { get; set; }

    public long OriginLastMailDay { get; set; } = -1;

    /// <summary>
    /// Ordinal comparison makes codex ids match only on exact characters, so case matters.
    /// </summary>
    public HashSet<string> UnlockedCodexIds { get; } = new(StringComparer.Ordinal);

    public HashSet<NarrativeMilestone> AchievedMilestones { get; } = new();

    /// <summary>
    /// Nullable so that "no overlay waiting" is kept apart from every milestone value; Reset sets
    /// it back to null.
    /// </summary>
    public NarrativeMilestone? PendingMilestoneOverlay { get; set; }

    /// <summary>档案残页已完成数量。</summary>
    public int FormerDirectorLogFragments { get; set; }

    /// <summary>档案残页是否全部完成。</summary>
    public bool FormerDirectorLogComplete { get; set; }

    /// <summary>研究 NPC 周邮件计时（游戏日）。</summary>
    public long ResearchNpcLastMailDay { get; set; } = -1;

    /// <summary>安保 NPC 周邮件计时（游戏日）。</summary>
    public long SecurityNpcLastMailDay { get; set; } = -1;

    /// <summary>安保 NPC 入侵警告触发日（游戏日）。</summary>
    public int SecurityNpcBreachTriggerDay { get; set; } = -1;

    /// <summary>Legacy 房间 Id 集合。</summary>
    public HashSet<Guid> LegacyRoomIds { get; } = new();

    /// <summary>
    /// Each offer keeps separate pending and resolved flags, and Reset clears both.
    /// </summary>
    public bool SiteTransferOfferPending { get; set; }
    public bool SiteTransferOfferResolved { get; set; }
    public bool GocSupervisionOfferPending { get; set; }
    public bool GocSupervisionOfferResolved { get; set; }

    /// <summary>MTF 教学已完成。</summary>
    public bool MtfTutorialFinished { get; set; }
    /// <summary>伦理教学已完成。</summary>
    public bool EthicsTutorialFinished { get; set; }
    public int MtfTutorialStep { get; set; }
    public int EthicsTutorialStep { get; set; }

    public bool O5VotePending { get; set; }
    public bool O5VoteResolved { get; set; }
    /// <summary>
    /// Stance starts at None and all three tallies start from zero, matching what Reset restores.
    /// </summary>
    public O5VoteStance VoteStance { get; set; } = O5VoteStance.None;
    public int O5VoteTallyFor { get; set; }
    public int O5VoteTallyAgainst { get; set; }
    public int O5VoteTallyAbstain { get; set; }

    /// <summary>子站位代号。</summary>
    public string? SiteSubDesignation { get; set; }

    public bool SubDesignationEventPending { get; set; }
    public bool SubDesignationEventResolved { get; set; }

    /// <summary>模因读取确认。</summary>
    public bool MemeticReaderAcknowledged { get; set; }

    /// <summary>
    /// -1 is the unset day, as it is for the mail and breach timers above.
    /// </summary>
    public int LastArchivistSummaryDay { get; set; } = -1;
    public List<PendingTimelineEvent> PendingTimelineEvents { get; } = new();

    /// <summary>档案员模式开关。</summary>
    public bool ArchivistModeActive { get; set; }

    /// <summary>
    /// Clears the get-only sets and list in place rather than replacing them, so any reference held
    /// elsewhere sees the emptied contents.
    /// </summary>
    public void Reset()
    {
        OriginActStage = 0;
        OriginLastMailDay = -1;
        OriginChapterPending = false;
        OriginTutorialHookApplied = false;
        UnlockedCodexIds.Clear();
        AchievedMilestones.Clear();
        PendingMilestoneOverlay = null;
        ResearchNpcLastMailDay = -1;
        SecurityNpcLastMailDay = -1;
        SecurityNpcBreachTriggerDay = -1;
        LegacyRoomIds.Clear();
        FormerDirectorLogFragments = 0;
        FormerDirectorLogComplete = false;
        SiteTransferOfferPending = false;
        SiteTransferOfferResolved = false;
        GocSupervisionOfferPending = false;
        GocSupervisionOfferResolved = false;
        MtfTutorialFinished = false;
        EthicsTutorialFinished = false;
        MtfTutorialStep = 0;
        EthicsTutorialStep = 0;
        O5VotePending = false;
        O5VoteResolved = false;
        VoteStance = O5VoteStance.None;
        O5VoteTallyFor = 0;
        O5VoteTallyAgainst = 0;
        O5VoteTallyAbstain = 0;
        SiteSubDesignation = null;
        SubDesignationEventPending = false;
        SubDesignationEventResolved = false;
        MemeticReaderAcknowledged = false;
        ArchivistModeActive = false;
        LastArchivistSummaryDay = -1;
        PendingTimelineEvents.Clear();
    }
}

/// <summary>
/// One queued timeline entry: its kind plus a summary that defaults to an empty string rather than
/// null.
/// </summary>
public sealed class PendingTimelineEvent
{
    public NarrativeTimelineEventKind Kind { get; set; }
    public string Summary { get; set; } = "";
}
