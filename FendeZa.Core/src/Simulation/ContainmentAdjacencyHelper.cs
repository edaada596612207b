/*
 * Answers spatial questions about placed rooms on a site map: whether two rooms touch
 * orthogonally, which containment rooms on the same floor that hold an SCP touch a given room, and
 * whether a bio-sealed corridor lies between two rooms. The adjacency tests scan every cell of one
 * room and check its four neighbours against the other room's grid rectangle. The buffer test runs
 * a breadth-first search, limited to a few steps, that starts from corridor cells touching both
 * rooms.
 */
using FendeZa.Core.Build;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

/// <summary>收容室 4-邻接与交叉污染相邻航廊缓冲检测。</summary>
public static class ContainmentAdjacencyHelper
{
    /// <summary>
    /// Returns true as soon as any cell of a has a left, right, up or down neighbour inside b's
    /// rectangle; contact only at a diagonal does not count. Example: a at (0,0) sized 2×1 and b at
    /// (2,0) sized 1×1 are adjacent, because cell (1,0) has the neighbour (2,0).
    /// </summary>
    public static bool AreStructuresAdjacent(SiteMap map, PlacedStructure a, PlacedStructure b)
    {
        for (var dy = 0; dy < a.Height; dy++)
        for (var dx = 0; dx < a.Width; dx++)
        {
            var x = a.GridX + dx;
            var y = a.GridY + dy;
            foreach (var (nx, ny) in Neighbors4(x, y))
            {
                if (nx >= b.GridX && nx < b.GridX + b.Width &&
                    ny >= b.GridY && ny < b.GridY + b.Height)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lazily yields every other room on the same floor that has an SCP assigned, whose definition
    /// has the Containment tag, and that is 4-adjacent to room. Rooms whose definition is not found
    /// are skipped, and each enumeration rescans all rooms.
    /// </summary>
    public static IEnumerable<PlacedStructure> GetAdjacentContainmentRooms(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        foreach (var (other, otherFloor) in world.GetAllRoomsWithFloor())
        {
            if (other.InstanceId == room.InstanceId || otherFloor != floor)
                continue;
            if (string.IsNullOrEmpty(other.AssignedScpId)) continue;
            var def = world.RoomRegistry.GetRoom(other.DefinitionId);
            if (def is null || !def.Tags.HasFlag(RoomTags.Containment)) continue;
            if (AreStructuresAdjacent(map, room, other))
                yield return other;
        }
    }

    /// <summary>a 与 b 之间是否有 bio-seal / structural 走廊连接（缓冲）。</summary>
    public static bool HasBioSealBufferBetween(GameWorld world, PlacedStructure a, PlacedStructure b)
    {
        var floorA = world.GetStructureFloor(a.InstanceId);
        var floorB = world.GetStructureFloor(b.InstanceId);
        // Rooms on different floors never count as buffered.
        if (floorA != floorB) return false;
        var map = world.Site.GetMap(floorA);
        var registry = world.RoomRegistry;
        var seen = new HashSet<(int X, int Y)>();
        var queue = new Queue<(int X, int Y)>();
        var depth = new Dictionary<(int X, int Y), int>();

        // Seeds are corridor cells next to a that also touch b; if a seed is itself bio-sealed,
        // the search ends at once.
        foreach (var seed in GetSharedAdjacentCorridorCells(map, registry, a, b))
        {
            if (TopologyHelper.IsBioSealedCorridorAt(map, registry, seed.X, seed.Y))
                return true;
            if (seen.Add(seed))
            {
                depth[seed] = 0;
                queue.Enqueue(seed);
            }
        }

        while (queue.Count > 0)
        {
            var (cx, cy) = queue.Dequeue();
            if (TopologyHelper.IsBioSealedCorridorAt(map, registry, cx, cy))
                return true;
            foreach (var n in Neighbors4(cx, cy))
            {
                // A cell is marked seen before the corridor test, so walls and blocked corridor
                // cells are rejected once and never checked again.
                if (!seen.Add(n) || !map.IsCorridorAt(n.X, n.Y) ||
                    PowerLineHelper.IsNonTraversableCorridor(map, registry, n.X, n.Y))
                    continue;
                // Limits the search to three steps from a seed: a cell at depth 3 is still
                // dequeued and tested, but its neighbours are not enqueued. Breadth-first order
                // reaches each cell first at its shortest depth, so marking it seen early loses no
                // path.
                if (depth[(cx, cy)] + 1 <= 3)
                {
                    depth[n] = depth[(cx, cy)] + 1;
                    queue.Enqueue(n);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Yields each corridor cell that borders a and also has a 4-neighbour inside b. Example: a at
    /// (0,0) and b at (2,0), both 1×1, with a corridor at (1,0): that cell borders a and its
    /// neighbour (2,0) lies in b, so it is yielded.
    /// </summary>
    private static IEnumerable<(int X, int Y)> GetSharedAdjacentCorridorCells(
        SiteMap map, RoomRegistry registry, PlacedStructure a, PlacedStructure b)
    {
        var seen = new HashSet<(int X, int Y)>();
        foreach (var (cx, cy) in GetRoomAdjacentCorridorCells(map, registry, a))
        {
            foreach (var (nx, ny) in Neighbors4(cx, cy))
            {
                if (nx < b.GridX || nx >= b.GridX + b.Width ||
                    ny < b.GridY || ny >= b.GridY + b.Height)
                    continue;
                // A corridor cell can touch b through several neighbours; the set stops it from
                // being yielded twice.
                if (seen.Add((cx, cy)))
                    yield return (cx, cy);
            }
        }
    }

    /// <summary>
    /// Yields each traversable corridor cell that touches any cell of room, and the set ensures
    /// each one comes out only once.
    /// </summary>
    private static IEnumerable<(int X, int Y)> GetRoomAdjacentCorridorCells(
        SiteMap map, RoomRegistry registry, PlacedStructure room)
    {
        var seen = new HashSet<(int X, int Y)>();
        for (var dy = 0; dy < room.Height; dy++)
        {
            for (var dx = 0; dx < room.Width; dx++)
            {
                var rx = room.GridX + dx;
                var ry = room.GridY + dy;
                foreach (var (x, y) in Neighbors4(rx, ry))
                {
                    if (!map.IsCorridorAt(x, y) ||
                        PowerLineHelper.IsNonTraversableCorridor(map, registry, x, y))
                        continue;
                    if (seen.Add((x, y)))
                        yield return (x, y);
                }
            }
        }
    }

    /// <summary>
    /// The order is left, right, up, down; coordinates are not clamped, so cells beyond the map
    /// edge are produced too.
    /// </summary>
    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
