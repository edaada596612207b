/*
 * Marks corridor cells around an SCP-1812 room as a terrain anomaly zone, makes pathfinding pay
 * more to cross it, and applies daily effects to people standing in it. Update rebuilds the zone
 * on each tick for every non-breached SCP-1812 room. IsTerrainAnomalyCell and
 * GetTerrainAnomalyCost read the shared world.TerrainAnomalyCells map that the rebuild fills.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-1812：地形感知异常，走廊寻路惩罚与扩散。</summary>
public static class Scp1812TerrainAnomalySystem
{
    private const long MinutesPerDay = 1440;
    private const int AnomalyRadius = 2;

    public static bool IsTerrainAnomalyCell(GameWorld world, SiteFloor floor, int x, int y)
    {
        var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        return world.TerrainAnomalyCells.ContainsKey(key);
    }

    public static int GetTerrainAnomalyCost(GameWorld world, SiteFloor floor, int x, int y,
        RoomRegistry registry, bool preferBackupRoutes)
    {
        // Costs are relative: 10 outside the zone, 4 on an evacuation backup cell inside it and 40
        // on any other cell inside it. Inside the zone, routing therefore strongly favours backup
        // routes over ordinary corridor.
        if (!IsTerrainAnomalyCell(world, floor, x, y))
            return 10;

        var map = world.Site.GetMap(floor);
        var isBackup = TopologyHelper.IsEvacuationBackupAt(map, registry, x, y);
        if (isBackup)
            return 4;
        return 40;
    }

    public static void RefreshAnomalyZone(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        // The map is cleared first, so it only ever holds the zone of the room refreshed last. A
        // room that is not SCP-1812 leaves the map empty.
        world.TerrainAnomalyCells.Clear();
        if (room.AssignedScpId != "scp-1812")
            return;

        var map = world.Site.GetMap(floor);
        var center = FendeZa.Core.World.MapEntityHelper.RoomCenter(map, room);
        // Positions are truncated to cell indices. The zone is the 5-by-5 square (radius 2) around
        // the centre cell, keeping corridor cells only, so it holds at most 25 entries.
        var cx = (int)(center.X / map.CellSize);
        var cy = (int)(center.Y / map.CellSize);

        for (var dx = -AnomalyRadius; dx <= AnomalyRadius; dx++)
        for (var dy = -AnomalyRadius; dy <= AnomalyRadius; dy++)
        {
            var x = cx + dx;
            var y = cy + dy;
            if (!map.IsCorridorAt(x, y))
                continue;
            var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
            world.TerrainAnomalyCells[key] = new TerrainAnomalyCellState
            {
                Floor = (int)floor,
                X = x,
                Y = y,
            };
        }
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            // A room only has to be out of breach, not Secure, to be processed here.
            if (room.AssignedScpId != "scp-1812" || room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            RefreshAnomalyZone(world, room, floor);

            if (world.GameMinute % MinutesPerDay == 0)
            {
                var scp = world.ScpRegistry.Get("scp-1812");
                if (scp == null)
                    continue;

                foreach (var person in world.Personnel.Where(p => !p.Evacuated && p.Floor == floor))
                {
                    var map = world.Site.GetMap(floor);
                    var cx = (int)(person.PosX / map.CellSize);
                    var cy = (int)(person.PosY / map.CellSize);
                    if (!IsTerrainAnomalyCell(world, floor, cx, cy))
                        continue;
                    // Each non-evacuated person in the zone has a 12% chance per day-boundary tick
                    // to get a navigation pause of at least 0.8 and lose 2 mental state.
                    if (rng.NextDouble() > 0.12)
                        continue;

                    person.NavigationPauseTimer = Math.Max(person.NavigationPauseTimer, 0.8f);
                    person.MentalState = Math.Max(0f, person.MentalState - 2f);
                }

                if (!ContainmentMeasureHelper.AreAllMeasuresActive(world, room, scp.Id))
                {
                    // Spread is rolled only on day-boundary ticks while measures are incomplete,
                    // with an 8% chance each time.
                    var spillChance = 0.08;
                    if (rng.NextDouble() < spillChance)
                        ScpBreachRouter.TriggerBreach(world, room, scp.Id,
                            "SCP-1812 异常地形感知区失控扩散。");
                }
            }
        }
    }
}
