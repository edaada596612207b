/*
 * Writes the Markdown research log to a "ResearchLogs" folder under the given root, creating the
 * folder if needed. The file name is built from the game day and the local time to the minute.
 * Success or failure is reported through the return value instead of an exception.
 */
using System;
using System.IO;
using System.Text;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

public static class ResearchLogExportService
{
    public static bool TryExport(GameWorld world, string outputRoot, out string path, out string? error)
    {
        path = "";
        error = null;
        try
        {
            var dir = Path.Combine(outputRoot, "ResearchLogs");
            Directory.CreateDirectory(dir);
            // The stamp stops at minutes, so two exports on the same game day within one minute
            // produce the same name, and the second write replaces the first.
            string stamp = DateTime.Now.ToString("yyyyMMdd-HHmm");
            string name = $"research-log-day{world.GameDay}-{stamp}.md";
            path = Path.Combine(dir, name);
            string content = ResearchLogDocumentBuilder.Build(world, GameMetadata.Version);
            File.WriteAllText(path, content, Encoding.UTF8);
            return true;
        }
        catch (Exception ex)
        {
            // Any exception becomes false plus its message. path may already hold the target file
            // name when the failure happens at the write step.
            error = ex.Message;
            return false;
        }
    }
}
