/*
 * Seeds a fresh world with a fixed three-floor starter layout of corridor grids, rooms, one
 * stairwell and one power bus cell per floor. Apply returns early without changes when the middle
 * floor already holds any structure. Otherwise the order matters. The floors are built first, then
 * stairwells and power buses receive shared link ids and GATE-D joins the stairwell group. Zones
 * are then auto-painted, checkpoints replace corridor cells at zone junctions, door systems sync,
 * SCP-999 is marked contained, and power is recomputed.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Build;

/// <summary>Builds the three-floor starter site and returns its grid anchor.</summary>
public static class StartingSiteLayout
{
    /// <summary>
    /// The anchor returned by both exits of Apply is the crossing of the middle floor's main
    /// corridors, row y=20 and column x=30.
    /// </summary>
    public const int AnchorX = 30;
    public const int AnchorY = 20;

    /// <summary>Stairwell column of the vertical shaft; the stairwell sits at (ShaftX, 14) on every floor.</summary>
    private const int ShaftX = 30;
    private const int ShaftY = 18;

    /// <summary>Vertical power bus cell, shared by all floors.</summary>
    private const int PowerBusX = 26;
    /// <summary>
    /// (26,20) sits on a corridor cell on every floor: the y=20 main row on middle and deep, and
    /// the x=26 spur on surface. This is why PlacePowerBus clears corridor there first.
    /// </summary>
    private const int PowerBusY = 20;

    /// <summary>
    /// Returns the anchor either way. If the middle floor already has a structure, nothing is
    /// placed, linked, announced or recomputed.
    /// </summary>
    public static (int anchorX, int anchorY) Apply(GameWorld world)
    {
        if (world.Site.GetMap(SiteFloor.Middle).Structures.Count > 0)
            return (AnchorX, AnchorY);

        // The floors must be built before the link steps, because those steps find stairwells and
        // buses by definition id among the placed structures.
        ApplyMiddleFloor(world);
        ApplySurfaceFloor(world);
        ApplyDeepFloor(world);
        LinkVerticalConnectors(world);
        LinkPowerBuses(world);
        LinkGateDToShaft(world);
        SiteZoneAutoLayout.ApplyFromFacilities(world);
        // Must run after zone layout repaints junction cells as security; switching corridor → checkpoint.
        PlaceStarterCheckpoints(world);
        // Runs after checkpoint placement so the checkpoint door sync sees the checkpoints that
        // were just placed.
        GateDoorSystem.SyncFromWorld(world);
        CheckpointDoorSystem.SyncFromWorld(world);

        // Only the first matching containment room gets the assignment, and the step is skipped if
        // none was placed.
        var scp999 = world.Site.GetMap(SiteFloor.Middle).Structures
            .FirstOrDefault(s => s.DefinitionId == "room.containment.scp-999");
        if (scp999 != null)
        {
            scp999.AssignedScpId = "scp-999";
            scp999.ContainmentStatus = ContainmentStatus.Secure;
        }

        world.AddEvent(
            "站点就绪",
            "三层基础设施已部署：40×40 四象限分区、地表 GATE 与行政/收容骨架。五台柴油机组与三层输电竖井 (26,20) 已并网，全站设施默认通电。",
            Events.GameEventSeverity.Info);

        // Recomputes power once every placement and link is done, so the network reflects the
        // finished layout.
        PowerSystem.Update(world);
        return (AnchorX, AnchorY);
    }

    private static void ApplyMiddleFloor(GameWorld world)
    {
        // 走廊 (10,20) 40×1、(30,0) 1×40 十字为 2m 主框架
        PlaceCorridor(world, SiteFloor.Middle, 10, 20, 40, 1);
        PlaceCorridor(world, SiteFloor.Middle, 30, 0, 1, 40);
        PlaceCorridor(world, SiteFloor.Middle, ShaftY, 15, 1, 5);
        // Each call places one 1×1 corridor structure per cell. For example, (21,15,9,1) fills
        // x=21..29 on row 15, which is nine separate structures.
        PlaceCorridor(world, SiteFloor.Middle, 21, 15, 9, 1);
        PlaceCorridor(world, SiteFloor.Middle, 38, 15, 1, 5);
        PlaceCorridor(world, SiteFloor.Middle, ShaftY, 21, 1, 5);
        PlaceCorridor(world, SiteFloor.Middle, 38, 21, 1, 5);
        PlaceCorridor(world, SiteFloor.Middle, 14, 14, 7, 1);
        PlaceCorridor(world, SiteFloor.Middle, 21, 14, 10, 1);
        PlaceCorridor(world, SiteFloor.Middle, 31, 14, ShaftY, 1);
        PlaceCorridor(world, SiteFloor.Middle, 14, 22, 5, 1);
        PlaceCorridor(world, SiteFloor.Middle, 14, 23, 1, 6);
        PlaceCorridor(world, SiteFloor.Middle, 19, 21, 1, 5);
        PlaceCorridor(world, SiteFloor.Middle, ShaftY, PowerBusX, 1, 4);
        PlaceCorridor(world, SiteFloor.Middle, 35, 22, 4, 1);

        PlaceRoom(world, SiteFloor.Middle, "room.management.control", 14, 12, 3, 2);
        PlaceRoom(world, SiteFloor.Middle, "room.system.cassie", 19, 12, 2, 2);
        // 航站五机 (32,12)(35,12)(38,12)(41,12)(44,12)
        PlaceRoom(world, SiteFloor.Middle, "room.power.diesel", 32, 12, 2, 2);
        PlaceRoom(world, SiteFloor.Middle, "room.power.diesel", 35, 12, 2, 2);
        PlaceRoom(world, SiteFloor.Middle, "room.power.diesel", 38, 12, 2, 2);
        PlaceRoom(world, SiteFloor.Middle, "room.power.diesel", 41, 12, 2, 2);
        PlaceRoom(world, SiteFloor.Middle, "room.power.diesel", 44, 12, 2, 2);
        PlaceRoom(world, SiteFloor.Middle, "room.housing.dorm", 14, 24, 2, 2);
        // SCP-999 安全起步收容
        PlaceRoom(world, SiteFloor.Middle, "room.containment.scp-999", 19, 24, 2, 2);
        // 食堂 (14,28)：走廊 (14,23) 贯穿宿舍(14,24)与食堂(14,28)
        PlaceRoom(world, SiteFloor.Middle, "room.food.canteen", 14, 28, 3, 2);
        PlaceRoom(world, SiteFloor.Middle, "room.security.post", 35, 24, 2, 1);
        // The stairwell sits at (30,14) on each floor, and LinkVerticalConnectors locates it by
        // definition id to join the floors.
        PlaceRoom(world, SiteFloor.Middle, "room.vertical.stairwell", ShaftX, 14, 1, 1);
        // Placed last on this floor, after its corridor cell at (26,20) on the main row has been
        // removed.
        PlacePowerBus(world, SiteFloor.Middle, PowerBusX, PowerBusY);
    }

    /// <summary>Starter checkpoint footprints — replace corridor cells, not floating near rooms.</summary>
    private static readonly (SiteFloor floor, int x, int y, int w, int h)[] StarterCheckpoints =
    {
        (SiteFloor.Middle, 28, 15, 3, 1),
        (SiteFloor.Middle, 18, 18, 1, 3),
        (SiteFloor.Surface, 28, 15, 3, 1),
        (SiteFloor.Deep, 18, 18, 1, 3)
    };

    /// <summary>
    /// The surface uses row y=10 as its east-west main corridor, matching the cross row that
    /// ZoneComplianceRules expects for the surface floor.
    /// </summary>
    private static void ApplySurfaceFloor(GameWorld world)
    {
        // 地表主走廊 (10,10) 40×1、(30,0) 1×40
        PlaceCorridor(world, SiteFloor.Surface, 10, 10, 40, 1);
        PlaceCorridor(world, SiteFloor.Surface, 30, 0, 1, 40);
        PlaceCorridor(world, SiteFloor.Surface, 20, 4, 1, 7); // (20,4)–(20,10) 接 GATE-A
        PlaceCorridor(world, SiteFloor.Surface, 14, 8, 1, 3); // (14,8)–(14,10) 接 GATE-B
        PlaceCorridor(world, SiteFloor.Surface, 36, 6, 1, 5); // (36,6)–(36,10) 接 GATE-C/D
        PlaceCorridor(world, SiteFloor.Surface, 19, 6, 6, 1); // (19,6)–(24,6)
        PlaceCorridor(world, SiteFloor.Surface, 21, 15, 9, 1); // (21,15)–(29,15) 接到竖井下侧机械通路 (29,15)
        PlaceCorridor(world, SiteFloor.Surface, PowerBusX, 10, 1, 5); // (26,10)–(26,14) 竖井供电支路
        PlaceCorridor(world, SiteFloor.Surface, PowerBusX, 15, 1, 6); // (26,15)–(26,20) 接输电竖井
        PlaceCorridor(world, SiteFloor.Surface, 28, 10, 1, 6); // (28,10)–(28,15) 连接地表主走廊 (28,10) 与竖井主干 (28,15)
        PlaceCorridor(world, SiteFloor.Surface, 42, 5, 1, 6);
        PlaceRoom(world, SiteFloor.Surface, "room.gate.a", 19, 4, 3, 2);
        PlaceRoom(world, SiteFloor.Surface, "room.surface.evacuation", 22, 4, 2, 2);
        PlaceRoom(world, SiteFloor.Surface, "room.gate.b", 13, 8, 2, 2);
        PlaceRoom(world, SiteFloor.Surface, "room.gate.c", 36, 8, 2, 2);
        PlaceRoom(world, SiteFloor.Surface, "room.gate.d", 36, 6, 2, 2);
        PlaceRoom(world, SiteFloor.Surface, "room.surface.helipad", 42, 2, 3, 3);
        PlaceCorridor(world, SiteFloor.Surface, 35, 6, 1, 5); // (35,6)–(35,10) 接 GATE-D
        // Same stairwell cell as the other floors, so all three shaft structures line up at
        // (30,14).
        PlaceRoom(world, SiteFloor.Surface, "room.vertical.stairwell", ShaftX, 14, 1, 1);
        PlacePowerBus(world, SiteFloor.Surface, PowerBusX, PowerBusY);
    }

    private static void ApplyDeepFloor(GameWorld world)
    {
        PlaceCorridor(world, SiteFloor.Deep, 10, 20, 40, 1); // (10,20)–(49,20)
        PlaceCorridor(world, SiteFloor.Deep, 30, 0, 1, 40);
        PlaceCorridor(world, SiteFloor.Deep, ShaftY, 15, 1, 5);
        PlaceCorridor(world, SiteFloor.Deep, 38, 15, 1, 5);
        PlaceCorridor(world, SiteFloor.Deep, ShaftY, 21, 1, 5);
        PlaceCorridor(world, SiteFloor.Deep, 38, 21, 1, 5);
        PlaceCorridor(world, SiteFloor.Deep, 19, 15, 1, 6); // (19,15)–(19,20) 连人事
        PlaceCorridor(world, SiteFloor.Deep, 38, 24, 5, 1); // (38,24)–(42,24) 收容上侧
        PlaceCorridor(world, SiteFloor.Deep, 42, 24, 1, 5);
        PlaceCorridor(world, SiteFloor.Deep, 20, 17, 4, 1);
        PlaceCorridor(world, SiteFloor.Deep, 35, 24, 4, 1);
        PlaceCorridor(world, SiteFloor.Deep, 42, 28, 1, 2);

        PlaceRoom(world, SiteFloor.Deep, "room.management.hr", 20, 15, 2, 1);
        PlaceRoom(world, SiteFloor.Deep, "room.containment.heavy", 35, 25, 3, 3);
        PlaceRoom(world, SiteFloor.Deep, "room.security.post", 42, 28, 2, 1);
        PlaceRoom(world, SiteFloor.Deep, "room.vertical.stairwell", ShaftX, 14, 1, 1);
        PlacePowerBus(world, SiteFloor.Deep, PowerBusX, PowerBusY);
    }

    /// <summary>
    /// One fresh Guid per call becomes the shared LinkGroupId. Floors without a stairwell are
    /// skipped, and only the first stairwell found on each floor joins.
    /// </summary>
    private static void LinkVerticalConnectors(GameWorld world)
    {
        var shaftGroup = Guid.NewGuid();
        foreach (var floor in SiteFloorHelper.All())
        {
            var stair = world.Site.GetMap(floor).Structures
                .FirstOrDefault(s => s.DefinitionId == "room.vertical.stairwell");
            if (stair != null)
                stair.LinkGroupId = shaftGroup;
        }
    }

    /// <summary>
    /// Same grouping pattern as the stairwells, but with its own separate Guid, so bus and shaft
    /// groups never coincide.
    /// </summary>
    private static void LinkPowerBuses(GameWorld world)
    {
        var group = Guid.NewGuid();
        foreach (var floor in SiteFloorHelper.All())
        {
            var bus = world.Site.GetMap(floor).Structures
                .FirstOrDefault(s => s.DefinitionId == "room.power.vertical.bus");
            if (bus != null)
                bus.LinkGroupId = group;
        }

        // Runs after the group ids are set, passing the shared bus cell (26,20).
        VerticalConnectorSystem.SyncPowerBusLinkGroup(world, PowerBusX, PowerBusY);
    }

    /// <summary>Joins the surface GATE-D to the stairwell shaft's link group.</summary>
    private static void LinkGateDToShaft(GameWorld world)
    {
        // GATE-D takes the group id read back from the middle-floor stairwell, so this depends on
        // LinkVerticalConnectors having run first. If the stairwell or gate is missing, or the id
        // is null, nothing changes.
        var stair = world.Site.GetMap(SiteFloor.Middle).Structures
            .FirstOrDefault(s => s.DefinitionId == "room.vertical.stairwell");
        var gateD = world.Site.GetMap(SiteFloor.Surface).Structures
            .FirstOrDefault(s => s.DefinitionId == "room.gate.d");
        if (stair?.LinkGroupId is Guid shaftGroup && gateD != null)
            gateD.LinkGroupId = shaftGroup;
    }

    /// <summary>Place checkpoint footprints where corridor cells sit on a zone junction.</summary>
    private static void PlaceStarterCheckpoints(GameWorld world)
    {
        // Each footprint must pass the corridor-replacement check and then the zone-junction
        // check. An entry that fails either is skipped and its corridor is left intact.
        foreach (var (floor, x, y, w, h) in StarterCheckpoints)
        {
            var map = world.Site.GetMap(floor);
            var zones = world.Site.GetZoneMap(floor);
            if (!CheckpointPlacementHelper.CanReplaceCorridorFootprint(map, x, y, w, h))
                continue;
            if (!CheckpointPlacementHelper.IsZoneJunction(zones, x, y, w, h))
                continue;
            PlaceCheckpoint(world, floor, x, y, w, h);
        }
    }

    private static void PlaceCheckpoint(GameWorld world, SiteFloor floor, int x, int y, int w, int h)
    {
        var map = world.Site.GetMap(floor);
        // Corridor cells under the footprint are removed first so the checkpoint occupies those
        // cells instead of overlapping them.
        RemoveCorridorFootprint(map, x, y, w, h);
        map.Place(new PlacedStructure
        {
            DefinitionId = "room.security.checkpoint",
            GridX = x,
            GridY = y,
            Width = w,
            Height = h,
            IsCorridor = false,
            Powered = true,
            Floor = floor
        });
    }

    private static void RemoveCorridorFootprint(SiteMap map, int x, int y, int width, int height)
    {
        // The HashSet collects each corridor id once even if it covers several scanned cells.
        // Non-corridor structures inside the footprint are left in place.
        var corridorIds = new HashSet<Guid>();
        for (var dy = 0; dy < height; dy++)
        {
            for (var dx = 0; dx < width; dx++)
            {
                var existing = map.GetStructureAt(x + dx, y + dy);
                if (existing != null && existing.IsCorridor)
                    corridorIds.Add(existing.InstanceId);
            }
        }

        // Removal happens after the full scan, so the map is not modified while cells are still
        // being queried.
        foreach (var id in corridorIds)
            map.Remove(id);
    }

    /// <summary>
    /// w and h count cells starting at (x,y). For example, (14,23,1,6) yields cells (14,23) through
    /// (14,28).
    /// </summary>
    private static void PlaceCorridor(GameWorld world, SiteFloor floor, int x, int y, int w, int h)
    {
        var map = world.Site.GetMap(floor);
        for (var dy = 0; dy < h; dy++)
        {
            for (var dx = 0; dx < w; dx++)
            {
                map.Place(new PlacedStructure
                {
                    DefinitionId = "corridor.standard",
                    GridX = x + dx,
                    GridY = y + dy,
                    Width = 1,
                    Height = 1,
                    IsCorridor = true,
                    Powered = true,
                    Floor = floor
                });
            }
        }
    }

    /// <summary>
    /// Clears only the single target cell, then places a 1×1 bus room there.
    /// </summary>
    private static void PlacePowerBus(GameWorld world, SiteFloor floor, int x, int y)
    {
        var map = world.Site.GetMap(floor);
        RemoveCorridorFootprint(map, x, y, 1, 1);
        PlaceRoom(world, floor, "room.power.vertical.bus", x, y, 1, 1);
    }

    /// <summary>
    /// Every starter room is placed powered and non-corridor, with a w×h footprint starting at
    /// (x,y).
    /// </summary>
    private static void PlaceRoom(GameWorld world, SiteFloor floor, string id, int x, int y, int w, int h)
    {
        world.Site.GetMap(floor).Place(new PlacedStructure
        {
            DefinitionId = id,
            GridX = x,
            GridY = y,
            Width = w,
            Height = h,
            IsCorridor = false,
            Powered = true,
            Floor = floor
        });
    }
}
