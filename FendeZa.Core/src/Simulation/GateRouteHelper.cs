/*
 * Records, on an entity route, the waypoint index at which each gate or checkpoint is first
 * crossed, with one entry per gate and floor. ApplyGatePassages scans waypoints from an offset for
 * gate and checkpoint door cells. It also pins a gate destination room to the last waypoint on one
 * of its door cells. ApplyGateDPair records the two gates at a floor transition. Both copy the
 * existing passages, merge through AddPassage and write the list back sorted by index.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>标记路线穿越 GATE 的阶数（PathIndex）。</summary>
public static class GateRouteHelper
{
    public static void ApplyGatePassages(GameWorld world, SiteFloor floor, EntityRoute route, PlacedStructure? destRoom, int waypointOffset = 0)
    {
        var map = world.Site.GetMap(floor);
        int cellSize = map.CellSize;
        var passages = route.GatePassages.ToList();

        if (destRoom != null && IsGate(destRoom) && world.GetStructureFloor(destRoom.InstanceId) == floor)
        {
            var doors = MapDoorHelper.GetDoorCells(map, destRoom).ToList();
            if (doors.Count > 0)
            {
                var localWaypoints = route.Waypoints.Skip(waypointOffset).ToList();
                int local = FindWaypointNearDoor(localWaypoints, doors, cellSize);
                // If no local waypoint sits on a door cell, the last waypoint is used. For
                // example, offset 5 with 4 local waypoints and no hit gives index 5 + 3 = 8. An
                // empty tail gives the offset itself.
                int globalIdx = waypointOffset + (local >= 0 ? local : Math.Max(0, localWaypoints.Count - 1));
                AddPassage(passages, globalIdx, destRoom.InstanceId, floor);
            }
        }

        for (int i = waypointOffset; i < route.Waypoints.Count; i++)
        {
            var wp = route.Waypoints[i];
            // World coordinates are divided by the cell size and truncated to grid cells, the same
            // cells the door lookups use.
            int gx = (int)(wp.X / cellSize);
            int gy = (int)(wp.Y / cellSize);
            if (GateDoorSystem.TryGetGateAtDoorCell(floor, gx, gy) is { } gateId)
                AddPassage(passages, i, gateId, floor);
            if (CheckpointDoorSystem.TryGetCheckpointAtCell(floor, gx, gy) is { } cpId)
                AddPassage(passages, i, cpId, floor);
        }

        route.GatePassages = passages.OrderBy(p => p.Index).ToList();
    }

    /// <summary>登记楼层换乘处起止两端 GATE 的通过记录。</summary>
    public static void ApplyGateDPair(
        EntityRoute route,
        int transitionAfter,
        Guid startGateId,
        SiteFloor startFloor,
        Guid endGateId,
        SiteFloor endFloor)
    {
        var passages = route.GatePassages.ToList();
        AddPassage(passages, transitionAfter, startGateId, startFloor);
        // The end gate goes one waypoint after the transition, capped at the last waypoint. With 3
        // waypoints and transitionAfter 2 it stays at 2.
        int endIdx = Math.Min(transitionAfter + 1, Math.Max(0, route.Waypoints.Count - 1));
        AddPassage(passages, endIdx, endGateId, endFloor);

        route.FloorTransitionGates ??= new Dictionary<int, List<Guid>>();
        route.FloorTransitionGates[transitionAfter] = new List<Guid> { startGateId, endGateId };
        route.GatePassages = passages.OrderBy(p => p.Index).ToList();
    }

    private static void AddPassage(List<(int PathIndex, Guid GateId, SiteFloor Floor)> passages, int index, Guid gateId, SiteFloor floor)
    {
        // The same gate on the same floor is kept once. A smaller index replaces a larger one, so
        // the earliest crossing wins.
        int existing = passages.FindIndex(p => p.GateId == gateId && p.Floor == floor);
        if (existing >= 0)
        {
            if (index < passages[existing].PathIndex)
                passages[existing] = (index, gateId, floor);
            return;
        }
        passages.Add((index, gateId, floor));
    }

    private static int FindWaypointNearDoor(
        IReadOnlyList<Vector2F> waypoints,
        IReadOnlyList<(int X, int Y)> doors,
        int cellSize)
    {
        // Scans backwards, so it returns the last waypoint standing on any door cell, or -1 when
        // none does.
        for (int i = waypoints.Count - 1; i >= 0; i--)
        {
            int gx = (int)(waypoints[i].X / cellSize);
            int gy = (int)(waypoints[i].Y / cellSize);
            if (doors.Any(d => d.X == gx && d.Y == gy))
                return i;
        }
        return -1;
    }

    private static bool IsGate(PlacedStructure room) =>
        room.DefinitionId.StartsWith("room.gate.", StringComparison.Ordinal);
}
