/*
 * Runs the pre-launch update check, unless the platform or an environment variable skips it. It
 * fetches the latest manifest for the current version. When an update is required, it starts the
 * external updater with the download details and tells the caller to exit. If the updater is
 * missing, it offers a manual download instead. Offline, up-to-date and unrecognised results all
 * let the game start.
 */
using System.Diagnostics;
using FendeZa.Core;
using FendeZa.Core.Updates;
using FendeZa.Platform;

namespace FendeZa.Updates;

public static class UpdateBootstrap
{
    private const string UpdaterExecutableName = "Updater不要点我.exe";

    /// <summary>
    /// 启动游戏前检查更新。若需更新并已拉起 Updater，返回 false 以退出本进程。
    /// </summary>
    public static async Task<bool> EnsureUpToDateOrLaunchUpdaterAsync()
    {
        if (GamePlatform.SkipAutoUpdate || ShouldSkipUpdateCheck())
            return true;

        var result = await UpdateChecker.FetchLatestAsync(GameMetadata.Version).ConfigureAwait(false);
        // Only UpdateRequired yields false, which tells the caller to exit rather than run the
        // game.
        return result switch
        {
            UpdateCheckResult.OfflineOrUnavailable => true,
            UpdateCheckResult.UpToDate => true,
            UpdateCheckResult.UpdateRequired required => LaunchUpdater(required.Manifest),
            _ => true,
        };
    }

    private static bool ShouldSkipUpdateCheck()
    {
        var skip = Environment.GetEnvironmentVariable("FENDEZA_SKIP_UPDATE");
        // Only an exact "1", or "true" in any letter case, skips the check; unset, empty or values
        // such as "yes" do not.
        return string.Equals(skip, "1", StringComparison.Ordinal)
               || string.Equals(skip, "true", StringComparison.OrdinalIgnoreCase);
    }

    private static bool LaunchUpdater(UpdateManifest manifest)
    {
        // Trailing separators are trimmed so the quoted --game-dir value does not end in a
        // backslash, which Windows argument parsing would read as escaping the closing quote.
        var gameDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var updaterPath = Path.Combine(gameDir, UpdaterExecutableName);

        if (!File.Exists(updaterPath))
        {
            ShowManualUpdateDialog(manifest);
            return false;
        }

        var psi = new ProcessStartInfo
        {
            FileName = updaterPath,
            Arguments = string.Join(' ',
                Quote("--game-dir", gameDir),
                Quote("--download-url", manifest.DownloadUrl),
                Quote("--sha256", manifest.Sha256),
                Quote("--target-version", manifest.Version),
                Quote("--restart", "站点主管-收容协议 启动游戏.exe")),
            WorkingDirectory = gameDir,
            UseShellExecute = true,
        };

        // The updater is a .NET Framework program; off Windows it runs through Mono, with the same
        // arguments.
        if (!OperatingSystem.IsWindows())
        {
            // mono takes the updater path as its first argument, followed by the original argument
            // string.
            psi.Arguments = $"\"{updaterPath}\" {psi.Arguments}";
            psi.FileName = "mono";
        }

        Process.Start(psi);
        return false;
    }

    private static void ShowManualUpdateDialog(UpdateManifest manifest)
    {
        var result = NativeDialog.Show(
            $"发现新版本 v{manifest.Version}（当前 v{GameMetadata.Version}）。\n\n" +
            $"未找到更新程序「{UpdaterExecutableName}」。\n" +
            "请下载最新安装包（setup.exe）运行安装，或等待自动更新。",
            "站点主管：收容协议",
            NativeDialogButtons.YesNo);

        // Prefers the installer URL and falls back to the package download URL when it is blank.
        var downloadUrl = !string.IsNullOrWhiteSpace(manifest.InstallerUrl)
            ? manifest.InstallerUrl
            : manifest.DownloadUrl;

        if (result == NativeDialogResult.Yes && !string.IsNullOrWhiteSpace(downloadUrl))
        {
            Process.Start(new ProcessStartInfo { FileName = downloadUrl, UseShellExecute = true });
        }
    }

    private static string Quote(string name, string value)
        => $"{name} \"{value.Replace("\"", "\\\"")}\"";
}
