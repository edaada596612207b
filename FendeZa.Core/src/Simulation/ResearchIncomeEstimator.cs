/*
 * Returns the monthly research output estimate by passing the world straight to
 * ObservationResearchHelper.
 */
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>研究经费月收入估算（P8.3：对齐 SCP 观察里程碑乘区）。</summary>
public static class ResearchIncomeEstimator
{
    public static int EstimateMonthlyOutput(GameWorld world) =>
        ObservationResearchHelper.EstimateMonthlyResearchOutput(world);
}
