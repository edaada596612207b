/*
 * Downloads the release zip into a temp folder named after the target version and checks it
 * against the expected SHA-256. It then extracts the zip into a staging folder, waits for the game
 * to exit and hands the staging folder to DeferredUpdateApplier. RunAsync runs these steps
 * strictly in that order and reports a stage before each one. A step that throws stops the chain,
 * so an unverified package is never extracted.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using FendeZa.Core.Updates;

namespace FendeZa.Updater
{
    internal sealed class UpdateEngine
    {
        private readonly UpdateArgs _args;
        private readonly string _workRoot;
        private readonly string _zipPath;
        private readonly string _stagingDir;

        public UpdateEngine(UpdateArgs args)
        {
            _args = args;
            // For example, target version 1.2.0 gives %TEMP%\FendeZaUpdate\1.2.0, which holds the
            // zip and a staging subfolder, so repeated runs for one version reuse the same folder.
            _workRoot = Path.Combine(Path.GetTempPath(), "FendeZaUpdate", args.TargetVersion);
            _zipPath = Path.Combine(_workRoot, UpdateConstants.GetReleaseZipFileName(args.TargetVersion));
            _stagingDir = Path.Combine(_workRoot, "staging");
        }

        public async Task RunAsync(IProgress<UpdateProgressReport> progress, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(_workRoot);
            // Leftover staging content must be removed first, because the two-argument
            // ZipFile.ExtractToDirectory throws if a file it would write already exists.
            if (Directory.Exists(_stagingDir))
            {
                Directory.Delete(_stagingDir, recursive: true);
            }

            progress.Report(new UpdateProgressReport { Stage = "正在下载更新包…" });
            await DownloadAsync(progress, cancellationToken).ConfigureAwait(false);

            progress.Report(new UpdateProgressReport { Stage = "正在校验文件完整性…" });
            await VerifySha256Async(cancellationToken).ConfigureAwait(false);

            progress.Report(new UpdateProgressReport { Stage = "正在解压更新包…" });
            await ExtractAsync(cancellationToken).ConfigureAwait(false);

            progress.Report(new UpdateProgressReport { Stage = "正在准备安装…" });
            await WaitForGameProcessExitAsync(cancellationToken).ConfigureAwait(false);

            progress.Report(new UpdateProgressReport { Stage = "正在安装更新…" });
            DeferredUpdateApplier.Schedule(_args, _stagingDir, Process.GetCurrentProcess().Id, _workRoot);

            progress.Report(new UpdateProgressReport { Stage = "更新即将完成" });
        }

        private async Task DownloadAsync(IProgress<UpdateProgressReport> progress, CancellationToken cancellationToken)
        {
            // The old zip is deleted because the FileStream below uses FileMode.CreateNew, which
            // throws on an existing file.
            if (File.Exists(_zipPath))
            {
                File.Delete(_zipPath);
            }

            using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("FendeZaUpdater/1.0");

            // ResponseHeadersRead returns as soon as the headers arrive, so the body streams to
            // disk in 80 KB chunks instead of being buffered whole in memory.
            using var response = await http.GetAsync(_args.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            // ContentLength is null when the server sends no length. Interim reports pass that
            // null on, and the final report substitutes the received count.
            var total = response.Content.Headers.ContentLength;
            using var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using var output = new FileStream(_zipPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);

            var buffer = new byte[81920];
            long received = 0;
            var netSw = Stopwatch.StartNew();
            var tickSw = Stopwatch.StartNew();

            while (true)
            {
                var read = await input.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    break;
                }

                await output.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                received += read;

                // Reports are throttled to at most one per 120 ms. Speed is the average since the
                // request started, so 6,000,000 bytes after 2 s gives 3,000,000 bytes per second.
                if (tickSw.ElapsedMilliseconds >= 120)
                {
                    progress.Report(new UpdateProgressReport
                    {
                        Stage = "正在下载更新包…",
                        BytesReceived = received,
                        TotalBytes = total,
                        BytesPerSecond = netSw.Elapsed.TotalSeconds > 0 ? received / netSw.Elapsed.TotalSeconds : 0,
                    });
                    tickSw.Restart();
                }
            }

            // This report is always sent, so the final byte count reaches the UI even when the
            // last chunks fell inside a 120 ms window.
            progress.Report(new UpdateProgressReport
            {
                Stage = "正在下载更新包…",
                BytesReceived = received,
                TotalBytes = total ?? received,
                BytesPerSecond = netSw.Elapsed.TotalSeconds > 0 ? received / netSw.Elapsed.TotalSeconds : 0,
            });
        }

        private async Task VerifySha256Async(CancellationToken cancellationToken)
        {
            // The expected hash is trimmed and compared case-insensitively against the uppercase
            // hex of the computed hash.
            var expected = _args.Sha256.Trim();
            if (string.IsNullOrWhiteSpace(expected))
            {
                throw new InvalidOperationException("更新清单缺少 SHA256 校验值。");
            }

            using var stream = new FileStream(_zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var sha256 = SHA256.Create();
            // The token only keeps the task from starting; once ComputeHash runs, it reads the
            // whole file before cancellation is noticed.
            var hash = await Task.Run(() => sha256.ComputeHash(stream), cancellationToken).ConfigureAwait(false);
            // BitConverter.ToString gives dash-separated pairs like 9F-0A, and removing the dashes
            // leaves the 64 hex digits compared below.
            var actual = BitConverter.ToString(hash).Replace("-", "");
            if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("更新包校验失败，文件可能已损坏或被篡改。");
            }
        }

        private Task ExtractAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Directory.CreateDirectory(_stagingDir);
            ZipFile.ExtractToDirectory(_zipPath, _stagingDir);
            return Task.CompletedTask;
        }

        private async Task WaitForGameProcessExitAsync(CancellationToken cancellationToken)
        {
            var gameExePath = Path.GetFullPath(Path.Combine(_args.GameDir, _args.RestartExe));
            var attempt = 0;
            // Checks at most 240 times, 250 ms apart, for about 60 s in total. After that it
            // returns without error, installation is scheduled anyway, and the script's own wait
            // covers a game that is still running.
            while (attempt < 240)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!IsGameRunning(gameExePath))
                {
                    return;
                }

                await Task.Delay(250, cancellationToken).ConfigureAwait(false);
                attempt++;
            }
        }

        /// <summary>
        /// Matches by process name first, then by full main-module path, so a same-named process
        /// elsewhere doesn't count. If the path can't be read, the catch treats the process as the
        /// game so that it still blocks.
        /// </summary>
        private static bool IsGameRunning(string gameExeFullPath)
        {
            var baseName = Path.GetFileNameWithoutExtension(gameExeFullPath);
            foreach (var proc in Process.GetProcessesByName(baseName))
            {
                using (proc)
                {
                    try
                    {
                        var modulePath = proc.MainModule?.FileName;
                        if (modulePath is not null &&
                            string.Equals(Path.GetFullPath(modulePath), gameExeFullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
