/*
 * Builds one incident timeline by merging the event log, archived and active breach records, and
 * ethics cases into a single list of entries. The filter works two ways. Event-log entries pass
 * through MatchesFilter, while breach and ethics records are added whole when the filter is All or
 * their own kind, so the Finance filter yields only event-log entries. The merged list is sorted
 * newest first and cut to MaxEntries. GroupByDay can then bucket that result by 1-based game day
 * for display.
 */
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 第33章：事件/突破/伦理案件按游戏内分钟合并检索，不重复存储归档。
/// </summary>
public static class IncidentTimelineQuery
{
    /// <summary>
    /// The cap is applied after sorting, so the newest entries survive no matter which source they
    /// came from.
    /// </summary>
    public const int MaxEntries = 200;

    public static IReadOnlyList<TimelineEntry> GetEntries(
        GameWorld world,
        IncidentTimelineFilter filter)
    {
        var entries = new List<TimelineEntry>();

        // Event-log entries are kept or dropped only by category; the Breach filter also accepts
        // Containment events.
        foreach (var evt in world.EventLog)
        {
            if (!MatchesFilter(evt.Category, filter))
                continue;

            entries.Add(new TimelineEntry(
                evt.GameMinute,
                DayFromMinute(evt.GameMinute),
                evt.Category,
                evt.Severity,
                evt.Title,
                evt.Message,
                TimelineSourceKind.Event));
        }

        // 突破归档 + 活跃突破（仅突破/全部筛选时）
        if (filter is IncidentTimelineFilter.All or IncidentTimelineFilter.Breach)
        {
            // Archived records take their title from IsClosed. Severity is Critical from peak
            // stage 3 upward and Warning below that, so a closed stage-2 breach shows as a
            // Warning.
            foreach (var record in world.BreachIncidentArchive)
            {
                var title = record.IsClosed
                    ? $"突破复盘 · {record.ScpName}"
                    : $"收容突破 · {record.ScpName}";
                var subtitle = record.IsClosed
                    ? $"阶段 {record.PeakEscalationStage} · 伤亡 {record.StaffCasualties} · {ResolutionLabel(record.ResolutionMethod)}"
                    : $"进行中 · 阶段 {record.PeakEscalationStage}";

                entries.Add(new TimelineEntry(
                    record.StartedMinute,
                    DayFromMinute(record.StartedMinute),
                    GameEventCategory.Breach,
                    record.PeakEscalationStage >= 3 ? GameEventSeverity.Critical : GameEventSeverity.Warning,
                    title,
                    subtitle,
                    TimelineSourceKind.BreachArchive,
                    record.ScpId,
                    record.RoomId));
            }

            // Active breaches are always Critical and always read as in progress. They share the
            // BreachArchive source kind with archived records.
            foreach (var record in world.ActiveBreachIncidents.Values)
            {
                entries.Add(new TimelineEntry(
                    record.StartedMinute,
                    DayFromMinute(record.StartedMinute),
                    GameEventCategory.Breach,
                    GameEventSeverity.Critical,
                    $"活跃突破 · {record.ScpName}",
                    $"阶段 {record.PeakEscalationStage} · 进行中",
                    TimelineSourceKind.BreachArchive,
                    record.ScpId,
                    record.RoomId));
            }
        }

        // 伦理案件（仅伦理/全部筛选时）
        if (filter is IncidentTimelineFilter.All or IncidentTimelineFilter.Ethics)
        {
            // Resolved cases show their resolution and open cases show their deadline. Each entry
            // carries the case Id but no room id.
            foreach (var ethicsCase in world.EthicsCases)
            {
                var subtitle = ethicsCase.IsResolved
                    ? $"已裁决 · {ethicsCase.Resolution}"
                    : $"截止 {FormatMinute(ethicsCase.DeadlineMinute)}";

                entries.Add(new TimelineEntry(
                    ethicsCase.OpenedAtMinute,
                    DayFromMinute(ethicsCase.OpenedAtMinute),
                    GameEventCategory.Ethics,
                    ethicsCase.Severity,
                    ethicsCase.Title,
                    subtitle,
                    TimelineSourceKind.Ethics,
                    ethicsCase.RelatedScpId,
                    null,
                    ethicsCase.Id));
            }
        }

        // OrderByDescending is a stable sort, so entries with the same minute keep their insertion
        // order: events, archived breaches, active breaches, then ethics cases.
        return entries
            .OrderByDescending(e => e.Minute)
            .Take(MaxEntries)
            .ToList();
    }

    /// <summary>
    /// Groups are ordered by day descending, and entries inside each day by minute descending.
    /// Because the input is usually the capped list, the oldest day may be incomplete.
    /// </summary>
    public static IReadOnlyList<(int Day, IReadOnlyList<TimelineEntry> Entries)> GroupByDay(
        IReadOnlyList<TimelineEntry> entries)
    {
        return entries
            .GroupBy(e => e.GameDay)
            .OrderByDescending(g => g.Key)
            .Select(g => (g.Key, (IReadOnlyList<TimelineEntry>)g.OrderByDescending(e => e.Minute).ToList()))
            .ToList();
    }

    /// <summary>
    /// Any filter value not listed matches no event.
    /// </summary>
    private static bool MatchesFilter(GameEventCategory category, IncidentTimelineFilter filter) =>
        filter switch
        {
            IncidentTimelineFilter.All => true,
            IncidentTimelineFilter.Breach =>
                category == GameEventCategory.Breach || category == GameEventCategory.Containment,
            IncidentTimelineFilter.Ethics => category == GameEventCategory.Ethics,
            IncidentTimelineFilter.Finance => category == GameEventCategory.Finance,
            _ => false
        };

    /// <summary>
    /// Day 1 starts at minute 0. Minute MinutesPerDay plus 60 falls on day 2.
    /// </summary>
    private static int DayFromMinute(long minute) => (int)(minute / GameCalendar.MinutesPerDay) + 1;

    private static string FormatMinute(long minute)
    {
        var day = DayFromMinute(minute);
        // The remainder within the day is split into hour and minute of hour. A remainder of
        // 2×MinutesPerHour+5 formats as "02:05".
        var timeInDay = minute % GameCalendar.MinutesPerDay;
        var hour = timeInDay / GameCalendar.MinutesPerHour;
        var minuteOfHour = timeInDay % GameCalendar.MinutesPerHour;
        return $"第{day}日 {hour:D2}:{minuteOfHour:D2}";
    }

    private static string ResolutionLabel(BreachResolutionMethod method) =>
        method switch
        {
            BreachResolutionMethod.ManualRecontain => "手动重收容",
            BreachResolutionMethod.MtfRecall => "MTF 召回",
            BreachResolutionMethod.ObjectRecovery => "物品复位",
            BreachResolutionMethod.AutoContainment => "自动收容",
            _ => "未知"
        };
}
