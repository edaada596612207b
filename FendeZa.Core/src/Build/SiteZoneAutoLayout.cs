using FendeZa.Core.Simulation;

namespace FendeZa.Core.Build;

/// <summary>Paints the starter site's zones from the facility's quadrant plan.</summary>
public static class SiteZoneAutoLayout
{
    /// <summary>
    /// Every cell of every floor gets the zone ZoneComplianceRules expects there: the 40×40 core in
    /// four quadrants, its central cross as Entrance, and the surface gate band outside the core
    /// as Entrance. Cells with no expected zone are left as they are.
    /// </summary>
    public static void ApplyFromFacilities(GameWorld world)
    {
        foreach (var floor in SiteFloorHelper.All())
        {
            var zoneMap = world.Site.GetZoneMap(floor);
            for (var y = 0; y < zoneMap.Height; y++)
            {
                for (var x = 0; x < zoneMap.Width; x++)
                {
                    if (ZoneComplianceRules.GetExpectedZone(floor, x, y) is { } zone)
                        zoneMap.SetZone(x, y, zone);
                }
            }
        }
    }
}
