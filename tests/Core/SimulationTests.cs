using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;

namespace FendeZa.Tests;

public class SimulationTests
{
    /// <summary>
    /// Starts a game the way FendeZaGame does (Bootstrap, StartNewGame) and feeds the same
    /// SimulationEngine one-second frames at normal speed: each frame runs one 3-minute tick.
    /// </summary>
    private static (GameWorld World, SimulationEngine Engine) NewGame()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        return (world, new SimulationEngine());
    }

    [Fact]
    public void NewGame_AdvancesThreeDays_ThroughTheEngine()
    {
        var (world, engine) = NewGame();
        var startDay = world.GameDay;

        for (var frame = 0; frame < 3 * 1440 / SimulationEngine.MinutesPerTick; frame++)
            engine.Update(world, 1f);

        Assert.Equal(startDay + 3, world.GameDay);
        Assert.Equal(GameOutcome.Playing, world.Outcome);
        Assert.NotEmpty(world.Personnel);
    }

    [Fact]
    public void PausedGame_DoesNotAdvance_AndKeepsNoBacklog()
    {
        var (world, engine) = NewGame();
        var startMinute = world.GameMinute;

        world.IsPaused = true;
        engine.Update(world, 600f);
        Assert.Equal(startMinute, world.GameMinute);

        world.IsPaused = false;
        engine.Update(world, 1f);
        Assert.Equal(startMinute + SimulationEngine.MinutesPerTick, world.GameMinute);
    }

    [Fact]
    public void WarheadLaunch_RefusedAfterAuthorization_IsLogged_ButARefusedRequestIsNot()
    {
        var (world, _) = NewGame();
        var events = world.EventLog.Count;
        Assert.False(WarheadLaunchAuthSystem.TryBeginPendingSingle(world, WarheadType.Alpha, "cmd", null, out _));
        Assert.Equal(events, world.EventLog.Count);

        world.WarheadLaunchAuth.PendingKind = WarheadLaunchPendingKind.Single;
        world.WarheadLaunchAuth.DirectorConfirmed = true;
        world.WarheadLaunchAuth.CassieCoSigned = true;
        Assert.False(WarheadLaunchAuthSystem.TryExecuteAuthorizedLaunch(world, out var reason));
        Assert.Contains(world.EventLog, e => e.Message.Contains(reason!));
    }

    [Fact]
    public void ContainmentCatalog_ListsOnlyScpsTheSiteKnows_AReportedOneJoins()
    {
        var (world, _) = NewGame();
        bool Listed(string scpId) => GameMenuFilter.ShowScpInCatalog(world.GameMenu, scpId);

        Assert.True(Listed("scp-999"));
        var unknown = world.ScpRegistry.All.Keys.First(scpId => !Listed(scpId));
        ScpReportSystem.ReportScp(world, unknown, world.GameMinute, silent: true);
        Assert.True(Listed(unknown));
    }
}
