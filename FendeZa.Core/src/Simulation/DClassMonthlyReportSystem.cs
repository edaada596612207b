/*
 * Counts D-class losses within a month. On each month boundary it files one ethics casualty report
 * when labor is enabled and losses occurred, then resets the count. It also offers a random spot
 * check of the test archive.
 */
using System;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>月度 D 级损耗报告 + 随机复核函件。</summary>
public static class DClassMonthlyReportSystem
{
    private static int MinutesPerMonth => 43200;

    public static void RecordCasualty(GameWorld world)
    {
        world.DClassTest.MonthlyCasualtyCount++;
    }

    public static void OnMonthlyTick(GameWorld world)
    {
        if (world.GameMinute <= 0 || world.GameMinute % MinutesPerMonth != 0)
            return;

        int month = (int)(world.GameMinute / MinutesPerMonth);
        // The month index guards against a second report if the same boundary minute is processed
        // twice.
        if (month <= world.DClassTest.LastMonthlyReportMonth)
            return;

        if (world.DClassLaborEnabled && world.DClassTest.MonthlyCasualtyCount > 0)
            EthicsSystem.OpenMonthlyCasualtyReport(world, world.DClassTest.MonthlyCasualtyCount);

        world.DClassTest.LastMonthlyReportMonth = month;
        // The count resets even when no report is filed, for example while labor is disabled.
        world.DClassTest.MonthlyCasualtyCount = 0;
    }

    public static void TrySpotCheckArchive(GameWorld world, Random rng)
    {
        if (!world.DClassLaborEnabled) return;
        if (world.DClassTest.Archive.Count < 3) return;
        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.TestArchiveAudit)) return;
        // There is a 35% chance per call, and it only applies once the archive holds 3 entries and
        // no archive audit case is pending.
        if (rng.NextDouble() > 0.35) return;
        EthicsSystem.OpenTestArchiveSpotCheck(world);
    }
}
