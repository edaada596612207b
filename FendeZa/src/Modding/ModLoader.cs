/*
 * Finds mod folders under the game's Mods directory, turns each mod.json into a ModManifest with a
 * content index, and keeps per-mod enable flags and load orders in mods_state.json.
 * LoadEnabledMods unloads whatever is loaded, runs the conflict check, orders the enabled mods and
 * loads each one into a GameWorld, reporting skips and failures as world events. A mod is created
 * from a built-in registry entry, from an entry type in its own DLL, or as declarative content
 * only; every path then loads the mod's declarative content. Discover must run first, because
 * loading, conflict checks and order previews all read DiscoveredMods and the content indices it
 * fills. ModTextureCache separately caches room icon textures, preferring a mod's icon file and
 * falling back to built-in icons.
 */
using System.Runtime.Loader;
using System.Text.Json;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Modding;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.Rendering;

namespace FendeZa.Modding;

/// <summary>
/// Holds the loaded mods, the registration tracker and the content indices between calls, so
/// UnloadAll and the reload methods act on what the last LoadEnabledMods set up.
/// </summary>
public sealed class ModLoader
{
    private readonly string _modsRoot;
    private readonly string _statePath;
    /// <summary>
    /// Kept in load order; a mod is added only after LoadMod returns without throwing.
    /// </summary>
    private readonly List<LoadedMod> _loaded = new();
    /// <summary>
    /// Shared with every ModContext this class creates; it is cleared only in UnloadAll.
    /// </summary>
    private readonly ModRegistrationTracker _tracker = new();
    /// <summary>
    /// Keyed by manifest id with ordinal comparison, so a second folder with the same id replaces
    /// the first one's index while both manifests stay in DiscoveredMods.
    /// </summary>
    private readonly Dictionary<string, ModContentIndex> _contentIndices = new(StringComparer.Ordinal);

    public IReadOnlyList<ModManifest> DiscoveredMods { get; private set; } = Array.Empty<ModManifest>();

    public IReadOnlyList<LoadedMod> LoadedMods => _loaded;

    public ModConflictReport? LastConflictReport { get; private set; }

    public ModLoader(string gameRoot)
    {
        _modsRoot = Path.Combine(gameRoot, "Mods");
        _statePath = Path.Combine(gameRoot, "mods_state.json");
        // Creating the folder up front means Discover normally finds an empty Mods directory
        // instead of taking the early return.
        Directory.CreateDirectory(_modsRoot);
    }

    public void Discover()
    {
        var found = new List<ModManifest>();
        // Cleared first so that indices for folders removed since the last scan do not linger.
        _contentIndices.Clear();
        if (!Directory.Exists(_modsRoot))
        {
            DiscoveredMods = found;
            return;
        }

        foreach (var dir in Directory.GetDirectories(_modsRoot))
        {
            var manifestPath = Path.Combine(dir, "mod.json");
            if (!File.Exists(manifestPath)) continue;
            // Any read, parse or scan error skips the folder without an event; Scan runs after the
            // manifest is added, so a scan failure leaves that manifest discovered without a
            // content index.
            try
            {
                // The options use a camelCase naming policy without case-insensitive matching, so
                // keys must be written like entryAssembly.
                var dto = JsonSerializer.Deserialize<ModManifestDto>(File.ReadAllText(manifestPath), JsonOptions());
                // A file holding only the JSON literal null deserializes to null and is skipped.
                if (dto == null) continue;
                // Missing strings and lists become empty values here, so later code can iterate
                // Dependencies and Tags without null checks; the game version bounds and HarmonyId
                // stay nullable.
                var manifest = new ModManifest
                {
                    Id = dto.Id,
                    Name = dto.Name,
                    Version = dto.Version,
                    Author = dto.Author ?? "",
                    EntryAssembly = dto.EntryAssembly ?? "",
                    EntryType = dto.EntryType ?? "",
                    Dependencies = dto.Dependencies ?? new List<string>(),
                    OptionalDependencies = dto.OptionalDependencies ?? new List<string>(),
                    LoadAfter = dto.LoadAfter ?? new List<string>(),
                    IncompatibleWith = dto.IncompatibleWith ?? new List<string>(),
                    MinGameVersion = dto.MinGameVersion,
                    MaxGameVersion = dto.MaxGameVersion,
                    Description = dto.Description ?? "",
                    Tags = dto.Tags ?? new List<string>(),
                    DeclarativeOnly = dto.DeclarativeOnly,
                    HarmonyId = dto.HarmonyId,
                    UsesHarmony = dto.UsesHarmony,
                    Multiplayer = dto.Multiplayer == null
                        ? null
                        : new ModMultiplayerInfo
                        {
                            Deployment = dto.Multiplayer.Deployment ?? "",
                            SupportedGameModes = dto.Multiplayer.SupportedGameModes ?? new List<string>(),
                        },
                    Directory = dir,
                };
                found.Add(manifest);
                _contentIndices[manifest.Id] = ModContentIndex.Scan(manifest.Id, dir);
            }
            catch
            {
            }
        }

        // Replaced as a whole, so a rescan also drops manifests whose folders disappeared.
        DiscoveredMods = found;
    }

