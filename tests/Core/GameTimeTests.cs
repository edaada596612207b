/*
 * Checks how the game clock turns minutes into days and clock times, and that a run with an
 * Outcome set stops advancing. NewGame gives a bootstrapped, started world and a separate
 * SimulationEngine, which is handed the world on each Update call.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Tests;

public class GameTimeTests
{
    private static (GameWorld World, SimulationEngine Engine) NewGame()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        return (world, new SimulationEngine());
    }

    [Theory]
    [InlineData(0L, 1)]
    [InlineData(GameCalendar.MinutesPerDay - 1L, 1)]
    [InlineData(GameCalendar.MinutesPerDay, 2)]
    [InlineData(10L * GameCalendar.MinutesPerDay + 90L, 11)]
    public void GameDay_CountsWholeDaysFromOne(long minute, int expectedDay)
    {
        // GameDay is whole days elapsed plus one. 10 * MinutesPerDay + 90 is ten full days and 90
        // minutes, so day 11, and MinutesPerDay - 1 is still day 1.
        var world = new GameWorld { GameMinute = minute };

        Assert.Equal(expectedDay, world.GameDay);
    }

    [Fact]
    public void Timeline_ShowsDayAndClockTimeOfAGameMinute()
    {
        var world = new GameWorld();
        world.EthicsCases.Add(new EthicsCase
        {
            Id = "case.1",
            Title = "审查",
            Description = "",
            OpenedAtMinute = GameCalendar.MinutesPerDay - 1,
            DeadlineMinute = GameCalendar.MinutesPerDay + 90
        });

        // The entry's day comes from OpenedAtMinute, which is day 1, while the summary shows the
        // deadline MinutesPerDay + 90 as day 2 at 01:30.
        var entry = Assert.Single(IncidentTimelineQuery.GetEntries(world, IncidentTimelineFilter.Ethics));

        Assert.Equal(1, entry.GameDay);
        Assert.Equal("截止 第2日 01:30", entry.Summary);
    }

    [Theory]
    [InlineData(GameOutcome.Won)]
    [InlineData(GameOutcome.Lost)]
    public void EndedRun_FreezesClockAndSystems(GameOutcome outcome)
    {
        var (world, engine) = NewGame();
        engine.Update(world, 1f);
        var minute = world.GameMinute;
        var events = world.EventLog.Count;

        world.Outcome = outcome;
        // Runs as many one-second frames as there are ticks in a game day; the clock, the event
        // log and the outcome must all stay where they were.
        for (var frame = 0; frame < GameCalendar.MinutesPerDay / SimulationEngine.MinutesPerTick; frame++)
            engine.Update(world, 1f);

        Assert.Equal(minute, world.GameMinute);
        Assert.Equal(events, world.EventLog.Count);
        Assert.Equal(outcome, world.Outcome);
    }

    [Fact]
    public void Bankruptcy_LosesTheRun_ThenTheClockStops()
    {
        var (world, engine) = NewGame();
        // One unit below the effective threshold is enough for a single update to end the run.
        world.Balance = BankruptcyReorganizationSystem.GetEffectiveBankruptcyThreshold(world) - 1m;

        engine.Update(world, 1f);
        Assert.Equal(GameOutcome.Lost, world.Outcome);
        Assert.Equal(LossCause.Bankruptcy, world.LossCause);

        var minute = world.GameMinute;
        engine.Update(world, 5f);
        Assert.Equal(minute, world.GameMinute);
    }
}
