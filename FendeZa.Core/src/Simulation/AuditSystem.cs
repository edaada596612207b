/*
 * Maps the site audit rating and review state to money and risk modifiers, and is the one path for
 * changing the rating. The income, MTF cost and containment-risk getters each read
 * world.SiteAuditRating in bands of 80 and 50, and MTF cost adds a band at 30. AdjustRating
 * doubles losses while the headquarters audit team is active, clamps the result to 0–100, and logs
 * an event for each real change. StartFoundationReview sets the review end minute that the review
 * income cut checks against.
 */
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public static class AuditSystem
{
    private static readonly decimal BaseMtfCost = 150_000m;
    private static readonly decimal ReviewIncomeMultiplier = 0.92m;

    public static decimal GetIncomeMultiplier(int auditRating) => auditRating switch
    {
        >= 80 => 1.08m,
        >= 50 => 1.00m,
        _ => 0.85m
    };

    public static string GetIncomeMultiplierLabel(int auditRating)
    {
        var mult = GetIncomeMultiplier(auditRating);
        // Truncates the multiplier to a signed percent. For example, 1.08 gives +8, 0.85 gives
        // -15, and 1.00 gives the standard label.
        var pct = (int)((mult - 1m) * 100m);
        return pct > 0 ? $"+{pct}%" : pct < 0 ? $"{pct}%" : "标准";
    }

    public static float GetKpiPenaltyMultiplier(GameWorld world)
    {
        return HeadquartersAuditTeamSystem.IsActive(world) ? 2.0f : 1f;
    }

    /// <summary>
    /// Only losses are scaled. For example, -3 becomes -6 while the team is active, and gains pass
    /// through unchanged.
    /// </summary>
    public static int ScaleNegativeDelta(GameWorld world, int delta)
    {
        if (delta >= 0)
            return delta;
        return (int)Math.Round(delta * GetKpiPenaltyMultiplier(world));
    }

    public static bool IsUnderFoundationReview(GameWorld world)
        => world.AuditReviewUntilMinute > world.GameMinute;

    public static decimal GetReviewIncomeMultiplier(GameWorld world)
        => IsUnderFoundationReview(world) ? ReviewIncomeMultiplier : 1.00m;

    /// <summary>
    /// The rating band and the review cut multiply together. For example, a rating of 85 under
    /// review gives 1.08 × 0.92 = 0.9936.
    /// </summary>
    public static decimal GetEffectiveIncomeMultiplier(GameWorld world)
        => GetIncomeMultiplier(world.SiteAuditRating) * GetReviewIncomeMultiplier(world);

    public static string GetReviewIncomeLabel(GameWorld world)
    {
        if (!IsUnderFoundationReview(world))
            return "";
        // The text is fixed and matches ReviewIncomeMultiplier of 0.92. If that constant changes,
        // this label has to change with it.
        return "-8%";
    }

    public static decimal GetMtfCostMultiplier(int auditRating) => auditRating switch
    {
        >= 80 => 0.95m,
        >= 50 => 1.00m,
        >= 30 => 1.15m,
        _ => 1.30m
    };

    /// <summary>
    /// For example, a rating below 30 gives 150,000 × 1.30 = 195,000.
    /// </summary>
    public static decimal GetMtfDispatchCost(GameWorld world)
        => BaseMtfCost * GetMtfCostMultiplier(world.SiteAuditRating);

    public static float GetContainmentRiskMultiplier(GameWorld world) => world.SiteAuditRating switch
    {
        >= 80 => 0.90f,
        >= 50 => 1.00f,
        _ => 1.12f
    };

    public static void AdjustRating(GameWorld world, int delta, string reason)
    {
        if (delta == 0) return;

        delta = ScaleNegativeDelta(world, delta);

        var old = world.SiteAuditRating;
        // The rating is clamped to 0–100. For example, 95 + 10 gives 100. If clamping leaves the
        // value unchanged, no event is logged.
        var next = Math.Clamp(old + delta, 0, 100);
        if (next == old) return;

        world.SiteAuditRating = next;
        world.AddEvent("审计变动", $"{reason}（{old} → {next}）", GameEventSeverity.Warning);
    }

    public static void StartFoundationReview(GameWorld world, int days)
    {
        // Days are converted to minutes at 1440 per day. The end minute is overwritten rather than
        // extended, so a new review replaces any remaining time on the current one.
        world.AuditReviewUntilMinute = world.GameMinute + days * 60L * 24L;
        HeadquartersAuditTeamSystem.OnFoundationReviewStarted(world);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.audit.review.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 审查期间拨款制裁通知",
            Body = NarrativeCatalog.FormatFoundationReviewSanctionMail(days),
            GameMinute = world.GameMinute
        });
        world.AddEvent("基金会审查", $"审查期间拨款临时下调 8%，持续 {days} 天。", GameEventSeverity.Warning);
    }
}