    /// <summary>
    /// A missing file, bad JSON or a null document all yield a fresh default state, so callers
    /// never see an error from this method.
    /// </summary>
    public ModsStateFile LoadState()
    {
        if (!File.Exists(_statePath))
            return new ModsStateFile();
        try
        {
            return JsonSerializer.Deserialize<ModsStateFile>(File.ReadAllText(_statePath), JsonOptions()) ?? new ModsStateFile();
        }
        catch
        {
            return new ModsStateFile();
        }
    }

    public void SaveState(ModsStateFile state)
    {
        // Overwrites the whole file; unlike LoadState, write errors reach the caller.
        File.WriteAllText(_statePath, JsonSerializer.Serialize(state, JsonOptions()));
    }

    public bool IsEnabled(ModManifest manifest, ModsStateFile state)
    {
        var entry = state.Mods.FirstOrDefault(m => m.Id == manifest.Id);
        // A mod with no state entry counts as enabled, so newly added mods are on by default; with
        // duplicate entries the first one wins.
        return entry?.Enabled ?? true;
    }

    /// <summary>
    /// Rereads the state file on each call and checks every enabled manifest, duplicate ids
    /// included.
    /// </summary>
    public ModConflictReport BuildConflictReport()
    {
        var state = LoadState();
        var enabled = DiscoveredMods.Where(m => IsEnabled(m, state)).ToList();
        return ModConflictChecker.Check(enabled, _contentIndices);
    }

    public void LoadEnabledMods(GameWorld world, string uiLocale = "zh")
    {
        // Unloading first means every call starts from an empty tracker, hook registry and locale
        // registry.
        UnloadAll(world);
        var state = LoadState();
        var enabled = DiscoveredMods.Where(m => IsEnabled(m, state)).ToList();
        // The conflict check sees every copy of an id; the load order takes the first of each.
        var distinct = enabled.DistinctBy(m => m.Id, StringComparer.Ordinal).ToList();
        // A mod without a state entry gets load order 0; for example, three new mods all map to 0
        // and their relative order is left to the resolver.
        var loadOrders = distinct.ToDictionary(m => m.Id, m => state.Mods.FirstOrDefault(s => s.Id == m.Id)?.LoadOrder ?? 0, StringComparer.Ordinal);
        LastConflictReport = ModConflictChecker.Check(enabled, _contentIndices);

        var ordered = ModLoadOrderResolver.Resolve(distinct, loadOrders, LastConflictReport);
        // Set before any LoadMod call, so the report is already on the shared tracker when each
        // mod's ModContext is created.
        _tracker.ActiveReport = LastConflictReport;
        var loadedIds = new HashSet<string>(StringComparer.Ordinal);
        world.LoadedModSnapshots.Clear();

        foreach (var manifest in ordered)
        {
            // Blocked mods never enter loadedIds, so any mod that requires one is skipped by the
            // dependency check below.
            if (LastConflictReport.BlockedModIds.Contains(manifest.Id))
            {
                world.AddEvent("模组冲突", $"{manifest.Name} 因 ID 冲突被跳过加载。", FendeZa.Core.Events.GameEventSeverity.Warning);
                continue;
            }
            // Required dependencies must have loaded earlier in this same pass; if one was
            // disabled, blocked, failed or ordered later, this mod is skipped without any event.
            // Optional dependencies are not checked here.
            if (!manifest.Dependencies.All(loadedIds.Contains))
                continue;
            try
            {
                // If LoadMod throws, the mod is added to none of the lists below and only a
                // warning event records the failure.
                var loaded = LoadMod(manifest, world, uiLocale);
                _loaded.Add(loaded);
                loadedIds.Add(manifest.Id);
                world.LoadedModIds.Add(manifest.Id);
                world.LoadedModSnapshots.Add(new ModSaveEntry
                {
                    Id = manifest.Id,
                    Version = manifest.Version,
                    Enabled = true,
                    LoadOrder = loadOrders.GetValueOrDefault(manifest.Id),
                });
                // This one id also raises a dedicated flag on the world.
                if (manifest.Id == "fendeza.chaosinsurgency")
                    world.ChaosInsurgencyModActive = true;
            }
            catch (Exception ex)
            {
                world.AddEvent("模组加载失败", $"{manifest.Name}: {ex.Message}", FendeZa.Core.Events.GameEventSeverity.Warning);
            }
        }

        // Only Error and Warning entries are posted, both with Info severity; the two severities
        // differ only in the event title.
        foreach (var entry in LastConflictReport.Entries.Where(e => e.Severity is ModConflictSeverity.Error or ModConflictSeverity.Warning))
            world.AddEvent(entry.Severity == ModConflictSeverity.Error ? "模组警告" : "模组提示", entry.Message, FendeZa.Core.Events.GameEventSeverity.Info);
    }

