/*
 * Computes the monthly grant from a raw subtotal. That subtotal is a score-driven base pool plus
 * capped bonuses for containment rooms, observation rooms and research output. The raw amount is
 * split into four weekly shares of 18% each and a month-end remainder. The weekly part receives
 * the combined multiplier chain only. The month-end part also takes the budget multiplier, the
 * supply bonus, the penalty and the merge bonus. If four weeks plus month-end exceed the cap, both
 * parts are scaled down together. IncomeBreakdown carries each stage for display, and
 * UpdateProjectedIncome writes the results into the world and refreshes dependent projections.
 */
using FendeZa.Core.Mtf;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 月度收入拨款的权威计算与分解。
///
/// <para>设计说明：</para>
/// <list type="bullet">
///   <item><description>income = base pool (50K+0.7K×operation_score) + 收容 bonus + 观察 bonus + 研究 bonus + 物资 bonus，受审计和审查修正。</description></item>
/// </list>
///
/// <para>关键参数（数学设计）：</para>
/// <list type="bullet">
///   <item><description>Baseline (score=0): 基础池 50K/月</description></item>
///   <item><description>月度总额上限 100 万，超出时周/月发放额按比例缩放。</description></item>
/// </list>
///
/// <para>此类是<b>所有收入展示</b>的唯一数据源。UI 不允许自行重新计算月收入（避免漂移）。</para>
/// </summary>
public readonly record struct IncomeBreakdown(
    decimal BaseGrant,                   // 基础池 (50K+0.7K×score)
    decimal ContainmentBonus,            // 收容房加成（按已收容房间数，总上限）
    decimal ObservationBonus,            // 观察室加成
    decimal ResearchQuotaBonus,          // 研究配额对应的产量加成
    decimal WeeklySubtotal,              // 周度份额 (raw × 0.18，倍率前)
    decimal MonthlySubtotal,             // 月末份额 (raw − 4×周度份额，倍率前)
    decimal SupplyBonus,                 // 物资加成
    decimal Penalty,                      // 月度收入下调
    int AuditRating,                     // 审计档位
    decimal AuditMultiplier,             // 审计倍率
    decimal ReviewMultiplier,            // 审查倍率
    bool UnderReview,                    // 是否处于审查期
    decimal WeeklyGrant,                 // 周发放额
    decimal MonthlyGrant,                // 月度发放额（月末）
    decimal ProjectedMonthlyTotal,       // 月度收入总量
    int OperationScore,                  // 0-100
    bool IncomeCapped,                   // 是否撞上上限
    int EstimatedResearchMonthly)        // 预估研究产出/月
{
    /// <summary>
    /// Shows the pre-multiplier weekly subtotal with the audit label. The review text is a fixed
    /// string appended only while UnderReview.
    /// </summary>
    public string FormatWeeklySummary()
    {
        var summary = $"运营维持 ¥{WeeklySubtotal:N0} × 审计{AuditSystem.GetIncomeMultiplierLabel(AuditRating)}";
        if (UnderReview) summary += " × 审查-8%";
        return summary;
    }

    /// <summary>
    /// The supply and penalty parts appear only when positive, and the cap notice appears only when
    /// scaling happened.
    /// </summary>
    public string FormatSettlementSummary()
    {
        var summary = $"绩效 ¥{MonthlySubtotal:N0} × 审计{AuditSystem.GetIncomeMultiplierLabel(AuditRating)}";
        if (SupplyBonus > 0m) summary += $" + 物资 ¥{SupplyBonus:N0}";
        if (Penalty > 0m) summary += $" − 下调 ¥{Penalty:N0}";
        if (UnderReview) summary += " × 审查-8%";
        if (IncomeCapped) summary += " · 已达月拨款上限";
        return summary;
    }
}

