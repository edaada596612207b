
/*
 * Flattens one month's income and expense breakdowns into a single read-only report row. It also
 * trims a history list that the caller owns so that only the newest rows are kept.
 */
namespace FendeZa.Core.Simulation;

/// <summary>月度结算报表单条。</summary>
public readonly record struct MonthlySettlementRecord(
    int GameDay,
    decimal WeeklyIncomeTotal,
    decimal MonthlyGrant,
    decimal SupplyBonus,
    decimal IncomePenalty,
    decimal Maintenance,
    decimal Salary,
    decimal Power,
    decimal RiskSurcharge,
    decimal InsurancePremium,
    decimal TotalExpenses,
    decimal NetGain)
{
    /// <summary>保留的最近月度结算条数。</summary>
    public const int MaxHistoryCount = 12;

    public static MonthlySettlementRecord FromSettlement(
        int gameDay,
        IncomeBreakdown income,
        MonthlyExpenseBreakdown expenses,
        decimal netGain)
    {
        // Weekly income is counted as four times the weekly grant. For example, a grant of 25,000
        // a week gives 100,000.
        var weeklyIncomeTotal = income.WeeklyGrant * 4m;
        return new MonthlySettlementRecord(
            gameDay,
            weeklyIncomeTotal,
            income.MonthlyGrant,
            income.SupplyBonus,
            income.Penalty,
            expenses.Maintenance,
            expenses.Salary,
            expenses.Power,
            expenses.RiskSurcharge,
            expenses.InsurancePremium,
            expenses.Total,
            netGain);
    }

    public static void AppendHistory(IList<MonthlySettlementRecord> history, MonthlySettlementRecord record)
    {
        history.Add(record);
        // Rows are removed from the front, so the oldest go first. Because this is a loop, it also
        // trims a list that was already over the cap. For example, 13 rows plus a new one leaves
        // 12.
        while (history.Count > MaxHistoryCount)
            history.RemoveAt(0);
    }
}