    /// <summary>
    /// Previews the order without loading anything and without running the conflict checker: an
    /// empty report is passed in its place.
    /// </summary>
    public IReadOnlyList<ModManifest> GetResolvedLoadOrder()
    {
        var state = LoadState();
        var enabled = DiscoveredMods.Where(m => IsEnabled(m, state)).DistinctBy(m => m.Id, StringComparer.Ordinal).ToList();
        var loadOrders = enabled.ToDictionary(m => m.Id, m => state.Mods.FirstOrDefault(s => s.Id == m.Id)?.LoadOrder ?? 0, StringComparer.Ordinal);
        var preview = new ModConflictReport();
        return ModLoadOrderResolver.Resolve(enabled, loadOrders, preview);
    }

    private LoadedMod LoadMod(ModManifest manifest, GameWorld world, string uiLocale)
    {
        // Every path below shares this one context, so the state the mod builds in OnLoad and the
        // declarative content are registered under the same id and tracker.
        var context = new ModContext(world, manifest.Id, manifest.Directory, _tracker, uiLocale);

        if (!manifest.DeclarativeOnly)
        {
            // On platforms with static mods, a registry hit avoids assembly loading altogether,
            // and the result carries no load context.
            if (GamePlatform.UseStaticMods && BuiltInModRegistry.TryCreate(manifest.Id, out var builtIn) && builtIn is not null)
            {
                builtIn.OnLoad(context);
                if (builtIn is IModHooks hooks)
                    ModHookRegistry.Register(hooks);
                // Declarative content is loaded after OnLoad and hook registration, in the same
                // order as on the DLL path.
                context.LoadDeclarativeContent();
                LogLoadErrors(world, manifest, context);
                return new LoadedMod(manifest, builtIn, null);
            }

            // Both EntryAssembly and EntryType are required; if either is blank, a mod not marked
            // DeclarativeOnly still falls through to the declarative path.
            if (!string.IsNullOrWhiteSpace(manifest.EntryAssembly) && !string.IsNullOrWhiteSpace(manifest.EntryType))
            {
                var dllPath = Path.Combine(manifest.Directory, manifest.EntryAssembly);
                if (!File.Exists(dllPath))
                    throw new FileNotFoundException($"找不到程序集: {dllPath}");

                // Each DLL mod gets its own load context, which is kept in LoadedMod so UnloadAll
                // can unload it.
                var alc = new ModAssemblyLoadContext(dllPath);
                var assembly = alc.LoadFromAssemblyPath(dllPath);
                // GetType with throwOnError true throws for an unknown type name, and the cast
                // throws if the type does not implement IMod; LoadEnabledMods turns either into a
                // warning event.
                var type = assembly.GetType(manifest.EntryType!, true)!;
                var mod = (IMod)Activator.CreateInstance(type)!;
                mod.OnLoad(context);
                if (mod is IModHooks hooks)
                    ModHookRegistry.Register(hooks);
                context.LoadDeclarativeContent();
                LogLoadErrors(world, manifest, context);
                return new LoadedMod(manifest, mod, alc);
            }
        }

        context.LoadDeclarativeContent();
        LogLoadErrors(world, manifest, context);
        // Stands in as the IMod for mods that only have declarative content, so LoadedMod always
        // holds a mod instance.
        var declarative = new DeclarativeOnlyMod(manifest.Id);
        return new LoadedMod(manifest, declarative, null);
    }