public static class IncomeBreakdownSystem
{
    // ── 共用常量（外部可引用以做文档和测试）───────────────────────────
    public static readonly decimal MonthlyIncomeCap = 1_000_000m;
    public static readonly decimal BasePoolMin = 50_000m;
    public static readonly decimal BasePoolRange = 70_000m;      // (score/100)×70K → 0..70K，最大 120K
    public static readonly decimal WeeklyShareRatio = 0.18m;
    public static readonly decimal ContainmentBonusPerRoom = 1_500m;
    public static readonly decimal ContainmentBonusCap = 25_000m;
    public static readonly decimal ObservationBonusPerRoom = 2_000m;
    public static readonly decimal ObservationBonusCap = 20_000m;
    /// <summary>
    /// Pays 0.8 per research point, so the 15K cap is reached at 18,750 points per month.
    /// </summary>
    public static readonly decimal ResearchBonusPerHundredPoints = 80m;
    public static readonly decimal ResearchBonusCap = 15_000m;
    public static readonly decimal SupplyBonusCap = 5_000m;

    /// <summary>
    /// Returns the raw monthly amount before any multiplier. For example, score 50, 10 contained
    /// rooms, 3 observation rooms and 5,000 research points give 85K + 15K + 6K + 4K = 110K.
    /// </summary>
    public static decimal GetRawMonthlySubtotal(GameWorld world)
    {
        var op = FacilityOperationScore.Evaluate(world);
        var scoreFactor = op.TotalScore / 100m;
        var basePool = BasePoolMin + scoreFactor * BasePoolRange;

        // Every room with a non-empty AssignedScpId counts. The 25K containment cap is reached at
        // 17 rooms, and the 20K observation cap at 10 rooms.
        var contained = world.GetAllRooms().Count(r =>
            !string.IsNullOrEmpty(r.AssignedScpId));
        var observed = ObservationResearchHelper.CountActiveObservationRooms(world);
        var researchOutput = ResearchIncomeEstimator.EstimateMonthlyOutput(world);

        var containmentBonus = Math.Min(contained * ContainmentBonusPerRoom, ContainmentBonusCap);
        var observationBonus = Math.Min(observed * ObservationBonusPerRoom, ObservationBonusCap);
        var researchBonus = Math.Min(researchOutput / 100m * ResearchBonusPerHundredPoints, ResearchBonusCap);

        return basePool + containmentBonus + observationBonus + researchBonus;
    }

