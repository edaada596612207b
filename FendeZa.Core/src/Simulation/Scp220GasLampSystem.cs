/*
 * Models SCP-220 gas pressure and leaks. Each update, every non-breached SCP-220 room that lacks
 * power or its valve measures adds to one shared LampPressure. At 70 a leak starts and seeds
 * corridor cells into world.GasLeakCells. At 100 each update carries a 2% chance of a full breach
 * that also cuts nearby power. While any cells exist, spread, engineer suppression and personnel
 * damage run in that order. Cells grow toward 100 and then seed neighbouring corridor cells.
 * Engineers near a cell drain it, and clearing every cell ends the leak and vents 20 pressure.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-220 燃烟 / 煤气灯集群：气压积累、走廊泄漏蔓延、工程师抑制。</summary>
public static class Scp220GasLampSystem
{
    private const string Scp220Id = "scp-220";
    private const string ValveMeasureId = "measure.scp-220.gas-shutoff-valve";
    private const int SpreadProgressPerTick = 1;
    private const float EngineerProximity = 200f;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var room in world.GetAllRooms())
        {
            // Rooms already in breach add no pressure and can start no leak.
            if (room.AssignedScpId != Scp220Id || room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            bool valveActive = IsValveActive(world, room);
            bool contained = room.Powered && valveActive;

            // LampPressure is world-wide, so with several uncontained SCP-220 rooms each one adds
            // its own increment. At 0.05 per minute, going from 0 to 70 takes 1400 minutes; a
            // 60-minute step adds 3.
            if (!contained)
                world.Scp220.LampPressure = Math.Min(100f, world.Scp220.LampPressure + deltaMinutes * 0.05f);

            // The LeakActive guard stops reseeding. Only TickSuppression clears the flag, once
            // every cell is gone.
            if (world.Scp220.LampPressure >= 70f && !world.Scp220.LeakActive)
                BeginLeak(world, room);

            // The 2% roll is made per room per update, so the real rate depends on how often
            // Update is called.
            if (world.Scp220.LampPressure >= 100f && rng.NextDouble() < 0.02)
                TriggerLeakBreach(world, room);
        }

        if (world.GasLeakCells.Count > 0)
        {
            TickSpread(world, deltaMinutes);
            TickSuppression(world, deltaMinutes);
            TickPersonnelDamage(world, deltaMinutes, rng);
        }
    }

    public static bool Is220Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp220Id
            && r.ContainmentStatus == ContainmentStatus.Secure
            && !r.IsUnderConstruction);

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Scp220.LeakActive)
            return $"泄漏蔓延 · {world.GasLeakCells.Count} 格 · 气压 {world.Scp220.LampPressure:F0}%";
        return $"气压 {world.Scp220.LampPressure:F0}%";
    }

    private static void BeginLeak(GameWorld world, PlacedStructure room)
    {
        world.Scp220.LeakActive = true;
        var floor = world.GetStructureFloor(room.InstanceId);
        SeedFromRoom(world, room, floor, initial: 20);
        world.AddEvent("220 泄漏", "SCP-220 煤气灯集群开始泄漏，沿走廊缓慢蔓延。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        Cassie.CassieAlertHelper.Broadcast(
            world,
            "GAS-220-01",
            Cassie.CassiePriority.Warning,
            "SCP-220 gas lamp leak detected. Deploy engineers.",
            "gas:220:01",
            cooldownMinutes: 360);
    }

    private static void TriggerLeakBreach(GameWorld world, PlacedStructure room)
    {
        ScpBreachRouter.TriggerBreach(world, room, Scp220Id, "SCP-220 煤气灯集群泄漏失控。");
        foreach (var (r, _) in world.GetAllRoomsWithFloor())
        {
            // Distance 0 is included, so the source room loses power along with every room within
            // 3.
            if (RoomProximityHelper.ManhattanGridDistance(room, r) <= 3)
                r.Powered = false;
        }
    }

    /// <summary>
    /// Every corridor tile next to the room's footprint gets a cell at the given progress. An
    /// existing cell with the same key is overwritten.
    /// </summary>
    private static void SeedFromRoom(GameWorld world, PlacedStructure room, SiteFloor floor, int initial)
    {
        var map = world.Site.GetMap(floor);
        for (int ry = 0; ry < room.Height; ry++)
        {
            for (int rx = 0; rx < room.Width; rx++)
            {
                foreach (var (nx, ny) in Neighbors4(room.GridX + rx, room.GridY + ry))
                {
                    if (!map.IsCorridorAt(nx, ny))
                        continue;
                    var key = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
                    world.GasLeakCells[key] = new GasLeakCellState
                    {
                        Floor = (int)floor,
                        X = nx,
                        Y = ny,
                        Progress = initial,
                        SourceRoomId = room.InstanceId
                    };
                }
            }
        }
    }

    private static void TickSpread(GameWorld world, int deltaMinutes)
    {
        // Keys are read from a snapshot and new cells are held in spawn until the loop ends. A
        // cell created this tick does not grow or spread until the next update.
        var keys = world.GasLeakCells.Keys.ToList();
        var spawn = new List<(string Key, GasLeakCellState Cell)>();

        foreach (var key in keys)
        {
            if (!world.GasLeakCells.TryGetValue(key, out var cell))
                continue;
            // Progress is capped at 100, and a full cell tries its neighbours again on every
            // update. A seed at 20 with 60-minute steps reads 80, then 100.
            cell.Progress = Math.Min(100, cell.Progress + deltaMinutes);
            if (cell.Progress < 100)
                continue;

            var floor = (SiteFloor)cell.Floor;
            var map = world.Site.GetMap(floor);
            // As with seeding, neighbours are checked for corridor, so gas stays along corridors.
            foreach (var (nx, ny) in Neighbors4(cell.X, cell.Y))
            {
                if (!map.IsCorridorAt(nx, ny))
                    continue;
                var nk = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
                // Two full cells sharing a free neighbour can both queue it. The later entry wins
                // when spawn is applied.
                if (world.GasLeakCells.ContainsKey(nk))
                    continue;
                // New cells start at 10, so they need 90 minutes of growth before they spread.
                spawn.Add((nk, new GasLeakCellState
                {
                    Floor = cell.Floor,
                    X = nx,
                    Y = ny,
                    Progress = 10,
                    SourceRoomId = cell.SourceRoomId
                }));
            }
        }

        foreach (var (key, cell) in spawn)
            world.GasLeakCells[key] = cell;
    }

    private static void TickSuppression(GameWorld world, int deltaMinutes)
    {
        var engineers = world.Personnel
            .Where(p => p.Type == PersonnelType.Engineer && !p.Evacuated)
            .ToList();
        if (engineers.Count == 0)
            return;

        foreach (var key in world.GasLeakCells.Keys.ToList())
        {
            if (!world.GasLeakCells.TryGetValue(key, out var cell))
                continue;
            // A cell's centre is taken as grid × 100 in position units. An engineer counts if on
            // the same floor and within 200 units.
            if (!engineers.Any(e => (int)e.Floor == cell.Floor
                                     && Distance(e.PosX, e.PosY, cell.X * 100f, cell.Y * 100f) <= EngineerProximity))
                continue;

            // The drain scales with all engineers on site, not just those nearby. With 3 engineers
            // and a 10-minute step, a cell loses 30.
            cell.Progress = Math.Max(0, cell.Progress - deltaMinutes * engineers.Count);
            if (cell.Progress <= 0)
                world.GasLeakCells.Remove(key);
        }

        // Venting 20 from a pressure still above 90 leaves it at 70 or more, so the next Update
        // begins a new leak. For example, 100 becomes 80.
        if (world.GasLeakCells.Count == 0)
        {
            world.Scp220.LeakActive = false;
            world.Scp220.LampPressure = Math.Max(0f, world.Scp220.LampPressure - 20f);
        }
    }

    private static void TickPersonnelDamage(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
        {
            foreach (var cell in world.GasLeakCells.Values)
            {
                if ((int)person.Floor != cell.Floor)
                    continue;
                if (Distance(person.PosX, person.PosY, cell.X * 100f, cell.Y * 100f) > 150f)
                    continue;

                // Each cell within 150 units counts separately and ignores deltaMinutes. A person
                // near 4 cells loses 8 mental state per update and gets four 1% health rolls.
                person.MentalState = Math.Max(0f, person.MentalState - 2f);
                if (rng.NextDouble() < 0.01)
                    person.Health = Math.Max(0f, person.Health - 5f);
            }
        }
    }

    private static bool IsValveActive(GameWorld world, PlacedStructure room)
    {
        // The shutoff-valve measure must be present and the helper must report all measures for
        // SCP-220 active.
        return room.ActiveMeasureIds.Contains(ValveMeasureId)
            && Containment.ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp220Id);
    }

    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp220.Reset();
        world.GasLeakCells.Clear();
    }

    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x + 1, y);
        yield return (x - 1, y);
        yield return (x, y + 1);
        yield return (x, y - 1);
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        float dx = ax - bx;
        float dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
