/*
 * Keeps one process-wide set of locked corridor cells, keyed by floor and grid position, that
 * follows the escalation of loose SCP entities. Update is the per-tick entry: it rebuilds the set
 * through SyncFromWorld and posts an event when locking starts or ends. IsCellBlocked answers
 * queries against the set. Because the set is static it outlives a world, and Reset empties it
 * without posting an event.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 常闭节流廊：威胁≥2 自动落锁，≥4 封锁一级廊道。
/// </summary>
public static class CorridorThrottleSystem
{
    private static readonly HashSet<(SiteFloor Floor, int X, int Y)> LockedCells = [];

    public static void Reset() => LockedCells.Clear();

    public static void SyncFromWorld(GameWorld world)
    {
        LockedCells.Clear();
        // With no loose SCP at stage 2 or above, the set stays empty.
        if (!ShouldAutoLock(world))
            return;

        foreach (var (structure, floor) in world.Site.AllStructures())
        {
            if (!structure.IsCorridor || !structure.ThrottleNormallyClosed)
                continue;
            if (!TopologyHelper.IsThrottleCorridor(world.RoomRegistry.GetCorridor(structure.DefinitionId)))
                continue;
            // Only the structure's grid origin is recorded.
            LockedCells.Add((floor, structure.GridX, structure.GridY));
        }

        // At stage 4 or above every primary evacuation corridor is locked as well, whatever its
        // throttle flags.
        if (ShouldLockPrimaryEvac(world))
        {
            foreach (var (structure, floor) in world.Site.AllStructures())
            {
                if (!structure.IsCorridor || structure.EvacGrade != EvacuationGrade.Primary)
                    continue;
                LockedCells.Add((floor, structure.GridX, structure.GridY));
            }
        }
    }

    public static bool ShouldAutoLock(GameWorld world)
        => world.ScpEntities.Any(e => e.IsLoose && e.EscalationStage >= 2);

    public static bool ShouldLockPrimaryEvac(GameWorld world)
        => world.ScpEntities.Any(e => e.IsLoose && e.EscalationStage >= 4);

    public static bool IsCellBlocked(GameWorld world, SiteFloor floor, int x, int y)
    {
        // The live threat check keeps a stale set from blocking cells after the threat has
        // dropped, even before Update clears it.
        if (!ShouldAutoLock(world))
            return false;
        return LockedCells.Contains((floor, x, y));
    }

    public static void Update(GameWorld world)
    {
        var shouldLock = ShouldAutoLock(world);
        // An empty set stands for the unlocked state. If locking applies but no corridor
        // qualifies, the set stays empty, so every call takes the first branch again and posts no
        // event.
        var wasLocked = LockedCells.Count > 0;

        if (shouldLock && !wasLocked)
        {
            SyncFromWorld(world);
            if (LockedCells.Count > 0)
                world.AddEvent("廊道节流", $"突破升级阶段 ≥2，{LockedCells.Count} 处常闭节流廊已自动落锁。",
                    GameEventSeverity.Warning);
            return;
        }

        if (!shouldLock && wasLocked)
        {
            LockedCells.Clear();
            world.AddEvent("廊道节流", "威胁降级，常闭节流廊已解除。", GameEventSeverity.Info);
            return;
        }

        // While locked, the set is rebuilt on every call, so new corridors or a rise to stage 4
        // take effect without another event.
        if (shouldLock)
            SyncFromWorld(world);
    }
}
