/*
 * Keeps a newest-first log of CASSIE commands capped at 300 entries and 30 game days. Record is
 * the single entry point; the announcement and protocol helpers format their text and call it.
 * Every insert then trims the list by count and by age from the oldest end. GetFiltered re-applies
 * the age cutoff, then matches an optional category filter against codes, categories and summary
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

/// <summary>CASSIE 指令操作日志（30 游戏日保留）。</summary>
public sealed class CassieCommandLogEntry
{
    public long GameMinute { get; set; }

    public int GameDay { get; set; }

    public string Code { get; set; } = "";

    /// <summary>Announcement / Broadcast / Alert / Protocol / Deception 等。</summary>
    public string Category { get; set; } = "Announcement";

    public string Summary { get; set; } = "";

    public string? Detail { get; set; }

    public bool WasDeceptive { get; set; }
}

public sealed class CassieCommandHistoryState
{
    public const int RetentionDays = 30;

    /// <summary>
    /// 30 × 1440 = 43200 game minutes.
    /// </summary>
    public const int RetentionMinutes = RetentionDays * 1440;

    /// <summary>最多保留条数上限（防存档无限膨胀）。</summary>
    public const int MaxEntries = 300;

    public List<CassieCommandLogEntry> Entries { get; } = new();

    public void Reset() => Entries.Clear();
}

public static class CassieCommandHistorySystem
{
    public static void Record(
        GameWorld world,
        string code,
        string category,
        string summary,
        string? detail = null,
        bool wasDeceptive = false)
    {
        var history = world.CassieCommandHistory;
        // Inserting at index 0 keeps the list newest-first, which Trim relies on when it removes
        // entries from the tail.
        history.Entries.Insert(0, new CassieCommandLogEntry
        {
            GameMinute = world.GameMinute,
            GameDay = world.GameDay,
            Code = code,
            Category = category,
            Summary = summary,
            Detail = detail,
            WasDeceptive = wasDeceptive
        });

        // Trimming after every insert bounds the list by both count and age.
        Trim(history, world.GameMinute);
    }

    public static void RecordFromAnnouncement(
        GameWorld world,
        CassieAnnouncement announcement,
        string category = "Announcement",
        bool wasDeceptive = false)
    {
        // Uses the same joining rule as CassieAnnouncement.FullText. A set autonomous action is
        // then prefixed with " · " and also stored as the entry's detail.
        var summary = string.IsNullOrEmpty(announcement.Headline)
            ? announcement.Message
            : $"{announcement.Headline} {announcement.Message}";
        if (!string.IsNullOrEmpty(announcement.AutonomousAction))
            summary = $"{announcement.AutonomousAction} · {summary}";

        Record(world, announcement.Code, category, summary,
            announcement.AutonomousAction, wasDeceptive);
    }

    public static void RecordProtocolExecution(
        GameWorld world,
        string ruleSummary,
        string actionLabel,
        bool executed)
    {
        // Executed rules are logged as SCR-EX and suggestion-only rules as SCR-SUG. Both use the
        // Protocol category, so the Protocol filter finds them.
        Record(world,
            executed ? "SCR-EX" : "SCR-SUG",
            "Protocol",
            $"{ruleSummary} → {actionLabel}",
            executed ? "已执行" : "仅建议",
            wasDeceptive: false);
    }

    public static void Trim(CassieCommandHistoryState history, long currentMinute)
    {
        var cutoff = currentMinute - CassieCommandHistoryState.RetentionMinutes;
        // The count cap runs first and removes the oldest entries beyond 300.
        while (history.Entries.Count > CassieCommandHistoryState.MaxEntries)
            history.Entries.RemoveAt(history.Entries.Count - 1);

        // Pruning by age starts at the oldest end and stops at the first entry inside the window.
        // For example, at minute 50000 the cutoff is 6800, so entries stamped before minute 6800
        // are removed. An entry out of time order further up the list is not revisited.
        while (history.Entries.Count > 0 &&
               history.Entries[^1].GameMinute < cutoff)
        {
            history.Entries.RemoveAt(history.Entries.Count - 1);
        }
    }

    public static IEnumerable<CassieCommandLogEntry> GetFiltered(
        GameWorld world,
        string? categoryFilter = null)
    {
        // The cutoff is recomputed here because Trim runs only on Record, so entries can age past
        // the window between records. The query is deferred and reads the list only when
        // enumerated.
        var cutoff = world.GameMinute - CassieCommandHistoryState.RetentionMinutes;
        return world.CassieCommandHistory.Entries
            .Where(e => e.GameMinute >= cutoff)
            .Where(e => categoryFilter == null || MatchesFilter(e, categoryFilter));
    }

    private static bool MatchesFilter(CassieCommandLogEntry entry, string filter)
    {
        // Filters mix code prefixes, category and summary substrings, so one entry can match
        // several filters. A null filter skips this check, and an unrecognised filter name matches
        // every entry.
        return filter switch
        {
            "Lockdown" => entry.Code.StartsWith("ACT-02", StringComparison.Ordinal) ||
                          entry.Code.StartsWith("ACT-03", StringComparison.Ordinal) ||
                          entry.Code.StartsWith("LCK", StringComparison.Ordinal) ||
                          entry.Summary.Contains("封锁", StringComparison.Ordinal),
            "Isolation" => entry.Code.Contains("ISO", StringComparison.Ordinal) ||
                           entry.Summary.Contains("隔离", StringComparison.Ordinal),
            "MTF" => entry.Code.StartsWith("EXT-MTF", StringComparison.Ordinal) ||
                     entry.Code.StartsWith("MTF", StringComparison.Ordinal) ||
                     entry.Summary.Contains("MTF", StringComparison.OrdinalIgnoreCase),
            "Power" => entry.Code.StartsWith("PWR", StringComparison.Ordinal) ||
                       entry.Code.StartsWith("ACT-PWR", StringComparison.Ordinal) ||
                       entry.Summary.Contains("电力", StringComparison.Ordinal),
            "Protocol" => entry.Category == "Protocol",
            "Deception" => entry.Category == "Deception" ||
                           entry.WasDeceptive ||
                           entry.Code.StartsWith("DEC", StringComparison.Ordinal),
            _ => true
        };
    }
}
