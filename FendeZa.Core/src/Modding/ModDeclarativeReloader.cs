/*
 * Hot-reloads one mod's declarative content in place. It snapshots the rooms and SCP behaviors the
 * tracker recorded for the mod, then removes that content from the tracker, the world's room
 * assets and the behavior graph states. It then runs ModContentLoader again and reports which
 * content kinds the tracker holds for the mod afterwards.
 */
using System.Diagnostics;
using FendeZa.Core.Simulation;
using FendeZa.Core.Modding.Declarative;

namespace FendeZa.Core.Modding;

public static class ModDeclarativeReloader
{
    public static ModReloadResult Reload(
        ModManifest manifest,
        GameWorld world,
        ModRegistrationTracker tracker,
        IModContext context,
        string uiLocale)
    {
        var modId = manifest.Id;
        var sw = Stopwatch.StartNew();

        // Room and SCP behavior IDs are read before UnregisterMod runs, so they describe the
        // previously loaded content that is torn down below.
        var roomIds = tracker.GetModContent(modId)
            .Where(x => x.Kind == ModContentKind.Room)
            .Select(x => x.ContentId)
            .ToList();
        var scpIds = tracker.GetModContent(modId)
            .Where(x => x.Kind == ModContentKind.ScpBehavior)
            .Select(x => x.ContentId)
            .ToHashSet(StringComparer.Ordinal);

        tracker.UnregisterMod(modId, world);
        world.ModAssets.UnregisterRooms(roomIds);
        // Graph states keyed to this mod's SCPs are dropped so reloaded behaviors start from fresh
        // state.
        ClearBehaviorGraphStates(world, scpIds);

        var errors = new List<string>();
        // Any message the loader adds to errors makes Success false below. The teardown above is
        // not rolled back in that case.
        ModContentLoader.Load(manifest, context, tracker, world.LocaleRegistry, uiLocale, errors);

        // Timing stops here, so DurationMs covers teardown and loading but not the summary query
        // below.
        sw.Stop();

        // For example, three rooms and one SCP behavior give two distinct kinds, and that count
        // appears in the success message.
        var reloadedKinds = tracker.GetModContent(modId)
            .Select(x => x.Kind)
            .Distinct()
            .ToList();

        var success = errors.Count == 0;
        return new ModReloadResult
        {
            ModId = modId,
            Success = success,
            Errors = errors,
            ReloadedKinds = reloadedKinds,
            DurationMs = sw.ElapsedMilliseconds,
            Message = success
                ? $"已热重载 {manifest.Name}（{reloadedKinds.Count} 类内容，{sw.ElapsedMilliseconds}ms）"
                : $"热重载 {manifest.Name} 完成但有 {errors.Count} 个错误",
        };
    }

    /// <summary>
    /// Returns early for an empty set. Matching keys are copied into a list before removal so the
    /// collection is not modified while it is being enumerated.
    /// </summary>
    private static void ClearBehaviorGraphStates(GameWorld world, HashSet<string> scpIds)
    {
        if (scpIds.Count == 0)
            return;

        foreach (var key in world.BehaviorGraphStates
                     .Where(kv => scpIds.Contains(kv.Value.ScpId))
                     .Select(kv => kv.Key)
                     .ToList())
        {
            world.BehaviorGraphStates.Remove(key);
        }
    }
}
