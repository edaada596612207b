/*
 * Mutable counters for one foundation year, replaced whole by MissionKpiSystem when the year index
 * changes.
 */
namespace FendeZa.Core.Simulation;

/// <summary>基金会年度合同 KPI 统计。</summary>
public sealed class MissionKpiYearState
{
    public int CompletedCount { get; set; }

    public int FailedCount { get; set; }

    public int BestBreachStreak { get; set; }

    public int YearIndex { get; set; } = 1;

    public int AuditAtYearStart { get; set; } = 70;
}
