/*
 * Models a site as three stacked floors and supplies helpers for floor names and integer-to-floor
 * clamping. SiteFloorStack holds one SiteMap and one SiteZoneMap per floor, indexed by casting
 * SiteFloor to int. All floors start at 60×40. Only the middle floor grows, through
 * ApplyMiddleExpansionLevel. Structure lookups scan floors in Surface, Middle, Deep order and fall
 * back to Middle when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeZa.Core.Build;

public static class SiteFloorHelper
{
    public static string GetDisplayName(SiteFloor floor) => floor switch
    {
        SiteFloor.Surface => "地表",
        SiteFloor.Middle => "中层",
        SiteFloor.Deep => "深层",
        _ => "未知"
    };

    /// <summary>
    /// Out-of-range input is pinned to the ends of the range, so the result always indexes the
    /// three-element arrays. For example, 5 becomes (SiteFloor)2 and -1 becomes (SiteFloor)0.
    /// </summary>
    public static SiteFloor Clamp(int value) => (SiteFloor)Math.Clamp(value, 0, 2);

    public static IEnumerable<SiteFloor> All() => [SiteFloor.Surface, SiteFloor.Middle, SiteFloor.Deep];
}

/// <summary> 3 层站点结构：地表 / 中层 / 深层 </summary>
public sealed class SiteFloorStack
{
    /// <summary>
    /// Array position equals (int)SiteFloor. GetMap and GetZoneMap depend on this ordering.
    /// </summary>
    private readonly SiteMap[] _maps = new[]
    {
        new SiteMap(60, 40),
        new SiteMap(60, 40),
        new SiteMap(60, 40),
    };
    private readonly SiteZoneMap[] _zoneMaps = new[]
    {
        new SiteZoneMap(60, 40),
        new SiteZoneMap(60, 40),
        new SiteZoneMap(60, 40),
    };

    /// <summary>中层扩建阶段（0 / 1 / 2）</summary>
    public int MiddleExpansionLevel { get; set; }

    /// <summary>玩家当前观察的楼层</summary>
    public SiteFloor ViewFloor { get; set; } = SiteFloor.Middle;

    /// <summary> 中层各扩建阶段的地图尺寸 </summary>
    public static (int width, int height) GetMiddleMapSize(int level) => level switch
    {
        <= 0 => (60, 40),
        1 => (72, 48),
        _ => (84, 56),
    };

    public void ApplyMiddleExpansionLevel(int level)
    {
        // The stored level is clamped before the size lookup. A level of 7 is saved as 2 and
        // yields 84×56.
        MiddleExpansionLevel = Math.Clamp(level, 0, 2);
        var (w, h) = GetMiddleMapSize(MiddleExpansionLevel);
        var map = _maps[(int)SiteFloor.Middle];
        var zoneMap = _zoneMaps[(int)SiteFloor.Middle];
        // Maps only ever grow. Lowering the level later leaves the larger map as it is.
        if (map.Width < w || map.Height < h)
        {
            // For level 1 on a 60×40 map, this calls ExpandTo(Math.Max(72, 61), Math.Max(48, 41)),
            // which is ExpandTo(72, 48).
            map.ExpandTo(Math.Max(w, map.Width + 1), Math.Max(h, map.Height + 1));
            // The zone map is sized from its own current dimensions, not from the SiteMap's.
            zoneMap.ExpandTo(Math.Max(w, zoneMap.Width + 1), Math.Max(h, zoneMap.Height + 1));
        }
    }

    public SiteMap GetMap(SiteFloor floor) => _maps[(int)floor];

    public SiteZoneMap GetZoneMap(SiteFloor floor) => _zoneMaps[(int)floor];

    public void Clear()
    {
        foreach (var m in _maps) m.Clear();
        foreach (var z in _zoneMaps) z.Clear();
        // MiddleExpansionLevel and the current map sizes are not reset here.
        ViewFloor = SiteFloor.Middle;
    }

    /// <summary>所有楼层中的建筑</summary>
    public IEnumerable<(PlacedStructure Structure, SiteFloor Floor)> AllStructures()
    {
        foreach (var floor in SiteFloorHelper.All())
        {
            foreach (var s in GetMap(floor).Structures)
                yield return (s, floor);
        }
    }

    /// <summary>仅房间（排除走廊）</summary>
    public IEnumerable<(PlacedStructure Structure, SiteFloor Floor)> AllRooms()
    {
        foreach (var (structure, floor) in AllStructures())
        {
            if (!structure.IsCorridor) yield return (structure, floor);
        }
    }

    public (PlacedStructure? Structure, SiteFloor Floor) FindStructure(Guid instanceId)
    {
        foreach (var floor in SiteFloorHelper.All())
        {
            var s = GetMap(floor).GetStructureById(instanceId);
            // The first match in Surface, Middle, Deep order wins.
            if (s != null) return (s, floor);
        }
        // Middle is also what a failed search returns, so callers must check Structure for null to
        // tell "not found" from a real middle-floor result.
        return (null, SiteFloor.Middle);
    }

    public PlacedStructure? GetStructureById(Guid instanceId) => FindStructure(instanceId).Structure;

    public SiteFloor GetStructureFloor(Guid instanceId) => FindStructure(instanceId).Floor;

    public SiteFloor GetStructureFloor(PlacedStructure structure)
    {
        foreach (var floor in SiteFloorHelper.All())
        {
            // Structures are matched by InstanceId, not by reference, so an equal-ID copy also
            // finds its floor.
            if (GetMap(floor).Structures.Any(s => s.InstanceId == structure.InstanceId))
                return floor;
        }
        return SiteFloor.Middle;
    }
}
