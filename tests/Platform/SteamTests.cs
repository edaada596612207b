/*
 * Checks that `SteamBootstrap` returns the no-op achievement service when the environment variable
 * is unset and the Steam service when it is set. It also checks that a stat added through the
 * tracker reads back from `SteamUserStats`.
 */
using FendeZa.Core.Platform;
using FendeZa.Platform.Steam;
using Steamworks;

namespace FendeZa.Tests;

public class SteamTests
{
    [Fact]
    public void WithoutSteam_NoOpServiceIsUsed_WithSteam_StatReachesSteam()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("STEAMWORKS_STANDIN_RUNNING", null);
        Assert.Same(NoOpAchievementService.Instance, SteamBootstrap.Initialize(root));

        Environment.SetEnvironmentVariable("STEAMWORKS_STANDIN_RUNNING", "1");
        try
        {
            using var steam = Assert.IsType<SteamAchievementService>(SteamBootstrap.Initialize(root));
            SteamAchievementTracker.AddStat("STAT_MTF_RECALLS", 3);
            Assert.Equal(3, SteamUserStats.GetStatInt("STAT_MTF_RECALLS"));
        }
        finally
        {
            // Clearing the variable leaves it unset for the tests that run afterwards.
            Environment.SetEnvironmentVariable("STEAMWORKS_STANDIN_RUNNING", null);
        }
    }
}
