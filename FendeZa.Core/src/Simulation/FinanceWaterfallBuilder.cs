
/*
 * Turns finance figures into an ordered list of waterfall steps for a bar-style breakdown. There
 * are three public entry points, each gathering the same set of inputs from a different source: a
 * live projection from the income and expense systems, the world's last-settlement fields, or a
 * stored settlement record. All three pass these inputs to one private builder. That builder
 * starts at zero, adds each positive income item, then subtracts the penalty and each positive
 * expense category, recording the running total after every step. The closing step uses the
 * caller's net figure instead of the running total.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// 月度财务瀑布构建器 — 仅从现有财务字段提取步骤，不引入新数据模型。
/// </summary>
public static class FinanceWaterfallBuilder
{
    /// <summary>
    /// 基于当前收入预测和月度费用分解构建瀑布步骤。
    /// </summary>
    public static WaterfallStep[] BuildFromLive(GameWorld world)
    {
        // The income breakdown is also handed to the expense computation below, so both sides of
        // the projection come from the same world state.
        var inc = IncomeBreakdownSystem.GetBreakdown(world);
        var exp = MonthlyExpenseSystem.ComputeBreakdown(world, inc);
        // A month is treated as four weekly grants; for example, a weekly grant of 250 gives 1000
        // here.
        var weeklyTotal = inc.WeeklyGrant * 4m;
        var net = weeklyTotal + inc.MonthlyGrant - exp.Total;
        // The label prefix marks these steps as a projection; supply bonus and penalty are passed
        // through only as display steps.
        return BuildSteps(weeklyTotal, inc.MonthlyGrant, inc.SupplyBonus, inc.Penalty, exp, net, "本月预测");
    }

    /// <summary>
    /// 基于上次月度结算记录构建瀑布步骤。
    /// </summary>
    public static WaterfallStep[] BuildFromLastSettlement(GameWorld world)
    {
        // With no recorded expenses and a zero net gain there is nothing to chart, so an empty
        // array is returned rather than null and callers can iterate it directly.
        if (world.MonthlyExpenses <= 0m && world.LastMonthlyNetGain == 0m)
        {
            return Array.Empty<WaterfallStep>();
        }

        // The income side is read from the current breakdown, because the settlement fields used
        // below only store expense categories and the net gain.
        var inc = IncomeBreakdownSystem.GetBreakdown(world);
        var weeklyTotal = inc.WeeklyGrant * 4m;

        var maintenance = world.LastMaintenanceExpense;
        var salary      = world.LastSalaryExpense;
        var power       = world.LastPowerExpense;
        var risk        = world.Finance.LastRiskSurcharge;
        // The remainder is whatever part of the total is not covered by the four named categories.
        // For example, with a total of 1000 and parts 300, 400, 200 and 150, the result is -50,
        // which is clamped to 0 below.
        var other       = world.MonthlyExpenses - maintenance - salary - power - risk;
        if (other < 0m)
        {
            other = 0m;
        }

        // The remainder goes into the sixth constructor slot, which BuildFromRecord fills with
        // InsurancePremium, and the fifth slot is zero here as well.
        var exp = new MonthlyExpenseBreakdown(maintenance, salary, power, risk, 0m, other, world.MonthlyExpenses);
        return BuildSteps(weeklyTotal, inc.MonthlyGrant, inc.SupplyBonus, inc.Penalty, exp, world.LastMonthlyNetGain, "上月实际");
    }

    /// <summary>
    /// 基于 MonthlySettlementRecord 构建瀑布步骤（报告中心用）。
    /// </summary>
    public static WaterfallStep[] BuildFromRecord(MonthlySettlementRecord record)
    {
        // The record already holds every figure, so no world lookup is needed; the fifth slot is
        // zero, as in BuildFromLastSettlement.
        var exp = new MonthlyExpenseBreakdown(
            record.Maintenance,
            record.Salary,
            record.Power,
            record.RiskSurcharge,
            0m,
            record.InsurancePremium,
            record.TotalExpenses);

        // Steps from stored records are labelled by the game day of the settlement instead of a
        // fixed prefix.
        return BuildSteps(
            record.WeeklyIncomeTotal,
            record.MonthlyGrant,
            record.SupplyBonus,
            record.IncomePenalty,
            exp,
            record.NetGain,
            $"第 {record.GameDay} 日");
    }

    // ── 内部构建 ──

    private static WaterfallStep[] BuildSteps(
        decimal weeklyTotal,
        decimal monthlyGrant,
        decimal supplyBonus,
        decimal penalty,
        MonthlyExpenseBreakdown expenses,
        decimal net,
        string labelPrefix)
    {
        var steps = new List<WaterfallStep>();
        // Running is the cumulative balance after each step, beginning at zero with the opening
        // step.
        decimal running = 0m;

        // 起点
        steps.Add(new WaterfallStep(labelPrefix + " · 起点", 0m, running, WaterfallStepKind.Opening));

        // 收入明细
        if (weeklyTotal > 0m)
        {
            // Only strictly positive amounts produce a step, so the number of steps varies and
            // zero categories never show as empty bars.
            running += weeklyTotal;
            steps.Add(new WaterfallStep("周补给 ×4", weeklyTotal, running, WaterfallStepKind.Income));
        }

        if (monthlyGrant > 0m)
        {
            running += monthlyGrant;
            steps.Add(new WaterfallStep("月绩效拨款", monthlyGrant, running, WaterfallStepKind.Income));
        }

        if (supplyBonus > 0m)
        {
            running += supplyBonus;
            steps.Add(new WaterfallStep("物资加成", supplyBonus, running, WaterfallStepKind.Income));
        }

        // 扣减
        if (penalty > 0m)
        {
            // Deductions are stored with a negative Amount, while the running total stays the
            // balance after subtracting.
            running -= penalty;
            steps.Add(new WaterfallStep("拨款下调", -penalty, running, WaterfallStepKind.Expense));
        }

        // 开支明细
        if (expenses.Maintenance > 0m)
        {
            // Expense steps always appear in this fixed order: maintenance, salary, power, risk
            // surcharge, insurance.
            running -= expenses.Maintenance;
            steps.Add(new WaterfallStep("维护", -expenses.Maintenance, running, WaterfallStepKind.Expense));
        }

        if (expenses.Salary > 0m)
        {
            running -= expenses.Salary;
            steps.Add(new WaterfallStep("工资", -expenses.Salary, running, WaterfallStepKind.Expense));
        }

        if (expenses.Power > 0m)
        {
            running -= expenses.Power;
            steps.Add(new WaterfallStep("电力", -expenses.Power, running, WaterfallStepKind.Expense));
        }

        if (expenses.RiskSurcharge > 0m)
        {
            running -= expenses.RiskSurcharge;
            steps.Add(new WaterfallStep("风险附加费", -expenses.RiskSurcharge, running, WaterfallStepKind.Expense));
        }

        if (expenses.InsurancePremium > 0m)
        {
            running -= expenses.InsurancePremium;
            steps.Add(new WaterfallStep("保险", -expenses.InsurancePremium, running, WaterfallStepKind.Expense));
        }

        // 净增 — 用已计算的 net 确保精确一致
        steps.Add(new WaterfallStep("净增", net, net, WaterfallStepKind.Net));

        // Steps are returned as a new array each call.
        return steps.ToArray();
    }
}
