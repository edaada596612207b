/*
 * Keeps the contract archive and the per-year KPI counters. RecordOutcome puts each finished
 * mission first in a history capped at 24 entries and bumps the year's success or failure count.
 * On day boundaries Update tracks the best breach-free streak. When the year index changes, Update
 * mails a summary of the old year before replacing the state. Reset clears the history and starts
 * a fresh year from the current day and audit rating.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>合同历史、年度 KPI 与 Casefile 进度查询（S8.3）。</summary>
public static class MissionKpiSystem
{
    private const int MinutesPerGameDay = 1440;
    private const int DaysPerYear = 365;
    private const int MaxHistory = 24;

    public static void Reset(GameWorld world)
    {
        world.MissionHistory.Clear();
        world.KpiYear = new MissionKpiYearState
        {
            YearIndex = GetYearIndex(world.GameDay),
            AuditAtYearStart = world.SiteAuditRating
        };
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Acts only when time has advanced and the clock sits exactly on a day boundary, so a tick
        // that jumps past a multiple of 1440 does nothing for that day.
        if (deltaMinutes <= 0 || world.GameMinute % MinutesPerGameDay != 0)
        {
            return;
        }

        var cleanDays = MissionSystem.GetDaysSinceLastBreach();
        if (cleanDays > world.KpiYear.BestBreachStreak)
        {
            world.KpiYear.BestBreachStreak = cleanDays;
        }

        var yearIndex = GetYearIndex(world.GameDay);
        if (yearIndex == world.KpiYear.YearIndex)
        {
            return;
        }

        // The summary must go out before KpiYear is replaced, since it reads the ending year's
        // counters.
        SendYearSummaryMail(world);
        // The new year starts with the current clean streak as its best, so a streak running
        // across the year boundary counts in both years.
        world.KpiYear = new MissionKpiYearState
        {
            YearIndex = yearIndex,
            AuditAtYearStart = world.SiteAuditRating,
            BestBreachStreak = cleanDays
        };
    }

    public static void RecordOutcome(
        GameWorld world,
        ActiveMission mission,
        bool success,
        decimal amount)
    {
        var typeCode = mission.Type.ToString();
        var displayTitle = mission.Flags.HasFlag(MissionFlags.Secret) && !success
            ? "秘密指令 — [REDACTED]"
            : mission.Title;

        world.MissionHistory.Insert(0, new MissionHistoryRecord
        {
            Id = mission.Id,
            Title = displayTitle,
            Type = typeCode,
            Success = success,
            GameDay = world.GameDay,
            RewardOrPenalty = amount,
            Flags = mission.Flags.ToString(),
            ChainId = mission.ChainId
        });

        // The newest entry sits at index 0, so trimming from the end drops the oldest entries
        // beyond 24.
        while (world.MissionHistory.Count > MaxHistory)
        {
            world.MissionHistory.RemoveAt(world.MissionHistory.Count - 1);
        }

        if (success)
        {
            world.KpiYear.CompletedCount++;
        }
        else
        {
            world.KpiYear.FailedCount++;
        }
    }

    public static float GetYearSuccessRate(GameWorld world)
    {
        var total = world.KpiYear.CompletedCount + world.KpiYear.FailedCount;
        // Returns zero when no contract has ended this year; 3 completed and 1 failed give 0.75.
        return total > 0 ? (float)world.KpiYear.CompletedCount / total : 0f;
    }

    public static int GetRenewalProgressPercent(RenewalContractState renewal)
    {
        if (!renewal.IsActive && !renewal.FinalRewardGranted)
        {
            return 0;
        }

        var done = (renewal.M1Done ? 1 : 0) + (renewal.M2Done ? 1 : 0) + (renewal.M3Done ? 1 : 0);
        // Integer math: one milestone gives 33, two give 66 and three give 100.
        return done * 100 / 3;
    }

    /// <summary>
    /// Days 0 to 364 are year 1, and day 365 starts year 2.
    /// </summary>
    public static int GetYearIndex(int gameDay) => gameDay / DaysPerYear + 1;

    private static void SendYearSummaryMail(GameWorld world)
    {
        var yearEnd = world.KpiYear;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.kpi.year.{yearEnd.YearIndex}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"基金会年度 {yearEnd.YearIndex} — O5 合同 KPI 摘要",
            Body = NarrativeCatalog.FormatMissionKpiYearSummary(
                yearEnd.YearIndex,
                yearEnd.CompletedCount,
                yearEnd.FailedCount,
                yearEnd.BestBreachStreak,
                yearEnd.AuditAtYearStart,
                world.SiteAuditRating),
            GameMinute = world.GameMinute
        });
        world.AddEvent(
            "年度 KPI 摘要",
            $"基金会年度 {yearEnd.YearIndex} 合同完成 {yearEnd.CompletedCount} / 失败 {yearEnd.FailedCount}。",
            GameEventSeverity.Info);
    }
}
