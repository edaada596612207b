/*
 * Converts world positions on a floor into grid cells and sector keys, where a sector is a floor
 * paired with a zone. It also gives a bounded breadth-first search over corridor cells and
 * Euclidean distance helpers. Positions outside the map are clamped to its edge cells before any
 * lookup, so callers always get a zone or cell within the grid.
 */
using System;
using System.Collections.Generic;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Sector = Floor + SiteZone (cross-floor same zone is unrelated).
/// </summary>
public static class SectorHelper
{
    public static SiteZone GetZoneAt(GameWorld world, SiteFloor floor, float posX, float posY)
    {
        SiteMap map = world.Site.GetMap(floor);
        // A non-positive cell size would make the division meaningless, so such a map reports no
        // zone.
        if (map.CellSize <= 0)
        {
            return SiteZone.Unassigned;
        }

        // The cast truncates toward zero and the result is then clamped. With CellSize 32, posX
        // 100 gives cell 3, posX -5 gives 0, and any position past the right edge gives Width - 1.
        int gridX = Math.Clamp((int)(posX / map.CellSize), 0, map.Width - 1);
        int gridY = Math.Clamp((int)(posY / map.CellSize), 0, map.Height - 1);
        return world.Site.GetZoneMap(floor).GetZone(gridX, gridY);
    }

    public static string BuildSectorKey(GameWorld world, SiteFloor floor, float posX, float posY)
    {
        SiteZone zone = GetZoneAt(world, floor, posX, posY);
        return TopologyHelper.BuildSectorKey(floor, zone);
    }

    public static string BuildSectorKeyForStructure(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        SiteZoneMap zoneMap = world.Site.GetZoneMap(floor);
        // The structure's room zone is used rather than a position lookup, so the whole structure
        // maps to one sector.
        SiteZone zone = zoneMap.GetRoomZone(structure);
        return TopologyHelper.BuildSectorKey(floor, zone);
    }

    public static (int x, int y) WorldToGrid(GameWorld world, SiteFloor floor, float posX, float posY)
    {
        SiteMap map = world.Site.GetMap(floor);
        // Uses the same truncate-and-clamp conversion as GetZoneAt.
        int gridX = Math.Clamp((int)(posX / map.CellSize), 0, map.Width - 1);
        int gridY = Math.Clamp((int)(posY / map.CellSize), 0, map.Height - 1);
        return (gridX, gridY);
    }

    /// <summary>
    /// True when two positions on the same floor connect through corridor cells within maxSteps.
    /// </summary>
    public static bool IsCorridorConnectedWithinSteps(
        GameWorld world,
        SiteFloor floor,
        float fromX,
        float fromY,
        float toX,
        float toY,
        int maxSteps)
    {
        SiteMap map = world.Site.GetMap(floor);
        (int gx1, int gy1) = WorldToGrid(world, floor, fromX, fromY);
        (int gx2, int gy2) = WorldToGrid(world, floor, toX, toY);
        // Positions in the same cell count as connected even when maxSteps is 0.
        if (gx1 == gx2 && gy1 == gy2)
        {
            return true;
        }

        // Cells are marked visited when enqueued, so each cell enters the queue once. Because the
        // search is breadth-first, the first time it reaches a cell is by its shortest corridor
        // path.
        var visited = new HashSet<(int, int)>();
        var queue = new Queue<(int x, int y, int dist)>();
        queue.Enqueue((gx1, gy1, 0));
        visited.Add((gx1, gy1));

        while (queue.Count > 0)
        {
            (int x, int y, int dist) = queue.Dequeue();
            if (x == gx2 && y == gy2)
            {
                return true;
            }
            // Cells at the step limit are still checked as the target but are not expanded. A
            // target three corridor cells away is found with maxSteps 3 and missed with maxSteps
            // 2.
            if (dist >= maxSteps)
            {
                continue;
            }

            foreach ((int nx, int ny) in NeighborCells(map, x, y))
            {
                if (visited.Contains((nx, ny)))
                {
                    continue;
                }
                visited.Add((nx, ny));
                queue.Enqueue((nx, ny, dist + 1));
            }
        }
        return false;
    }

    /// <summary>
    /// Yields in-bounds orthogonal neighbors that hold a corridor structure. The start cell itself
    /// needs no corridor, but every cell stepped into does, including the target.
    /// </summary>
    private static IEnumerable<(int x, int y)> NeighborCells(SiteMap map, int x, int y)
    {
        int[] dx = { 1, -1, 0, 0 };
        int[] dy = { 0, 0, 1, -1 };
        for (int i = 0; i < 4; i++)
        {
            int nx = x + dx[i];
            int ny = y + dy[i];
            if (nx < 0 || ny < 0 || nx >= map.Width || ny >= map.Height)
            {
                continue;
            }
            PlacedStructure? structure = map.GetStructureAt(nx, ny);
            if (structure == null || (!structure.IsCorridor && !(nx == x && ny == y)))
            {
                continue;
            }
            yield return (nx, ny);
        }
    }

    /// <summary>
    /// Straight-line Euclidean distance.
    /// </summary>
    public static float Distance(float x1, float y1, float x2, float y2)
    {
        float dx = x1 - x2;
        float dy = y1 - y2;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    public static float Distance(ScpMapEntity entity, FendeZa.Core.Personnel.StaffMember person)
    {
        return Distance(entity.PosX, entity.PosY, person.PosX, person.PosY);
    }
}
