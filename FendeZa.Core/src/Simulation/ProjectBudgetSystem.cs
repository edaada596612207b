/*
 * Tracks monthly research, construction and MTF spending against caps derived from the raw monthly
 * income subtotal, and turns overspend into penalties. EnsureMonthCaps computes the caps lazily,
 * and every recording path ends in RecordSpend. Research spending is also split into a warhead
 * subpool and a conventional subpool. ApplyMonthlyOverspendPenalty reads the month's counters and
 * ResetMonthCounters zeroes them, so the penalty must run before the reset.
 */
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public static class ProjectBudgetSystem
{
    /// <summary>
    /// 月度预算上限挂钩「设施运营分」概览（小计），与净收入正交：小计高才能把研究/建造/MTF 往上抬。
    /// </summary>
    public static void RefreshMonthCaps(GameWorld world)
    {
        // Each cap is the subtotal times its ratio, but never below a floor. For example, a
        // subtotal of 100000 gives research 12000, construction 32000 and MTF 15000. A subtotal of
        // 50000 gives research 8000, because 6000 is under the floor. The subpools split the final
        // research cap 35/65, so a cap of 12000 gives 4200 and 7800.
        decimal subtotal = IncomeBreakdownSystem.GetRawMonthlySubtotal(world);
        world.Finance.MonthResearchCap = Math.Max(ResearchCapMin, subtotal * ResearchCapRatio);
        world.Finance.MonthConstructionCap = Math.Max(ConstructionCapMin, subtotal * ConstructionCapRatio);
        world.Finance.MonthMtfCap = Math.Max(MtfCapMin, subtotal * MtfCapRatio);
        world.Finance.MonthWarheadResearchCap = world.Finance.MonthResearchCap * WarheadPoolRatio;
        world.Finance.MonthConventionalResearchCap = world.Finance.MonthResearchCap * ConventionalPoolRatio;
    }

    public static void EnsureMonthCaps(GameWorld world)
    {
        // A non-positive research cap means the caps have not been computed yet. The 8000 floor
        // guarantees that one refresh is enough.
        if (world.Finance.MonthResearchCap <= 0)
            RefreshMonthCaps(world);
    }

    public static void RecordSpend(GameWorld world, ProjectBudgetCategory category, decimal amount)
    {
        // Only zero is skipped, so a negative amount lowers the month's spend. Categories other
        // than the three handled below are ignored.
        if (amount == 0)
            return;
        EnsureMonthCaps(world);
        switch (category)
        {
            case ProjectBudgetCategory.Research:
                world.Finance.MonthResearchSpent += amount;
                break;
            case ProjectBudgetCategory.Construction:
                world.Finance.MonthConstructionSpent += amount;
                break;
            case ProjectBudgetCategory.Mtf:
                world.Finance.MonthMtfSpent += amount;
                break;
        }
    }

    /// <summary>研究支出（含池内），月底计算超支惩罚。</summary>
    public static void RecordResearchSubpoolSpend(GameWorld world, bool warhead, decimal amount)
    {
        if (amount == 0)
            return;
        EnsureMonthCaps(world);
        if (warhead)
            world.Finance.MonthWarheadResearchSpent += amount;
        else
            world.Finance.MonthConventionalResearchSpent += amount;
        // The same amount also goes into the overall research total, so it counts against both the
        // subpool cap and the research cap.
        RecordSpend(world, ProjectBudgetCategory.Research, amount);
    }

    public static decimal DeductSpend(GameWorld world, ProjectBudgetCategory category, decimal amount)
    {
        if (amount <= 0)
            return 0;

        // Returns the part that an O5 grant does not cover, but records the full amount against
        // the cap. For example, 1000 with 400 covered returns 600 and adds 1000 to the category's
        // spend.
        decimal grantCovered = Simulation.O5SpecialGrantSystem.TryConsumeGrant(world, category, amount);
        // 无论是否有特供，都记录对应分类的支出
        RecordSpend(world, category, amount);
        return amount - grantCovered;
    }

    public static void AccrueResearchSpend(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        // Each active project costs 35 per game day, pro-rated by elapsed minutes. Each active
        // observation room counts as one more conventional project.
        int activeWarhead = 0;
        int activeOther = 0;
        foreach (string techId in world.ActiveResearchProgress.Keys)
        {
            if (IsWarheadResearchProject(world, techId))
                activeWarhead++;
            else
                activeOther++;
        }
        int observationRooms = ObservationResearchHelper.CountActiveObservationRooms(world);
        activeOther += observationRooms;
        if (activeWarhead <= 0 && activeOther <= 0)
            return;

        // For example, 720 minutes with 2 warhead projects, 3 other projects and 1 observation
        // room gives a ratio of 0.5, a warhead cost of 35 and a conventional cost of 70.
        decimal ratio = (decimal)deltaMinutes / MinutesPerGameDay;
        decimal warheadCost = ratio * activeWarhead * ResearchDailyPerProject;
        decimal otherCost = ratio * activeOther * ResearchDailyPerProject;
        if (warheadCost > 0)
        {
            // The share covered by the grant is not used here. The full cost is still recorded in
            // the subpool and in the research total.
            O5SpecialGrantSystem.TryConsumeGrant(world, ProjectBudgetCategory.Research, warheadCost);
            RecordResearchSubpoolSpend(world, true, warheadCost);
        }
        if (otherCost > 0)
        {
            O5SpecialGrantSystem.TryConsumeGrant(world, ProjectBudgetCategory.Research, otherCost);
            RecordResearchSubpoolSpend(world, false, otherCost);
        }
    }

    public static bool IsWarheadResearchProject(GameWorld world, string techId)
    {
        // Fixed ids and prefixes are matched first, with ordinal comparison. Otherwise a tech
        // counts as warhead only if it is registered with the warhead category string, so unknown
        // ids go to the conventional pool.
        if (techId == "tech.power.nuclear"
            || techId.StartsWith("tech.warhead.", StringComparison.Ordinal)
            || techId.StartsWith("tech.o5.", StringComparison.Ordinal))
            return true;
        TechDefinition? tech = world.TechRegistry.Get(techId);
        return tech != null && string.Equals(tech.Category, "核弹", StringComparison.Ordinal);
    }

    public static decimal GetEffectiveWarheadCap(GameWorld world)
    {
        EnsureMonthCaps(world);
        // When the other subpool is overspent, this effective cap drops to 85%, for example from
        // 4200 to 3570. The stored cap does not change, and IsSubpoolOverBudget compares against
        // the stored cap.
        decimal cap = world.Finance.MonthWarheadResearchCap;
        if (IsSubpoolOverBudget(world, warhead: false))
            cap *= CrossPoolPenaltyMultiplier;
        return cap;
    }

    public static decimal GetEffectiveConventionalCap(GameWorld world)
    {
        EnsureMonthCaps(world);
        decimal cap = world.Finance.MonthConventionalResearchCap;
        if (IsSubpoolOverBudget(world, warhead: true))
            cap *= CrossPoolPenaltyMultiplier;
        return cap;
    }

    public static bool IsSubpoolOverBudget(GameWorld world, bool warhead)
    {
        EnsureMonthCaps(world);
        if (warhead)
            return world.Finance.MonthWarheadResearchSpent > world.Finance.MonthWarheadResearchCap;
        return world.Finance.MonthConventionalResearchSpent > world.Finance.MonthConventionalResearchCap;
    }

    public static void ApplyMonthlyOverspendPenalty(GameWorld world)
    {
        EnsureMonthCaps(world);
        FinanceState f = world.Finance;

        // Returns the fraction of spend above the cap, or zero when spend is within the cap or the
        // cap is non-positive. For example, 15000 against a cap of 12000 gives 0.25.
        static decimal OvershootRatio(decimal spent, decimal cap)
        {
            if (cap <= 0)
                return 0;
            return Math.Max(0, spent - cap) / cap;
        }

        decimal researchOvershoot = OvershootRatio(f.MonthResearchSpent, f.MonthResearchCap);
        decimal constructionOvershoot = OvershootRatio(f.MonthConstructionSpent, f.MonthConstructionCap);
        decimal mtfOvershoot = OvershootRatio(f.MonthMtfSpent, f.MonthMtfCap);
        decimal warheadOvershoot = OvershootRatio(f.MonthWarheadResearchSpent, f.MonthWarheadResearchCap);
        decimal conventionalOvershoot = OvershootRatio(f.MonthConventionalResearchSpent, f.MonthConventionalResearchCap);
        decimal combinedOvershoot = researchOvershoot + constructionOvershoot + mtfOvershoot;

        // The summed overshoot of the three main categories is multiplied by 0.35, with the loss
        // capped at 0.20. If both subpools are over, a further 0.05 is taken, and the result is
        // floored at 0.75. For example, a combined overshoot of 0.25 gives 0.9125, or 0.8625 when
        // both subpools are over.
        f.BudgetPerformanceMultiplier = 1f - (float)Math.Min(0.20m, combinedOvershoot * 0.35m);
        if (warheadOvershoot > 0 && conventionalOvershoot > 0)
            f.BudgetPerformanceMultiplier -= 0.05f;
        f.BudgetPerformanceMultiplier = Math.Max(0.75f, f.BudgetPerformanceMultiplier);

        // The flat penalty is 12% of each main category's overspend, summed and capped at 40000.
        // For example, 3000 over in research alone adds 360 to the month's income penalty.
        decimal flat = Math.Min(
            MaxFlatPenalty,
            Math.Max(0, f.MonthResearchSpent - f.MonthResearchCap) * 0.12m
            + Math.Max(0, f.MonthConstructionSpent - f.MonthConstructionCap) * 0.12m
            + Math.Max(0, f.MonthMtfSpent - f.MonthMtfCap) * 0.12m);
        f.LastBudgetOverspendPenalty = flat;
        world.MonthlyIncomePenalty += flat;

        // The warning needs warhead spend more than 5% above its stored cap. It is sent at most
        // once per game day.
        if (warheadOvershoot > 0.05m && world.Finance.LastWarheadBudgetWarningDay != world.GameDay)
        {
            world.Finance.LastWarheadBudgetWarningDay = world.GameDay;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.warhead.budget.{world.GameDay}",
                Sender = "O5 议会",
                Subject = "战争科技预算超支警告",
                Body = "本月核弹链研究支出已大幅超出战争科技分池（35%），常规 SCP 研究分池有效上限已被削减。",
                GameMinute = world.GameMinute
            });
        }
    }

    public static void ResetMonthCounters(GameWorld world)
    {
        // Also clears the leak-fine total that PublicLeakFineSystem accumulates, then recomputes
        // the caps from the current subtotal.
        world.Finance.MonthResearchSpent = 0;
        world.Finance.MonthWarheadResearchSpent = 0;
        world.Finance.MonthConventionalResearchSpent = 0;
        world.Finance.MonthConstructionSpent = 0;
        world.Finance.MonthMtfSpent = 0;
        world.Finance.BudgetPerformanceMultiplier = 1f;
        world.Finance.LastLeakFineTotal = 0;
        RefreshMonthCaps(world);
    }

    public static string GetStatusLabel(GameWorld world, ProjectBudgetCategory category)
    {
        EnsureMonthCaps(world);
        var (spent, cap) = category switch
        {
            ProjectBudgetCategory.Research => (world.Finance.MonthResearchSpent, world.Finance.MonthResearchCap),
            ProjectBudgetCategory.Construction => (world.Finance.MonthConstructionSpent, world.Finance.MonthConstructionCap),
            _ => (world.Finance.MonthMtfSpent, world.Finance.MonthMtfCap)
        };
        string name = category switch
        {
            ProjectBudgetCategory.Research => "科研",
            ProjectBudgetCategory.Construction => "建造",
            _ => "MTF"
        };
        // The percentage is truncated and not capped at 100. For example, 6000 of 8000 shows 75,
        // and a non-positive cap shows 0.
        int pct = cap > 0 ? (int)(spent / cap * 100) : 0;
        return $"{name} ¥{spent:N0} / ¥{cap:N0}（{pct}%）";
    }

    public static string GetWarheadSubpoolLabel(GameWorld world)
    {
        EnsureMonthCaps(world);
        decimal spent = world.Finance.MonthWarheadResearchSpent;
        // This uses the effective cap, so the shown percentage rises when the conventional subpool
        // goes over budget.
        decimal cap = GetEffectiveWarheadCap(world);
        int pct = cap > 0 ? (int)(spent / cap * 100) : 0;
        return $"战争科技 ¥{spent:N0} / ¥{cap:N0}（{pct}%）";
    }

    public static string GetConventionalSubpoolLabel(GameWorld world)
    {
        EnsureMonthCaps(world);
        decimal spent = world.Finance.MonthConventionalResearchSpent;
        decimal cap = GetEffectiveConventionalCap(world);
        int pct = cap > 0 ? (int)(spent / cap * 100) : 0;
        return $"常规 SCP/设施 ¥{spent:N0} / ¥{cap:N0}（{pct}%）";
    }

    public static bool IsOverBudget(GameWorld world, ProjectBudgetCategory category)
    {
        EnsureMonthCaps(world);
        // Over budget means strictly above the stored cap. Any category other than research or
        // construction reads the MTF counters.
        return category switch
        {
            ProjectBudgetCategory.Research => world.Finance.MonthResearchSpent > world.Finance.MonthResearchCap,
            ProjectBudgetCategory.Construction => world.Finance.MonthConstructionSpent > world.Finance.MonthConstructionCap,
            _ => world.Finance.MonthMtfSpent > world.Finance.MonthMtfCap
        };
    }

    private const int MinutesPerGameDay = 1440;
    private static readonly decimal ResearchCapRatio = 0.12m;
    private static readonly decimal ConstructionCapRatio = 0.32m;
    private static readonly decimal MtfCapRatio = 0.15m;
    private static readonly decimal ResearchCapMin = 8000m;
    private static readonly decimal ConstructionCapMin = 18000m;
    private static readonly decimal MtfCapMin = 6000m;
    private static readonly decimal ResearchDailyPerProject = 35m;
    private static readonly decimal ObservationDailyPerRoom = 20m;
    private static readonly decimal MaxFlatPenalty = 40000m;
    private static readonly decimal WarheadPoolRatio = 0.35m;
    private static readonly decimal ConventionalPoolRatio = 0.65m;
    private static readonly decimal CrossPoolPenaltyMultiplier = 0.85m;
}
