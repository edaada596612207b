/*
 * Models SCP-457 fire as a dictionary of burning corridor cells keyed by floor and grid position,
 * each holding a progress value capped at 100 and the room it came from. A breach seeds the
 * corridor cells touching the room. Each Update then grows progress and lets fully ignited cells
 * seed their corridor neighbours. It also injures personnel standing in hot cells, removes cells
 * that engineers or queued orders have worked on long enough, and charges power for the fire's
 * size. All state lives in world.BurningCorridorCells, so the system idles once that dictionary is
 * empty.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public static class Scp457FireSpreadSystem
{
    /// <summary>
    /// Progress gained per 3 game minutes at a multiplier of 1; TickSpread divides it by 3 to get a
    /// per-minute rate.
    /// </summary>
    private const int SpreadProgressPerTick = 2;
    private const int IgniteThreshold = 100;
    /// <summary>
    /// Half-width, in world units, of the area around a cell centre in which an engineer counts as
    /// present; each axis is checked on its own, so the area is a square, not a circle.
    /// </summary>
    private const float EngineerProximity = 200f;

    /// <summary>
    /// True for any tracked cell regardless of progress, so a freshly seeded cell at 30 already
    /// counts as burning.
    /// </summary>
    public static bool IsBurning(GameWorld world, SiteFloor floor, int x, int y) =>
        world.BurningCorridorCells.ContainsKey(TopologyHelper.BuildPollutionCellKey(floor, x, y));

    public static void OnBreach(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        // Each seeded cell starts at 30, so at a multiplier of 1 (2 progress per 3 minutes) it
        // reaches the ignition threshold of 100 after 105 game minutes.
        SeedFromRoom(world, room, floor, initialProgress: 30);
        world.AddEvent(
            "火焰蔓延",
            "SCP-457 收容失效，火焰沿走廊蔓延。复合通道可阻燃，须工程师灭火。",
            GameEventSeverity.Critical);
        CassieAlertHelper.Broadcast(
            world,
            "FIR-457-01",
            CassiePriority.Critical,
            "SCP-457 fire breach. Deploy firebreak corridors and engineer suppression.",
            "fir:457:01",
            cooldownMinutes: 360);
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Nothing runs while no cell burns, including the power charge.
        if (world.BurningCorridorCells.Count == 0)
            return;

        // Order matters: spread runs before suppression, so a cell removed this tick has already
        // had its chance to seed neighbours, and power is charged on what is left after
        // suppression.
        TickSpread(world, deltaMinutes);
        TickPersonnelDamage(world, deltaMinutes, rng);
        TickSuppression(world, deltaMinutes);
        TickPowerDrain(world);
    }

    /// <summary>
    /// Factors multiply: halved when the source room's satisfied containment flags include
    /// FireHazard, and times 0.9 once the reverse tech for scp-457 is unlocked, giving 0.45 with
    /// both. With a null source room only the tech factor can apply.
    /// </summary>
    public static float GetSpreadRateMultiplier(GameWorld world, PlacedStructure? sourceRoom)
    {
        float mult = 1f;
        if (sourceRoom != null
            && ContainmentMeasureHelper.GetSatisfiedFlags(world, sourceRoom, "scp-457").HasFlag(ScpBehaviorFlags.FireHazard))
            mult *= 0.5f;
        if (world.UnlockedTechs.Contains(ResearchNodeIds.Reverse("scp-457")))
            mult *= 0.9f;
        return mult;
    }

    /// <summary>
    /// Walks every tile of the room's footprint and marks each orthogonal neighbour that is a
    /// traversable corridor; neighbours that are room tiles fail the corridor check. Existing
    /// entries are overwritten, so a repeat breach resets those cells to initialProgress and
    /// reassigns their source room. Composite firebreaks are not checked here, only in TickSpread.
    /// </summary>
    private static void SeedFromRoom(GameWorld world, PlacedStructure room, SiteFloor floor, int initialProgress)
    {
        var map = world.Site.GetMap(floor);
        var registry = world.RoomRegistry;
        for (var dy = 0; dy < room.Height; dy++)
        {
            for (var dx = 0; dx < room.Width; dx++)
            {
                var rx = room.GridX + dx;
                var ry = room.GridY + dy;
                foreach (var (nx, ny) in Neighbors4(rx, ry))
                {
                    if (!map.IsCorridorAt(nx, ny)
                        || PowerLineHelper.IsNonTraversableCorridor(map, registry, nx, ny))
                        continue;

                    var cellKey = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
                    world.BurningCorridorCells[cellKey] = new FireCellState
                    {
                        Progress = initialProgress,
                        SourceRoomId = room.InstanceId,
                    };
                }
            }
        }
    }

    /// <summary>
    /// Keys are snapshotted and new cells are collected in pending, so the dictionary is not
    /// modified while iterating, and cells created this tick neither grow nor spread until the next
    /// one.
    /// </summary>
    private static void TickSpread(GameWorld world, int deltaMinutes)
    {
        var keys = world.BurningCorridorCells.Keys.ToList();
        var pending = new List<(string Key, FireCellState State)>();

        foreach (var key in keys)
        {
            if (!world.BurningCorridorCells.TryGetValue(key, out var cell))
                continue;

            // Only fully ignited cells push the fire outward; growing cells just gain progress.
            var wasIgnited = cell.Progress >= IgniteThreshold;

            // The key is read back as floor, x and y separated by colons, so this parsing has to
            // match the format produced by BuildPollutionCellKey; the floor is clamped to a valid
            // SiteFloor.
            var parts = key.Split(':');
            var floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
            var x = int.Parse(parts[1]);
            var y = int.Parse(parts[2]);
            var sourceRoom = world.FindStructure(cell.SourceRoomId);
            var mult = GetSpreadRateMultiplier(world, sourceRoom);
            // With a multiplier of 1 and 3 minutes the gain is 2 per tick. Whole steps are taken
            // against game time, so fractional growth carries across ticks at low multipliers.
            var rate = SpreadProgressPerTick * (double)mult / 3.0;
            // Worked example at a multiplier of 0.45 (rate 0.3 per minute) with a 3-minute tick
            // ending at minute 11: floor(3.3) - floor(2.4) = 1. The next tick, ending at minute
            // 14, gives floor(4.2) - floor(3.3) = 1. Because the difference uses absolute game
            // minutes, nothing is stored per cell to carry the fraction.
            var gained = (int)(Math.Floor(rate * world.GameMinute) -
                               Math.Floor(rate * (world.GameMinute - deltaMinutes)));
            // Progress is capped at 100, so an ignited cell stays at the threshold and spreads
            // again on every later tick to any neighbour that has become free, such as one just
            // suppressed.
            cell.Progress = Math.Min(IgniteThreshold, cell.Progress + gained);
            if (cell.Progress < IgniteThreshold)
                continue;

            foreach (var (nx, ny) in Neighbors4(x, y))
            {
                var nk = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
                if (world.BurningCorridorCells.ContainsKey(nk))
                    continue;

                var map = world.Site.GetMap(floor);
                if (!map.IsCorridorAt(nx, ny)
                    || PowerLineHelper.IsNonTraversableCorridor(map, world.RoomRegistry, nx, ny))
                    continue;

                // Spread is refused if either the burning cell or the target cell holds a
                // composite corridor, so such a corridor stops fire both entering and leaving
                // through it.
                if (IsBlockedByCompositeFirebreak(world, floor, x, y, nx, ny))
                    continue;

                // A child cell starts at a third of its parent's progress with a floor of 5, so a
                // fully ignited parent gives 33.
                var childProgress = Math.Max(5, cell.Progress / 3);
                pending.Add((nk, new FireCellState
                {
                    Progress = childProgress,
                    SourceRoomId = cell.SourceRoomId,
                }));
            }

            // This is the tick where the cell first reached the threshold, so the alert
            // fires about once per cell. The per-key dedup id and the 30 s cooldown limit repeats.
            if (!wasIgnited)
            {
                CassieAlertHelper.Broadcast(
                    world,
                    "FIR-457-02",
                    CassiePriority.Warning,
                    "SCP-457 fire spreading to adjacent corridor sector.",
                    $"fir:457:02:{key}",
                    cooldownMinutes: 30);
            }
        }

        // Applied after the loop. When several ignited parents queue the same neighbour, the first
        // queued state wins, and a key that already burns is left untouched.
        foreach (var (key, state) in pending)
        {
            if (!world.BurningCorridorCells.ContainsKey(key))
                world.BurningCorridorCells[key] = state;
        }
    }

    /// <summary>
    /// Checks only the two endpoint cells. A corridor structure whose definition is not found in
    /// the registry counts as not blocking.
    /// </summary>
    private static bool IsBlockedByCompositeFirebreak(
        GameWorld world,
        SiteFloor floor,
        int fromX,
        int fromY,
        int toX,
        int toY)
    {
        var map = world.Site.GetMap(floor);
        var registry = world.RoomRegistry;
        foreach (var (px, py) in new[] { (fromX, fromY), (toX, toY) })
        {
            var structure = map.GetStructureAt(px, py);
            if (structure is { IsCorridor: true })
            {
                var corridor = registry.GetCorridor(structure.DefinitionId);
                if (corridor?.Tags.HasFlag(RoomTags.CompositeCorridor) == true)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each non-evacuated person is mapped to a grid cell by dividing position by the floor's cell
    /// size. Only cells at progress 40 or more can injure, which excludes fresh child cells (at
    /// most 33) until they grow.
    /// </summary>
    private static void TickPersonnelDamage(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var p in world.Personnel.Where(p => !p.Evacuated))
        {
            var map = world.Site.GetMap(p.Floor);
            var gx = (int)(p.PosX / map.CellSize);
            var gy = (int)(p.PosY / map.CellSize);
            var key = TopologyHelper.BuildPollutionCellKey(p.Floor, gx, gy);
            if (!world.BurningCorridorCells.TryGetValue(key, out var cell))
                continue;

            if (cell.Progress < 40)
                continue;

            // Chance scales linearly with elapsed time at 0.002 per minute, so a 3-minute tick
            // gives 0.6%. The new injury is Serious below 40 health and Minor otherwise, replacing
            // whatever injury the person had.
            var chance = 0.002 * deltaMinutes;
            if (rng.NextDouble() >= chance)
                continue;

            p.Injury = p.Health < 40f ? InjuryLevel.Serious : InjuryLevel.Minor;
            p.State = PersonnelState.Medical;
        }
    }

    /// <summary>
    /// A cell is worked on while an engineer on the same floor is near its centre, or while
    /// suppression is queued for it. Once WorkDoneMinutes reaches WorkRequiredMinutes the cell is
    /// removed. Removal leaves nothing behind, so an ignited neighbour can reseed it on the next
    /// spread.
    /// </summary>
    private static void TickSuppression(GameWorld world, int deltaMinutes)
    {
        foreach (var key in world.BurningCorridorCells.Keys.ToList())
        {
            if (!world.BurningCorridorCells.TryGetValue(key, out var cell))
                continue;

            var parts = key.Split(':');
            var floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
            var x = int.Parse(parts[1]);
            var y = int.Parse(parts[2]);
            var map = world.Site.GetMap(floor);
            // Cell centre in world units; for example, cell (3, 4) with a cell size of 32 is at
            // (112, 144).
            var cx = x * map.CellSize + map.CellSize / 2f;
            var cy = y * map.CellSize + map.CellSize / 2f;

            var engineerPresent = world.Personnel.Any(p =>
                p.Type == PersonnelType.Engineer
                && p.Floor == floor
                && MathF.Abs(p.PosX - cx) < EngineerProximity
                && MathF.Abs(p.PosY - cy) < EngineerProximity);

            if (!engineerPresent && !cell.SuppressQueued)
                continue;

            cell.WorkDoneMinutes += deltaMinutes;
            if (cell.WorkDoneMinutes < cell.WorkRequiredMinutes)
                continue;

            world.BurningCorridorCells.Remove(key);
        }
    }

    private static void TickPowerDrain(GameWorld world)
    {
        var burning = world.BurningCorridorCells.Count;
        if (burning <= 0)
            return;

        // Charged once per Update call, not per minute: half the burning cell count with integer
        // division, capped at 40. So 1 cell costs 0, 9 cells cost 4, and 80 or more cost 40.
        world.PowerConsumed += Math.Min(40, burning / 2);
    }

    /// <summary>
    /// Does nothing for a cell that is not burning. For a burning cell, the flag lets
    /// TickSuppression progress without an engineer nearby; the flag goes away with the cell when
    /// it is removed.
    /// </summary>
    public static void QueueSuppression(GameWorld world, SiteFloor floor, int x, int y)
    {
        var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        if (!world.BurningCorridorCells.TryGetValue(key, out var cell))
            return;

        cell.SuppressQueued = true;
    }

    /// <summary>
    /// Left, right, up and down in grid coordinates with no diagonals, so fire only crosses shared
    /// edges.
    /// </summary>
    private static IEnumerable<(int x, int y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
