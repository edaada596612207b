/*
 * Works out how checkpoint rooms fit into a site. A structure counts as a checkpoint only when its
 * definition id matches one constant. The helpers test whether a cell lies inside a checkpoint and
 * whether a footprint covers nothing but corridor. They also sample the zones on the two sides of
 * a footprint to decide whether it sits between two different zones, and GetPartitionOrientation
 * uses the same width-against-height rule as that sampling.
 */
namespace FendeZa.Core.Build;

public static class CheckpointPlacementHelper
{
    public const string CheckpointRoomId = "room.security.checkpoint";

    /// <summary>
    /// A null structure returns false.
    /// </summary>
    public static bool IsCheckpoint(PlacedStructure? structure)
        => structure != null && structure.DefinitionId == CheckpointRoomId;

    public static bool IsCheckpointAt(SiteMap map, int x, int y)
        => IsCheckpoint(map.GetStructureAt(x, y));

    /// <summary>
    /// The bounds are half-open. A checkpoint at GridX 10 with Width 2 covers x = 10 and 11, but
    /// not 12.
    /// </summary>
    public static bool ContainsCell(PlacedStructure checkpoint, int x, int y)
    {
        if (!IsCheckpoint(checkpoint))
        {
            return false;
        }

        return x >= checkpoint.GridX && x < checkpoint.GridX + checkpoint.Width
            && y >= checkpoint.GridY && y < checkpoint.GridY + checkpoint.Height;
    }

    /// <summary>
    /// Fails if the footprint leaves the map or if any cell is empty or holds a non-corridor
    /// structure. A zero width or height that is within bounds checks no cells and returns true.
    /// </summary>
    public static bool CanReplaceCorridorFootprint(SiteMap map, int x, int y, int width, int height)
    {
        if (x < 0 || y < 0 || x + width > map.Width || y + height > map.Height)
        {
            return false;
        }

        for (var row = 0; row < height; row++)
        {
            for (var col = 0; col < width; col++)
            {
                var structure = map.GetStructureAt(x + col, y + row);
                if (structure == null || !structure.IsCorridor)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A junction needs both sides zoned, neither being Unassigned, and the two zones must differ.
    /// </summary>
    public static bool IsZoneJunction(SiteZoneMap zones, int x, int y, int width, int height)
    {
        GetJunctionZones(zones, x, y, width, height, out var zoneA, out var zoneB);
        return zoneA != SiteZone.Unassigned && zoneB != SiteZone.Unassigned && zoneA != zoneB;
    }

    /// <summary>
    /// A wide or square footprint is sampled just left and right of its middle row, and a tall one
    /// just above and below its middle column. For x=4, y=6, width 3, height 1, the middle row is
    /// 6, so zoneA comes from (3,6) and zoneB from (7,6).
    /// </summary>
    public static void GetJunctionZones(SiteZoneMap zones, int x, int y, int width, int height, out SiteZone zoneA, out SiteZone zoneB)
    {
        if (width >= height)
        {
            var cy = y + height / 2;
            zoneA = zones.GetZone(x - 1, cy);
            zoneB = zones.GetZone(x + width, cy);
            return;
        }

        var cx = x + width / 2;
        zoneA = zones.GetZone(cx, y - 1);
        zoneB = zones.GetZone(cx, y + height);
    }

    /// <summary>
    /// A square footprint counts as Vertical. This matches GetJunctionZones, which samples a square
    /// footprint to its left and right.
    /// </summary>
    public static CheckpointPartitionOrientation GetPartitionOrientation(PlacedStructure checkpoint)
    {
        return checkpoint.Width < checkpoint.Height
            ? CheckpointPartitionOrientation.Horizontal
            : CheckpointPartitionOrientation.Vertical;
    }
}
