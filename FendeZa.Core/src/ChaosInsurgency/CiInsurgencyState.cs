/*
 * Holds the mutable Chaos Insurgency state for one game world. It tracks review scheduling and
 * results, accusation and double-agent targets, raid weighting, per-day cooldown stamps and
 * whichever raid, bomb, theft or poison incident is running. Minute and day fields use -1 to mean
 * "never" or "not scheduled", and the review, propaganda and sleeper systems test for that value.
 * Reset returns every field to its initializer value.
 */
namespace FendeZa.Core.ChaosInsurgency;

public sealed class CiInsurgencyState
{
    /// <summary>
    /// When this is -1, CanStartReview skips the 14-day cooldown check and GetDaysSinceLastReview
    /// returns GameDay instead of computing a gap.
    /// </summary>
    public long LastReviewStartedMinute { get; set; } = -1;
    public CiReviewMode ActiveReview { get; set; }
    public CiReviewDepth LastCompletedReviewDepth { get; set; }
    /// <summary>
    /// A timed review sets this to its start minute plus 2 or 4 days. The review's Update completes
    /// the review once GameMinute reaches it, and CompleteReview puts it back to -1.
    /// </summary>
    public long ReviewCompleteMinute { get; set; } = -1;

    /// <summary>
    /// Set only when a completed review flags a sleeper or defector. Each timed review clears it
    /// when it starts, so it reflects that review's result only.
    /// </summary>
    public Guid? ReviewLockedPersonId { get; set; }
    public Guid? PendingAccusationPersonId { get; set; }

    /// <summary>
    /// Baseline is 1.0. A sleeper action can set it to exactly 1.5, and an executed fake SCP
    /// transfer raises it to at least 1.25.
    /// </summary>
    public float RaidWeightMultiplier { get; set; } = 1.0f;
    public int SuccessfulThefts { get; set; }
    public bool SoftLoseVariantTriggered { get; set; }

    /// <summary>
    /// With -1, the retroactive cooldown test GameDay - (-1) &lt; 30 passes once GameDay reaches
    /// 29.
    /// </summary>
    public long LastRetroactivePlantDay { get; set; } = -1;

    /// <summary>最近一次武装突袭结束游戏分钟。</summary>
    public long LastRaidEndMinute { get; set; } = -1;

    public float PressurePeak { get; set; }

    public long LastPoisonDay { get; set; } = -1;
    public long LastPropagandaDay { get; set; } = -1;
    public long LastDefectionDay { get; set; } = -1;
    /// <summary>
    /// -1 means unscheduled. The first daily check with pressure at or above 40 only schedules a
    /// date 18–25 days ahead and sends nothing.
    /// </summary>
    public int NextPropagandaDueDay { get; set; } = -1;

    public Guid? PendingDoubleAgentInquiryPersonId { get; set; }
    public long DoubleAgentRevealMinute { get; set; } = -1;
    public string? PendingDoubleAgentPersonName { get; set; }

    public bool DecoySleeperPending { get; set; }
    public long DecoySleeperRevealMinute { get; set; } = -1;

    public CiArmedRaidState? ActiveRaid { get; set; }
    public CiBombThreatState? ActiveBomb { get; set; }
    public CiTheftObjectiveState? ActiveTheft { get; set; }
    public CiSupplyPoisonState? ActivePoison { get; set; }

    /// <summary>
    /// Must mirror the initializers above, so -1 for the minute and day stamps and 1.0 for the
    /// multiplier. A property that is added above but not here keeps its value into the next game.
    /// </summary>
    public void Reset()
    {
        LastReviewStartedMinute = -1;
        ActiveReview = CiReviewMode.None;
        LastCompletedReviewDepth = CiReviewDepth.None;
        ReviewCompleteMinute = -1;
        ReviewLockedPersonId = null;
        PendingAccusationPersonId = null;
        RaidWeightMultiplier = 1.0f;
        SuccessfulThefts = 0;
        SoftLoseVariantTriggered = false;
        LastRetroactivePlantDay = -1;
        LastRaidEndMinute = -1;
        PressurePeak = 0;
        LastPoisonDay = -1;
        LastPropagandaDay = -1;
        LastDefectionDay = -1;
        NextPropagandaDueDay = -1;
        PendingDoubleAgentInquiryPersonId = null;
        DoubleAgentRevealMinute = -1;
        PendingDoubleAgentPersonName = null;
        DecoySleeperPending = false;
        DecoySleeperRevealMinute = -1;
        ActiveRaid = null;
        ActiveBomb = null;
        ActiveTheft = null;
        ActivePoison = null;
    }
}

public sealed class CiArmedRaidState
{
    public CiRaidPhase Phase { get; set; } = CiRaidPhase.PerimeterEngagement;
    public long StartedMinute { get; set; }
    public long PhaseStartedMinute { get; set; }
    public float RaidHp { get; set; } = 100f;
    public float CiPerimeterHp { get; set; } = 100f;
    public bool GateASealed { get; set; }
    public bool EmpTriggered { get; set; }
    public bool LowHpAlertSent { get; set; }
}

public sealed class CiBombThreatState
{
    public Guid TargetRoomId { get; set; }
    public long DeadlineMinute { get; set; }
    public float DefuseProgress { get; set; }
    public Guid? AssignedEngineerId { get; set; }
    /// <summary>
    /// Get-only, so callers change its contents in place. Reset drops the whole bomb state rather
    /// than clearing this list.
    /// </summary>
    public List<Guid> AssignedGuardIds { get; } = [];
    public long StartedMinute { get; set; }
}

public sealed class CiTheftObjectiveState
{
    /// <summary>
    /// Required init, so every theft objective must be created with its SCP id, and the id cannot
    /// change afterwards.
    /// </summary>
    public required string TargetScpId { get; init; }
    public Guid TargetRoomId { get; set; }
    public long WindowEndMinute { get; set; }
    public bool Resolved { get; set; }
    public long StartedMinute { get; set; }
}
