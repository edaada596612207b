/*
 * Exercises the site grid: where the starter layout puts rooms, corridors and checkpoints, placing
 * through BuildService, zone painting, and growing the middle floor. Tests that need a layout
 * start a new game and read SiteFloor.Middle. The zone and expansion tests use a bare
 * SiteFloorStack, so their maps hold only what the test adds.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Tests;

public class SiteMapTests
{
    private static GameWorld NewGame()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        return world;
    }

    [Fact]
    public void StarterSite_RoomsCorridorsAndCheckpoints_AreFoundOnTheMap()
    {
        var map = NewGame().Site.GetMap(SiteFloor.Middle);

        // The stairwell stands on the column-30 corridor, at (30,14) as on the other floors: the
        // cell shows the room, not a corridor.
        var stair = map.GetStructureAt(30, 14);
        Assert.Equal("room.vertical.stairwell", stair?.DefinitionId);
        Assert.False(map.IsCorridorAt(30, 14));
        Assert.True(map.IsCorridorAt(30, 13));
        Assert.Contains((30, 13), map.GetCorridorCells());
        // GetStructureById and GetRooms give back the same instance GetStructureAt found.
        Assert.Same(stair, map.GetStructureById(stair!.InstanceId));
        Assert.Contains(stair, map.GetRooms());
        // The zone layout makes (28,15) a junction, so its corridor cells became a checkpoint.
        Assert.True(CheckpointPlacementHelper.IsCheckpointAt(map, 28, 15));
    }

    [Fact]
    public void BuildService_PlacesCorridorAndRoom_AndRefusesAnOverlap()
    {
        var world = NewGame();
        var service = new BuildService();
        var map = world.Site.GetMap(SiteFloor.Middle);

        // The corridor at (44,21) lies directly above the 2x2 dorm at (44,22), which covers x
        // 44–45 and y 22–23. That is why (45,23) finds the room and HasAdjacentCorridor holds.
        var corridor = service.TryPlace(world, "corridor.standard", 44, 21, 0, isCorridor: true);
        Assert.True(corridor.Success, corridor.Error);
        var room = service.TryPlace(world, "room.housing.dorm", 44, 22, 0, isCorridor: false);
        Assert.True(room.Success, room.Error);

        Assert.True(map.IsCorridorAt(44, 21));
        Assert.Same(room.Structure, map.GetStructureAt(45, 23));
        Assert.True(map.HasAdjacentCorridor(44, 22, 2, 2));
        Assert.False(map.CanPlace("room.housing.dorm", 45, 23, 2, 2));

        var balance = world.Balance;
        // The refused overlap leaves Balance where it was, so nothing is charged for it.
        var overlap = service.TryPlace(world, "room.housing.dorm", 45, 23, 0, isCorridor: false);
        Assert.False(overlap.Success);
        Assert.Equal(balance, world.Balance);
    }

    [Fact]
    public void ZonePainting_GivesCapacityAndCentroid()
    {
        var zones = new SiteFloorStack().GetZoneMap(SiteFloor.Middle);
        for (var y = 10; y < 18; y++)
        for (var x = 0; x < 16; x++)
            zones.SetZone(x, y, SiteZone.LightContainment);
        // A cell outside the grid is ignored: HeavyContainment gets no capacity and (-1,0) reads
        // back as Unassigned.
        zones.SetZone(-1, 0, SiteZone.HeavyContainment);

        // 128 cells at 64 cells a unit.
        Assert.Equal(2, zones.GetZoneCapacity(SiteZone.LightContainment));
        Assert.Equal(0, zones.GetZoneCapacity(SiteZone.HeavyContainment));
        // The painted block spans x 0–15 and y 10–17; its mean cell is (7.5, 13.5), reported as
        // (7, 13).
        Assert.Equal((7, 13), zones.GetZoneCentroid(SiteZone.LightContainment));
        // The dorm at (2,12) lies wholly inside the painted block.
        Assert.Equal(SiteZone.LightContainment, zones.GetRoomZone(new PlacedStructure
        {
            DefinitionId = "room.housing.dorm", GridX = 2, GridY = 12, Width = 2, Height = 2,
        }));
        Assert.Equal(SiteZone.Unassigned, zones.GetZone(-1, 0));
    }

    [Fact]
    public void MiddleExpansion_GrowsTheMaps_AndKeepsWhatWasPlaced()
    {
        var site = new SiteFloorStack();
        var map = site.GetMap(SiteFloor.Middle);
        var zones = site.GetZoneMap(SiteFloor.Middle);
        // The room covers x 58–59 and y 38–39, and the zone is painted at (59,39), so both can be
        // checked after the resize.
        var room = new PlacedStructure { DefinitionId = "room.housing.dorm", GridX = 58, GridY = 38, Width = 2, Height = 2 };
        map.Place(room);
        zones.SetZone(59, 39, SiteZone.Support);
        Assert.False(map.CanPlace("room.housing.dorm", 70, 46, 2, 2));

        // After level 1 both the structure map and the zone map measure 72 by 48. A 2x2 room at
        // (70,46) then reaches exactly the last column and row and becomes placeable, and the new
        // cells start Unassigned.
        site.ApplyMiddleExpansionLevel(1);

        Assert.Equal((72, 48), (map.Width, map.Height));
        Assert.Equal((72, 48), (zones.Width, zones.Height));
        Assert.Same(room, map.GetStructureAt(59, 39));
        Assert.Equal(SiteZone.Support, zones.GetZone(59, 39));
        Assert.Equal(SiteZone.Unassigned, zones.GetZone(70, 46));
        Assert.True(map.CanPlace("room.housing.dorm", 70, 46, 2, 2));
    }
}
