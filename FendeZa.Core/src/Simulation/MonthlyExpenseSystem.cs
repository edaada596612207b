/*
 * Derives the month's expenses from projected income. A share of income, set by the operation
 * score and by loose SCPs, is scaled by a per-month volatility and split into maintenance, salary
 * and power by weights. Those parts are then adjusted and topped up with quota tax, insurance and
 * overstaff charges. ComputeBreakdown only calculates, and ApplyProjection writes the projected
 * figures and the min/max range to GameWorld. UpdateProjectedExpense only refreshes that
 * projection, while ComputeMonthlyExpense also records the Last* expenses and the insurance
 * premium.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

public readonly record struct MonthlyExpenseBreakdown(
    decimal Maintenance,
    decimal Salary,
    decimal Power,
    decimal RiskSurcharge,
    decimal DepreciationSurcharge,
    decimal InsurancePremium,
    decimal Total);

public static class MonthlyExpenseSystem
{
    /// <summary>
    /// Gives 0.90 to 1.10 for a non-negative day, held fixed within each 30-day month. Month 0
    /// gives 0.90; month 1 gives 7919 % 21 = 2, so 0.92.
    /// </summary>
    public static decimal GetVolatility(GameWorld world)
    {
        var month = world.GameDay / 30;
        return 0.90m + month * 7919 % 21 / 100m;
    }

    /// <summary>
    /// Lower operation scores raise the ratio. Without loose SCPs, score 100 gives 0.55 and score
    /// 50 reaches the 0.70 cap. With a loose SCP, score 50 gives 0.80, and any score of 10 or less
    /// hits 0.88.
    /// </summary>
    public static decimal GetExpenseRatio(GameWorld world, FacilityOperationScore opScore)
    {
        var hasLoose = world.ScpEntities.Any(e => e.IsLoose);
        var opBonus = (100 - opScore.TotalScore) * 0.002m;
        return hasLoose
            ? Math.Clamp(0.70m + opBonus, 0.70m, 0.88m)
            : Math.Clamp(0.55m + (100 - opScore.TotalScore) * 0.003m, 0.55m, 0.70m);
    }

    public static void UpdateProjectedExpense(GameWorld world, IncomeBreakdown income)
    {
        var breakdown = ComputeBreakdown(world, income);
        ApplyProjection(world, income, breakdown);
    }

    public static MonthlyExpenseBreakdown ComputeMonthlyExpense(GameWorld world, IncomeBreakdown income)
    {
        var breakdown = ComputeBreakdown(world, income);
        ApplyProjection(world, income, breakdown);

        world.LastMaintenanceExpense = breakdown.Maintenance;
        world.LastSalaryExpense = breakdown.Salary;
        world.LastPowerExpense = breakdown.Power;
        world.Finance.LastInsurancePremium = breakdown.InsurancePremium;
        return breakdown;
    }

    public static MonthlyExpenseBreakdown ComputeBreakdown(GameWorld world, IncomeBreakdown income)
    {
        var opScore = FacilityOperationScore.Evaluate(world);
        var vol = GetVolatility(world);
        var ratio = GetExpenseRatio(world, opScore);
        var total = income.ProjectedMonthlyTotal * ratio * vol;

        var connectivity = VerticalLinkSystem.GetConnectivityScore(world);
        var threat = world.SiteThreatLevel;
        // Fraction of power demand left unmet: consuming 100 while generating 75 gives 0.25. It is
        // zero when supply covers demand or nothing is consumed.
        var powerStress = world.PowerConsumed > 0 && world.PowerGenerated < world.PowerConsumed
            ? Math.Clamp((double)(world.PowerConsumed - world.PowerGenerated) / world.PowerConsumed, 0d, 1d)
            : 0d;

        var wMaint = 0.35m + (decimal)connectivity * 0.05m;
        var wSalary = 0.40m - threat * 0.02m;
        var wPower = 0.25m + (decimal)powerStress * 0.05m;

        // The weights are normalised so the three parts share total. With zero connectivity,
        // threat and stress they are 0.35, 0.40 and 0.25. The guard keeps the division from
        // running on a zero or negative sum, which a high threat level can produce.
        var wSum = wMaint + wSalary + wPower;
        if (wSum <= 0m)
            wSum = 1m;

        var maintenance = total * wMaint / wSum;
        var salary = total * wSalary / wSum;
        var power = total * wPower / wSum;

        // Each 5% cut applies on its own, so both together leave 0.9025 of maintenance.
        if (world.CleanWater >= 20)
            maintenance *= 0.95m;
        if (world.Logistics.MedicalSupplies >= 15)
            maintenance *= 0.95m;

        // Depreciation is based on the already discounted maintenance and is added before the
        // aging multiplier. The DepreciationSurcharge field therefore holds the amount before that
        // multiplier.
        var depreciation = AssetDepreciationSystem.ComputeDepreciationSurcharge(world, maintenance);
        maintenance += depreciation;
        maintenance *= (decimal)DeviceAgingWaveSystem.GetMaintenanceSurchargeMultiplier(world);

        var quotaTax = ContainmentQuotaTaxSystem.ComputeMonthlyTax(world);
        var insurance = InsuranceClaimsSystem.ComputeMonthlyPremium(world);
        var overstaffSurcharge = HeadcountAuthorizationSystem.ComputeOverstaffSurcharge(world);
        var totalExpense = maintenance + salary + power + quotaTax + insurance + overstaffSurcharge;

        return new MonthlyExpenseBreakdown(
            maintenance,
            salary,
            power,
            quotaTax + overstaffSurcharge,
            depreciation,
            insurance,
            totalExpense);
    }

    private static void ApplyProjection(
        GameWorld world,
        IncomeBreakdown income,
        MonthlyExpenseBreakdown breakdown)
    {
        // Min and max leave out volatility and the maintenance adjustments. They are income times
        // ratio, minus or plus 10%, plus the risk surcharge and insurance premium, so they need
        // not bracket ProjectedExpenseMid.
        var vol = GetVolatility(world);
        var ratio = GetExpenseRatio(world, FacilityOperationScore.Evaluate(world));
        var baseTotal = income.ProjectedMonthlyTotal * ratio;

        world.CurrentMonthVolatility = vol;
        world.CurrentExpenseRatio = ratio;
        world.ProjectedMaintenanceExpense = breakdown.Maintenance;
        world.ProjectedSalaryExpense = breakdown.Salary;
        world.ProjectedPowerExpense = breakdown.Power;
        world.ProjectedRiskSurcharge = breakdown.RiskSurcharge;
        world.ProjectedExpenseMid = breakdown.Total;
        world.ProjectedExpenseMin = baseTotal * 0.90m + breakdown.RiskSurcharge + breakdown.InsurancePremium;
        world.ProjectedExpenseMax = baseTotal * 1.10m + breakdown.RiskSurcharge + breakdown.InsurancePremium;
        world.ProjectedMonthlySurplus = income.ProjectedMonthlyTotal - breakdown.Total;
    }
}
