/*
 * Measures how full each containment zone is and turns that into a breach-risk multiplier.
 * Capacity is the zone's capacity summed over every floor. Occupancy is the summed weight of
 * containment rooms in that zone that have an SCP assigned. GetDensityMultiplier multiplies an
 * overcapacity ramp by the hard-cap, sector-certification and wrong-zone factors.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 分区收容密度（records/current/03.scp_simulation.md §1.5）。
/// </summary>
public static class ZoneDensitySystem
{
    private const double OvercapacityThreshold = 0.7;

    public static double GetOccupancyRatio(GameWorld world, SiteZone zone)
    {
        int capacity = GetZoneCapacity(world, zone);
        // Zero capacity returns 0 instead of dividing, so such a zone never counts as crowded.
        if (capacity <= 0) return 0;
        int occupancy = GetZoneOccupancy(world, zone);
        return (double)occupancy / capacity;
    }

    /// <summary>该分区是否有可用于收容的区域（容量 &gt; 0）。</summary>
    public static bool HasZoneCapacity(GameWorld world, SiteZone zone)
        => GetZoneCapacity(world, zone) > 0;

    public static int GetZoneCapacity(GameWorld world, SiteZone zone)
    {
        int capacity = 0;
        foreach (var floor in SiteFloorHelper.All())
            capacity += world.Site.GetZoneMap(floor).GetZoneCapacity(zone);
        return capacity;
    }

    public static int GetZoneOccupancy(GameWorld world, SiteZone zone)
    {
        int occupancy = 0;
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId)) continue;
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null || !def.Tags.HasFlag(RoomTags.Containment)) continue;
            var roomZone = world.Site.GetZoneMap(floor).GetRoomZone(room);
            if (roomZone != zone) continue;

            // A positive weight on the room definition takes precedence over the SCP-based weight.
            int weight = def.ZoneOccupancyWeight;
            if (weight <= 0)
            {
                // 0 = 按收容项的对象等级与威胁等级取权重，未知收容项按 2 计
                var scp = world.ScpRegistry.Get(room.AssignedScpId);
                weight = scp != null ? Containment.ScpZoneHelper.GetOccupancyWeight(scp.ObjectClass, scp.ThreatLevel) : 2;
            }
            occupancy += weight;
        }
        return occupancy;
    }

    public static double GetDensityMultiplier(GameWorld world, PlacedStructure room, string? scpId)
    {
        var floor = world.Site.GetStructureFloor(room);
        var zone = world.Site.GetZoneMap(floor).GetRoomZone(room);
        // Unassigned and entrance rooms get no density, hard-cap or certification multiplier.
        if (zone is SiteZone.Unassigned or SiteZone.Entrance)
            return 1.0;

        double ratio = GetOccupancyRatio(world, zone);
        // The ramp starts above 70% occupancy: a ratio of 0.9 gives 1 + 0.2 × 2.5 = 1.5, and at
        // 1.0 it gives 1.75.
        double mult = 1.0 + Math.Max(0, ratio - OvercapacityThreshold) * 2.5;
        mult *= ZoneDensityHardCapSystem.GetHardCapMultiplier(world, zone);
        mult *= SectorCertificationSystem.GetBreachRiskMultiplier(world, room, floor);

        // 错误区域收容预警
        if (!string.IsNullOrEmpty(scpId))
        {
            // An SCP id not found in the registry adds no wrong-zone factor.
            var scp = world.ScpRegistry.Get(scpId);
            if (scp != null && zone != scp.PreferredZone)
                mult *= 1.5;
        }

        return mult;
    }

    public static void CheckOvercapacityEvents(GameWorld world)
    {
        foreach (var zone in new[] { SiteZone.LightContainment, SiteZone.HeavyContainment })
        {
            double ratio = GetOccupancyRatio(world, zone);
            // Only occupancy strictly above 100% raises an event; a zone that is exactly full does
            // not.
            if (ratio <= 1.0) continue;

            string zoneName = SiteZoneHelper.GetDisplayName(zone);
            world.AddEvent("区域过载", $"{zoneName} 收容密度超限（占用率 {(int)(ratio * 100)}%），突破风险显著上升。", GameEventSeverity.Warning);
            // At most one event is raised per call, and light containment is checked first.
            break;
        }
    }
}
