/*
 * Writes a Markdown post-mortem for one breach record into a FendeZa/Incidents folder under the
 * user's local application data. TryExport builds the path and the file name from the world's game
 * day, the record's SCP id and the wall-clock time, then asks BuildMarkdown for the text and
 * writes it as UTF-8. Any exception along the way is swallowed, so a failed export never reaches
 * the caller. BuildMarkdown turns the record's game-minute stamps into day and clock text and
 * takes the resolution label from FormatResolution.
 */
using System.Text;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Containment;

public static class BreachIncidentExportService
{
    public static void TryExport(GameWorld world, BreachIncidentRecord record)
    {
        try
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "FendeZa",
                "Incidents");
            Directory.CreateDirectory(dir);
            // The stamp is local time to the minute, so two exports for the same game day and SCP
            // within one minute get the same name, and the later write replaces the earlier file.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmm");
            var file = Path.Combine(dir, $"incident-day{world.GameDay}-{record.ScpId}-{stamp}.md");
            var content = BuildMarkdown(world, record);
            File.WriteAllText(file, content, Encoding.UTF8);
        }
        catch
        {
            // export best-effort only
        }
    }

    static string BuildMarkdown(GameWorld world, BreachIncidentRecord record)
    {
        // A record whose end is not after its start reports zero duration instead of a negative
        // one; 125 minutes gives 2 hours 5 minutes.
        long dur = record.EndedMinute > record.StartedMinute
            ? record.EndedMinute - record.StartedMinute
            : 0L;
        long durH = dur / 60L;
        long durM = dur % 60L;

        var sb = new StringBuilder();
        sb.Append($"# 突破复盘报告 — {record.ScpName}\n");
        sb.Append('\n');
        sb.Append($"- **站点**：{NarrativeCatalog.FormatSiteReference(null)}\n");
        sb.Append($"- **异常编号**：{record.ScpId}\n");
        // Minute 1500 prints as day 2 (1500 / 1440 + 1) at 01:00, since 1500 % 1440 is 60, 60 / 60
        // is 1, and 1500 % 60 is 0.
        sb.Append($"- **开始时间**：第 {record.StartedMinute / 1440L + 1L} 日 {(record.StartedMinute % 1440L) / 60L:D2}:{record.StartedMinute % 60L:D2}\n");
        sb.Append($"- **结束时间**：第 {record.EndedMinute / 1440L + 1L} 日 {(record.EndedMinute % 1440L) / 60L:D2}:{record.EndedMinute % 60L:D2}\n");
        sb.Append($"- **持续时长**：{durH} 小时 {durM} 分钟\n");
        sb.Append($"- **峰值升级阶段**：{record.PeakEscalationStage}\n");
        sb.Append($"- **编内伤亡**：{record.StaffCasualties}\n");
        sb.Append($"- **处置方式**：{FormatResolution(record.ResolutionMethod)}\n");
        sb.Append($"- **罚款**：¥{record.FineAmount:N0}\n");
        sb.Append($"- **sector**：{record.SectorKey}\n");
        sb.Append('\n');
        sb.Append("## 合规检查摘要\n");
        sb.Append('\n');
        sb.Append($"{NarrativeCatalog.FormatPostMortemComplianceChecklist(record.ScpId)}\n");
        sb.Append('\n');
        sb.Append("---\n");
        sb.Append($"自动生成 · 游戏日 {world.GameDay}");
        return sb.ToString();
    }

    static string FormatResolution(BreachResolutionMethod method) => method switch
    {
        BreachResolutionMethod.ManualRecontain => "手动收容规程",
        BreachResolutionMethod.MtfRecall => "MTF 紧急召回",
        BreachResolutionMethod.ObjectRecovery => "封存/复位",
        BreachResolutionMethod.AutoContainment => "自动再收容",
        _ => "未知"
    };
}
