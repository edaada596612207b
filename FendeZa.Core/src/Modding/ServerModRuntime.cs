/*
 * Loads the enabled server mods into a GameWorld by scanning each mod's content, checking
 * conflicts and resolving an order. It then loads mods in that order, skipping blocked ones and
 * ones whose dependencies have not loaded. Code mods get their own assembly load context and an
 * IMod whose OnLoad runs before the declarative content is read. Loaded mods are recorded in the
 * world for saving, and UnloadAll reverses registrations, unloads contexts and clears hook,
 * tracker and locale state.
 */
using System.Linq;
using System.Runtime.Loader;
using FendeZa.Core.Events;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding;

public sealed class ServerModRuntime
{
    private readonly List<LoadedServerMod> _loaded = [];
    private readonly ModRegistrationTracker _tracker = new();

    private readonly Dictionary<string, ModContentIndex> _contentIndices = new(StringComparer.Ordinal);

    public IReadOnlyList<LoadedServerMod> LoadedMods => _loaded;

    public void Load(
        GameWorld world,
        IReadOnlyList<ModManifest> enabledServerMods,
        Action<string>? logInfo = null,
        Action<string>? logError = null)
    {
        // Unloading first means a second Load replaces the previous set instead of adding to it;
        // an empty list leaves nothing loaded.
        UnloadAll(world);
        if (enabledServerMods.Count == 0)
        {
            return;
        }

        // Maps each id to its index in the enabled list, which becomes LoadOrder in the save
        // snapshot even if the resolver reorders mods; a duplicate id makes ToDictionary throw.
        var declaredOrder = enabledServerMods
            .Select((m, i) => (m.Id, Index: i))
            .ToDictionary(x => x.Id, x => x.Index, StringComparer.Ordinal);

        foreach (var manifest in enabledServerMods)
        {
            _contentIndices[manifest.Id] = ModContentIndex.Scan(manifest.Id, manifest.Directory);
        }

        var report = ModConflictChecker.Check(enabledServerMods, _contentIndices);
        var ordered = ModLoadOrderResolver.Resolve(enabledServerMods, declaredOrder, report);
        // Set before the loop so the report is in place when mods start registering.
        _tracker.ActiveReport = report;

        var loadedIds = new HashSet<string>(StringComparer.Ordinal);
        world.LoadedModSnapshots.Clear();

        foreach (var manifest in ordered)
        {
            if (report.BlockedModIds.Contains(manifest.Id))
            {
                logError?.Invoke($"Mod {manifest.Name} 因冲突被跳过");
                continue;
            }

            // A dependency counts only if it loaded earlier in this pass; one that was blocked,
            // skipped or ordered later causes this mod to be skipped.
            if (!manifest.Dependencies.All(loadedIds.Contains))
            {
                logError?.Invoke($"Mod {manifest.Name} 缺少依赖，跳过");
                continue;
            }

            try
            {
                var loaded = LoadMod(manifest, world);
                _loaded.Add(loaded);
                loadedIds.Add(manifest.Id);
                world.LoadedModIds.Add(manifest.Id);
                world.LoadedModSnapshots.Add(new ModSaveEntry
                {
                    Id = manifest.Id,
                    Version = manifest.Version,
                    Enabled = true,
                    LoadOrder = declaredOrder.GetValueOrDefault(manifest.Id)
                });

                if (manifest.Id == "fendeza.chaosinsurgency")
                {
                    world.ChaosInsurgencyModActive = true;
                }

                logInfo?.Invoke($"已加载服务端 Mod: {manifest.Name} v{manifest.Version}");
            }
            catch (Exception ex)
            {
                // Any load failure aborts the rest of the pass, and mods loaded before it stay in
                // _loaded and in the world.
                throw new InvalidOperationException($"加载 Mod {manifest.Name} 失败: {ex.Message}", ex);
            }
        }

        // Info and warning conflict entries are posted as Info-severity events; other severities
        // are not posted here.
        foreach (var entry in report.Entries.Where(e => e.Severity is ModConflictSeverity.Info or ModConflictSeverity.Warning))
        {
            world.AddEvent(
                entry.Severity == ModConflictSeverity.Warning ? "模组警告" : "模组提示",
                entry.Message,
                GameEventSeverity.Info,
                GameEventCategory.Unknown);
        }
    }

    public void UnloadAll(GameWorld? world = null)
    {
        foreach (var loaded in _loaded)
        {
            // Exceptions from OnUnload are swallowed so one mod cannot stop the others from being
            // unregistered and unloaded.
            try
            {
                loaded.Mod.OnUnload();
            }
            catch
            {
                // ignored
            }

            if (world is not null)
            {
                _tracker.UnregisterMod(loaded.Manifest.Id, world);
            }

            loaded.Context?.Unload();
        }

        _loaded.Clear();
        ModHookRegistry.Clear();
        _tracker.Clear();
        world?.LocaleRegistry.Clear();
    }

    private LoadedServerMod LoadMod(ModManifest manifest, GameWorld world)
    {
        var context = new ServerModContext(world, manifest.Id, manifest.Directory, _tracker);
        // Code runs only when the mod is not declarative-only and names both an entry assembly and
        // an entry type; otherwise it takes the declarative path below.
        if (!manifest.DeclarativeOnly && !string.IsNullOrWhiteSpace(manifest.EntryAssembly) && !string.IsNullOrWhiteSpace(manifest.EntryType))
        {
            var assemblyPath = Path.Combine(manifest.Directory, manifest.EntryAssembly);
            if (!File.Exists(assemblyPath))
            {
                throw new FileNotFoundException($"找不到程序集: {assemblyPath}");
            }

            var alc = new ModAssemblyLoadContext(assemblyPath);
            var assembly = alc.LoadFromAssemblyPath(assemblyPath);
            // throwOnError makes a missing type throw, and the cast throws if the type does not
            // implement IMod; Load wraps either in an InvalidOperationException.
            var type = assembly.GetType(manifest.EntryType, throwOnError: true)!;
            var instance = (IMod)Activator.CreateInstance(type)!;
            instance.OnLoad(context);
            if (instance is IModHooks hooks)
            {
                ModHookRegistry.Register(hooks);
            }

            // Declarative content loads after OnLoad, so registrations made in code happen first.
            context.LoadDeclarativeContent();
            LogLoadErrors(world, manifest, context);
            return new LoadedServerMod(manifest, instance, alc);
        }

        context.LoadDeclarativeContent();
        LogLoadErrors(world, manifest, context);
        return new LoadedServerMod(manifest, new DeclarativeOnlyServerMod(manifest.Id), null);
    }

    private static void LogLoadErrors(GameWorld world, ModManifest manifest, ServerModContext context)
    {
        foreach (var err in context.LoadErrors)
        {
            world.AddEvent(
                "模组内容错误",
                $"{manifest.Name}: {err}",
                GameEventSeverity.Warning,
                GameEventCategory.Unknown);
        }
    }
}
