/*
 * Keeps one achievement service created at game start, pumps its callbacks on each tick and
 * disposes it at shutdown; before Initialize or after Shutdown, Tick and Shutdown do nothing.
 */
using FendeZa.Platform;
using FendeZa.Platform.Steam;

namespace FendeZa.Desktop;

public static class DesktopPlatformBootstrap
{
    private const uint SteamAppId = 0u;

    private static SteamAchievementService? _steam;

    public static void Initialize(string gameRoot)
    {
        // A null or differently typed result leaves the field null.
        _steam = SteamBootstrap.Initialize(gameRoot, SteamAppId) as SteamAchievementService;
    }

    public static void Tick()
    {
        _steam?.RunCallbacks();
    }

    public static void Shutdown()
    {
        _steam?.Dispose();
        _steam = null;
    }
}
