/*
 * Loads a mod's declarative content from its "content" folder. Each subfolder's YAML and JSON
 * files are parsed and then compiled by a kind-specific compiler with the mod id. The results are
 * registered through the tracker, which skips ids another mod already owns. Locales load first, so
 * their keys are already in localeRegistry when SCP graphs and events are compiled against
 * uiLocale at the end. Each file is handled in its own try block, so one bad file adds a message
 * to errors and the rest still load.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Localization;

namespace FendeZa.Core.Modding.Declarative;

public static class ModContentLoader
{
    /// <summary>
    /// errors may be null, in which case failures are not reported anywhere; the manifest's
    /// Directory is the mod root.
    /// </summary>
    public static void Load(
        ModManifest manifest,
        IModContext context,
        ModRegistrationTracker tracker,
        LocaleRegistry localeRegistry,
        string uiLocale,
        List<string>? errors = null)
    {
        // Without a "content" folder nothing is loaded and no error is added.
        var contentRoot = Path.Combine(manifest.Directory, "content");
        if (!Directory.Exists(contentRoot))
            return;

        LoadLocales(manifest, tracker, localeRegistry, Path.Combine(contentRoot, "locale"), errors);
        LoadRooms(manifest, context, tracker, Path.Combine(contentRoot, "rooms"), errors);
        LoadTech(manifest, context, tracker, Path.Combine(contentRoot, "tech"), errors);
        LoadMeasures(manifest, context, tracker, Path.Combine(contentRoot, "measures"), errors);
        LoadEventPackages(manifest, context, tracker, Path.Combine(contentRoot, "packages"), errors);
        LoadScpGraphs(manifest, context, tracker, localeRegistry, uiLocale, Path.Combine(contentRoot, "scp"), errors);
        LoadEvents(manifest, context, tracker, localeRegistry, uiLocale, Path.Combine(contentRoot, "events"), errors);
    }

    /// <summary>
    /// The file name without extension is the locale id, so a mod's en.yaml registers locale en; if
    /// another mod already owns en for Locale, this file's keys are not registered.
    /// </summary>
    private static void LoadLocales(ModManifest manifest, ModRegistrationTracker tracker, LocaleRegistry localeRegistry, string folder, List<string>? errors)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in EnumerateContentFiles(folder))
        {
            try
            {
                var locale = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrWhiteSpace(locale))
                    continue;

                var doc = DeclarativeDocumentParser.ParseFile(file);
                var keys = LocaleCompiler.ParseKeys(doc);
                // Registration runs inside the callback, so localeRegistry receives the keys only
                // if the tracker accepts the id.
                tracker.TryRegister(manifest.Id, ModContentKind.Locale, locale,
                    () => localeRegistry.Register(manifest.Id, locale, keys));
            }
            catch (Exception ex)
            {
                // Messages read "mod name: file name — exception message"; the rest of the file
                // path is dropped.
                errors?.Add($"{manifest.Name}: {Path.GetFileName(file)} — {ex.Message}");
            }
        }
    }

    /// <summary>
    /// The id used for ownership comes from the compiled definition, not from the file name.
    /// </summary>
    private static void LoadEventPackages(ModManifest manifest, IModContext context, ModRegistrationTracker tracker, string folder, List<string>? errors)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in EnumerateContentFiles(folder))
        {
            try
            {
                var doc = DeclarativeDocumentParser.ParseFile(file);
                var def = EventPackageCompiler.Parse(doc, manifest.Id);
                tracker.TryRegister(manifest.Id, ModContentKind.EventPackage, def.Id,
                    () => context.RegisterEventPackage(def));
            }
            catch (Exception ex)
            {
                errors?.Add($"{manifest.Name}: {Path.GetFileName(file)} — {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Rooms, tech and measures follow the same parse, compile and register steps, differing only
    /// in compiler, kind and IModContext method.
    /// </summary>
    private static void LoadRooms(ModManifest manifest, IModContext context, ModRegistrationTracker tracker, string folder, List<string>? errors)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in EnumerateContentFiles(folder))
        {
            try
            {
                var doc = DeclarativeDocumentParser.ParseFile(file);
                // A compile error throws and is caught below as a per-file error message.
                var def = RoomCompiler.Parse(doc, manifest.Id);
                tracker.TryRegister(manifest.Id, ModContentKind.Room, def.Id,
                    () => context.RegisterRoom(def));
            }
            catch (Exception ex)
            {
                errors?.Add($"{manifest.Name}: {Path.GetFileName(file)} — {ex.Message}");
            }
        }
    }

    private static void LoadTech(ModManifest manifest, IModContext context, ModRegistrationTracker tracker, string folder, List<string>? errors)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in EnumerateContentFiles(folder))
        {
            try
            {
                var doc = DeclarativeDocumentParser.ParseFile(file);
                var def = TechCompiler.Parse(doc, manifest.Id);
                tracker.TryRegister(manifest.Id, ModContentKind.Tech, def.Id,
                    () => context.RegisterTechnology(def));
            }
            catch (Exception ex)
            {
                errors?.Add($"{manifest.Name}: {Path.GetFileName(file)} — {ex.Message}");
            }
        }
    }

    private static void LoadMeasures(ModManifest manifest, IModContext context, ModRegistrationTracker tracker, string folder, List<string>? errors)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in EnumerateContentFiles(folder))
        {
            try
            {
                var doc = DeclarativeDocumentParser.ParseFile(file);
                var def = MeasureCompiler.Parse(doc, manifest.Id);
                tracker.TryRegister(manifest.Id, ModContentKind.ContainmentMeasure, def.Id,
                    () => context.RegisterContainmentMeasure(def));
            }
            catch (Exception ex)
            {
                errors?.Add($"{manifest.Name}: {Path.GetFileName(file)} — {ex.Message}");
            }
        }
    }

    /// <summary>
    /// One SCP file yields both an SCP definition and its behavior graph; each is checked against
    /// the tracker on its own id (scp.Id and graph.ScpId), so one can be registered while the other
    /// is refused.
    /// </summary>
    private static void LoadScpGraphs(
        ModManifest manifest,
        IModContext context,
        ModRegistrationTracker tracker,
        LocaleRegistry localeRegistry,
        string uiLocale,
        string folder,
        List<string>? errors)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in EnumerateContentFiles(folder))
        {
            try
            {
                var doc = DeclarativeDocumentParser.ParseFile(file);
                // The locale registry and uiLocale let the compiler resolve display text during
                // loading, which is why locales are loaded before this step.
                var (scp, graph) = BehaviorGraphCompiler.ParseScpDocument(doc, manifest.Id, localeRegistry, uiLocale);

                tracker.TryRegister(manifest.Id, ModContentKind.Scp, scp.Id,
                    () => context.RegisterScp(scp));
                // The behavior is wrapped in GraphScpBehavior, which ticks the graph and tags its
                // effect contexts with manifest.Id.
                tracker.TryRegister(manifest.Id, ModContentKind.ScpBehavior, graph.ScpId,
                    () => context.RegisterScpBehavior(new GraphScpBehavior(graph, manifest.Id)));
            }
            catch (Exception ex)
            {
                errors?.Add($"{manifest.Name}: {Path.GetFileName(file)} — {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Events compile like SCP graphs, with locale resolution, and are registered wrapped in
    /// ScriptEventDefinition together with the mod id.
    /// </summary>
    private static void LoadEvents(
        ModManifest manifest,
        IModContext context,
        ModRegistrationTracker tracker,
        LocaleRegistry localeRegistry,
        string uiLocale,
        string folder,
        List<string>? errors)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in EnumerateContentFiles(folder))
        {
            try
            {
                var doc = DeclarativeDocumentParser.ParseFile(file);
                var def = EventScriptCompiler.Parse(doc, manifest.Id, localeRegistry, uiLocale);

                tracker.TryRegister(manifest.Id, ModContentKind.Event, def.Id,
                    () => context.RegisterEvent(new ScriptEventDefinition(def, manifest.Id)));
            }
            catch (Exception ex)
            {
                errors?.Add($"{manifest.Name}: {Path.GetFileName(file)} — {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Recursive, case-insensitive extension filter; ModContentIndex uses the same filter, so the
    /// index and the loader see the same files.
    /// </summary>
    private static IEnumerable<string> EnumerateContentFiles(string folder)
        => Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
            .Where(f => f.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase)
                        || f.EndsWith(".yml", StringComparison.OrdinalIgnoreCase)
                        || f.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
}
