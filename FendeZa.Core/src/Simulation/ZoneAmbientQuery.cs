/*
 * Chooses the ambient sound category for the area under the camera. The camera centre in world
 * units is converted to a grid cell on the viewed floor, that cell's zone is looked up, and
 * ResolveKind maps it. When the toggle is off, Generic is returned.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 区域听觉：按摄像机所在分区选择环境音类型 + 总开关。
/// </summary>
public static class ZoneAmbientQuery
{
    public static ZoneAmbientKind ResolveKind(SiteZone zone)
    {
        return zone switch
        {
            SiteZone.LightContainment => ZoneAmbientKind.Lcz,
            SiteZone.HeavyContainment => ZoneAmbientKind.Hcz,
            SiteZone.Administrative => ZoneAmbientKind.Admin,
            _ => ZoneAmbientKind.Generic,
        };
    }

    public static SiteZone GetZoneAtCamera(
        GameWorld world,
        SiteFloor viewFloor,
        float cameraCenterWorldX,
        float cameraCenterWorldY)
    {
        SiteMap map = world.Site.GetMap(viewFloor);
        // Max(1, …) avoids dividing by zero when CellSize is not positive.
        int gridSize = Math.Max(1, map.CellSize);
        // Floor rounds toward negative infinity, so x = −5 with a cell size of 32 maps to cell −1,
        // not 0.
        int gx = (int)Math.Floor(cameraCenterWorldX / gridSize);
        int gy = (int)Math.Floor(cameraCenterWorldY / gridSize);
        return world.Site.GetZoneMap(viewFloor).GetZone(gx, gy);
    }

    public static ZoneAmbientKind GetAmbientKindAtCamera(
        GameWorld world,
        SiteFloor viewFloor,
        float cameraCenterWorldX,
        float cameraCenterWorldY,
        bool zoneAmbientEnabled)
    {
        if (!zoneAmbientEnabled) return ZoneAmbientKind.Generic;
        return ResolveKind(GetZoneAtCamera(world, viewFloor, cameraCenterWorldX, cameraCenterWorldY));
    }
}
