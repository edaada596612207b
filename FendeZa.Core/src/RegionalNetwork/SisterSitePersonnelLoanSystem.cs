/*
 * Manages loans of one sister-site expert at a time, with the state kept in RegionalNetwork's loan
 * fields. A loan starts either from a player request that passes CanRequestLoan, or when the
 * player accepts a mailed offer created by TryOfferAfterPeerRating. ActivateLoan charges the fee
 * and sets the expiry day. The daily CheckExpiry ends the loan and starts a 30-day cooldown;
 * declining an offer starts the same cooldown. While a loan is active, the multiplier and bonus
 * getters expose its effect to other systems.
 */
using System;
using System.Linq;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RegionalNetwork;

/// <summary>姐妹站点专家借调。</summary>
public static class SisterSitePersonnelLoanSystem
{
    private static readonly string[] LoanSites = { "Site-17", "Site-19" };

    /// <summary>
    /// Expiry is checked first, so a loan ending today frees the slot before an offer is considered
    /// the same day.
    /// </summary>
    public static void Update(GameWorld world, Random rng)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (world.GameMinute % GameCalendar.MinutesPerDay != 0L)
        {
            return;
        }

        CheckExpiry(world);

        // An offer is tried only when a peer rating was recorded today on a day where GameDay % 30
        // == 1, such as day 31 or 61. If OnPeerRatingCompleted also runs that day, the pending
        // flag blocks a second offer once one has gone out; otherwise it gets its own roll.
        if (world.Finance.LastPeerRatingDay == world.GameDay && world.GameDay % 30 == 1)
        {
            TryOfferAfterPeerRating(world, rng);
        }
    }

    public static void OnPeerRatingCompleted(GameWorld world, Random rng) =>
        TryOfferAfterPeerRating(world, rng);

    /// <summary>
    /// Requires an audit rating of at least 60 and no active or pending loan. The cooldown must
    /// also be negative (never set) or reached; the cooldown day itself already allows a request.
    /// </summary>
    public static bool CanRequestLoan(GameWorld world)
    {
        if (world.SiteAuditRating < 60)
        {
            return false;
        }

        var rn = world.RegionalNetwork;
        if (rn.LoanActive || rn.LoanOfferPending)
        {
            return false;
        }

        return rn.LoanCooldownUntilDay < 0 || world.GameDay >= rn.LoanCooldownUntilDay;
    }

    public static bool TryRequestLoan(GameWorld world, SisterSiteLoanExpertKind kind)
    {
        if (!CanRequestLoan(world))
        {
            return false;
        }

        var cost = GetLoanCost(kind);
        if (world.Balance < cost)
        {
            return false;
        }

        // The source site alternates by day parity: even days give Site-17, odd days Site-19.
        return ActivateLoan(world, kind, cost, LoanSites[world.GameDay % LoanSites.Length]);
    }

    /// <summary>
    /// Only the mail's flags and the fee are checked. CanRequestLoan's audit and cooldown rules are
    /// not applied to offers. If the balance is short, it returns false and leaves both the mail
    /// and the pending offer open for a later attempt.
    /// </summary>
    public static bool TryAcceptOffer(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSisterSiteLoanProposal || mail.SisterSiteLoanChoiceTaken)
        {
            return false;
        }

        var kind = mail.SisterSiteLoanOfferKind;
        if (kind == SisterSiteLoanExpertKind.None)
        {
            return false;
        }

        var cost = GetLoanCost(kind);
        if (world.Balance < cost)
        {
            return false;
        }

        mail.SisterSiteLoanChoiceTaken = true;
        mail.SisterSiteLoanChoice = SisterSiteLoanChoice.Accept;
        world.RegionalNetwork.LoanOfferPending = false;
        return ActivateLoan(world, kind, cost, mail.SisterSiteLoanSourceSite ?? LoanSites[0]);
    }

    public static bool TryDeclineOffer(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSisterSiteLoanProposal || mail.SisterSiteLoanChoiceTaken)
        {
            return false;
        }

        // A decline sets a 30-day cooldown from today, which blocks both player requests and new
        // offers.
        mail.SisterSiteLoanChoiceTaken = true;
        mail.SisterSiteLoanChoice = SisterSiteLoanChoice.Decline;
        world.RegionalNetwork.LoanOfferPending = false;
        world.RegionalNetwork.LoanCooldownUntilDay = world.GameDay + 30;
        return true;
    }

    /// <summary>
    /// Each getter returns its bonus only while a loan is active with the matching expert and the
    /// neutral value otherwise. SeniorEngineer affects two getters: construction speed ×1.25 and
    /// device aging ×0.7.
    /// </summary>
    public static float GetMemeticResearchMultiplier(GameWorld world) =>
        world.RegionalNetwork.LoanActive
        && world.RegionalNetwork.ActiveLoanKind == SisterSiteLoanExpertKind.MemeticAdvisor
            ? 1.2f
            : 1f;

    public static float GetConstructionSpeedMultiplier(GameWorld world) =>
        world.RegionalNetwork.LoanActive
        && world.RegionalNetwork.ActiveLoanKind == SisterSiteLoanExpertKind.SeniorEngineer
            ? 1.25f
            : 1f;

    public static float GetDeviceAgingMultiplier(GameWorld world) =>
        world.RegionalNetwork.LoanActive
        && world.RegionalNetwork.ActiveLoanKind == SisterSiteLoanExpertKind.SeniorEngineer
            ? 0.7f
            : 1f;

    public static float GetMtfCaptureBonus(GameWorld world) =>
        world.RegionalNetwork.LoanActive
        && world.RegionalNetwork.ActiveLoanKind == SisterSiteLoanExpertKind.MtfLiaison
            ? 0.08f
            : 0f;

    public static float GetMtfCoordinatedCostMultiplier(GameWorld world) =>
        world.RegionalNetwork.LoanActive
        && world.RegionalNetwork.ActiveLoanKind == SisterSiteLoanExpertKind.MtfLiaison
            ? 0.9f
            : 1f;

    /// <summary>
    /// A pending offer takes precedence over the other states. With no loan and no possible
    /// request, the label is empty.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        var rn = world.RegionalNetwork;
        if (rn.LoanOfferPending)
        {
            return "借调邀约 · " + GetExpertLabel(rn.LoanOfferKind);
        }

        if (!rn.LoanActive)
        {
            return CanRequestLoan(world) ? "可申请姐妹站借调" : "";
        }

        // For example, a loan expiring on day 50 shows 3 remaining days on day 47, and 0 once
        // overdue.
        var days = Math.Max(0, rn.LoanExpiresDay - world.GameDay);
        return $"借调 {GetExpertLabel(rn.ActiveLoanKind)} · 剩余 {days} 日";
    }

    /// <summary>
    /// Charges the fee directly to Balance and always returns true, so callers must check the
    /// balance first. For example, a MtfLiaison signed on day 40 expires on day 50, and CheckExpiry
    /// ends it on the first daily tick with GameDay &gt;= 50.
    /// </summary>
    private static bool ActivateLoan(GameWorld world, SisterSiteLoanExpertKind kind, decimal cost, string sourceSite)
    {
        world.Balance -= cost;
        var rn = world.RegionalNetwork;
        var days = GetLoanDays(kind);
        rn.LoanActive = true;
        rn.ActiveLoanKind = kind;
        rn.LoanSignedDay = world.GameDay;
        rn.LoanExpiresDay = world.GameDay + days;
        rn.LoanSourceSite = sourceSite;
        rn.LoanOfferPending = false;
        rn.LoanOfferKind = SisterSiteLoanExpertKind.None;

        world.AddEvent("人员借调", $"{sourceSite} {GetExpertLabel(kind)} 已驻站 {days} 日。");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.loan.active.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"姐妹站点专家借调 — {GetExpertLabel(kind)}",
            Body = NarrativeCatalog.FormatSisterSiteLoanActiveMail(sourceSite, kind, days),
            GameMinute = world.GameMinute
        });

        Cassie.CassieAlertHelper.Broadcast(world, "REG-LON-01", Cassie.CassiePriority.Attention,
            "Sister site expert loan activated.",
            "reg:lon:01", 10080, 5f);
        return true;
    }

    private static void TryOfferAfterPeerRating(GameWorld world, Random rng)
    {
        var rn = world.RegionalNetwork;
        if (rn.LoanOfferPending || rn.LoanActive)
        {
            return;
        }

        if (world.Finance.PeerRankPercentile < 50)
        {
            return;
        }

        if (rn.LoanCooldownUntilDay >= 0 && world.GameDay < rn.LoanCooldownUntilDay)
        {
            return;
        }

        // There is a 15% chance per call; expert kind and source site are then each picked
        // uniformly.
        if (rng.NextDouble() >= 0.15f)
        {
            return;
        }

        var kinds = new[]
        {
            SisterSiteLoanExpertKind.MemeticAdvisor,
            SisterSiteLoanExpertKind.SeniorEngineer,
            SisterSiteLoanExpertKind.MtfLiaison
        };
        var kind = kinds[rng.Next(kinds.Length)];
        var src = LoanSites[rng.Next(LoanSites.Length)];

        rn.LoanOfferPending = true;
        rn.LoanOfferKind = kind;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.loan.offer.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"姐妹站点专家借调邀约 — {GetExpertLabel(kind)}",
            Body = NarrativeCatalog.FormatSisterSiteLoanOfferMail(src, kind),
            GameMinute = world.GameMinute,
            IsSisterSiteLoanProposal = true,
            SisterSiteLoanOfferKind = kind,
            SisterSiteLoanSourceSite = src
        });
    }

    /// <summary>
    /// Only the active flag and kind are cleared. LoanSourceSite and LoanSignedDay keep their last
    /// values.
    /// </summary>
    private static void CheckExpiry(GameWorld world)
    {
        var rn = world.RegionalNetwork;
        if (!rn.LoanActive || world.GameDay < rn.LoanExpiresDay)
        {
            return;
        }

        rn.LoanActive = false;
        rn.ActiveLoanKind = SisterSiteLoanExpertKind.None;
        rn.LoanCooldownUntilDay = world.GameDay + 30;
        world.AddEvent("人员借调", "姐妹站点专家借调期满，已离站。");
    }

    /// <summary>
    /// The one-off fee charged at activation; None costs 0.
    /// </summary>
    public static decimal GetLoanCost(SisterSiteLoanExpertKind kind) => kind switch
    {
        SisterSiteLoanExpertKind.MemeticAdvisor => 28000m,
        SisterSiteLoanExpertKind.SeniorEngineer => 22000m,
        SisterSiteLoanExpertKind.MtfLiaison => 35000m,
        _ => 0m
    };

    /// <summary>
    /// Loan length in game days, added to the signing day to give LoanExpiresDay.
    /// </summary>
    private static int GetLoanDays(SisterSiteLoanExpertKind kind) => kind switch
    {
        SisterSiteLoanExpertKind.MemeticAdvisor => 14,
        SisterSiteLoanExpertKind.SeniorEngineer => 14,
        SisterSiteLoanExpertKind.MtfLiaison => 10,
        _ => 0
    };

    public static string GetExpertLabel(SisterSiteLoanExpertKind kind) => kind switch
    {
        SisterSiteLoanExpertKind.MemeticAdvisor => "模因顾问",
        SisterSiteLoanExpertKind.SeniorEngineer => "高级工程师",
        SisterSiteLoanExpertKind.MtfLiaison => "MTF 联络官",
        _ => "—"
    };
}
