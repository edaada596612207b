/*
 * Writes the builder's Markdown to a SOP folder under outputRoot, naming the file by game day and
 * local time. Any exception is returned as false with its message instead of being thrown.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Containment;

/// <summary>导出站点 SOP 文本摘要。</summary>
public static class ContainmentSopExportService
{
    public static bool TryExport(GameWorld world, string outputRoot, out string path, out string? error)
    {
        path = "";
        error = null;
        try
        {
            var dir = Path.Combine(outputRoot, "SOP");
            Directory.CreateDirectory(dir);
            // The stamp has minute resolution, so two exports on the same day within one minute
            // share a path and the later one overwrites the earlier.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmm");
            var name = $"site-sop-day{world.GameDay}-{stamp}.md";
            path = Path.Combine(dir, name);
            var text = ContainmentSopDocumentBuilder.Build(world, GameMetadata.Version);
            File.WriteAllText(path, text, System.Text.Encoding.UTF8);
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }
}
