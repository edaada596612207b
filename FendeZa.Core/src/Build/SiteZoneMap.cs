namespace FendeZa.Core.Build;

/// <summary>
/// One floor's painted zones, one SiteZone per grid cell; every cell starts Unassigned.
/// </summary>
public sealed class SiteZoneMap
{
    /// <summary>
    /// Painted cells per capacity unit (an 8×8 block: a containment cell with its corridors and
    /// service space), so a 20×20 quadrant holds 6 occupancy-weight units.
    /// </summary>
    private const int CellsPerCapacityUnit = 64;

    private SiteZone[,] _zones;

    public SiteZoneMap(int width, int height)
    {
        Width = width;
        Height = height;
        _zones = new SiteZone[width, height];
    }

    public int Width { get; private set; }

    public int Height { get; private set; }

    /// <summary>Cells outside the map read as Unassigned.</summary>
    public SiteZone GetZone(int x, int y)
        => x >= 0 && y >= 0 && x < Width && y < Height ? _zones[x, y] : SiteZone.Unassigned;

    /// <summary>Cells outside the map are ignored, so a brush may overhang the edge.</summary>
    public void SetZone(int x, int y, SiteZone zone)
    {
        if (x >= 0 && y >= 0 && x < Width && y < Height)
            _zones[x, y] = zone;
    }

    /// <summary>
    /// A room belongs to the zone of its footprint's centre cell, e.g. GridX 4 with Width 3 reads
    /// column 5, the same cell BuildService uses for zone advice.
    /// </summary>
    public SiteZone GetRoomZone(PlacedStructure room)
        => GetZone(room.GridX + room.Width / 2, room.GridY + room.Height / 2);

    /// <summary>
    /// Occupancy-weight units the zone can hold on this floor: its painted cells divided by
    /// CellsPerCapacityUnit, rounded down, so a zone under 64 cells has none.
    /// </summary>
    public int GetZoneCapacity(SiteZone zone) => CountCells(zone) / CellsPerCapacityUnit;

    /// <summary>
    /// The mean cell of the zone, rounded down; a zone with no cells gives the map's centre cell.
    /// </summary>
    public (int x, int y) GetZoneCentroid(SiteZone zone)
    {
        long sumX = 0, sumY = 0;
        var count = 0;
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                if (_zones[x, y] != zone)
                    continue;
                sumX += x;
                sumY += y;
                count++;
            }
        }

        return count == 0 ? (Width / 2, Height / 2) : ((int)(sumX / count), (int)(sumY / count));
    }

    /// <summary>
    /// Enlarges the grid to the given size; painted cells keep their zone and new cells are
    /// Unassigned. A smaller size on either side leaves that side as it is.
    /// </summary>
    public void ExpandTo(int width, int height)
    {
        var grown = new SiteZone[Math.Max(Width, width), Math.Max(Height, height)];
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
                grown[x, y] = _zones[x, y];
        }

        _zones = grown;
        Width = grown.GetLength(0);
        Height = grown.GetLength(1);
    }

    /// <summary>Resets every cell to Unassigned; the size stays.</summary>
    public void Clear() => Array.Clear(_zones);

    private int CountCells(SiteZone zone)
    {
        var count = 0;
        foreach (var z in _zones)
        {
            if (z == zone)
                count++;
        }

        return count;
    }
}
