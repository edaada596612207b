/*
 * Raises the cross-contamination risk of containment rooms whose SCP needs bio-sealed adjacency
 * but whose surrounding corridors lack sealing. The coverage check collects the walkable corridor
 * cells that touch the room's footprint. Each of those cells must reach a sealed corridor, or the
 * room itself, by a breadth-first search bounded to two Manhattan steps.
 * GetCrossContaminationMultiplier turns the result into 1, 3 or 4.5. UpdateDaily posts at most one
 * warning per game day, for the first uncovered, non-breached room it finds.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 生物密封走廊：
/// 收容房间邻接走廊必须为 corridor.bio.sealed，否则交叉污染风险提升。
/// </summary>
public static class BioSealedCorridorSystem
{
    private const int AdjacencyRadius = 2;

    /// <summary>
    /// A room with no adjacent walkable corridor cells counts as covered, because the loop has
    /// nothing to reject.
    /// </summary>
    public static bool HasBioSealCoverage(GameWorld world, PlacedStructure containmentRoom, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var reg = world.RoomRegistry;

        foreach (var (cx, cy) in GetAdjacentCorridorCells(map, reg, containmentRoom))
        {
            if (!IsCorridorCellSealed(map, reg, containmentRoom, cx, cy, floor))
                return false;
        }

        return true;
    }

    public static float GetCrossContaminationMultiplier(GameWorld world, PlacedStructure room, string scpId)
    {
        var def = world.ScpRegistry.Get(scpId);
        // An unknown SCP id, or one without the sealing requirement, yields the neutral multiplier
        // 1.
        if (def == null || !def.RequiresBioSealedAdjacency)
            return 1f;

        var floor = world.Site.GetStructureFloor(room);
        if (HasBioSealCoverage(world, room, floor))
            return 1f;

        // The base penalty is 3, which becomes 4.5 when an incompatible neighbour exists.
        float mult = 3f;

        // 同区另有未接邻生物密封走廊的异常时额外 ×1.5
        if (HasIncompatibleBioNeighbor(world, room, floor, scpId))
            mult *= 1.5f;

        return mult;
    }

    public static void UpdateDaily(GameWorld world)
    {
        // This runs only when GameMinute is an exact multiple of 1440.
        if (world.GameMinute % 1440 != 0)
            return;

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            // Breached rooms are skipped, so a room already in breach gets no sealing warning.
            if (room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var def = world.ScpRegistry.Get(room.AssignedScpId);
            if (def == null || !def.RequiresBioSealedAdjacency)
                continue;

            if (!HasBioSealCoverage(world, room, floor))
            {
                world.AddEvent("生物危害", $"{def.Name} 邻近走廊缺少生物密封层，交叉污染风险上升。建议铺设 corridor.bio.sealed。",
                    GameEventSeverity.Warning);
                // Stopping after the first warning limits output to one event per day, even if
                // several rooms are uncovered.
                break;
            }
        }
    }

    private static bool HasIncompatibleBioNeighbor(GameWorld world, PlacedStructure room, SiteFloor floor, string scpId)
    {
        // A neighbour counts only if it is on the same floor and in the same zone as this room.
        var zone = world.Site.GetZoneMap(floor).GetRoomZone(room);

        foreach (var other in world.GetAllRoomsWithFloor())
        {
            var (otherRoom, otherFloor) = other;
            if (otherRoom.InstanceId == room.InstanceId)
                continue;
            if (string.IsNullOrEmpty(otherRoom.AssignedScpId))
                continue;
            if (otherFloor != floor)
                continue;
            if (world.Site.GetZoneMap(floor).GetRoomZone(otherRoom) != zone)
                continue;

            var otherDef = world.ScpRegistry.Get(otherRoom.AssignedScpId);
            if (otherDef == null)
                continue;
            if (!otherDef.RequiresBioSealedAdjacency)
                continue;
            // A room holding the same SCP definition is not treated as incompatible, so two
            // uncovered rooms of one SCP do not raise each other to 4.5.
            if (otherDef.Id == scpId)
                continue;
            if (HasBioSealCoverage(world, otherRoom, floor))
                continue;

            return true;
        }

        return false;
    }

    private static IEnumerable<(int X, int Y)> GetAdjacentCorridorCells(
        SiteMap map, RoomRegistry reg, PlacedStructure room)
    {
        // A corridor cell touching several footprint cells, such as one beside a corner, is
        // yielded only once.
        var seen = new HashSet<(int, int)>();
        for (var dy = 0; dy < room.Height; dy++)
        {
            for (var dx = 0; dx < room.Width; dx++)
            {
                var cx = room.GridX + dx;
                var cy = room.GridY + dy;
                foreach (var (nx, ny) in Neighbors4(cx, cy))
                {
                    if (!map.IsCorridorAt(nx, ny))
                        continue;
                    // Corridor cells that PowerLineHelper marks non-traversable neither need
                    // sealing nor carry the search.
                    if (PowerLineHelper.IsNonTraversableCorridor(map, reg, nx, ny))
                        continue;
                    if (seen.Add((nx, ny)))
                        yield return (nx, ny);
                }
            }
        }
    }

    private static bool IsCorridorCellSealed(
        SiteMap map, RoomRegistry reg, PlacedStructure room, int cx, int cy, SiteFloor floor)
    {
        // This shortcut handles the common case of the adjacent cell itself being sealed, without
        // allocating the search sets.
        if (TopologyHelper.IsBioSealedCorridorAt(map, reg, cx, cy))
            return true;

        var visited = new HashSet<(int, int)>();
        var q = new Queue<(int, int)>();
        q.Enqueue((cx, cy));
        visited.Add((cx, cy));

        while (q.Count > 0)
        {
            var (x, y) = q.Dequeue();

            if (TopologyHelper.IsBioSealedCorridorAt(map, reg, x, y))
                return true;

            // Reaching a cell inside this room's footprint and occupied by it also counts as
            // covered.
            if (IsInsideRoom(map, room, x, y))
                return true;

            foreach (var (nx, ny) in Neighbors4(x, y))
            {
                if (visited.Contains((nx, ny)))
                    continue;
                if (!map.IsCorridorAt(nx, ny))
                    continue;
                if (PowerLineHelper.IsNonTraversableCorridor(map, reg, nx, ny))
                    continue;
                // The distance is measured from the starting cell, not the current one. With
                // radius 2 the search can reach (cx+2, cy) or (cx+1, cy+1) but never (cx+3, cy).
                if (Math.Abs(nx - cx) + Math.Abs(ny - cy) > AdjacencyRadius)
                    continue;

                visited.Add((nx, ny));
                q.Enqueue((nx, ny));
            }
        }

        return false;
    }

    private static bool IsInsideRoom(SiteMap map, PlacedStructure room, int x, int y)
    {
        // The footprint bounds are checked before the map lookup; the cell must also be occupied
        // by this very instance.
        if (x < room.GridX || x >= room.GridX + room.Width) return false;
        if (y < room.GridY || y >= room.GridY + room.Height) return false;
        var occ = map.GetStructureAt(x, y)?.InstanceId;
        return occ == room.InstanceId;
    }

    /// <summary>
    /// Only the four orthogonal neighbours are yielded, so diagonal contact never counts as
    /// adjacency.
    /// </summary>
    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
