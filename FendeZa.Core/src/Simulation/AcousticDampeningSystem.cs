/*
 * Checks whether the corridor cells bordering an SCP's containment room carry acoustic dampening,
 * and turns the answer into a perception multiplier and a daily warning. HasAcousticCoverage
 * collects every traversable corridor cell orthogonally touching the room's footprint. Each of
 * those cells must either be damped itself or reach a damped cell, or a cell of the room, through
 * a short corridor search limited by AdjacencyRadius. The multiplier and the daily check only
 * apply this to SCPs whose definition requires dampening adjacency, and the class holds no state
 * between calls.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public static class AcousticDampeningSystem
{
    /// <summary>
    /// Manhattan limit for the search in isCorridorCellDamped, measured from the starting corridor
    /// cell; with 2, (cx+1, cy+1) can be explored but (cx+2, cy+1) cannot.
    /// </summary>
    private const int AdjacencyRadius = 2;

    public static bool HasAcousticCoverage(GameWorld world, PlacedStructure containmentRoom,
        SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var registry = world.RoomRegistry;
        // One undamped neighbour fails the whole room; a room with no adjacent traversable
        // corridor cells yields an empty sequence and therefore counts as covered.
        foreach (var (cx, cy) in getAdjacentCorridorCells(map, registry, containmentRoom))
        {
            if (!isCorridorCellDamped(map, registry, containmentRoom, cx, cy, floor))
                return false;
        }

        return true;
    }

    public static float GetSonicPerceptionMultiplier(GameWorld world, PlacedStructure room,
        string scpId)
    {
        var def = world.ScpRegistry.Get(scpId);
        if (def == null || !def.RequiresAcousticDampeningAdjacency)
            return 1f;

        var floor = world.Site.GetStructureFloor(room);
        // An uncovered room raises perception to 1.5; a covered one gets 0.65 scaled by research,
        // so a research multiplier of 0.8 gives 0.52.
        if (!HasAcousticCoverage(world, room, floor))
            return 1.5f;

        return 0.65f * AppliedResearchSystem.GetAcousticPerceptionMultiplier(world);
    }

    public static bool IsPersonInDampedCorridor(GameWorld world, SiteFloor floor, float px,
        float py)
    {
        var map = world.Site.GetMap(floor);
        var cell = map.CellSize;
        // Position becomes a cell index by truncating division, e.g. px 95 with CellSize 32 gives
        // column 2; truncation is toward zero, so small negative positions also map to cell 0.
        var cx = (int)(px / cell);
        var cy = (int)(py / cell);
        return TopologyHelper.IsAcousticDampeningAt(map, world.RoomRegistry, cx, cy);
    }

    public static void UpdateDaily(GameWorld world)
    {
        // Runs only on game minutes that are exact multiples of 1440, i.e. once per game day.
        if (world.GameMinute % 1440 != 0)
            return;

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId) ||
                room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var def = world.ScpRegistry.Get(room.AssignedScpId);
            if (def == null || !def.RequiresAcousticDampeningAdjacency)
                continue;

            if (!HasAcousticCoverage(world, room, floor))
            {
                world.AddEvent("声学风险", $"{def.Name} 邻近走廊缺少声学阻尼层，声波触发突破风险上升。建议铺设 corridor.acoustic.damp。",
                    GameEventSeverity.Warning);
                // Stops at the first uncovered room, so at most one warning is added per day even
                // when several rooms lack coverage.
                break;
            }
        }
    }

    private static IEnumerable<(int X, int Y)> getAdjacentCorridorCells(SiteMap map,
        Build.RoomRegistry registry, PlacedStructure room)
    {
        // A corridor cell touching several room cells, such as one beside a long wall, is yielded
        // only once.
        var seen = new HashSet<(int, int)>();
        for (var dy = 0; dy < room.Height; dy++)
        for (var dx = 0; dx < room.Width; dx++)
        {
            var cellX = room.GridX + dx;
            var cellY = room.GridY + dy;
            foreach (var (nx, ny) in Neighbors4(cellX, cellY))
            {
                if (!map.IsCorridorAt(nx, ny) || PowerLineHelper.IsNonTraversableCorridor(map, registry, nx, ny))
                    continue;
                if (seen.Add((nx, ny)))
                    yield return (nx, ny);
            }
        }
    }

    private static bool isCorridorCellDamped(SiteMap map, Build.RoomRegistry registry,
        PlacedStructure room, int cx, int cy, SiteFloor floor)
    {
        if (TopologyHelper.IsAcousticDampeningAt(map, registry, cx, cy))
            return true;

        // BFS along corridor within radius until reaching room proximity or finding dampening
        var visited = new HashSet<(int, int)>();
        var queue = new Queue<(int, int)>();
        queue.Enqueue((cx, cy));
        visited.Add((cx, cy));

        while (queue.Count > 0)
        {
            var (x, y) = queue.Dequeue();
            if (TopologyHelper.IsAcousticDampeningAt(map, registry, x, y))
                return true;

            // Reaching a cell whose structure is this room instance counts as coverage, the same
            // as finding dampening.
            if (isInsideRoom(map, room, x, y))
                return true;

            foreach (var (nx, ny) in Neighbors4(x, y))
            {
                if (visited.Contains((nx, ny)) || !map.IsCorridorAt(nx, ny) ||
                    PowerLineHelper.IsNonTraversableCorridor(map, registry, nx, ny))
                    continue;
                if (Math.Abs(nx - cx) + Math.Abs(ny - cy) > AdjacencyRadius)
                    continue;
                visited.Add((nx, ny));
                queue.Enqueue((nx, ny));
            }
        }

        return false;
    }

    private static bool isInsideRoom(SiteMap map, PlacedStructure room, int x, int y)
    {
        if (x < room.GridX || x >= room.GridX + room.Width ||
            y < room.GridY || y >= room.GridY + room.Height)
            return false;
        // The bounding-box test rejects most cells cheaply; inside it, the cell must still hold
        // this exact room instance.
        return map.GetStructureAt(x, y)?.InstanceId == room.InstanceId;
    }

    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
