/*
 * Checks whether a room with a power placement rule may go at a given footprint. It returns Ok
 * plus a user-facing error message when the check fails. A room with no rule, or with a rule not
 * handled here, always passes. SurfaceEdge and the west river band are pure coordinate tests. The
 * water-plant check reads the map of the requested floor and looks for a water plant next to any
 * cell of the footprint.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Build;

public static class PowerPlacementHelper
{
    public const string WaterPlantRoomId = "room.utility.water";

    public static (bool Ok, string? Error) Check(
        GameWorld world,
        RoomDefinition def,
        SiteFloor floor,
        int x,
        int y,
        int width,
        int height)
    {
        var rule = def.PowerPlacementRule;
        // A null rule and an explicit None both mean there is no restriction.
        if (rule is null or PowerPlacementRule.None)
        {
            return (true, null);
        }

        // Any other rule value matches no case, falls through and passes.
        switch (rule)
        {
            case PowerPlacementRule.SurfaceEdge:
                if (!IsSurfaceEdge(x, y, width, height))
                {
                    return (false, "需建造在地表地图边缘开放区。");
                }

                break;
            case PowerPlacementRule.AdjacentWaterOrRiver:
                if (!IsAdjacentWaterOrRiver(world, floor, x, y, width, height))
                {
                    return (false, "需邻接水处理厂或位于西侧河道带。");
                }

                break;
        }

        return (true, null);
    }

    /// <summary>
    /// Passes if any cell of the footprint has x &lt;= 5, x &gt;= 54 or y &lt;= 5. There is no test
    /// on the high-y side, and the limits are fixed numbers, not taken from the map size. For
    /// example, x=52 with width 3 covers 52 to 54 and passes.
    /// </summary>
    private static bool IsSurfaceEdge(int x, int y, int width, int height)
    {
        for (var dy = 0; dy < height; dy++)
        {
            for (var dx = 0; dx < width; dx++)
            {
                var px = x + dx;
                var py = y + dy;
                if (px <= 5 || px >= 54 || py <= 5)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool IsAdjacentWaterOrRiver(
        GameWorld world,
        SiteFloor floor,
        int x,
        int y,
        int width,
        int height)
    {
        // The river band is a pure coordinate test, so it is checked before any map lookup.
        if (IsWestRiverBand(x, y, width, height))
        {
            return true;
        }

        var map = world.Site.GetMap(floor);
        for (var dy = 0; dy < height; dy++)
        {
            for (var dx = 0; dx < width; dx++)
            {
                var px = x + dx;
                var py = y + dy;
                // Neighbors can be cells of the footprint itself. Only a structure with the water
                // plant id counts, and corridors are skipped.
                foreach (var (nx, ny) in Neighbors(px, py))
                {
                    var neighbor = map.GetStructureAt(nx, ny);
                    if (neighbor == null || neighbor.IsCorridor)
                    {
                        continue;
                    }

                    if (neighbor.DefinitionId == WaterPlantRoomId)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only x is tested and y is ignored. Since dx starts at 0, the result is true exactly when x
    /// &lt;= 3, whatever the width or height.
    /// </summary>
    private static bool IsWestRiverBand(int x, int y, int width, int height)
    {
        for (var dy = 0; dy < height; dy++)
        {
            for (var dx = 0; dx < width; dx++)
            {
                var px = x + dx;
                if (px <= 3)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Yields the four orthogonal neighbors without diagonals. They can lie outside the map.
    /// </summary>
    private static IEnumerable<(int X, int Y)> Neighbors(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