    private static void LogLoadErrors(GameWorld world, ModManifest manifest, ModContext context)
    {
        foreach (var err in context.LoadErrors)
            world.AddEvent("模组内容错误", $"{manifest.Name}: {err}", FendeZa.Core.Events.GameEventSeverity.Warning);
    }

    /// <summary>
    /// Without a world, per-mod registrations are not unregistered from it, but the tracker and
    /// hook registry are still cleared.
    /// </summary>
    public void UnloadAll(GameWorld? world = null)
    {
        foreach (var loaded in _loaded)
        {
            // Exceptions from OnUnload are swallowed so the remaining mods are still unloaded.
            try { loaded.Mod.OnUnload(); } catch { }
            if (world != null)
                _tracker.UnregisterMod(loaded.Manifest.Id, world);
            // Only DLL mods have a context; built-in and declarative mods store null.
            loaded.Context?.Unload();
        }
        _loaded.Clear();
        ModHookRegistry.Clear();
        _tracker.Clear();
        world?.LocaleRegistry.Clear();
    }

    /// <summary>
    /// On platforms without external mod support, enabling only takes effect for a discovered mod
    /// whose folder still exists; disabling is always saved. Changes apply at the next
    /// LoadEnabledMods.
    /// </summary>
    public void ToggleMod(string modId, bool enabled)
    {
        if (!GamePlatform.SupportsExternalMods && enabled)
        {
            var manifest = DiscoveredMods.FirstOrDefault(m => m.Id == modId);
            if (manifest == null || !Directory.Exists(manifest.Directory))
                return;
        }

        var state = LoadState();
        var entry = state.Mods.FirstOrDefault(m => m.Id == modId);
        if (entry == null)
        {
            // A new entry keeps the default load order of its type.
            entry = new ModStateEntry { Id = modId, Enabled = enabled };
            state.Mods.Add(entry);
        }
        else
            entry.Enabled = enabled;
        SaveState(state);
    }

    public IEnumerable<ModConflictEntry> GetConflictsForMod(string modId)
        => LastConflictReport?.ForMod(modId) ?? Enumerable.Empty<ModConflictEntry>();

    /// <summary>
    /// Works only on mods already loaded, returning NotLoaded otherwise. After the reload it
    /// rescans that mod's folder and rebuilds the report from the state file and all discovered
    /// mods.
    /// </summary>
    public ModReloadResult ReloadDeclarativeMod(string modId, GameWorld world, string uiLocale)
    {
        var loaded = _loaded.FirstOrDefault(m => string.Equals(m.Manifest.Id, modId, StringComparison.Ordinal));
        if (loaded == null)
            return ModReloadResult.NotLoaded(modId);

        var context = new ModContext(world, loaded.Manifest.Id, loaded.Manifest.Directory, _tracker, uiLocale);
        var result = ModDeclarativeReloader.Reload(loaded.Manifest, world, _tracker, context, uiLocale);
        _contentIndices[modId] = ModContentIndex.Scan(modId, loaded.Manifest.Directory);
        LastConflictReport = BuildConflictReport();
        LogReloadResult(world, result);
        return result;
    }

    public IReadOnlyList<ModReloadResult> ReloadAllDeclarative(GameWorld world, string uiLocale)
    {
        var results = new List<ModReloadResult>();
        // Iterates a copy and returns one result per loaded mod in load order, whether or not the
        // mod has a DLL.
        foreach (var loaded in _loaded.ToList())
            results.Add(ReloadDeclarativeMod(loaded.Manifest.Id, world, uiLocale));
        return results;
    }

    private static void LogReloadResult(GameWorld world, ModReloadResult result)
    {
        // Posts one summary event, using the mod id when there is no message, then one warning
        // event per error.
        world.AddEvent(
            result.Success ? "ModDev 热重载" : "ModDev 热重载警告",
            result.Message ?? result.ModId,
            result.Success ? FendeZa.Core.Events.GameEventSeverity.Info : FendeZa.Core.Events.GameEventSeverity.Warning);
        foreach (var err in result.Errors)
            world.AddEvent("ModDev 热重载错误", err, FendeZa.Core.Events.GameEventSeverity.Warning);
    }

