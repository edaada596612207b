using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

/// <summary>
/// SCP reporting difficulty: scales up with game days and number of contained SCP rooms.
/// </summary>
public static class ScpReportBalance
{
    public const int BaseIntervalDays = 18;
    public const int MinIntervalDays = 6;
    /// <summary>Reports come slightly faster as the site ages.</summary>
    public const int IntervalReductionPer30Days = 2;
    /// <summary>More containment traffic → more leaks / whistleblowers (faster pipeline).</summary>
    public const int IntervalReductionPerContainment = 1;

    public static int GetReportIntervalDays(GameWorld world)
    {
        var containedCount = CountContainedScps(world);
        return GetReportIntervalDays(world.GameDay, containedCount);
    }

    /// <summary>
    /// Example: day 65, 3 contained gives 18 - 2*2 - 3 = 11 days; day 90 with 9 contained would
    /// give 3, clamped to 6.
    /// </summary>
    public static int GetReportIntervalDays(int gameDay, int containedCount)
    {
        // Integer division, so the reduction steps only every full 30 days.
        var dayBonus = gameDay / 30;
        var interval = BaseIntervalDays
            - dayBonus * IntervalReductionPer30Days
            - containedCount * IntervalReductionPerContainment;
        return Math.Max(MinIntervalDays, interval);
    }

    /// <summary>
    /// Long arithmetic keeps large day counts from overflowing int.
    /// </summary>
    public static long IntervalToMinutes(int days) => days * 60L * 24L;

    /// <summary>
    /// Any room with a non-empty assigned SCP id counts once, so one SCP in two rooms counts twice.
    /// </summary>
    private static int CountContainedScps(GameWorld world) =>
        world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId));

    /// <summary>Overdue thresholds (game days late) for SCP containment incidents.</summary>
    public static readonly int[] OverdueThresholdDays = [14, 28, 42, 56, 70];
}
