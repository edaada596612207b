/*
 * Tracks payouts for deaths of non-D-class staff under the pooled and self-insured policies. Under
 * the pooled policy a death only lowers the audit rating, and a monthly premium is computed from
 * payroll. Under self-insurance each death adds a fixed amount to a pending total, which the
 * player must pay from the balance in one batch. Update acts only for self-insurance with unpaid
 * claims; it applies an audit penalty and a casualty report when the backlog grows too large or
 * too old. ClaimsBacklogSinceDay uses -1 for no open backlog: the first claim starts it, each
 * penalty pushes it forward and payment resets it.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class InsuranceClaimsSystem
{
    private const int PolicyChangeCooldownDays = 30;
    private const int BacklogAuditDays = 60;
    private static readonly decimal BacklogThreshold = 200_000m;
    private static readonly decimal PremiumSalaryRatio = 0.03m;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        if (world.Finance.InsurancePolicy != InsurancePolicy.SelfInsured)
            return;

        if (world.Finance.PendingClaimsTotal <= 0m)
            return;

        // Sets a start day for a backlog that has none recorded, so the age count below has a
        // base.
        if (world.Finance.ClaimsBacklogSinceDay < 0)
            world.Finance.ClaimsBacklogSinceDay = world.GameDay;

        int backlogDays = world.GameDay - world.Finance.ClaimsBacklogSinceDay;
        // Fires when pending claims exceed 200,000 or have waited 60 days or more, but not while
        // the clock is moved ahead.
        if (backlogDays >= 0
            && (world.Finance.PendingClaimsTotal > BacklogThreshold || backlogDays >= BacklogAuditDays))
        {
            AuditSystem.AdjustRating(world, -5, "理赔积压未结");
            EthicsSystem.OpenCasualtyReport(world, "多名编内人员");
            // Moves the start 60 days ahead so backlogDays stays negative until then. A penalty on
            // day 100 sets it to 160, so the next can fire on day 160 if the total still exceeds
            // 200,000, or otherwise on day 220 after 60 more days.
            world.Finance.ClaimsBacklogSinceDay = world.GameDay + BacklogAuditDays;
        }
    }

    public static void OnStaffDeath(GameWorld world, StaffMember person)
    {
        // A D-class death creates no claim and no rating change under either policy.
        if (person.Type == PersonnelType.DClass)
            return;

        decimal claim = GetClaimAmount(person.Type);
        // A blocked claim is handed with its amount to the injury-determination system and is not
        // booked here. AddDeferredClaim applies the same policy branch to a deferred amount.
        if (WorkInjuryDeterminationSystem.IsClaimBlocked(person.Id))
        {
            WorkInjuryDeterminationSystem.RegisterDeferredClaim(person, claim);
            return;
        }

        if (world.Finance.InsurancePolicy == InsurancePolicy.FoundationPooled)
        {
            // Under the pooled policy the cost appears only as a 2-point rating drop, never as a
            // pending amount.
            AuditSystem.AdjustRating(world, -2, person.Name + " 阵亡理赔");
            return;
        }

        world.Finance.PendingClaimsTotal += claim;
        // Only the first claim of a backlog sets the start day, so age is counted from the oldest
        // unpaid claim.
        if (world.Finance.ClaimsBacklogSinceDay < 0)
            world.Finance.ClaimsBacklogSinceDay = world.GameDay;
    }

    public static decimal ComputeMonthlyPremium(GameWorld world)
    {
        if (world.Finance.InsurancePolicy != InsurancePolicy.FoundationPooled)
            return 0m;

        int regulars = world.Personnel.Count(p => p.Type != PersonnelType.DClass);
        if (regulars <= 0)
            return 0m;

        // Without a projected salary, payroll falls back to 8,000 per regular; the premium is 3
        // percent with a 2,000 floor. For example, 5 regulars give 40,000 × 0.03 = 1,200, raised
        // to 2,000, while a projected 150,000 gives 4,500.
        decimal payroll = world.ProjectedSalaryExpense > 0m
            ? world.ProjectedSalaryExpense
            : regulars * 8000m;
        return Math.Max(2000m, payroll * PremiumSalaryRatio);
    }

    public static bool CanSwitchPolicy(GameWorld world)
    {
        // A change day of -1 means the policy has never been switched, so the 30-day cooldown does
        // not apply.
        return world.GameDay - world.Finance.LastInsurancePolicyChangeDay >= PolicyChangeCooldownDays
            || world.Finance.LastInsurancePolicyChangeDay < 0;
    }

    public static bool TrySwitchPolicy(GameWorld world)
    {
        if (!CanSwitchPolicy(world))
            return false;

        // Pooled becomes self-insured, and any other value becomes pooled. Recording the change
        // day restarts the cooldown.
        world.Finance.InsurancePolicy = world.Finance.InsurancePolicy == InsurancePolicy.FoundationPooled
            ? InsurancePolicy.SelfInsured
            : InsurancePolicy.FoundationPooled;
        world.Finance.LastInsurancePolicyChangeDay = world.GameDay;
        world.AddEvent(
            "保险策略变更",
            "站点保险策略已切换为" + GetPolicyLabel(world.Finance.InsurancePolicy) + "。");
        return true;
    }

    public static bool CanSubmitClaims(GameWorld world)
    {
        // There is no partial payment: the balance must cover the whole pending total.
        return world.Finance.InsurancePolicy == InsurancePolicy.SelfInsured
            && world.Finance.PendingClaimsTotal > 0m
            && world.Balance >= world.Finance.PendingClaimsTotal;
    }

    public static bool TrySubmitClaims(GameWorld world)
    {
        if (!CanSubmitClaims(world))
            return false;

        decimal total = world.Finance.PendingClaimsTotal;
        world.Balance -= total;
        world.Finance.PendingClaimsTotal = 0m;
        // Returns to -1 so the next claim starts a fresh backlog clock.
        world.Finance.ClaimsBacklogSinceDay = -1;
        world.AddEvent(
            "理赔批次提交",
            $"已向基金会提交理赔批次，支付 ¥{total:N0}。");
        return true;
    }

    public static void AddDeferredClaim(GameWorld world, decimal claim)
    {
        if (world.Finance.InsurancePolicy == InsurancePolicy.FoundationPooled)
        {
            AuditSystem.AdjustRating(world, -2, "工伤理赔确认");
            return;
        }

        world.Finance.PendingClaimsTotal += claim;
        if (world.Finance.ClaimsBacklogSinceDay < 0)
            world.Finance.ClaimsBacklogSinceDay = world.GameDay;
    }

    public static string GetPolicyLabel(InsurancePolicy policy) =>
        policy == InsurancePolicy.FoundationPooled ? "基金会统保" : "自留风险";

    public static string GetStatusLabel(GameWorld world)
    {
        string policy = GetPolicyLabel(world.Finance.InsurancePolicy);
        // Pending claims take precedence. The premium is shown only under the pooled policy, and
        // only once a premium has been recorded.
        if (world.Finance.PendingClaimsTotal > 0m)
            return $"{policy} · 待赔 ¥{world.Finance.PendingClaimsTotal:N0}";
        if (world.Finance.LastInsurancePremium > 0m && world.Finance.InsurancePolicy == InsurancePolicy.FoundationPooled)
            return $"{policy} · 月保费 ¥{world.Finance.LastInsurancePremium:N0}";
        return policy;
    }

    /// <summary>
    /// Payout per staff type. Any type not listed pays 50,000; D-class never reaches here from
    /// OnStaffDeath.
    /// </summary>
    private static decimal GetClaimAmount(PersonnelType type) =>
        type switch
        {
            PersonnelType.Security => 80_000m,
            PersonnelType.Scientist => 60_000m,
            PersonnelType.Engineer => 70_000m,
            PersonnelType.Medic => 65_000m,
            _ => 50_000m,
        };
}
