/*
 * Credits finances on calendar boundaries derived from world.GameMinute. On each week boundary it
 * adds the weekly grant. On each month boundary it applies the overspend penalty, pays the monthly
 * grant minus expenses, and applies the quota tax. It then resets month counters, records the
 * settlement, and notifies the monthly systems and mod hooks. Because both checks use modulo on
 * GameMinute, a boundary is handled only when a call lands exactly on it.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Modding;

namespace FendeZa.Core.Simulation;

public static class EconomySystem
{
    /// <summary>
    /// 10080 minutes; a 43200-minute month is not a whole number of weeks, so the two boundaries
    /// rarely fall together.
    /// </summary>
    private const int MinutesPerWeek = 7 * 24 * 60;
    private const int MinutesPerMonth = 30 * 24 * 60;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // GameMinute > 0 keeps minute zero from paying a grant at game start.
        if (world.GameMinute > 0 && world.GameMinute % MinutesPerWeek == 0)
        {
            var prev = IncomeBreakdownSystem.GetBreakdown(world);
            world.Balance += prev.WeeklyGrant;
            world.AddEvent(
                "周补给款",
                $"入账 ¥{prev.WeeklyGrant:N0}（{prev.FormatWeeklySummary()}），余额 ¥{world.Balance:N0}",
                GameEventSeverity.Info);
        }

        if (world.GameMinute <= 0 || world.GameMinute % MinutesPerMonth != 0)
            return;

        // The penalty runs before the counters are reset, and its amount is read back later for
        // the event note.
        ProjectBudgetSystem.ApplyMonthlyOverspendPenalty(world);

        var score = FacilityOperationScore.Evaluate(world);
        var breakdown = IncomeBreakdownSystem.GetBreakdown(world);
        // Used only for reporting and monthNet; each weekly grant was already paid at its week
        // boundary. Example: a weekly grant of 5000 gives 20000.
        var weeklyPart = breakdown.WeeklyGrant * 4m;
        var expenses = MonthlyExpenseSystem.ComputeMonthlyExpense(world, breakdown);
        var expense = expenses.Total;
        var monthlyDelta = breakdown.MonthlyGrant - expense;
        // Example: weekly 5000, monthly 30000, expense 25000 gives a delta of 5000 and monthNet
        // 25000, but the balance moves only by +5000 here.
        var monthNet = weeklyPart + monthlyDelta;

        // weeklyPart（4×周补给）已在上方每周结算中以周为单位入账；此处仅加计至满额的月拨款，
        // 避免“月度结算”把整月 weeklyPart 再加一轮造成 HUD 余额跳涨。
        world.Balance += breakdown.MonthlyGrant;
        world.Balance -= expense;
        ContainmentQuotaTaxSystem.ApplyMonthlyTax(world, expenses.RiskSurcharge);
        world.MonthlyExpenses = expense;
        world.MonthlyIncomePenalty = 0m;
        // Reset after expenses and the penalty are settled, so the next month starts from zero.
        ProjectBudgetSystem.ResetMonthCounters(world);
        world.LastMonthlyNetGain = monthNet;
        var settlement = MonthlySettlementRecord.FromSettlement(world.GameDay, breakdown, expenses, monthNet);
        MonthlySettlementRecord.AppendHistory(world.SettlementHistory, settlement);

        ResearchSponsorshipSystem.EvaluateMonthlyKpi(world);
        ExpertConsultantSystem.OnMonthlySettlement(world);
        PerformanceAppealSystem.OnMonthlySettlement(world, score.TotalScore);

        var income = breakdown;
        var cappedNote = income.IncomeCapped ? " · 月拨款已达上限" : "";
        var overspendNote = world.Finance.LastBudgetOverspendPenalty > 0m
            ? $" · 预算超支下调 ¥{world.Finance.LastBudgetOverspendPenalty:N0}"
            : "";
        var riskNote = expenses.RiskSurcharge > 0m
            ? $" + 风险附加费 ¥{expenses.RiskSurcharge:N0}"
            : "";
        world.AddEvent(
            "月度结算",
            $"本月净增 ¥{monthNet:N0} · " +
            $"收入：周补给 ¥{weeklyPart:N0}（已入账）+ 月绩效 ¥{breakdown.MonthlyGrant:N0}（{breakdown.FormatSettlementSummary()}） · " +
            $"扣款：维护 ¥{expenses.Maintenance:N0} + 工资 ¥{expenses.Salary:N0} + 电力 ¥{expenses.Power:N0}" +
            riskNote +
            $" = ¥{expense:N0} · " +
            $"运营评分 {score.TotalScore} · 波动 ×{world.CurrentMonthVolatility:0.00} · 支出比 {world.CurrentExpenseRatio * 100m:0}% · " +
            $"月绩效轧差 ¥{monthlyDelta:N0}（运营支出按全月拨款核算，周补给此前已发）{cappedNote}{overspendNote} · " +
            $"余额 ¥{world.Balance:N0}",
            GameEventSeverity.Info,
            GameEventCategory.Finance);

        // Mod hooks see the balance after this month's settlement.
        ModHookRegistry.InvokeMonthlySettlement(world);

        CivilianCasualtySystem.OnMonthlySettlement(world);
    }
}
