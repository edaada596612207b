/*
 * Hands auth links from a second launch to the running game through a text file in the user's
 * local application data folder, one trimmed link per line. DrainPending reads every non-blank
 * line and then deletes the file. Gate serializes these calls within one process only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FendeZa.Platform.Account;

/// <summary>网页→已运行游戏：授权链接经本地文件队列中转，由运行中的游戏读取。</summary>
public static class AuthCallbackRelay
{
    private static readonly object Gate = new();

    private static string QueuePath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "FendeZa",
            "auth_callback.queue");

    public static void Persist(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
            return;
        lock (Gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(QueuePath)!);
            // Trimming before appending keeps each link on a single line of its own.
            File.AppendAllText(QueuePath, uri.Trim() + Environment.NewLine);
        }
    }

    public static void ForwardFromCommandLine(IEnumerable<string> args)
    {
        foreach (var arg in args)
        {
            if (arg.StartsWith("fendeza://", StringComparison.OrdinalIgnoreCase))
                Persist(arg);
        }
    }

    public static IEnumerable<string> DrainPending()
    {
        lock (Gate)
        {
            if (!File.Exists(QueuePath))
                return Array.Empty<string>();
            var lines = File.ReadAllLines(QueuePath)
                .Select(static line => line.Trim())
                .Where(static line => line.Length > 0)
                .ToList();
            try
            {
                // A failed delete is ignored, so the same links can be returned again by the next
                // drain.
                File.Delete(QueuePath);
            }
            catch
            {
            }
            return lines;
        }
    }
}
