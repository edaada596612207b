using FendeZa.Core.Simulation;
using FendeZa.Modding;
using FendeZa.Platform;

namespace FendeZa.Tests;

/// <summary>Mod hooks and Harmony patches are process-wide, so these tests run apart from the others.</summary>
[CollectionDefinition(nameof(ModSdkTests), DisableParallelization = true)]
public sealed class ModSdkCollection;

/// <summary>
/// Installs the example mods under examples/ as a player would (the built dll and its mod.json in
/// Mods/&lt;folder&gt;/ under the game root) and loads them through the game's ModLoader into a
/// bootstrapped world before its new game starts, as the game's session load does.
/// </summary>
[Collection(nameof(ModSdkTests))]
public class ModSdkTests
{
    private static GameWorld NewWorld()
    {
        var world = new GameWorld();
        world.Bootstrap();
        return world;
    }

    /// <summary>Copies an example mod's built assembly and its mod.json into root/Mods/folder.</summary>
    private static string InstallExample(string root, string project, string folder)
    {
        var dir = Directory.CreateDirectory(Path.Combine(root, "Mods", folder)).FullName;
        var examples = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(examples.FullName, "examples")))
            examples = examples.Parent!;
        File.Copy(Path.Combine(AppContext.BaseDirectory, project + ".dll"), Path.Combine(dir, project + ".dll"));
        File.Copy(Path.Combine(examples.FullName, "examples", project, "mod.json"), Path.Combine(dir, "mod.json"));
        return dir;
    }

    private static ModLoader LoadExample(GameWorld world, string project, string folder)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // Like the desktop platform, it loads mods from their entry assembly, not built-in copies.
        GamePlatform.Initialize(new MobilePlatformServices(root));
        InstallExample(root, project, folder);

        var loader = new ModLoader(root);
        loader.Discover();
        loader.LoadEnabledMods(world);
        Assert.DoesNotContain(world.EventLog, e => e.Title == "模组加载失败");
        // Then the new game starts, in the order of FendeZaGame's session load.
        world.StartNewGame();
        return loader;
    }

    [Fact]
    public void HooksMod_RegistersItsBehaviorOnLoad_AndSimulationHooksReachIt()
    {
        var world = NewWorld();
        var loader = LoadExample(world, "ExampleHooksMod", "example.hooks");

        var loaded = Assert.Single(loader.LoadedMods);
        Assert.Equal("example.hooks", loaded.Mod.Id);
        // The new game's save records the mod.
        Assert.Equal("example.hooks", Assert.Single(world.LoadedModSnapshots).Id);
        // OnLoad registered the behavior through the ModContext the loader gave it.
        Assert.Equal("Scp173Behavior", world.ScpBehaviors.Get("scp-173")?.GetType().Name);

        // The next engine tick lands on the month boundary, where EconomySystem raises the hook.
        world.GameMinute = 30 * 1440 - SimulationEngine.MinutesPerTick;
        new SimulationEngine().Update(world, 1f);
        Assert.Contains(world.EventLog, e => e.Title == "示例模组" && e.Message.StartsWith("月度结算已完成"));

        var cell = world.GetAllRooms().First(r => r.DefinitionId == "room.containment.heavy");
        Assert.True(ContainmentSystem.TryAssignScp(world, cell.InstanceId, "scp-173").Success);
        ScpBreachRouter.TriggerBreach(world, cell, "scp-173", "SCP-173 突破收容！");
        Assert.Contains(world.EventLog, e => e.Title == "示例模组" && e.Message.StartsWith("SCP-173"));

        loader.UnloadAll(world);
        Assert.Null(world.ScpBehaviors.Get("scp-173"));
    }

    [Fact]
    public void HarmonyMod_PatchesGameMethodOnLoad_AndRemovesPatchOnUnload()
    {
        var world = NewWorld();
        var loader = LoadExample(world, "ExampleHarmonyMod", "example.harmony");
        var patched = IncomeBreakdownSystem.GetBreakdown(world).WeeklyGrant;

        loader.UnloadAll(world);
        Assert.Equal(IncomeBreakdownSystem.GetBreakdown(world).WeeklyGrant * 1.1m, patched);
    }

    [Fact]
    public void TwoModFoldersWithTheSameId_AreBlockedWithoutStoppingTheLoad()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        foreach (var folder in new[] { "dup.a", "dup.b" })
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(root, "Mods", folder)).FullName, "mod.json"),
                """{ "id": "example.dup", "name": "Dup", "version": "1.0.0", "declarativeOnly": true }""");
        var loader = new ModLoader(root);
        loader.Discover();
        var world = NewWorld();

        loader.LoadEnabledMods(world);
        Assert.Empty(loader.LoadedMods);
        Assert.Contains(world.EventLog, e => e.Title == "模组冲突");
        Assert.Equal("example.dup", Assert.Single(loader.GetResolvedLoadOrder()).Id);
    }

    /// <summary>
    /// Two installed copies of the hooks mod under different ids both register SCP-173's behaviour in
    /// OnLoad: the second is skipped, and the load's conflict report names it.
    /// </summary>
    [Fact]
    public void TwoModsRegisteringOneScpBehavior_TheSecondIsInTheLoadsConflictReport()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        GamePlatform.Initialize(new MobilePlatformServices(root));
        InstallExample(root, "ExampleHooksMod", "example.hooks");
        var copy = Path.Combine(InstallExample(root, "ExampleHooksMod", "example.hooks.copy"), "mod.json");
        File.WriteAllText(copy, File.ReadAllText(copy).Replace("\"example.hooks\"", "\"example.hooks.copy\""));
        var loader = new ModLoader(root);
        loader.Discover();

        loader.LoadEnabledMods(NewWorld());
        Assert.Equal(2, loader.LoadedMods.Count);
        var conflict = Assert.Single(loader.LastConflictReport!.Entries);
        Assert.Equal((FendeZa.Core.Modding.Declarative.ModContentKind.ScpBehavior, "scp-173"), (conflict.Kind, conflict.ContentId));
    }
}
