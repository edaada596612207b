/*
 * Scores how well painted zones match the expected layout and applies audit penalties while the
 * violation ratio exceeds 5%. EvaluateCompliance scans every floor. Cells in the surface entrance
 * band or core area are compared with their expected zone; elsewhere only hard violations are
 * counted. OnZonePainted and UpdateDaily share world.ZoneComplianceViolationActive and
 * ZoneComplianceLastAuditDay. Whichever detects the crossing first deducts 2 points and starts the
 * 30-day count. UpdateDaily then deducts again every 30 days, and OnZonePainted clears the flag
 * once the ratio drops back.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 区域标识规范与合规（records/current/28.zone_identification.md §5）。
/// </summary>
public static class ZoneIdentificationComplianceSystem
{
    public const double ViolationThresholdRatio = 0.05;

    /// <summary>例行检查首次发现违规时的审计扣分（daily_maintenance.md §2.4）。</summary>
    public const int RoutineAuditPenalty = 2;

    /// <summary>违规持续满 30 游戏日期间，每隔 30 日例行审计再次扣分（daily_maintenance.md §2.4）。</summary>
    public const int RoutineAuditIntervalDays = 30;

    /// <summary>涂色引发的首次违规即时扣分（28.zone_identification.md §9）。</summary>
    public const int FirstViolationAuditPenalty = 2;

    public static ComplianceReport EvaluateCompliance(GameWorld world)
    {
        int violations = 0;
        int total = 0;

        foreach (var floor in SiteFloorHelper.All())
            ScanFloor(world.Site.GetZoneMap(floor), floor, ref violations, ref total);

        // With no checked cells, the ratio is 0, so an unpainted map counts as compliant.
        double ratio = total == 0 ? 0 : (double)violations / total;
        return new ComplianceReport(violations, total, ratio);
    }

    /// <summary>单格是否合规。系统区始终返回 true。</summary>
    public static bool IsCellCompliant(GameWorld world, SiteFloor floor, int x, int y)
    {
        var map = world.Site.GetZoneMap(floor);
        var painted = map.GetZone(x, y);
        if (painted == SiteZone.Unassigned) return true;
        if (!ZoneComplianceRules.ShouldCheckCell(painted)) return true;

        var expected = ZoneComplianceRules.GetExpectedZone(floor, x, y);
        if (expected == null) return true;
        // A hard violation fails the cell even when the painted zone equals the expected one.
        if (ZoneComplianceRules.IsHardViolation(floor, x, y, painted)) return false;
        return painted == expected;
    }

    /// <summary>涂色后：首次违规事件 + 审计扣分（28.zone_identification.md §9）。</summary>
    public static void OnZonePainted(GameWorld world)
    {
        var report = EvaluateCompliance(world);
        const double threshold = ViolationThresholdRatio;
        // The comparison is strict: 5 violations out of 100 (0.05) is not a violation, but 6 is.
        bool violation = report.Ratio > threshold;

        if (violation && !world.ZoneComplianceViolationActive)
        {
            world.ZoneComplianceViolationActive = true;
            // 首次违规后启动 30 日倒计时
            world.ZoneComplianceLastAuditDay = world.GameDay;
            AuditSystem.AdjustRating(world, -FirstViolationAuditPenalty, "区域标识不合规");
            world.AddEvent("区域标识", $"分区涂色与基金会规范不符（违规率 {(int)(report.Ratio * 100)}%），例行审计将扣分。", GameEventSeverity.Warning);
        }
        else if (!violation && world.ZoneComplianceViolationActive)
        {
            world.ZoneComplianceViolationActive = false;
            // Zero marks the count as unset, which UpdateDaily treats as "start counting".
            world.ZoneComplianceLastAuditDay = 0;
            world.AddEvent("区域标识", "分区标识已恢复合规。", GameEventSeverity.Info);
        }
    }

    /// <summary>
    /// 例行维护审计（daily_maintenance.md §2.4）：
    /// 持续违规时，每满 30 游戏日执行一次扣分。
    /// </summary>
    public static void UpdateDaily(GameWorld world)
    {
        // The check runs only on the minute at the start of a day.
        if ((world.GameMinute % GameCalendar.MinutesPerDay) != 0) return;

        var report = EvaluateCompliance(world);
        const double threshold = ViolationThresholdRatio;
        bool violation = report.Ratio > threshold;

        if (violation && !world.ZoneComplianceViolationActive)
        {
            world.ZoneComplianceViolationActive = true;
            world.ZoneComplianceLastAuditDay = world.GameDay;
            AuditSystem.AdjustRating(world, -RoutineAuditPenalty, "区域标识不合规");
            world.AddEvent("区域标识", $"例行检查发现分区标识不合规（违规率 {(int)(report.Ratio * 100)}%）。", GameEventSeverity.Warning);
            return;
        }

        // Once the ratio is back under the threshold, this method only returns; it does not clear
        // the flag.
        if (!world.ZoneComplianceViolationActive || !violation)
            return;

        // A zero or negative value, including a count started on day 0, is reset to today without
        // any deduction.
        if (world.ZoneComplianceLastAuditDay <= 0)
        {
            world.ZoneComplianceLastAuditDay = world.GameDay;
            return;
        }

        // The lower bound prevents a deduction on the start day, where a difference of 0 would
        // pass the modulo test.
        if (world.GameDay - world.ZoneComplianceLastAuditDay < RoutineAuditIntervalDays)
            return;

        // LastAuditDay is not advanced, so with a start on day 10 the deductions fall on days 40,
        // 70, 100 and so on.
        if ((world.GameDay - world.ZoneComplianceLastAuditDay) % RoutineAuditIntervalDays != 0)
            return;

        AuditSystem.AdjustRating(world, -RoutineAuditPenalty, "区域标识例行审计");
    }

    private static void ScanFloor(SiteZoneMap zoneMap, SiteFloor floor, ref int violations, ref int total)
    {
        for (int y = 0; y < zoneMap.Height; y++)
        for (int x = 0; x < zoneMap.Width; x++)
        {
            // Cells outside the entrance band and core area count only when they are hard
            // violations, which add to both counters.
            if (ZoneComplianceRules.IsSurfaceEntranceBand(floor, x, y) || ZoneComplianceRules.IsInCoreArea(x, y))
                CheckCell(zoneMap, floor, x, y, ref violations, ref total);
            else
            {
                var paintedEarly = zoneMap.GetZone(x, y);
                if (paintedEarly != SiteZone.Unassigned && ZoneComplianceRules.ShouldCheckCell(paintedEarly) && ZoneComplianceRules.IsHardViolation(floor, x, y, paintedEarly))
                {
                    total++;
                    violations++;
                }
            }
        }
    }

    private static void CheckCell(SiteZoneMap zoneMap, SiteFloor floor, int x, int y, ref int violations, ref int total)
    {
        var painted = zoneMap.GetZone(x, y);
        if (painted == SiteZone.Unassigned) return;
        if (!ZoneComplianceRules.ShouldCheckCell(painted)) return;

        var expected = ZoneComplianceRules.GetExpectedZone(floor, x, y);
        // Cells with no expected zone are excluded unless they are hard violations.
        if (expected == null && !ZoneComplianceRules.IsHardViolation(floor, x, y, painted))
            return;

        total++;
        // A cell passes only if it is not a hard violation and matches its expected zone.
        if (!ZoneComplianceRules.IsHardViolation(floor, x, y, painted) && expected != null && painted == expected.Value)
            return;

        violations++;
    }

    /// <summary>
    /// Ratio is ViolationCount / TotalChecked, or 0 when nothing was checked.
    /// </summary>
    public sealed record ComplianceReport(int ViolationCount, int TotalChecked, double Ratio);
}
