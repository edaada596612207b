/*
 * Marks corridor cells near SCP-3001 as reality-weakened while the SCP is researched without full
 * containment. Weakened cells are stored in world.RealityWeakenedCells under pollution-style cell
 * keys. These cells triple the cost multiplier at their position and lower a site-wide stability
 * figure. Update rolls the spread chance each tick, then ages SCP-3001 cells once per game day. A
 * cell that reaches three days triggers a breach of the SCP-3001 room and is removed.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Research;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-3001 reality weakening.</summary>
public static class Scp3001RealitySystem
{
    private const long MinutesPerDay = 1440;
    private const int BreachAfterDays = 3;

    public static bool IsRealityWeakenedCell(GameWorld world, SiteFloor floor, int x, int y)
    {
        // Weakened cells share the key format used for pollution cells, keyed by floor and grid
        // position.
        var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        return world.RealityWeakenedCells.ContainsKey(key);
    }

    public static int GetRealityWeakenedCostMultiplier(GameWorld world, SiteFloor floor, int x, int y)
    {
        if (!IsRealityWeakenedCell(world, floor, x, y)) return 1;
        return 3;
    }

    public static float GetStabilityPercent(GameWorld world, PlacedStructure room)
    {
        int weakened = world.RealityWeakenedCells.Count;
        if (weakened == 0) return 100f;
        // Every weakened cell on any floor and from any source costs 8 points. For example, 5
        // cells give 60%, and 13 or more clamp to 0%.
        return Math.Max(0f, 100f - weakened * 8f);
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Research risk while SCP-3001 is being studied without all containment measures active.
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != "scp-3001") continue;
            if (room.ContainmentStatus == ContainmentStatus.Breach) continue;
            if (!room.Powered) continue;

            var def = world.ScpRegistry.Get("scp-3001");
            if (def == null) continue;

            // Any one of the project, procedure or materials research nodes counts as active
            // study.
            bool researching = world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Project(def.Id)) ||
                               world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Procedure(def.Id)) ||
                               world.ActiveResearchProgress.ContainsKey(ResearchNodeIds.Materials(def.Id));
            if (!researching) continue;
            if (Containment.ContainmentMeasureHelper.AreAllMeasuresActive(world, room, def.Id)) continue;

            double protocolMul = Containment.ContainmentMeasureHelper.GetProtocolRiskMultiplier(world, room, def.Id);
            // The chance per tick scales with elapsed minutes. With a protocol multiplier of 1 and
            // a 10-minute tick it is 0.02, and a product of 1 or more always spreads.
            if (rng.NextDouble() >= 0.002 * protocolMul * deltaMinutes) continue;

            SpreadWeakening(world, room, floor, rng);
            Cassie.CassieAlertHelper.Broadcast(world, "RLT-3001-02", Cassie.CassiePriority.Warning,
                "SCP-3001 reality weakening detected in adjacent sector. Activate stabilizer.",
                $"rlt:3001:02", cooldownMinutes: 360);

            // Navigation pause near damaged areas
            foreach (var person in world.Personnel.Where(p => !p.Evacuated))
            {
                if (!IsPersonNearRoom(world, person, room, floor)) continue;
                // Math.Max keeps any longer pause already set instead of shortening it.
                person.NavigationPauseTimer = Math.Max(person.NavigationPauseTimer, 0.5f);
            }
        }

        // Aging only runs on ticks where GameMinute lands exactly on a multiple of 1440.
        if (world.GameMinute % MinutesPerDay != 0) return;

        // ToList takes a snapshot so that cells can be removed from the dictionary inside the
        // loop.
        foreach (var (key, state) in world.RealityWeakenedCells.ToList())
        {
            if (state.Source != RealityCellSource.Scp3001) continue;
            state.DaysActive++;
            // Cells created on day N hit the limit on their third day boundary. Each such cell
            // breaches the room unless it is already breached, and is then dropped.
            if (state.DaysActive >= BreachAfterDays)
            {
                var containment = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == "scp-3001");
                if (containment != null && containment.ContainmentStatus != ContainmentStatus.Breach)
                    ScpBreachRouter.TriggerBreach(world, containment, "scp-3001", "SCP-3001 现实削弱持续 3 日未修复，局部 reality 崩溃。");
                world.RealityWeakenedCells.Remove(key);
            }
        }
    }

    private static void SpreadWeakening(GameWorld world, PlacedStructure room, SiteFloor floor, Random rng)
    {
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);
        // The room centre is converted from position units to grid indices by dividing by the cell
        // size and truncating.
        int cellX = (int)(center.X / map.CellSize);
        int cellY = (int)(center.Y / map.CellSize);

        // The loop scans a 5x5 square centred on the room's cell. Each cell is kept with about 35%
        // chance and must be a corridor.
        for (int dx = -2; dx <= 2; dx++)
        for (int dy = -2; dy <= 2; dy++)
        {
            if (rng.NextDouble() > 0.35) continue;
            int x = cellX + dx;
            int y = cellY + dy;
            if (!map.IsCorridorAt(x, y)) continue;
            var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
            // Existing cells are not reset, so their DaysActive keeps counting toward the breach.
            if (world.RealityWeakenedCells.ContainsKey(key)) continue;
            world.RealityWeakenedCells[key] = new RealityWeakenedCellState
            {
                Floor = (int)floor,
                X = x,
                Y = y,
                DaysActive = 0,
                Source = RealityCellSource.Scp3001
            };
        }

        // The event is logged even if no new cells qualified.
        world.AddEvent("现实削弱", "SCP-3001 研究导致邻区 reality 结构削弱。", Events.GameEventSeverity.Warning);
    }

    private static bool IsPersonNearRoom(GameWorld world, Personnel.StaffMember person, PlacedStructure room, SiteFloor floor)
    {
        if (person.Floor != floor) return false;
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        float dx = person.PosX - center.X;
        float dy = person.PosY - center.Y;
        // Squared distances are compared to avoid a square root, giving a 280-unit radius on the
        // same floor.
        return dx * dx + dy * dy < 280f * 280f;
    }
}
