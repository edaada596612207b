/*
 * Drives the update check against a local HttpListener on a free loopback port, pointing the game
 * at it through meta/site_config.json beside the test binaries. Serve answers one request with a
 * JSON manifest and returns the path that was asked for, so each FetchLatestAsync call needs its
 * own Serve started first. The first test walks through three results: nothing listening, a newer
 * version, and the same version. The second checks the command line the updater gets, caught by a
 * fake mono script placed first on PATH.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using FendeZa.Core;
using FendeZa.Core.Updates;
using FendeZa.Desktop;
using FendeZa.Platform;
using FendeZa.Updates;

namespace FendeZa.Tests;

public class UpdateCheckTests
{
    [Fact]
    public async Task UpdateCheck_ComparesManifestVersion_AndUnreachableSiteLetsTheGameStart()
    {
        var port = FreePort();
        var configPath = Path.Combine(AppContext.BaseDirectory, "meta", "site_config.json");
        Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
        File.WriteAllText(configPath, $$"""{"siteBaseUrl": "http://127.0.0.1:{{port}}"}""");
        try
        {
            // The listener has not started yet, so the check reports OfflineOrUnavailable instead
            // of throwing.
            Assert.IsType<UpdateCheckResult.OfflineOrUnavailable>(await UpdateChecker.FetchLatestAsync(GameMetadata.Version));

            using var site = new HttpListener();
            site.Prefixes.Add($"http://127.0.0.1:{port}/");
            site.Start();
            var newer = Serve(site, """{"version":"99.0.0","downloadUrl":"http://127.0.0.1/p.zip","sha256":"ab"}""");
            var required = Assert.IsType<UpdateCheckResult.UpdateRequired>(await UpdateChecker.FetchLatestAsync(GameMetadata.Version));
            Assert.Equal("99.0.0", required.Manifest.Version);
            // Awaiting the served task after the fetch gives the path the checker requested.
            Assert.Equal("/api/game/update/latest", await newer);

            _ = Serve(site, $$"""{"version":"{{GameMetadata.Version}}"}""");
            Assert.IsType<UpdateCheckResult.UpToDate>(await UpdateChecker.FetchLatestAsync(GameMetadata.Version));
        }
        finally
        {
            File.Delete(configPath);
        }
    }

    [Fact]
    public async Task NewerVersion_StartsTheUpdaterBesideTheLauncher_ThroughMonoOffWindows()
    {
        var port = FreePort();
        // The trailing separator is trimmed so this matches the --game-dir value expected below.
        var gameDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var configPath = Path.Combine(gameDir, "meta", "site_config.json");
        var updaterPath = Path.Combine(gameDir, "Updater不要点我.exe");
        // A mono first on PATH that writes down its arguments.
        var bin = Directory.CreateTempSubdirectory().FullName;
        var argsPath = Path.Combine(bin, "args.txt");
        // The script writes to a temporary name and then renames it, so the existence check below
        // never sees a half-written file.
        File.WriteAllText(Path.Combine(bin, "mono"), $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{argsPath}.tmp' && mv '{argsPath}.tmp' '{argsPath}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "mono"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
        File.WriteAllText(configPath, $$"""{"siteBaseUrl": "http://127.0.0.1:{{port}}"}""");
        File.WriteAllText(updaterPath, "");
        try
        {
            using var site = new HttpListener();
            site.Prefixes.Add($"http://127.0.0.1:{port}/");
            site.Start();
            _ = Serve(site, """{"version":"99.0.0","downloadUrl":"http://127.0.0.1/p.zip","sha256":"ab"}""");
            GamePlatform.Initialize(new DesktopPlatformServices());

            // The call returns false when it hands off to the updater. The updater process runs on
            // its own, so the test polls up to ten seconds for the args file.
            Assert.False(await UpdateBootstrap.EnsureUpToDateOrLaunchUpdaterAsync());
            Assert.True(SpinWait.SpinUntil(() => File.Exists(argsPath), 10000));
            // mono receives the updater path first, then the manifest's download URL, checksum and
            // version, and the launcher name to restart.
            Assert.Equal(
                [updaterPath, "--game-dir", gameDir, "--download-url", "http://127.0.0.1/p.zip", "--sha256", "ab",
                 "--target-version", "99.0.0", "--restart", "站点主管-收容协议 启动游戏.exe"],
                File.ReadAllLines(argsPath));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            File.Delete(configPath);
            File.Delete(updaterPath);
        }
    }

    private static async Task<string> Serve(HttpListener site, string json)
    {
        var context = await site.GetContextAsync();
        var body = Encoding.UTF8.GetBytes(json);
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(body);
        context.Response.Close();
        return context.Request.Url!.AbsolutePath;
    }

    /// <summary>
    /// Binding to port 0 lets the system pick an unused port. The listener stops at once, so the
    /// port is free for the test's HttpListener, or stays unused.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
