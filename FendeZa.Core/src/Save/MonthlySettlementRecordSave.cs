/*
 * One settlement record keyed by game day, with every amount held as decimal so money sums keep
 * exact base-10 values.
 */
namespace FendeZa.Core.Save;

public sealed class MonthlySettlementRecordSave
{
    public int GameDay { get; set; }
    public decimal WeeklyIncomeTotal { get; set; }
    public decimal MonthlyGrant { get; set; }
    public decimal SupplyBonus { get; set; }
    public decimal IncomePenalty { get; set; }
    public decimal Maintenance { get; set; }
    public decimal Salary { get; set; }
    public decimal Power { get; set; }
    public decimal RiskSurcharge { get; set; }
    public decimal InsurancePremium { get; set; }
    /// <summary>
    /// TotalExpenses and NetGain are stored values; nothing here derives them from the other
    /// fields.
    /// </summary>
    public decimal TotalExpenses { get; set; }
    public decimal NetGain { get; set; }
}
