/*
 * Decides when each SCP becomes reported, which unlocks its research. A new game starts with only
 * scp-999 reported silently. Update then waits until ScpNextReportAfterMinute and reports the
 * first SCP in the built-in order that is registered, not yet reported, not in a room and not
 * pending. It sends mail and an event for that report and schedules the next one from the balance
 * interval. Helpers measure days since a report against the overdue thresholds. Legacy loading
 * marks anything already in play as reported.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 设施侧异常上档：
/// <list type="number">
/// <item>研究线<b>必须</b>经上报解锁</item>
/// <item>现场上报由 <see cref="Update"/> 按时间节律触发，而非开局一次性全图鉴灌入</item>
/// </list>
/// </summary>
public static class ScpReportSystem
{
    public static bool IsReported(GameWorld world, string scpId) => world.IsScpReported(scpId);

    /// <summary>新档初始化：仅 SCP-999 默认可见，其余后续节律上报。</summary>
    public static void InitializeNewGame(GameWorld world)
    {
        world.ReportedScpIds.Clear();
        world.ScpReportedAtMinute.Clear();
        world.ScpOverdueEscalation.Clear();
        world.GocLockedScpIds.Clear();
        // Reports at minute 0 with no mail or event, so the first report is not announced.
        ReportScp(world, "scp-999", 0, silent: true);
        ScheduleNextReport(world);
    }

    /// <summary>推进节律上报。</summary>
    public static void Update(GameWorld world)
    {
        // Reports stop once the game has an outcome, and do nothing until the scheduled minute.
        if (world.Outcome != GameOutcome.Playing) return;
        if (world.GameMinute < world.ScpNextReportAfterMinute) return;

        var next = PickNextReport(world);
        if (next == null)
        {
            // 全部已上报时退化为低频复核提示，避免死时钟
            world.ScpNextReportAfterMinute = world.GameMinute + ScpReportBalance.IntervalToMinutes(6);
            return;
        }

        // ReportScp runs before ScheduleNextReport, so the next interval is measured from this
        // report's minute.
        ReportScp(world, next, world.GameMinute, silent: false);
        ScheduleNextReport(world);
    }

    /// <summary>上报异常档案（解锁研究线 + 可选邮件）。</summary>
    public static void ReportScp(GameWorld world, string scpId, long atMinute, bool silent)
    {
        // A repeat report is ignored, so the first report minute is kept and no second mail is
        // sent.
        if (world.IsScpReported(scpId))
            return;

        world.ReportedScpIds.Add(scpId);
        world.ScpReportedAtMinute[scpId] = atMinute;
        // Clears any overdue escalation tier, so escalation starts again from the first threshold.
        world.ScpOverdueEscalation.Remove(scpId);
        if (silent)
            return;

        var name = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp.report.{scpId}.{atMinute}",
            Sender = "外勤特工科",
            Subject = $"异常目击上报 — {name}",
            Body = NarrativeCatalog.FormatScpFieldReportMail(name, scpId, atMinute),
            GameMinute = atMinute,
        });
        world.AddEvent("异常上报", $"收到 {name} 的现场上报，可启动异常特性研究。", Events.GameEventSeverity.Info);
    }

    private static void ScheduleNextReport(GameWorld world)
    {
        var days = ScpReportBalance.GetReportIntervalDays(world);
        world.ScpNextReportAfterMinute = world.GameMinute + ScpReportBalance.IntervalToMinutes(days);
    }

    /// <summary>
    /// Walks the built-in report order, so that list alone sets which SCP is reported next.
    /// </summary>
    private static string? PickNextReport(GameWorld world)
    {
        // 已入站异常不再占用「上报槽」
        var inSite = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => r.AssignedScpId!)
            .ToHashSet(StringComparer.Ordinal);

        var pending = world.PendingScpIds.ToHashSet(StringComparer.Ordinal);
        var reported = world.ReportedScpIds.ToHashSet(StringComparer.Ordinal);

        foreach (var id in BuiltinScpResearchNodes.GetBuiltInReportOrder())
        {
            // IDs missing from the registry are skipped, so an unregistered SCP never blocks the
            // queue.
            if (world.ScpRegistry.Get(id) == null) continue;
            if (reported.Contains(id)) continue;
            if (inSite.Contains(id)) continue;
            if (pending.Contains(id)) continue;
            return id;
        }

        return null;
    }

    /// <summary>逾期提示系统用：距上次上报天数。</summary>
    public static int GetDaysSinceReport(GameWorld world, string scpId)
    {
        if (!world.ScpReportedAtMinute.TryGetValue(scpId, out var at))
            return 0;
        // Counts whole days of 1440 minutes each and floors the result. For example, 3000 minutes
        // gives 2 days. A report minute later than now gives 0 instead of a negative number.
        return Math.Max(0, (int)((world.GameMinute - at) / 1440L));
    }

    /// <summary>距下一档逾期提醒的剩余预计天数（null 表示已满档/不适用）。</summary>
    public static int? GetDaysUntilNextOverdueTier(GameWorld world, string scpId)
    {
        if (!world.ScpReportedAtMinute.ContainsKey(scpId) || world.IsScpContained(scpId))
            return null;

        var days = GetDaysSinceReport(world, scpId);
        // A missing tier defaults to 0, which selects the first threshold.
        var tier = world.ScpOverdueEscalation.GetValueOrDefault(scpId);
        if (tier >= ScpReportBalance.OverdueThresholdDays.Length)
            return null;

        var nextThreshold = ScpReportBalance.OverdueThresholdDays[tier];
        // Clamped to 0 once the threshold has passed. For example, a threshold of 5 at day 7 gives
        // 0.
        return Math.Max(0, nextThreshold - days);
    }

    /// <summary>
    /// 旧存档兼容：已有收容室、待接收或异常科目存档的 SCP 视为已上报。
    /// </summary>
    public static void EnsureLegacySaveCompatibility(GameWorld world)
    {
        // Each path reports silently at minute 0, so loading an old save produces no mail burst.
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            if (!world.IsScpReported(room.AssignedScpId))
                ReportScp(world, room.AssignedScpId, 0, silent: true);
        }

        foreach (var scpId in world.PendingScpIds)
        {
            if (!world.IsScpReported(scpId))
                ReportScp(world, scpId, 0, silent: true);
        }

        foreach (var tech in world.UnlockedTechs)
        {
            if (ResearchNodeIds.TryParseScpId(tech, out var scpId) && !world.IsScpReported(scpId))
                ReportScp(world, scpId, 0, silent: true);
        }

        // An old save with no schedule gets its first timed report an 18-day interval from now.
        if (world.ScpNextReportAfterMinute <= 0 && world.GameMinute > 0)
            world.ScpNextReportAfterMinute = world.GameMinute + ScpReportBalance.IntervalToMinutes(18);
    }
}
