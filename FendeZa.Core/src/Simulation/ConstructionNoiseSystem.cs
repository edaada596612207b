/*
 * Estimates how nearby large construction raises breach risk for Euclid containment rooms, and
 * warns when such work is being planned. A site counts as large while it is under construction
 * with at least 2880 minutes of work. GetNoiseBreachMultiplier returns 1.35 when any large pending
 * site on the same floor lies within Manhattan distance 8 of the room's centre and neither
 * structure borders a construction shed; otherwise it returns 1. NeedsShedWarning applies a direct
 * cell-contact test to a planned footprint and builds a temporary structure so the same shed check
 * can run.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 施工队噪动对 Euclid 房间的收容压力。
/// 大型施工期间，与欧几里得收容舱邻近且无缓冲时，突破风险 +35%；施工棚可清零。
/// </summary>
public static class ConstructionNoiseSystem
{
    private const long LargeSiteThresholdMinutes = 2880;
    private const float NoiseBreachMultiplier = 1.35f;

    public static bool IsLargeConstructionSite(PlacedStructure structure) =>
        structure.IsUnderConstruction && structure.WorkRequiredMinutes >= LargeSiteThresholdMinutes;

    public static float GetNoiseBreachMultiplier(GameWorld world, PlacedStructure containmentRoom, string scpId)
    {
        var scp = world.ScpRegistry.Get(scpId);
        // The class is compared with the exact string Euclid, so unknown ids and other classes get
        // no penalty.
        if (scp is null || scp.ObjectClass != "Euclid")
            return 1f;

        var floor = world.Site.GetStructureFloor(containmentRoom);
        foreach (var (site, siteFloor) in ConstructionSystem.GetPendingSites(world))
        {
            if (siteFloor != floor || !IsLargeConstructionSite(site))
                continue;
            // A shed beside either structure cancels this site's noise, and the loop moves on to
            // the next site.
            if (HasConstructionShedBuffer(world, site, containmentRoom, floor))
                continue;
            // Distance is measured between centres found by integer halving, so a 4x4 room at
            // (0,0) has its centre at (2,2).
            if (!AreStructuresNearby(world, site, containmentRoom, floor, 8))
                continue;
            return NoiseBreachMultiplier;
        }

        return 1f;
    }

    /// <summary>大型计划放置时是否需要警告：与任意欧几里得房间邻接。</summary>
    public static bool NeedsShedWarning(GameWorld world, SiteFloor floor, int x, int y, int width,
        int height, long workMinutes)
    {
        if (workMinutes < LargeSiteThresholdMinutes) return false;

        var map = world.Site.GetMap(floor);
        for (var dy = 0; dy < height; dy++)
        for (var dx = 0; dx < width; dx++)
        {
            var gx = x + dx;
            var gy = y + dy;
            foreach (var (nx, ny) in new[] { (gx - 1, gy), (gx + 1, gy), (gx, gy - 1), (gx, gy + 1) })
            {
                var neighbor = map.GetStructureAt(nx, ny);
                // Empty cells and corridors are skipped; this check uses direct cell contact
                // rather than the distance of 8 used above.
                if (neighbor?.IsCorridor != false) continue;
                if (string.IsNullOrEmpty(neighbor.AssignedScpId)) continue;
                var nScp = world.ScpRegistry.Get(neighbor.AssignedScpId);
                if (nScp?.ObjectClass != "Euclid") continue;
                // The temporary structure carries only the planned footprint, so the shed test can
                // scan its border like that of a real site.
                if (!HasConstructionShedBuffer(world,
                        new PlacedStructure { DefinitionId = "temp", GridX = x, GridY = y, Width = width, Height = height },
                        neighbor, floor))
                    return true;
            }
        }

        return false;
    }

    private static bool HasConstructionShedBuffer(GameWorld world, PlacedStructure constructionSite,
        PlacedStructure containment, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var registry = world.RoomRegistry;

        // Checks the four neighbours of each cell of the construction site, then of the
        // containment room, and stops at the first shed found.
        for (var y = 0; y < constructionSite.Height; y++)
        for (var x = 0; x < constructionSite.Width; x++)
        {
            var gx = constructionSite.GridX + x;
            var gy = constructionSite.GridY + y;
            foreach (var (nx, ny) in Neighbors4(gx, gy))
            {
                if (TopologyHelper.IsConstructionShedAt(map, registry, nx, ny))
                    return true;
            }
        }

        for (var y = 0; y < containment.Height; y++)
        for (var x = 0; x < containment.Width; x++)
        {
            var gx = containment.GridX + x;
            var gy = containment.GridY + y;
            foreach (var (nx, ny) in Neighbors4(gx, gy))
            {
                if (TopologyHelper.IsConstructionShedAt(map, registry, nx, ny))
                    return true;
            }
        }

        return false;
    }

    private static bool AreStructuresNearby(GameWorld world, PlacedStructure a, PlacedStructure b,
        SiteFloor floor, int maxDist)
    {
        var ax = a.GridX + a.Width / 2;
        var ay = a.GridY + a.Height / 2;
        var bx = b.GridX + b.Width / 2;
        var by = b.GridY + b.Height / 2;
        // Manhattan distance between centres: (2,2) and (8,5) give 6+3=9, just beyond the limit of
        // 8 that the caller passes.
        return Math.Abs(ax - bx) + Math.Abs(ay - by) <= maxDist;
    }

    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
