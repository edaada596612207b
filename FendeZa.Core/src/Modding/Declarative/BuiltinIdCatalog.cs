/*
 * Answers whether an id names built-in content by filling throwaway registries with only the
 * built-in registration calls and caching their key sets on first use. Each set is computed once
 * per process and compares ordinally, so ids that differ only in case do not match.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Research;

namespace FendeZa.Core.Modding.Declarative;

public static class BuiltinIdCatalog
{
    private static HashSet<string>? _roomIds;
    private static HashSet<string>? _corridorIds;
    private static HashSet<string>? _scpIds;
    private static HashSet<string>? _techIds;

    /// <summary>
    /// Only rooms, corridors, SCPs and techs are checked; any other kind, such as events or
    /// containment measures, returns false.
    /// </summary>
    public static bool IsBuiltin(ModContentKind kind, string id) =>
        kind switch
        {
            ModContentKind.Room => RoomIds.Contains(id),
            ModContentKind.Corridor => CorridorIds.Contains(id),
            ModContentKind.Scp => ScpIds.Contains(id),
            ModContentKind.Tech => TechIds.Contains(id),
            _ => false
        };

    /// <summary>
    /// The null-coalescing assignment builds each set on first access and reuses it afterwards.
    /// </summary>
    private static HashSet<string> RoomIds => _roomIds ??= CollectRoomIds();
    private static HashSet<string> CorridorIds => _corridorIds ??= CollectCorridorIds();
    private static HashSet<string> ScpIds => _scpIds ??= CollectScpIds();
    private static HashSet<string> TechIds => _techIds ??= CollectTechIds();

    private static HashSet<string> CollectRoomIds()
    {
        var registry = new RoomRegistry();
        BuiltinDefinitions.RegisterAll(registry);
        BuiltinScpRoomDefinitions.RegisterAll(registry);
        BuiltinSurfaceRoomDefinitions.RegisterAll(registry);
        BuiltinWarheadRoomDefinitions.RegisterAll(registry);
        return registry.Rooms.Keys.ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// Repeats the full set of room registration calls because corridors are collected from the
    /// same RoomRegistry those calls fill.
    /// </summary>
    private static HashSet<string> CollectCorridorIds()
    {
        var registry = new RoomRegistry();
        BuiltinDefinitions.RegisterAll(registry);
        BuiltinScpRoomDefinitions.RegisterAll(registry);
        BuiltinSurfaceRoomDefinitions.RegisterAll(registry);
        BuiltinWarheadRoomDefinitions.RegisterAll(registry);
        return registry.Corridors.Keys.ToHashSet(StringComparer.Ordinal);
    }

    private static HashSet<string> CollectScpIds()
    {
        var registry = new ScpRegistry();
        ScpRegistry.RegisterBuiltin(registry);
        return registry.All.Keys.ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// Tech registration takes an SCP registry, so the built-in SCPs are registered into a fresh
    /// one first.
    /// </summary>
    private static HashSet<string> CollectTechIds()
    {
        var scpRegistry = new ScpRegistry();
        ScpRegistry.RegisterBuiltin(scpRegistry);
        var registry = new TechRegistry();
        TechRegistry.RegisterBuiltin(registry, scpRegistry);
        return registry.All.Keys.ToHashSet(StringComparer.Ordinal);
    }
}
