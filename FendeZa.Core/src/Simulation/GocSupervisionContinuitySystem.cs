/*
 * Offers a mail proposing GOC supervision in place of a pending strike, and handles the player's
 * answer. Update checks once per game day. It acts only while the game is playing, the strike
 * countdown is active, the offer is unresolved, 0 to 3 days remain and no unanswered proposal
 * exists. TryAccept and TryDecline each act once per mail through its choice flag. Only accepting
 * marks the offer resolved, so after a decline a new proposal can arrive on a later day inside the
 * window.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;

namespace FendeZa.Core.Simulation;

/// <summary>GOC 监管续营：打击倒计时剩余 ≤3 天时提出监管协议；档案 ≥50 且 GAI &lt; 80 时免付费用。</summary>
public static class GocSupervisionContinuitySystem
{
    private const int MinAuditForNegotiated = 50;
    private const float MaxGaiForNegotiated = 80f;
    private static readonly decimal SupervisionCost = 120_000m;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.GameMinute % 1440 != 0)
            return;

        var countdown = world.GocStrikeCountdown;
        if (!countdown.Active)
            return;

        var campaign = world.NarrativeCampaign;
        if (campaign.GocSupervisionOfferResolved)
            return;

        // Example: a countdown expiring on day 20 checked on day 17 gives 3 and proceeds, while
        // day 16 gives 4 and waits.
        int daysLeft = countdown.ExpiresDay - world.GameDay;
        if (daysLeft > 3 || daysLeft < 0)
            return;

        // Blocks a second proposal while one is still unanswered.
        if (world.Mails.Any(m => m.IsGocSupervisionProposal && !m.GocSupervisionChoiceTaken))
            return;

        // The pending flag is set with the mail and cleared by either answer.
        campaign.GocSupervisionOfferPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.supervision.{countdown.TargetScpId}.{world.GameMinute}",
            Sender = "GOC 联络处（经由 O5 转发）",
            Subject = "GOC 监管协议 vs 火力覆盖",
            Body = NarrativeCatalog.FormatGocSupervisionProposalMail(
                countdown.TargetScpId ?? "未知异常",
                daysLeft,
                SupervisionCost),
            GameMinute = world.GameMinute,
            IsGocSupervisionProposal = true,
            GocSupervisionTargetScpId = countdown.TargetScpId
        });

        world.AddEvent("GOC 监管", "GOC 提出监管续营协议，替代火力覆盖（邮件内答复）。", GameEventSeverity.Critical);
    }

    /// <summary>
    /// Both must hold: audit rating at least 50 and anomaly index strictly below 80.
    /// </summary>
    public static bool CanNegotiateWithoutPayment(GameWorld world)
        => world.SiteAuditRating >= MinAuditForNegotiated && world.GlobalAnomalyIndex < MaxGaiForNegotiated;

    public static bool TryAccept(GameWorld world, MailMessage mail)
    {
        if (!mail.IsGocSupervisionProposal || mail.GocSupervisionChoiceTaken)
            return false;

        bool noCharge = CanNegotiateWithoutPayment(world);
        // A paid acceptance with too little balance fails before changing anything, and the mail
        // stays open.
        if (!noCharge && world.Balance < SupervisionCost)
            return false;

        mail.GocSupervisionChoiceTaken = true;
        var campaign = world.NarrativeCampaign;
        campaign.GocSupervisionOfferPending = false;
        campaign.GocSupervisionOfferResolved = true;

        if (!noCharge)
            world.Balance -= SupervisionCost;

        // Accepting cancels the strike countdown and deploys a GOC observer, with a 45-day cooldown.
        world.GocStrikeCountdown.Reset();
        GocObserverSystem.ForceDeploy(world, extendedDays: 45);
        // A free acceptance costs 3 rating points and a paid one costs 6.
        AuditSystem.AdjustRating(world, noCharge ? -3 : -6, "GOC 监管协议");
        world.SiteThreatBonus += 1;

        NarrativeMilestoneSystem.TryGrant(world, NarrativeMilestone.GocSupervisionContinuity);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.supervision.accept.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "GOC 监管协议生效 — 站点继续运营",
            Body = NarrativeCatalog.FormatGocSupervisionAcceptedMail(!noCharge, SupervisionCost),
            GameMinute = world.GameMinute
        });

        CassieAlertHelper.Broadcast(
            world,
            "GOC-SUP-01",
            CassiePriority.Warning,
            "GOC supervisory protocol active. Site operations continue under observation.",
            $"goc:sup:{world.GameDay}",
            30240,
            holdSeconds: 5f);

        world.AddEvent("GOC 监管", "已接受 GOC 监管续营协议，火力覆盖授权撤销。", GameEventSeverity.Info);
        return true;
    }

    public static bool TryDecline(GameWorld world, MailMessage mail)
    {
        if (!mail.IsGocSupervisionProposal || mail.GocSupervisionChoiceTaken)
            return false;

        // Declining leaves the countdown, balance and rating untouched.
        mail.GocSupervisionChoiceTaken = true;
        world.NarrativeCampaign.GocSupervisionOfferPending = false;
        world.AddEvent("GOC 监管", "已拒绝 GOC 监管协议，打击倒计时继续。", GameEventSeverity.Warning);
        return true;
    }
}