    /// <summary>
    /// Builds a new options object on every call; the same settings serve the manifest, the state
    /// file read and the state file write.
    /// </summary>
    private static JsonSerializerOptions JsonOptions() => new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
    };

    /// <summary>
    /// Mirrors the mod.json layout; Discover maps each nullable member to a default.
    /// </summary>
    private sealed class ModManifestDto
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        public string? Author { get; set; }
        public string? EntryAssembly { get; set; }
        public string? EntryType { get; set; }
        public List<string>? Dependencies { get; set; }
        public List<string>? OptionalDependencies { get; set; }
        public List<string>? LoadAfter { get; set; }
        public List<string>? IncompatibleWith { get; set; }
        public string? MinGameVersion { get; set; }
        public string? MaxGameVersion { get; set; }
        public string? Description { get; set; }
        public List<string>? Tags { get; set; }
        public bool DeclarativeOnly { get; set; }
        public string? HarmonyId { get; set; }
        public bool UsesHarmony { get; set; }
        public ModMultiplayerDto? Multiplayer { get; set; }
    }

    private sealed class ModMultiplayerDto
    {
        public string? Deployment { get; set; }
        public List<string>? SupportedGameModes { get; set; }
    }
}

public sealed class LoadedMod
{
    public ModManifest Manifest { get; }
    public IMod Mod { get; }
    /// <summary>
    /// Null unless the mod was loaded from its own DLL.
    /// </summary>
    public AssemblyLoadContext? Context { get; }

    public LoadedMod(ModManifest manifest, IMod mod, AssemblyLoadContext? context)
    {
        Manifest = manifest;
        Mod = mod;
        Context = context;
    }
}

internal sealed class DeclarativeOnlyMod : IMod
{
    public DeclarativeOnlyMod(string id) => Id = id;
    public string Id { get; }
    public void OnLoad(IModContext context) { }
    public void OnUnload() { }
}

/// <summary>
/// Keys carry a mod: or builtin: prefix, so one room id can hold both a mod icon and a built-in
/// icon at the same time.
/// </summary>
public sealed class ModTextureCache
{
    private readonly GraphicsDevice _device;
    private readonly Dictionary<string, Texture2D> _textures = new();
    private BuiltInRoomIcons? _builtIn;

    public ModTextureCache(GraphicsDevice device) => _device = device;

    /// <summary>
    /// Tries the mod icon path first and caches a texture that loads. A file that fails to load is
    /// not cached, so it is retried on the next call, and the built-in icon is returned meanwhile.
    /// </summary>
    public Texture2D? GetRoomIcon(GameWorld world, string roomDefinitionId)
    {
        var path = world.ModAssets.GetRoomIconPath(roomDefinitionId);
        if (path != null)
        {
            if (_textures.TryGetValue("mod:" + roomDefinitionId, out var modTex))
                return modTex;
            try
            {
                using var stream = File.OpenRead(path);
                var tex = Texture2D.FromStream(_device, stream);
                _textures["mod:" + roomDefinitionId] = tex;
                return tex;
            }
            catch
            {
            }
        }

        var room = world.RoomRegistry.GetRoom(roomDefinitionId);
        // Created lazily, and again after each Clear.
        _builtIn ??= new BuiltInRoomIcons(_device);
        var key = "builtin:" + roomDefinitionId;
        if (_textures.TryGetValue(key, out var builtInTex))
            return builtInTex;
        var tex2 = _builtIn.GetForRoom(room);
        // A null result is not cached, so GetForRoom is called again for that room on the next
        // lookup.
        if (tex2 != null)
            _textures[key] = tex2;
        return tex2;
    }

    /// <summary>
    /// Disposes every cached texture, then loads icons for each registered room so the first draw
    /// does not read files.
    /// </summary>
    public void ReloadFromWorld(GameWorld world)
    {
        Clear();
        foreach (var id in world.RoomRegistry.Rooms.Values.Select(r => r.Id))
            GetRoomIcon(world, id);
    }

    public void Clear()
    {
        // Built-in textures are disposed here too, so a texture returned earlier must not be used
        // after Clear.
        foreach (var tex in _textures.Values)
            tex.Dispose();
        _textures.Clear();
        _builtIn = null;
    }
}
