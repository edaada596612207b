namespace FendeZa.Core.Build;

/// <summary>
/// One floor's build grid: the rooms and corridors placed on it and, for each cell, the structure
/// that stands there. Place does not check the footprint; callers ask CanPlace first.
/// </summary>
public sealed class SiteMap
{
    private readonly List<PlacedStructure> _structures = new();
    private PlacedStructure?[,] _cells;

    public SiteMap(int width, int height)
    {
        Width = width;
        Height = height;
        _cells = new PlacedStructure?[width, height];
    }

    public int Width { get; private set; }

    public int Height { get; private set; }

    /// <summary>World units per grid cell, so cell (2, 0) starts at x = 64.</summary>
    public int CellSize { get; } = 32;

    /// <summary>Every placed structure, rooms and corridors, in placement order.</summary>
    public IReadOnlyList<PlacedStructure> Structures => _structures;

    /// <summary>
    /// True when the footprint lies inside the map and every cell is empty; rooms and corridors
    /// alike may not overlap anything. A structure whose id is ignoreInstanceId does not block, so
    /// a room can be checked against its own enlarged footprint. The definition id and corridor
    /// flag do not change the rule.
    /// </summary>
    public bool CanPlace(string definitionId, int x, int y, int width, int height, bool isCorridor = false,
        Guid? ignoreInstanceId = null)
    {
        if (width <= 0 || height <= 0 || x < 0 || y < 0 || x + width > Width || y + height > Height)
            return false;

        for (var cy = y; cy < y + height; cy++)
        {
            for (var cx = x; cx < x + width; cx++)
            {
                var existing = _cells[cx, cy];
                if (existing != null && existing.InstanceId != ignoreInstanceId)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds the structure without checking its footprint; cells outside the map are not indexed.
    /// Where structures overlap (the starter layout puts stairwells and gates on corridor runs), a
    /// cell shows the room rather than the corridor, and otherwise the later structure.
    /// </summary>
    public void Place(PlacedStructure structure)
    {
        _structures.Add(structure);
        IndexCells(structure);
    }

    /// <summary>Returns false when no structure has this id.</summary>
    public bool Remove(Guid instanceId)
    {
        var structure = GetStructureById(instanceId);
        if (structure == null)
            return false;

        _structures.Remove(structure);
        ReindexFootprint(structure.GridX, structure.GridY, structure.Width, structure.Height);
        return true;
    }

    /// <summary>Null outside the map or on an empty cell.</summary>
    public PlacedStructure? GetStructureAt(int x, int y)
        => x >= 0 && y >= 0 && x < Width && y < Height ? _cells[x, y] : null;

    public PlacedStructure? GetStructureById(Guid instanceId)
        => _structures.FirstOrDefault(s => s.InstanceId == instanceId);

    /// <summary>Every placed structure that is not a corridor.</summary>
    public IEnumerable<PlacedStructure> GetRooms() => _structures.Where(s => !s.IsCorridor);

    /// <summary>
    /// A corridor cell is one whose structure is a corridor; a corridor cell covered by a room
    /// counts as the room's.
    /// </summary>
    public bool IsCorridorAt(int x, int y) => GetStructureAt(x, y)?.IsCorridor == true;

    /// <summary>Corridor cells in row order, top to bottom.</summary>
    public IEnumerable<(int x, int y)> GetCorridorCells()
    {
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                if (_cells[x, y]?.IsCorridor == true)
                    yield return (x, y);
            }
        }
    }

    /// <summary>
    /// True when a cell sharing an edge with the footprint, just outside it, is a corridor cell;
    /// diagonal neighbours do not count.
    /// </summary>
    public bool HasAdjacentCorridor(int x, int y, int width, int height)
        => EdgeNeighbours(x, y, width, height).Any(c => IsCorridorAt(c.x, c.y));

    /// <summary>
    /// True when a cell sharing an edge with the footprint holds a room tagged Storage.
    /// </summary>
    public bool HasAdjacentStorage(int x, int y, int width, int height, RoomRegistry registry)
        => EdgeNeighbours(x, y, width, height).Any(c =>
            GetStructureAt(c.x, c.y) is { IsCorridor: false } s
            && registry.GetRoom(s.DefinitionId)?.Tags.HasFlag(RoomTags.Storage) == true);

    /// <summary>
    /// Grows or shrinks a structure from its top-left cell. Returns false, changing nothing, when
    /// the structure is missing or the new footprint is not free (ignoring ignoreInstanceId).
    /// </summary>
    public bool ResizeStructure(Guid instanceId, int newWidth, int newHeight, Guid? ignoreInstanceId = null)
    {
        var structure = GetStructureById(instanceId);
        if (structure == null
            || !CanPlace(structure.DefinitionId, structure.GridX, structure.GridY, newWidth, newHeight,
                structure.IsCorridor, ignoreInstanceId))
            return false;

        int oldWidth = structure.Width, oldHeight = structure.Height;
        structure.Width = newWidth;
        structure.Height = newHeight;
        ReindexFootprint(structure.GridX, structure.GridY, Math.Max(oldWidth, newWidth), Math.Max(oldHeight, newHeight));
        return true;
    }

    /// <summary>
    /// Enlarges the grid to the given size; placed structures keep their cells. A smaller size on
    /// either side leaves that side as it is.
    /// </summary>
    public void ExpandTo(int width, int height)
    {
        Width = Math.Max(Width, width);
        Height = Math.Max(Height, height);
        _cells = new PlacedStructure?[Width, Height];
        foreach (var s in _structures)
            IndexCells(s);
    }

    /// <summary>Removes every structure; the size stays.</summary>
    public void Clear()
    {
        _structures.Clear();
        Array.Clear(_cells);
    }

    private void IndexCells(PlacedStructure structure)
    {
        for (var cy = Math.Max(0, structure.GridY); cy < Math.Min(Height, structure.GridY + structure.Height); cy++)
        {
            for (var cx = Math.Max(0, structure.GridX); cx < Math.Min(Width, structure.GridX + structure.Width); cx++)
                IndexCell(cx, cy, structure);
        }
    }

    private void IndexCell(int x, int y, PlacedStructure structure)
    {
        var existing = _cells[x, y];
        if (existing == null || existing.IsCorridor || !structure.IsCorridor)
            _cells[x, y] = structure;
    }

    /// <summary>Rebuilds the cells of a rectangle from the structures that still cover them.</summary>
    private void ReindexFootprint(int x, int y, int width, int height)
    {
        for (var cy = Math.Max(0, y); cy < Math.Min(Height, y + height); cy++)
        {
            for (var cx = Math.Max(0, x); cx < Math.Min(Width, x + width); cx++)
            {
                _cells[cx, cy] = null;
                foreach (var s in _structures)
                {
                    if (cx >= s.GridX && cx < s.GridX + s.Width && cy >= s.GridY && cy < s.GridY + s.Height)
                        IndexCell(cx, cy, s);
                }
            }
        }
    }

    private static IEnumerable<(int x, int y)> EdgeNeighbours(int x, int y, int width, int height)
    {
        for (var cx = x; cx < x + width; cx++)
        {
            yield return (cx, y - 1);
            yield return (cx, y + height);
        }

        for (var cy = y; cy < y + height; cy++)
        {
            yield return (x - 1, cy);
            yield return (x + width, cy);
        }
    }
}
