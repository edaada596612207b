/*
 * Plans and follows walking routes for map entities between rooms through the corridor grid.
 * BuildRoute finds the room at each end and turns the start into a corridor exit cell and the goal
 * into an entry cell. It runs a cost-weighted search over routing cells, which are traversable
 * corridor cells plus every cell of a checkpoint room, and turns the cell path into world-space
 * waypoints at cell centres. AdvanceAlongRoute is then called each tick with the same EntityRoute,
 * and it advances the route's Index as waypoints are reached, so the route object holds the
 * progress between calls.
 */
using FendeZa.Core.Build;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class CorridorNavigator
{
    /// <summary>
    /// Distance in world units within which a waypoint counts as reached. Route building and
    /// movement both use it, so an entity halts within this distance of a route's last waypoint
    /// rather than exactly on it.
    /// </summary>
    private const float WaypointThreshold = 14f;

    /// <summary>
    /// Returns a direct route when both points lie in the same room. Returns a stay-at-start route
    /// when there is no exit cell, no entry cell or no connecting path. The floor and
    /// preferBackupRoutes only change step costs inside the search, while isCorridorBlocked removes
    /// cells from it.
    /// </summary>
    public static EntityRoute BuildRoute(SiteMap map, RoomRegistry registry,
        float fromX, float fromY, float toX, float toY, PlacedStructure? destRoom,
        Func<int, int, bool>? isCorridorBlocked = null, GameWorld? world = null,
        FendeZa.Core.Build.SiteFloor floor = FendeZa.Core.Build.SiteFloor.Middle,
        bool preferBackupRoutes = false)
    {
        var sourceRoom = GetRoomAt(map, fromX, fromY);
        // An explicit destRoom overrides whatever room lies under the target point, so the door
        // choice below is made for that room even when the target coordinates fall outside it.
        var goal = destRoom ?? GetRoomAt(map, toX, toY);

        if (sourceRoom != null && goal != null && sourceRoom.InstanceId == goal.InstanceId)
            return EntityRoute.Direct(toX, toY, FendeZa.Core.Build.SiteFloor.Middle);

        // Inside a room the exit is the door cell nearest to the entity in a straight line.
        // Outside any room it is the routing cell under or near the entity, or failing that the
        // nearest routing cell anywhere.
        var outCorridor = ResolveCorridorCell(map, registry, fromX, fromY, sourceRoom);
        if (outCorridor is null)
            return EntityRoute.StayAt(fromX, fromY, FendeZa.Core.Build.SiteFloor.Middle);

        (int x, int y) inCorridor;
        if (goal != null)
        {
            // The entry door is chosen by the fewest cells on its path, not by summed cost. Each
            // candidate door costs a full search, and the chosen door is searched again below.
            var doorCell = GetBestDoorCell(map, registry, goal, outCorridor.Value, isCorridorBlocked, world, floor, preferBackupRoutes);
            if (doorCell is null)
                return EntityRoute.StayAt(fromX, fromY, FendeZa.Core.Build.SiteFloor.Middle);
            inCorridor = doorCell.Value;
        }
        else
        {
            // With no goal room the target must be on a routing cell or close to one. Unlike the
            // start, there is no nearest-cell fallback, so a target far from every corridor gives
            // a stay-at-start route.
            var endCell = GetRoutingCellAt(map, registry, toX, toY);
            if (endCell is null)
                return EntityRoute.StayAt(fromX, fromY, FendeZa.Core.Build.SiteFloor.Middle);
            inCorridor = endCell.Value;
        }

        var corridorPath = FindCorridorPath(map, registry, outCorridor.Value, inCorridor, isCorridorBlocked, world, floor, preferBackupRoutes);
        if (corridorPath.Count == 0)
            return EntityRoute.StayAt(fromX, fromY, FendeZa.Core.Build.SiteFloor.Middle);

        var waypoints = corridorPath.Select(c => MapEntityHelper.GridCenter(map, c.x, c.y)).ToList();

        // The exact target is appended only when it lies inside the goal room's footprint shrunk
        // by 5% of a cell. Otherwise the route ends at the centre of the door cell.
        if (goal != null && IsInsideRoom(map, goal, toX, toY))
            waypoints.Add(new Vector2F(toX, toY));

        var last = waypoints[^1];
        var route = new EntityRoute
        {
            Waypoints = waypoints,
            FinalX = last.X,
            FinalY = last.Y
        };

        // Drops leading waypoints that are already within WaypointThreshold of the start, such as
        // the exit cell's centre when the entity already stands in that corridor cell.
        SkipPassedWaypoints(route, fromX, fromY);
        return route;
    }

    /// <summary>
    /// First consumes every waypoint already reached, then moves one step toward the next, using
    /// the wandering mover when wanderAmount is above zero. Once all waypoints of a non-empty route
    /// are consumed it does nothing. A route with no waypoints moves toward FinalX/FinalY instead.
    /// </summary>
    public static void AdvanceAlongRoute(ref float x, ref float y, EntityRoute route, float speed,
        float deltaSeconds, float wanderPhase = 0f, float wanderAmount = 0f)
    {
        while (route.Index < route.Waypoints.Count)
        {
            var waypoint = route.Waypoints[route.Index];
            if (!MapEntityHelper.HasArrived(x, y, waypoint.X, waypoint.Y, WaypointThreshold))
                break;
            route.Index++;
        }

        if (route.Index < route.Waypoints.Count)
        {
            var target = route.Waypoints[route.Index];
            if (wanderAmount > 0f)
                MapEntityHelper.MoveTowardWithWander(ref x, ref y, target.X, target.Y, speed, deltaSeconds, wanderPhase, wanderAmount);
            else
                MapEntityHelper.MoveToward(ref x, ref y, target.X, target.Y, speed, deltaSeconds);
            return;
        }

        if (route.Waypoints.Count == 0)
        {
            if (wanderAmount > 0f)
                MapEntityHelper.MoveTowardWithWander(ref x, ref y, route.FinalX, route.FinalY, speed, deltaSeconds, wanderPhase, wanderAmount);
            else
                MapEntityHelper.MoveToward(ref x, ref y, route.FinalX, route.FinalY, speed, deltaSeconds);
        }
    }

    private static void SkipPassedWaypoints(EntityRoute route, float x, float y)
    {
        while (route.Index < route.Waypoints.Count)
        {
            var waypoint = route.Waypoints[route.Index];
            if (!MapEntityHelper.HasArrived(x, y, waypoint.X, waypoint.Y, WaypointThreshold))
                break;
            route.Index++;
        }
    }

    /// <summary>
    /// Clamps the world point into the grid before the lookup, so off-map points read the edge
    /// cells. Corridors and checkpoint rooms return null because they are routed through as routing
    /// cells rather than treated as rooms.
    /// </summary>
    private static PlacedStructure? GetRoomAt(SiteMap map, float wx, float wy)
    {
        var gx = Math.Clamp((int)(wx / map.CellSize), 0, map.Width - 1);
        var gy = Math.Clamp((int)(wy / map.CellSize), 0, map.Height - 1);
        var structure = map.GetStructureAt(gx, gy);
        if (structure == null || structure.IsCorridor)
            return null;
        if (CheckpointPlacementHelper.IsCheckpoint(structure))
            return null;
        return structure;
    }

    private static bool IsInsideRoom(SiteMap map, PlacedStructure room, float wx, float wy)
    {
        // Example: with CellSize 32 the inset is 1.6, so a 2-wide room at GridX 3 accepts x from
        // 97.6 to 158.4.
        var inset = map.CellSize * 0.05f;
        var minX = room.GridX * map.CellSize + inset;
        var minY = room.GridY * map.CellSize + inset;
        var maxX = (room.GridX + room.Width) * map.CellSize - inset;
        var maxY = (room.GridY + room.Height) * map.CellSize - inset;
        return wx >= minX && wx <= maxX && wy >= minY && wy <= maxY;
    }

    private static (int x, int y)? ResolveCorridorCell(SiteMap map, RoomRegistry registry,
        float wx, float wy, PlacedStructure? room)
    {
        if (room != null)
            return GetNearestDoorCell(map, registry, room, wx, wy);

        return GetRoutingCellAt(map, registry, wx, wy)
            ?? FindNearestRoutingCell(map, registry, wx, wy);
    }

    /// <summary>
    /// There is no clamping here, so an off-map cell simply fails the routing test. The fallback
    /// returns the first routing cell, in enumeration order, whose centre lies within 0.45 of a
    /// cell (14.4 units for CellSize 32). This lets a point just across a cell border snap to a
    /// neighbouring corridor.
    /// </summary>
    private static (int x, int y)? GetRoutingCellAt(SiteMap map, RoomRegistry registry, float wx, float wy)
    {
        var gx = (int)(wx / map.CellSize);
        var gy = (int)(wy / map.CellSize);
        if (IsRoutingCell(map, registry, gx, gy))
            return (gx, gy);

        foreach (var cell in EnumerateRoutingCells(map, registry))
        {
            var center = MapEntityHelper.GridCenter(map, cell.x, cell.y);
            if (MapEntityHelper.HasArrived(wx, wy, center.X, center.Y, map.CellSize * 0.45f))
                return cell;
        }

        return null;
    }

    /// <summary>
    /// Scans every routing cell by squared distance and returns null only when the map has no
    /// routing cells. Because the comparison is strict, the first of several equally near cells
    /// wins.
    /// </summary>
    private static (int x, int y)? FindNearestRoutingCell(SiteMap map, RoomRegistry registry, float wx, float wy)
    {
        (int x, int y)? best = null;
        var bestDist = float.MaxValue;

        foreach (var cell in EnumerateRoutingCells(map, registry))
        {
            var center = MapEntityHelper.GridCenter(map, cell.x, cell.y);
            var dx = center.X - wx;
            var dy = center.Y - wy;
            var dist = dx * dx + dy * dy;
            if (dist < bestDist)
            {
                bestDist = dist;
                best = cell;
            }
        }

        return best;
    }

    /// <summary>
    /// Lazily yields traversable corridor cells first, then every cell of each checkpoint room,
    /// which matches the IsRoutingCell rule. This order decides ties in the scans that use it.
    /// </summary>
    private static IEnumerable<(int x, int y)> EnumerateRoutingCells(SiteMap map, RoomRegistry registry)
    {
        foreach (var cell in map.GetCorridorCells())
        {
            if (PowerLineHelper.IsNonTraversableCorridor(map, registry, cell.x, cell.y))
                continue;

            yield return cell;
        }

        foreach (var room in map.GetRooms())
        {
            if (!CheckpointPlacementHelper.IsCheckpoint(room))
                continue;

            for (var cy = 0; cy < room.Height; cy++)
            for (var cx = 0; cx < room.Width; cx++)
                yield return (room.GridX + cx, room.GridY + cy);
        }
    }

    /// <summary>
    /// Door cells are the routing cells 4-adjacent to any cell of the room's footprint. The set
    /// removes duplicates where two room cells touch the same corridor cell. A room with no
    /// adjacent corridor or checkpoint gives an empty set, which makes the callers return null.
    /// </summary>
    private static IEnumerable<(int x, int y)> GetDoorCells(SiteMap map, RoomRegistry registry, PlacedStructure room)
    {
        var doors = new HashSet<(int, int)>();
        for (var cy = 0; cy < room.Height; cy++)
        {
            for (var cx = 0; cx < room.Width; cx++)
            {
                var gx = room.GridX + cx;
                var gy = room.GridY + cy;
                foreach (var (nx, ny) in Neighbors4(gx, gy))
                {
                    if (IsRoutingCell(map, registry, nx, ny))
                        doors.Add((nx, ny));
                }
            }
        }

        return doors;
    }

    /// <summary>
    /// Picks by straight-line distance from the entity and ignores whether the door connects
    /// anywhere. Reachability is checked only by the later path search.
    /// </summary>
    private static (int x, int y)? GetNearestDoorCell(SiteMap map, RoomRegistry registry,
        PlacedStructure room, float wx, float wy)
    {
        (int x, int y)? best = null;
        var bestDist = float.MaxValue;

        foreach (var cell in GetDoorCells(map, registry, room))
        {
            var center = MapEntityHelper.GridCenter(map, cell.x, cell.y);
            var dx = center.X - wx;
            var dy = center.Y - wy;
            var dist = dx * dx + dy * dy;
            if (dist < bestDist)
            {
                bestDist = dist;
                best = cell;
            }
        }

        return best;
    }

    private static (int x, int y)? GetBestDoorCell(SiteMap map, RoomRegistry registry,
        PlacedStructure room, (int x, int y) fromCell, Func<int, int, bool>? isCorridorBlocked = null,
        GameWorld? world = null, FendeZa.Core.Build.SiteFloor floor = FendeZa.Core.Build.SiteFloor.Middle,
        bool preferBackupRoutes = false)
    {
        (int x, int y)? best = null;
        var bestDist = int.MaxValue;

        // A door whose path comes back empty is unreachable and is skipped, so the result is null
        // when no door of the room can be reached from fromCell.
        foreach (var cell in GetDoorCells(map, registry, room))
        {
            var path = FindCorridorPath(map, registry, fromCell, cell, isCorridorBlocked, world, floor, preferBackupRoutes);
            if (path.Count > 0 && path.Count < bestDist)
            {
                bestDist = path.Count;
                best = cell;
            }
        }

        return best;
    }

    /// <summary>
    /// Runs a Dijkstra search over routing cells, using a priority queue keyed by accumulated cost.
    /// A cell is queued again whenever a cheaper cost is found, and its older queue entries stay in
    /// place. The loop stops when the end is dequeued. Returns the cells from start to end
    /// inclusive, or an empty list when the end is never reached.
    /// </summary>
    private static List<(int x, int y)> FindCorridorPath(SiteMap map, RoomRegistry registry,
        (int x, int y) start, (int x, int y) end, Func<int, int, bool>? isCorridorBlocked = null,
        GameWorld? world = null, FendeZa.Core.Build.SiteFloor floor = FendeZa.Core.Build.SiteFloor.Middle,
        bool preferBackupRoutes = false)
    {
        // Returns just the start cell, without checking that it is a routing cell.
        if (start == end)
            return [start];

        var costSoFar = new Dictionary<(int, int), int> { [start] = 0 };
        var cameFrom = new Dictionary<(int, int), (int, int)?> { [start] = null };
        var frontier = new PriorityQueue<(int, int), int>();
        frontier.Enqueue(start, 0);

        while (frontier.Count > 0)
        {
            var current = frontier.Dequeue();
            if (current == end)
                break;

            if (!costSoFar.TryGetValue(current, out var currentCost))
                continue;

            foreach (var next in Neighbors4(current.Item1, current.Item2))
            {
                if (!IsRoutingCell(map, registry, next.Item1, next.Item2))
                    continue;
                // Start and end are exempt from the blocked callback, so a path can still leave or
                // enter a cell that the callback blocks.
                if (next != start && next != end && isCorridorBlocked?.Invoke(next.Item1, next.Item2) == true)
                    continue;

                // Without a world every step costs 10, so a 3-step path costs 30. With a world the
                // costs come from CorridorRoutingPolicy, where a preferred backup cell costs 4, so
                // a 5-step backup detour (20) beats that 30.
                var stepCost = world != null
                    ? CorridorRoutingPolicy.GetCellCost(world, floor, next.Item1, next.Item2, registry, preferBackupRoutes)
                    : 10;
                var newCost = currentCost + stepCost;

                if (!costSoFar.TryGetValue(next, out var existing) || newCost < existing)
                {
                    costSoFar[next] = newCost;
                    cameFrom[next] = current;
                    frontier.Enqueue(next, newCost);
                }
            }
        }

        // The end has a cameFrom entry only if the search reached it. The walk back follows
        // predecessors to the start's null entry and is then reversed.
        if (!cameFrom.ContainsKey(end))
            return [];

        var path = new List<(int, int)>();
        (int, int)? step = end;
        while (step != null)
        {
            path.Add(step.Value);
            step = cameFrom[step.Value];
        }

        path.Reverse();
        return path;
    }

    /// <summary>
    /// Checkpoint cells count as routable without the power-line check that corridor cells must
    /// pass.
    /// </summary>
    private static bool IsRoutingCell(SiteMap map, RoomRegistry registry, int x, int y)
        => (map.IsCorridorAt(x, y) && !PowerLineHelper.IsNonTraversableCorridor(map, registry, x, y))
           || CheckpointPlacementHelper.IsCheckpointAt(map, x, y);

    /// <summary>
    /// Yields the neighbours without any bounds check, and every caller filters them through
    /// IsRoutingCell.
    /// </summary>
    private static IEnumerable<(int x, int y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
