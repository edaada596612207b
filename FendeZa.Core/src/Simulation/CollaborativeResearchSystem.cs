/*
 * Runs a timed collaboration with a peer site: an offer can arrive after a peer rating, the player
 * accepts or terminates it, and a daily tick builds up data-leak risk. OnPeerRatingCompleted posts
 * an offer only when none is pending or active, the peer percentile is at least 50, the audit
 * rating is at least 60 and any cooldown has passed. TryAccept starts a 14-day term during which
 * tech tree and observation speeds are multiplied. Update fires once per game day to raise leak
 * risk and roll for a leak incident. Ending early or on expiry resets the risk and starts a 30-day
 * cooldown before the next offer.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>外部协作研究（高审计同行站点提案，14 游戏日，数据泄露风险）。</summary>
public static class CollaborativeResearchSystem
{
    private const int MinutesPerGameDay = 1440;
    /// <summary>
    /// Used only to rotate which peer site makes the offer.
    /// </summary>
    private const int OfferIntervalDays = 45;
    private const int OfferDayOfCycle = 8;
    private const int MinAuditForOffer = 60;
    private const int MinPeerPercentile = 50;
    private const int DurationDays = 14;
    private const int CooldownDays = 30;
    private const int LeakRiskDailyIncrease = 3;
    private const float TechTreeSpeedMultiplier = 1.25f;
    private const float ObservationSpeedMultiplier = 1.15f;

    private static readonly string[] PeerSites = { "Site-17", "Site-19" };

    public static void Update(GameWorld world, Random rng)
    {
        // Acts only when GameMinute is an exact multiple of 1440.
        if (world.GameMinute % MinutesPerGameDay != 0) return;

        TickActiveCollaboration(world, rng);
    }

    public static void OnPeerRatingCompleted(GameWorld world)
    {
        if (world.Finance.CollaborationOfferPending || world.Finance.CollaborationActive) return;
        if (world.Finance.PeerRankPercentile < MinPeerPercentile) return;
        if (world.SiteAuditRating < MinAuditForOffer) return;
        // A negative cooldown day means no cooldown has been set.
        if (world.Finance.CollaborationCooldownUntilDay >= 0 && world.GameDay < world.Finance.CollaborationCooldownUntilDay) return;

        world.Finance.CollaborationOfferPending = true;
        // The peer alternates every 45 days: day 44 gives index 0, day 45 index 1, and day 90
        // index 0 again.
        var peer = PeerSites[(world.GameDay / OfferIntervalDays) % PeerSites.Length];
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.collab.offer.{world.GameDay}",
            Sender = "异常研究部",
            Subject = "外部协作研究邀约 — " + peer,
            Body = $"{peer} 提议与本站交换脱敏异常研究数据，持续 {DurationDays} 游戏日。" +
                   "\n· 科技树与观察研究加速" +
                   "\n· 累积泄露风险，失败将触发审计与伦理审查" +
                   "\n\n请在财政面板「科研深化」区接受或忽略。",
            GameMinute = world.GameMinute
        });
        world.AddEvent("协作研究邀约", peer + " 发出外部协作研究邀约（财政面板可签约）。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
    }

    public static bool CanAcceptOffer(GameWorld world)
    {
        return world.Finance.CollaborationOfferPending && !world.Finance.CollaborationActive;
    }

    public static bool TryAccept(GameWorld world)
    {
        // Requires a pending offer and no active term; accepting uses up the offer.
        if (!CanAcceptOffer(world)) return false;

        world.Finance.CollaborationOfferPending = false;
        world.Finance.CollaborationActive = true;
        world.Finance.CollaborationSignedDay = world.GameDay;
        world.Finance.CollaborationUntilDay = world.GameDay + DurationDays;
        // Risk starts again at 0 for each term.
        world.Finance.CollaborationLeakRisk = 0;
        world.AddEvent("协作研究签约", "已与姐妹站点签署外部协作研究协议。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.collab.sign.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = "外部协作研究协议已生效",
            Body = $"协议持续 {DurationDays} 游戏日。科技树 ×{TechTreeSpeedMultiplier:0.00}，观察研究 ×{ObservationSpeedMultiplier:0.00}。" +
                   "每日累积数据泄露风险。",
            GameMinute = world.GameMinute
        });
        return true;
    }

    public static bool TryTerminate(GameWorld world)
    {
        if (!world.Finance.CollaborationActive) return false;
        EndCollaboration(world, terminatedEarly: true);
        return true;
    }

    public static float GetTechTreeMultiplier(GameWorld world)
    {
        return world.Finance.CollaborationActive ? TechTreeSpeedMultiplier : 1f;
    }

    public static float GetObservationMultiplier(GameWorld world)
    {
        return world.Finance.CollaborationActive ? ObservationSpeedMultiplier : 1f;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Finance.CollaborationOfferPending) return "协作邀约待签";
        if (!world.Finance.CollaborationActive) return "未签约";

        var daysLeft = Math.Max(0, world.Finance.CollaborationUntilDay - world.GameDay);
        return $"协作中 · {daysLeft} 日 · 泄露风险 {world.Finance.CollaborationLeakRisk}%";
    }

    private static void TickActiveCollaboration(GameWorld world, Random rng)
    {
        if (!world.Finance.CollaborationActive) return;

        // Expiry is checked before risk grows, so the end day adds no risk and rolls for no leak.
        if (world.GameDay >= world.Finance.CollaborationUntilDay)
        {
            EndCollaboration(world, terminatedEarly: false);
            return;
        }

        world.Finance.CollaborationLeakRisk = Math.Min(100, world.Finance.CollaborationLeakRisk + LeakRiskDailyIncrease);
        // The chance is 8% of the risk: on day 1 a risk of 3 gives 0.24%, and after 10 days a risk
        // of 30 gives 2.4%.
        var dailyChance = world.Finance.CollaborationLeakRisk / 100f * 0.08f;
        if (rng.NextDouble() >= dailyChance) return;

        TriggerLeakIncident(world);
    }

    private static void TriggerLeakIncident(GameWorld world)
    {
        AuditSystem.AdjustRating(world, -5, "协作研究数据泄露");
        EthicsSystem.OpenResearchOversight(world, "collab.leak", "外部协作研究数据泄露");
        // A leak adds 10 more risk, so later daily chances rise faster.
        world.Finance.CollaborationLeakRisk = Math.Min(100, world.Finance.CollaborationLeakRisk + 10);
        CassieAlertHelper.Broadcast(
            world,
            "RSH-COL-02",
            CassiePriority.Warning,
            "Research data leak detected from sister-site collaboration channel.",
            "rsh:col:02",
            cooldownMinutes: MinutesPerGameDay * 3,
            holdSeconds: 5f);
        world.AddEvent("协作数据泄露", "姐妹站点数据交换渠道发生泄露，审计下降并触发伦理审查。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);

        // Daily increases alone over a 14-day term reach at most 42, so this threshold needs
        // earlier leaks to have added risk.
        if (world.Finance.CollaborationLeakRisk >= 70)
        {
            var fine = 12000m;
            // The fine is added to MonthlyIncomePenalty rather than taken from the balance here.
            world.MonthlyIncomePenalty += fine;
            world.AddEvent("民间传闻", $"协作研究泄露引发民间传闻，公关支出 ¥{fine:N0}。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
        }
    }

    private static void EndCollaboration(GameWorld world, bool terminatedEarly)
    {
        world.Finance.CollaborationActive = false;
        // Clearing the active flag and the end day makes GetStatusLabel show the not-signed label
        // again.
        world.Finance.CollaborationUntilDay = 0;
        world.Finance.CollaborationLeakRisk = 0;
        // The cooldown counts from the end day, so a new offer needs GameDay to be at least the
        // end day plus 30.
        world.Finance.CollaborationCooldownUntilDay = world.GameDay + CooldownDays;
        CassieAlertHelper.Broadcast(
            world,
            "RSH-COL-01",
            CassiePriority.Attention,
            "Sister-site collaborative research protocol ended.",
            "rsh:col:01",
            cooldownMinutes: MinutesPerGameDay * 7,
            holdSeconds: 5f);
        world.AddEvent("协作研究结束",
            terminatedEarly ? "外部协作研究协议已提前终止。" : "外部协作研究协议已到期。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
    }
}
