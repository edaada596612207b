/*
 * Runs the O5 renewal contract, a one-time 90-day agreement with three milestones whose state
 * lives in RenewalContractState on the world. Update is called each tick. It first offers the
 * contract once the game day, audit rating and contained-SCP count reach their minimums, then
 * checks milestones, then pays the final reward or applies failure after the deadline. OnCensure
 * must be called from outside when the censure level rises, and it fails the contract at once if
 * the level goes above the value recorded at signing. Granting the final reward and failing are
 * both terminal: they clear IsActive, and Offered stays true, so the contract is never offered
 * again unless Reset is called.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Modding;
using FendeZa.Core.Platform;

namespace FendeZa.Core.Simulation;

/// <summary>O5 多阶段续约合同：收容 → 纪律 → 管理三里程碑。</summary>
public sealed class RenewalContractState
{
    /// <summary>
    /// Set once when the contract is issued and kept afterwards, so TryOffer never issues a second
    /// contract.
    /// </summary>
    public bool Offered { get; set; }
    public bool IsActive { get; set; }
    public long OfferMinute { get; set; }
    /// <summary>
    /// Absolute game minute. Failure happens only once GameMinute is strictly greater than this
    /// value.
    /// </summary>
    public long DeadlineMinute { get; set; }

    public bool M1Done { get; set; }
    public bool M2Done { get; set; }
    public bool M3Done { get; set; }
    /// <summary>
    /// Latches a new censure so that M3 can no longer complete, even if M1 and M2 are later met.
    /// </summary>
    public bool M3EthicsFailed { get; set; }
    /// <summary>签约时已有的 O5 违规记录数，用于 M3。</summary>
    public int EthicsBaselineCensure { get; set; }

    public bool FinalRewardGranted { get; set; }
    public bool Failed { get; set; }

    /// <summary>
    /// Returns every field to its default, which makes the contract eligible to be offered again.
    /// </summary>
    public void Reset()
    {
        Offered = false;
        IsActive = false;
        OfferMinute = 0;
        DeadlineMinute = 0;
        M1Done = false;
        M2Done = false;
        M3Done = false;
        M3EthicsFailed = false;
        EthicsBaselineCensure = 0;
        FinalRewardGranted = false;
        Failed = false;
    }
}

public static class RenewalContractSystem
{
    public const int TotalDays = 90;
    public const int MinGameDay = 45;
    public const int MinAudit = 55;
    public const int MinContainedScp = 2;
    public const int ContainmentTarget = 3;
    public const int BreachStreakTarget = 30;
    private const int MinutesPerGameDay = 1440;

    /// <summary>
    /// Each milestone's payout is added to Balance when the milestone completes. FinalReward is
    /// paid on top of all three.
    /// </summary>
    private static readonly decimal M1Reward = 40_000;
    private static readonly decimal M2Reward = 50_000;
    private static readonly decimal M3Reward = 30_000;
    private static readonly decimal FinalReward = 80_000;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;

        // The offer runs before the active check, so a contract issued on this tick is already
        // evaluated for milestones on the same tick.
        TryOffer(world);

        var c = world.RenewalContract;
        if (!c.IsActive || c.FinalRewardGranted || c.Failed)
            return;

        // Milestones are checked before the deadline. A milestone met on the deadline tick
        // therefore counts and can complete the contract before failure is considered.
        UpdateMilestones(world);

        if (c.M1Done && c.M2Done && c.M3Done)
        {
            GrantFinalReward(world);
            return;
        }

        if (world.GameMinute > c.DeadlineMinute)
            FailContract(world, "续约合同期限届满，未能完成全部里程碑。");
    }

    public static void OnCensure(GameWorld world)
    {
        var c = world.RenewalContract;
        if (!c.IsActive || c.FinalRewardGranted || c.Failed)
            return;
        // Only a censure level above the level recorded at signing breaks the contract. Censures
        // that existed before signing are ignored.
        if (world.EthicsCensureLevel <= c.EthicsBaselineCensure)
            return;

        c.M3EthicsFailed = true;
        // Clearing M3Done and setting the failure flag ensures CompleteMilestone's case 3 guard
        // can never pay M3 later.
        c.M3Done = false;
        FailContract(world, "续约合同因新伦理训诫违约。");
    }

    public static string GetStatusLabel(GameWorld world)
    {
        var c = world.RenewalContract;
        if (!c.IsActive || c.FinalRewardGranted)
            return "";
        if (c.Failed)
            return "续约合同：已违约";

        // The division floors to whole days. Example: 2,000 minutes left shows 1 day.
        int daysLeft = Math.Max(0, (int)((c.DeadlineMinute - world.GameMinute) / MinutesPerGameDay));
        int done = (c.M1Done ? 1 : 0) + (c.M2Done ? 1 : 0) + (c.M3Done ? 1 : 0);
        return $"O5 续约 · {done}/3 里程碑 · 剩余 {daysLeft} 日";
    }

    public static (int contained, int containTarget, int breachDays, int breachTarget, bool ethicsOk, bool ethicsFailed)
        GetMilestoneProgress(GameWorld world)
    {
        // A room counts as containing an SCP when its AssignedScpId is not null or empty. The same
        // rule is used in TryOffer and UpdateMilestones.
        int contained = world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId));
        int breachDays = MissionSystem.GetDaysSinceLastBreach();
        var c = world.RenewalContract;
        // This reflects completion only. M3 reads false until M1 and M2 are both done, even when
        // no new censure has occurred.
        bool ethicsOk = c.M3Done;
        bool ethicsFailed = c.M3EthicsFailed;
        return (contained, ContainmentTarget, breachDays, BreachStreakTarget, ethicsOk, ethicsFailed);
    }

    private static void TryOffer(GameWorld world)
    {
        var c = world.RenewalContract;
        // After a completed or offered contract, this returns immediately on every later tick.
        if (c.Offered || c.IsActive || c.FinalRewardGranted)
            return;
        if (world.GameDay < MinGameDay)
            return;
        if (world.SiteAuditRating < MinAudit)
            return;

        int contained = world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId));
        if (contained < MinContainedScp)
            return;

        c.Offered = true;
        c.IsActive = true;
        c.OfferMinute = world.GameMinute;
        // 90 × 1440 = 129,600 minutes after the offer.
        c.DeadlineMinute = world.GameMinute + TotalDays * MinutesPerGameDay;
        // Records the censure level at signing. Both OnCensure and M3 compare against this
        // baseline.
        c.EthicsBaselineCensure = world.EthicsCensureLevel;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.renewal.offer.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 多阶段续约合同",
            Body = NarrativeCatalog.FormatRenewalContractOffer(TotalDays),
            GameMinute = world.GameMinute,
        });
        world.AddEvent("续约合同", "O5 议会签发多阶段续约合同，请在 90 日内完成三项里程碑。", GameEventSeverity.Info);
    }

    private static void UpdateMilestones(GameWorld world)
    {
        var c = world.RenewalContract;

        // M1 latches once at least three rooms hold an SCP. Losing containment afterwards does not
        // undo it.
        if (!c.M1Done)
        {
            int contained = world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId));
            if (contained >= ContainmentTarget)
                CompleteMilestone(world, 1);
        }

        // M2 reads the breach streak from MissionSystem, which is not tied to this contract's
        // start, so a streak already running before the offer counts.
        if (!c.M2Done && MissionSystem.GetDaysSinceLastBreach() >= BreachStreakTarget)
            CompleteMilestone(world, 2);

        // M3 depends on M1 and M2 being done. When all three complete on the same call, Update
        // sees them together and grants the final reward on that tick.
        if (!c.M3Done && !c.M3EthicsFailed && world.EthicsCensureLevel <= c.EthicsBaselineCensure && c.M1Done && c.M2Done)
        {
            // M3 is completion-time: verify no new censure at finish
            CompleteMilestone(world, 3);
        }
    }

    private static void CompleteMilestone(GameWorld world, int milestone)
    {
        var c = world.RenewalContract;
        decimal reward;
        int audit;
        string label;

        switch (milestone)
        {
            case 1:
                // Each case returns early if its flag is already set, so rewards, audit gains,
                // mail and hooks fire once per milestone.
                if (c.M1Done) return;
                c.M1Done = true;
                reward = M1Reward;
                audit = 3;
                label = "收容规模";
                break;
            case 2:
                if (c.M2Done) return;
                c.M2Done = true;
                reward = M2Reward;
                audit = 5;
                label = "零突破纪律";
                // The dedupe key includes the game day. The 20,160-minute cooldown equals 14 game
                // days.
                CassieAlertHelper.Broadcast(world, "O5-RNW-01", CassiePriority.Attention,
                    "Renewal contract milestone: zero-breach discipline achieved.",
                    $"o5:rnw:02:{world.GameDay}", 20160, holdSeconds: 5f);
                break;
            case 3:
                if (c.M3Done || c.M3EthicsFailed) return;
                c.M3Done = true;
                reward = M3Reward;
                audit = 4;
                label = "伦理清白";
                break;
            default:
                return;
        }

        // The payout, audit change, mail, event, mod hook and achievement all run after the
        // switch, so every completed milestone gets the same follow-up.
        world.Balance += reward;
        AuditSystem.AdjustRating(world, audit, "续约里程碑：" + label);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.renewal.m{milestone}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "续约里程碑达成 — " + label,
            Body = NarrativeCatalog.FormatRenewalPhaseComplete(milestone, label, reward),
            GameMinute = world.GameMinute,
        });
        world.AddEvent("续约里程碑", $"里程碑 {milestone}/3「{label}」达成，拨款 ¥{reward:N0}。", GameEventSeverity.Info);
        ModHookRegistry.InvokeRenewalMilestoneComplete(world, milestone);

        var ach = milestone switch
        {
            1 => AchievementEventKind.RenewalMilestone1,
            2 => AchievementEventKind.RenewalMilestone2,
            3 => AchievementEventKind.RenewalMilestone3,
            _ => AchievementEventKind.RenewalMilestone1,
        };
        // Only milestone 2 sends a value, the current breach streak. The others send 0.
        SteamAchievementTracker.Notify(world, ach, milestone == 2 ? MissionSystem.GetDaysSinceLastBreach() : 0);
    }

    private static void GrantFinalReward(GameWorld world)
    {
        var c = world.RenewalContract;
        if (c.FinalRewardGranted)
            return;

        // Clearing IsActive here makes Update and OnCensure skip the contract from now on.
        c.FinalRewardGranted = true;
        c.IsActive = false;
        world.RenewalContractComplete = true;
        world.Balance += FinalReward;
        AuditSystem.AdjustRating(world, 12, "O5 多阶段续约完成");

        // A mission record is built only to hand the contract's reward and deadline to the grant
        // system. It is not added as a live mission.
        var mission = new ActiveMission
        {
            Id = "renewal.final",
            Title = "多阶段续约合同",
            Description = "三里程碑续约",
            Type = MissionType.NoBreachDays,
            TargetValue = 3,
            Reward = FinalReward,
            Penalty = 0,
            DeadlineMinute = c.DeadlineMinute,
        };
        O5SpecialGrantSystem.TryAwardGrant(world, mission);

        // The 43,200-minute cooldown equals 30 game days.
        CassieAlertHelper.Broadcast(world, "O5-RNW-02", CassiePriority.Attention,
            "Multi-stage renewal contract complete. Fendeza tenure standard renewal track unlocked.",
            $"o5:rnw:final:{world.GameDay}", 43200, holdSeconds: 5f);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.renewal.complete.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "多阶段续约合同 — 终局确认",
            Body = NarrativeCatalog.FormatRenewalFinalComplete(FinalReward),
            GameMinute = world.GameMinute,
        });
        world.AddEvent("续约完成", $"多阶段续约合同全部达成，终局拨款 ¥{FinalReward:N0}。", GameEventSeverity.Info);

        NarrativeMilestoneSystem.TryGrant(world, NarrativeMilestone.RenewalArcComplete);
        O5CouncilVoteSystem.TryTriggerOnRenewalComplete(world);

        SteamAchievementTracker.Notify(world, AchievementEventKind.RenewalComplete);
        SteamAchievementTracker.AddStat("STAT_CONTRACTS_COMPLETE", 1);
    }

    private static void FailContract(GameWorld world, string reason)
    {
        var c = world.RenewalContract;
        // A completed contract cannot be failed, and a failed one is not penalized twice.
        if (c.Failed || c.FinalRewardGranted)
            return;

        c.Failed = true;
        c.IsActive = false;
        AuditSystem.AdjustRating(world, -15, "O5 续约合同失败");
        // Adds to any existing monthly income penalty rather than replacing it.
        world.MonthlyIncomePenalty += 8_000;

        // The 30,240-minute cooldown equals 21 game days.
        CassieAlertHelper.Broadcast(world, "O5-RNW-FAIL", CassiePriority.Warning,
            "Multi-stage renewal contract failed.",
            $"o5:rnw:fail:{world.GameDay}", 30240, holdSeconds: 5f);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.renewal.fail.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "多阶段续约合同 — 违约通知",
            Body = NarrativeCatalog.FormatRenewalFailed(reason),
            GameMinute = world.GameMinute,
        });
        world.AddEvent("续约失败", reason, GameEventSeverity.Critical);
    }
}
