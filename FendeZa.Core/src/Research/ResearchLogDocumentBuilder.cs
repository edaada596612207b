/*
 * Produces a Markdown export of research activity. A header gives the game day, version and local
 * export time. A snapshot section gives slot use, unlocked-node count, failed-sample total and
 * progress on each active project. A table then lists research events from the world's event log,
 * newest first. An event counts as research either by category or by its title starting with one
 * of the known prefixes.
 */
using System;
using System.Linq;
using System.Text;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

/// <summary>科研事件导出 Markdown。</summary>
public static class ResearchLogDocumentBuilder
{
    /// <summary>
    /// Prefix matching catches research-related events that were logged under other categories. The
    /// match is ordinal, so titles must begin with these exact characters.
    /// </summary>
    private static readonly string[] TitlePrefixes =
    {
        "研究开始", "研究取消", "研究完成", "研究事故", "研究灾难",
        "异常研究", "逆向工程", "研究赞助", "协作研究", "研究立项",
        "联合课题", "高级研究", "应用型产出", "模因防火墙", "科研扩建",
        "失败样本", "055 复核", "模因危害"
    };

    public static bool IsResearchEvent(GameEvent e)
    {
        // The category test runs first; titles are scanned only for events outside the Research
        // category.
        if (e.Category == GameEventCategory.Research)
            return true;
        return MatchesTitle(e.Title);
    }

    public static string Build(GameWorld world, string gameVersion)
    {
        var sb = new StringBuilder();
        // Local machine time, so the stamp reflects the player's clock, not game time.
        var now = DateTime.Now;
        sb.AppendLine("# 站点科研日志导出");
        sb.AppendLine();
        sb.AppendLine($"- **站点日**：第 {world.GameDay} 日");
        sb.AppendLine($"- **游戏版本**：{gameVersion}");
        sb.AppendLine($"- **导出时刻**：{now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine();

        int slots = ResearchVisibility.GetMaxConcurrentResearch(world);
        int active = ResearchVisibility.GetActiveResearchCount(world);
        sb.AppendLine("## 科研快照");
        sb.AppendLine();
        sb.AppendLine($"- 并行槽位：**{active}/{slots}**");
        sb.AppendLine($"- 已解锁节点：**{world.UnlockedTechs.Count}**");
        sb.AppendLine($"- 失败样本总数：**{FailedSampleLibrarySystem.GetTotalSampleCount(world)}**");
        if (world.ActiveResearchProgress.Count > 0)
        {
            sb.AppendLine("- 在研课题：");
            foreach (var (id, done) in world.ActiveResearchProgress)
            {
                var tech = world.TechRegistry.Get(id);
                if (tech is null)
                    continue;
                // Example: 7,000 points done on a 14,000-point node prints "50%". A zero cost
                // prints 0% instead of dividing by zero. Active IDs with no registered node are
                // left out of the list.
                float pct = tech.ResearchCost > 0 ? 100f * done / tech.ResearchCost : 0f;
                sb.AppendLine($"  - {tech.Name}（{pct:0.#}%）");
            }
        }

        sb.AppendLine();
        sb.AppendLine("## 科研事件");
        sb.AppendLine();
        sb.AppendLine("| 日/时刻 | 级别 | 标题 | 内容 |");
        sb.AppendLine("|---------|------|------|------|");

        // Newest events come first. Only what the event log currently holds can be exported.
        var rows = world.EventLog
            .Where(IsResearchEvent)
            .OrderByDescending(e => e.GameMinute);

        int count = 0;
        foreach (var e in rows)
        {
            count++;
            // A game day is 1,440 minutes and days count from 1. Example: minute 2,950 → 2,950 /
            // 1,440 = 2, plus 1 = day 3; the remainder 70 gives 01:10.
            long day = e.GameMinute / 1440L + 1L;
            long rem = e.GameMinute % 1440L;
            long h = rem / 60L;
            long m = rem % 60L;
            string time = $"{h:D2}:{m:D2}";
            // Pipes in the message are escaped so they do not split the Markdown table row into
            // extra columns.
            string msg = e.Message.Replace("|", "\\|", StringComparison.Ordinal);
            sb.AppendLine($"| D{day} {time} | {e.Severity} | {e.Title} | {msg} |");
        }

        if (count == 0)
        {
            // A placeholder row keeps the table well-formed when no event matched.
            sb.AppendLine("| — | — | （无匹配条目） | EventLog 上限 100 条，仅导出当前快照 |");
        }

        sb.AppendLine();
        sb.AppendLine("---");
        sb.AppendLine("*由 FendeZa 科研面板导出。EventLog 为滚动缓冲区，非全战役史。*");
        return sb.ToString();
    }

    private static bool MatchesTitle(string title)
    {
        foreach (var prefix in TitlePrefixes)
        {
            if (title.StartsWith(prefix, StringComparison.Ordinal))
                return true;
        }

        return false;
    }
}
