/*
 * Uses the Steam service when the client starts and the shared no-op service otherwise, and
 * registers that choice with the tracker.
 */
using FendeZa.Core.Platform;

namespace FendeZa.Platform.Steam;

public static class SteamBootstrap
{
    public static IPlatformAchievementService Initialize(string gameRoot, uint appId = 480)
    {
        var svc = SteamAchievementService.TryInitialize(appId)
            ?? (IPlatformAchievementService)NoOpAchievementService.Instance;

        SteamAchievementTracker.Initialize(gameRoot, svc);
        return svc;
    }
}
