using FendeZa.Core.Build;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Save;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Simulation;

namespace FendeZa.Tests;

public class SaveTests
{
    [Fact]
    public void Save_WrittenAndLoadedBack_GivesTheSameWorld()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        var engine = new SimulationEngine();
        // Two days of ticks, so the saved state differs from a fresh game.
        for (var frame = 0; frame < 2 * 1440 / SimulationEngine.MinutesPerTick; frame++)
            engine.Update(world, 1f);
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "slot1.json");

        SaveManager.Save(world, path, label: "测试");
        var loaded = new GameWorld();
        // Bootstrap without StartNewGame; Load alone must fill the world.
        loaded.Bootstrap();
        SaveManager.Load(loaded, path);

        Assert.Equal(world.GameMinute, loaded.GameMinute);
        Assert.Equal(world.Balance, loaded.Balance);
        Assert.Equal(world.Personnel.Select(p => p.Id).Order(), loaded.Personnel.Select(p => p.Id).Order());
        Assert.Equal(
            world.Site.AllStructures().Select(s => (s.Structure.InstanceId, s.Floor, s.Structure.GridX, s.Structure.GridY)).OrderBy(s => s.InstanceId),
            loaded.Site.AllStructures().Select(s => (s.Structure.InstanceId, s.Floor, s.Structure.GridX, s.Structure.GridY)).OrderBy(s => s.InstanceId));
        // One zone cell on the middle floor checks that the zone map round-trips.
        Assert.Equal(world.Site.GetZoneMap(SiteFloor.Middle).GetZone(30, 20), loaded.Site.GetZoneMap(SiteFloor.Middle).GetZone(30, 20));
    }

    /// <summary>A breach whose waste overflows storage and a D-class test outside a test chamber pollute cells that a save keeps.</summary>
    [Fact]
    public void Save_WithPollutionFromWasteOverflowAndDClassTests_KeepsItsSources()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        var cell = world.GetAllRooms().First(r => r.AssignedScpId == "scp-999");
        // A large stockpile makes the breach's waste overflow storage.
        world.Logistics.HazardousWasteStockpile = 1000;
        HazardousWasteSystem.OnBreach(world, "scp-999", cell.InstanceId);
        DClassTestIsolationSystem.ApplyNonCompliantPenalty(world, "scp-999", world.ScpRegistry.Get("scp-999")!);
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "slot1.json");

        SaveManager.Save(world, path);
        var loaded = new GameWorld();
        loaded.Bootstrap();
        SaveManager.Load(loaded, path);
        var sources = loaded.PollutedCells.Values.Select(c => c.Source).ToList();
        Assert.Contains(PollutionSource.HazardousWaste, sources);
        Assert.Contains(PollutionSource.DClassTest, sources);
    }

    [Fact]
    public void Save_WithUnreadablePoisonCategoryAndTheftPhase_RestoresTheirFallbacks()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        // The deadline is long.MaxValue so the poisoning is still active at the day check below.
        world.CiInsurgency.ActivePoison = new CiSupplyPoisonState { Category = CiPoisonCategory.Water, ResolveDeadlineMinute = long.MaxValue };
        world.SerpentsHand.ActiveTheft = new ShTheftState { TargetScpId = "scp-999", Phase = ShTheftPhase.Exfiltration };
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "slot1.json");
        SaveManager.Save(world, path);
        // The names are swapped for enum names that do not exist, to reach the load fallbacks:
        // UnitAccess for the phase, SitePersonnel for the category.
        var json = SaveFileWriter.ReadGameSave(path)
            .Replace("\"category\": \"Water\"", "\"category\": \"Sewage\"")
            .Replace("\"phase\": \"Exfiltration\"", "\"phase\": \"Grab\"");

        var loaded = new GameWorld();
        loaded.Bootstrap();
        SaveManager.LoadFromJson(loaded, json);
        Assert.Equal(ShTheftPhase.UnitAccess, loaded.SerpentsHand.ActiveTheft!.Phase);
        // A poisoning whose supply is unknown takes no stock on its next day.
        Assert.Equal(CiPoisonCategory.SitePersonnel, loaded.CiInsurgency.ActivePoison!.Category);
        var food = loaded.FoodRations;
        // Jumps to the next midnight. For example, minute 2000 becomes (2000 / 1440 + 1) * 1440 =
        // 2880.
        loaded.GameMinute = (loaded.GameMinute / 1440 + 1) * 1440;
        CiSupplyPoisonSystem.Update(loaded, 1);
        Assert.Equal(food, loaded.FoodRations);
    }

    [Fact]
    public void Save_OfALegacyWonGame_LoadsPlayingWithTheMilestone()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        world.Outcome = GameOutcome.Won;
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "slot1.json");
        SaveManager.Save(world, path);
        // Version 84 sends the load through the legacy path, which turns Won into Playing plus the
        // milestone.
        var json = SaveFileWriter.ReadGameSave(path).Replace($"\"version\": {new GameSave().Version},", "\"version\": 84,");

        var loaded = new GameWorld();
        loaded.Bootstrap();
        SaveManager.LoadFromJson(loaded, json);
        Assert.Equal(GameOutcome.Playing, loaded.Outcome);
        Assert.Contains(NarrativeMilestone.StandardOperationsComplete, loaded.NarrativeCampaign.AchievedMilestones);
    }

    [Fact]
    public void NarrativeTimeline_Unreadable_IsNotSavedOverByANewEntry()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var path = NarrativeTimelineStore.GetTimelinePath(root);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Truncated JSON that cannot be parsed.
        File.WriteAllText(path, "{ \"entries\": [");

        NarrativeTimelineStore.AppendEntry(root, new NarrativeTimelineEntry { Summary = "x" });
        // The append must leave the unreadable file byte for byte as it was.
        Assert.Equal("{ \"entries\": [", File.ReadAllText(path));
    }
}
