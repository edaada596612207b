/*
 * Per-year mission tallies; the year index starts at 1 and the audit baseline at 70.
 */
namespace FendeZa.Core.Save;

public sealed class MissionKpiYearSave
{
    public int YearIndex { get; set; } = 1;
    public int CompletedCount { get; set; }
    public int FailedCount { get; set; }
    public int BestBreachStreak { get; set; }
    public int AuditAtYearStart { get; set; } = 70;
}