    public static IncomeBreakdown GetBreakdown(GameWorld world)
    {
        var op = FacilityOperationScore.Evaluate(world);

        // (1) 基础设施拨款 — 保住周度兼容语义（每周一发）。
        var basePoolMonthly = GetRawMonthlySubtotal(world);
        // Equals supplies × 5, so the 5K cap is reached at 1,000 supplies.
        var supplyBonus = Math.Min(world.Supplies / 20m * 100m, SupplyBonusCap);
        var penalty = world.MonthlyIncomePenalty;

        // The month-end share is raw − 4 × 18% = 28% of raw. A raw 110K gives a weekly 19.8K and a
        // month-end 30.8K.
        var weeklySub = basePoolMonthly * WeeklyShareRatio;
        var monthlySub = basePoolMonthly - weeklySub * 4m;

        // (3) 审计系数：低档提升收入；高档压低并在 UI 高亮风险。
        var basePool = BasePoolMin + (op.TotalScore / 100m) * BasePoolRange;
        var contained = world.GetAllRooms().Count(r =>
            !string.IsNullOrEmpty(r.AssignedScpId));
        var observed = ObservationResearchHelper.CountActiveObservationRooms(world);
        var containmentBonus = Math.Min(contained * ContainmentBonusPerRoom, ContainmentBonusCap);
        var observationBonus = Math.Min(observed * ObservationBonusPerRoom, ObservationBonusCap);
        var researchOutput = ResearchIncomeEstimator.EstimateMonthlyOutput(world);
        var researchBonus = Math.Min(researchOutput / 100m * ResearchBonusPerHundredPoints, ResearchBonusCap);

        var auditMult = AuditSystem.GetIncomeMultiplier(world.SiteAuditRating);

        // (4) 按审查减成
        var reviewMult = AuditSystem.GetReviewIncomeMultiplier(world);
        var underReview = AuditSystem.IsUnderFoundationReview(world);

        // (5) 财政官：常规预算执行降低有效财政倍率；身份/背景不是收入档位
        var budgetMult = (decimal)world.Finance.BudgetPerformanceMultiplier;

        // (6) 世界线 v1：同类方等级联动保持轻量收入修正。
        var peerMult = world.Finance.PeerIncomeMultiplier;

        // (7) 第 32 章：企业重整视作短期审计降级，拨款临时收缩。
        var reorgMult = BankruptcyReorganizationSystem.GetIncomeMultiplier(world);

        // (8) 第 42 章：PD-16 协巡审计按队伍稳定性修正拨款。
        var mtfAuditMult = MtfJointExerciseSystem.GetAuditIncomeMultiplier(world);

        // (9) 第 43 章：姊妹机构拆借受介入容忍修正拨款的帮助。
        var sisterGrantMult = (decimal)FendeZa.Core.MarshallCarter.McdTradeSystem.GetSisterSiteGrantMultiplier(world);

        // (10) combined multiplier with audit/review/peer/reorg/mtf/sister_grant/difficulty；预算倍率仅作用于月末部分
        var combinedMult = auditMult * reviewMult * peerMult * reorgMult * mtfAuditMult * sisterGrantMult * (decimal)DifficultyModifierSystem.GetFinanceIncomeMultiplier(world);
        // Both parts share combinedMult, but only the month-end part adds the budget multiplier
        // and flat adjustments, floored at zero. With multipliers of 1.0 and 0.9, 30.8K month-end,
        // 400 supplies and a 5K penalty, the grant is 27,720 + 2,000 − 5,000 = 24,720.
        var weeklyGrant = weeklySub * combinedMult;
        var monthlyGrant = Math.Max(0m,
            monthlySub * combinedMult * budgetMult + supplyBonus - penalty
            + FendeZa.Core.RegionalNetwork.SiteMergeSystem.GetMergeIncomeBonus(world));

        // (11) 月度上限 100 万
        var rawTotal = weeklyGrant * 4m + monthlyGrant;
        // Scaling both parts by the same factor keeps their ratio. A raw total of 1.25M gives
        // scale 0.8, and the projected total becomes exactly the cap.
        var capped = rawTotal > MonthlyIncomeCap;
        if (capped && rawTotal > 0m)
        {
            // 按比例缩放到 100 万
            var scale = MonthlyIncomeCap / rawTotal;
            weeklyGrant *= scale;
            monthlyGrant *= scale;
        }
        // Recomputed after any scaling, so it never exceeds MonthlyIncomeCap.
        var projectedMonthly = weeklyGrant * 4m + monthlyGrant;

        return new IncomeBreakdown(
            BaseGrant: basePool,
            ContainmentBonus: containmentBonus,
            ObservationBonus: observationBonus,
            ResearchQuotaBonus: researchBonus,
            WeeklySubtotal: weeklySub,
            MonthlySubtotal: monthlySub,
            SupplyBonus: supplyBonus,
            Penalty: penalty,
            AuditRating: world.SiteAuditRating,
            AuditMultiplier: auditMult,
            ReviewMultiplier: reviewMult,
            UnderReview: underReview,
            WeeklyGrant: weeklyGrant,
            MonthlyGrant: monthlyGrant,
            ProjectedMonthlyTotal: projectedMonthly,
            OperationScore: op.TotalScore,
            IncomeCapped: capped,
            EstimatedResearchMonthly: researchOutput);
    }

    /// <summary>
    /// 推进式同步：建造、收容、研究变化后，应主动刷新只读预报而不是等待月末惊喜改变资产。
    /// </summary>
    public static void UpdateProjectedIncome(GameWorld world)
    {
        // The world income fields are written first, then the MTF forecast and expense projection
        // are refreshed; the expense projection receives this same breakdown.
        var breakdown = GetBreakdown(world);
        // WeeklyIncome is one week's grant, MonthlyIncome is the four-weeks-plus-month-end total,
        // and MonthlyGrant is the month-end portion only.
        world.WeeklyIncome = breakdown.WeeklyGrant;
        world.MonthlyIncome = breakdown.ProjectedMonthlyTotal;
        world.MonthlyGrant = breakdown.MonthlyGrant;
        MtfCostForecastSystem.Update(world);
        MonthlyExpenseSystem.UpdateProjectedExpense(world, breakdown);
    }
}
