/*
 * Turns the updater's "--key value" command line into game folder, download URL, expected SHA-256,
 * target version and restart executable. TryParse returns null if any of the first four is
 * missing. The current version comes from GameMetadata, not from the arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FendeZa.Core;

namespace FendeZa.Updater
{
    internal sealed class UpdateArgs
    {
        public string GameDir { get; set; }
        public string DownloadUrl { get; set; }
        public string Sha256 { get; set; }
        public string TargetVersion { get; set; }
        public string RestartExe { get; set; }
        public string CurrentVersion => GameMetadata.Version;

        public static UpdateArgs? TryParse(string[] args)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--", StringComparison.Ordinal))
                {
                    continue;
                }

                var key = args[i].Substring(2);
                // A flag takes a value only when the next token doesn't start with "--". So
                // "--sha256 --game-dir D" leaves sha256 unset, and a repeated key keeps its last
                // value.
                if (i + 1 < args.Length && !args[i + 1].StartsWith("--", StringComparison.Ordinal))
                {
                    map[key] = args[++i];
                }
            }

            if (!map.TryGetValue("game-dir", out var gameDir) ||
                !map.TryGetValue("download-url", out var url) ||
                !map.TryGetValue("sha256", out var sha) ||
                !map.TryGetValue("target-version", out var target))
            {
                return null;
            }

            map.TryGetValue("restart", out var restart);
            // A missing or blank --restart falls back to the default launcher name. GameDir is
            // made absolute so that later joins and path comparisons use full paths.
            restart = string.IsNullOrWhiteSpace(restart) ? "站点主管-收容协议 启动游戏.exe" : restart;

            return new UpdateArgs
            {
                GameDir = Path.GetFullPath(gameDir),
                DownloadUrl = url,
                Sha256 = sha,
                TargetVersion = target,
                RestartExe = restart,
            };
        }
    }
}
