/*
 * Offers a merge with Site-19 by mail once daily checks find the site eligible, then applies the
 * player's answer. Update runs at whole-day minutes and sets MergeOfferPending, so no second offer
 * is mailed while one is waiting. TryAccept or TryDecline, called with that mail, clears the
 * pending flag and sets MergeOfferResolved, which makes Update return early from then on.
 * Accepting grants money, staff cap and audit rating, and turns on the income bonus that
 * GetMergeIncomeBonus reads.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RegionalNetwork;

/// <summary>O5 merge proposal with Site-19, resolved by a mail choice.</summary>
public static class SiteMergeSystem
{
    public static void Update(GameWorld world)
    {
        // Runs only at whole-day minutes (1440 per day) during play; a resolved or accepted offer
        // stops all further checks.
        if (world.Outcome != GameOutcome.Playing || world.GameMinute % 1440L != 0L)
            return;

        var rn = world.RegionalNetwork;
        if (rn.MergeOfferResolved || rn.MergeAccepted)
            return;

        // Eligibility needs day 120 or later, an audit rating of at least 65, a peer rank
        // percentile of at least 60 and at least two achieved milestones.
        if (world.GameDay < 120)
            return;
        if (world.SiteAuditRating < 65)
            return;
        if (world.Finance.PeerRankPercentile < 60)
            return;
        if (world.NarrativeCampaign.AchievedMilestones.Count < 2)
            return;
        if (rn.MergeOfferPending)
            return;

        rn.MergeOfferPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.merge.offer.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "站点编制合并提案 — Site-19",
            Body = NarrativeCatalog.FormatSiteMergeProposalMail(),
            GameMinute = world.GameMinute,
            IsSiteMergeProposal = true,
        });

        world.AddEvent("站点合并", "O5 提出与 Site-19 编制合并方案（邮件内答复）。", GameEventSeverity.Info);
    }

    /// <summary>
    /// Returns false if the mail is not the merge proposal or was already answered; otherwise
    /// records the acceptance on the mail and in the network state.
    /// </summary>
    public static bool TryAccept(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSiteMergeProposal || mail.SiteMergeChoiceTaken)
            return false;

        mail.SiteMergeChoiceTaken = true;
        mail.SiteMergeChoice = SiteMergeChoice.AcceptMerge;

        var rn = world.RegionalNetwork;
        rn.MergeOfferPending = false;
        rn.MergeOfferResolved = true;
        rn.MergeAccepted = true;
        rn.Site19MergedFlavor = true;
        // Stored here but only paid out through GetMergeIncomeBonus, which returns it while
        // MergeAccepted is set.
        rn.MergeIncomeBonus = 15000m;

        // One-time rewards: 100,000 added to the balance, two more authorized staff and 3 audit
        // rating points.
        world.Balance += 100000m;
        world.AuthorizedStaffCap += 2;
        AuditSystem.AdjustRating(world, 3, "站点编制合并");
        EthicsSystem.OnSiteMergeOversight(world);
        NarrativeMilestoneSystem.TryGrant(world, NarrativeMilestone.RegionalMergeComplete);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.merge.accept.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "编制合并已生效 — 站点继续运营",
            Body = NarrativeCatalog.FormatSiteMergeAcceptedMail(),
            GameMinute = world.GameMinute,
        });
        world.AddEvent("站点合并", "与 Site-19 编制合并完成，站点继续运营。", GameEventSeverity.Info);
        CassieAlertHelper.Broadcast(
            world,
            "REG-MRG-01",
            CassiePriority.Attention,
            "Site merge authorization complete. Operations continue.",
            "reg:mrg:01",
            cooldownMinutes: 7 * GameCalendar.MinutesPerDay);
        return true;
    }

    /// <summary>
    /// Declining sets MergeOfferResolved, so Update sends no further proposal; no reward or penalty
    /// applies.
    /// </summary>
    public static bool TryDecline(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSiteMergeProposal || mail.SiteMergeChoiceTaken)
            return false;

        mail.SiteMergeChoiceTaken = true;
        mail.SiteMergeChoice = SiteMergeChoice.DeclineMerge;

        var rn = world.RegionalNetwork;
        rn.MergeOfferPending = false;
        rn.MergeOfferResolved = true;

        world.AddEvent("站点合并", "已拒绝 Site-19 编制合并提案，维持独立运营。", GameEventSeverity.Info);
        return true;
    }

    public static decimal GetMergeIncomeBonus(GameWorld world) =>
        world.RegionalNetwork.MergeAccepted ? world.RegionalNetwork.MergeIncomeBonus : 0m;
}
