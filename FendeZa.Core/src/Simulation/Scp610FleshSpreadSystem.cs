/*
 * Simulates a SCP-610 infection spreading over corridor grid cells stored in
 * world.FleshCorridorCells, whose keys are split on ':' into floor, x and y. OnBreach and
 * MigrateLegacyLoose610 seed cells. Each Update then runs three passes in order: spread, personnel
 * damage and engineer suppression. Suppression deletes a cell once enough work minutes have built
 * up on it. While no cells remain, Update only counts whole game days without infection in
 * world.Scp610Flesh. OnBreach and every Update with live cells reset that streak and stamp the
 * last active day.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-610 杂烩病原：按 Zone 格子增量蔓延（每 3 分钟 +1）。</summary>
public static class Scp610FleshSpreadSystem
{
    /// <summary>
    /// Also used as the research node id and the containment measure id when the spread multiplier
    /// is computed.
    /// </summary>
    private const string Scp610Id = "scp-610";
    private const int SpreadProgressPerTick = 1;
    private const int InfectionThreshold = 100;
    /// <summary>
    /// Used twice: as the distance a medic must be within to shield a person from damage, and as
    /// the half-width of the square an engineer must stand in to suppress a cell.
    /// </summary>
    private const float EngineerProximity = 200f;
    /// <summary>
    /// Starting Progress for every seeded cell, so new breaches begin well short of the 30 needed
    /// to hurt people.
    /// </summary>
    private const int IgniteInitialProgress = 25;

    /// <summary>
    /// Only checks that a cell exists, so a cell at Progress 5 counts as infected just as one at
    /// 100 does.
    /// </summary>
    public static bool IsInfected(GameWorld world, SiteFloor floor, int x, int y)
    {
        var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        return world.FleshCorridorCells.ContainsKey(key);
    }

    /// <summary>
    /// Seeds the corridor cells around the breached room and marks the infection active today. It
    /// also zeroes the purified streak, so any streak in progress is lost.
    /// </summary>
    public static void OnBreach(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        SeedFromRoom(world, room, floor, IgniteInitialProgress);
        world.Scp610Flesh.LastActiveCellDay = world.GameDay;
        world.Scp610Flesh.PurifiedStreakDays = 0;
        world.AddEvent("血肉感染", "SCP-610 收容失效，真菌沿走廊 zone 蔓延。须工程师净化并启动检疫。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        CassieAlertHelper.Broadcast(world, "BIO-610-01", CassiePriority.Critical,
            "SCP-610 flesh zone breach. Deploy bio-sealed firebreaks and engineer purge.",
            "bio:610:01", 360, 5f);
    }

    /// <summary>
    /// Spread runs before damage and suppression runs last. A cell that suppression removes in this
    /// tick has therefore still grown, spread and hurt people in the same tick.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // With no cells left, the only work is the purified-day count. The active-day stamp below
        // is skipped, so the streak can start to grow.
        if (world.FleshCorridorCells.Count == 0)
        {
            TickPurifiedStreak(world);
            return;
        }

        world.Scp610Flesh.LastActiveCellDay = world.GameDay;
        world.Scp610Flesh.PurifiedStreakDays = 0;
        TickSpread(world, deltaMinutes);
        TickPersonnelDamage(world, deltaMinutes, rng);
        TickSuppression(world, deltaMinutes);
    }

    /// <summary>
    /// The factors multiply together: 0.5 when the source room meets its InfectionRisk measures,
    /// 0.9 when the reverse research is unlocked, and 1.5 when the flesh cult multiplier is above
    /// 1. With all three, 1 × 0.5 × 0.9 × 1.5 = 0.675. A null source room skips the containment
    /// factor.
    /// </summary>
    public static float GetSpreadRateMultiplier(GameWorld world, PlacedStructure? sourceRoom)
    {
        float mult = 1f;
        if (sourceRoom != null &&
            ContainmentMeasureHelper.GetSatisfiedFlags(world, sourceRoom, Scp610Id)
                .HasFlag(ScpBehaviorFlags.InfectionRisk))
            mult *= 0.5f;
        if (world.UnlockedTechs.Contains(ResearchNodeIds.Reverse(Scp610Id)))
            mult *= 0.9f;
        if (FleshCult.FleshHelper.GetInfectionMultiplier(world, Scp610Id) > 1f)
            mult *= 1.5f;
        return mult;
    }

    /// <summary>旧存档：散落的 610 实体迁移为格子病原。</summary>
    public static void MigrateLegacyLoose610(GameWorld world)
    {
        // ToList takes a snapshot first, because the loop removes each matching entity from
        // ScpEntities.
        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose && e.ScpDefinitionId == Scp610Id).ToList())
        {
            // An entity with a ContainmentRoomId looks only that room up. If FindStructure returns
            // null for it, the code goes to the position-based branch rather than falling back to
            // a room assigned scp-610.
            var room = entity.ContainmentRoomId is { } roomId
                ? world.FindStructure(roomId)
                : world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp610Id);
            if (room != null)
            {
                OnBreach(world, room);
            }
            else
            {
                // Without a room, one cell is seeded at the entity's own position, found by
                // dividing world coordinates by CellSize. It is given no SourceRoomId.
                var floor = entity.Floor;
                var map = world.Site.GetMap(floor);
                var cx = (int)(entity.PosX / map.CellSize);
                var cy = (int)(entity.PosY / map.CellSize);
                var key = TopologyHelper.BuildPollutionCellKey(floor, cx, cy);
                world.FleshCorridorCells[key] = new FleshCellState { Progress = IgniteInitialProgress };
            }

            world.ScpEntities.Remove(entity);
        }
    }

    /// <summary>
    /// Walks every footprint cell of the room and seeds each of its four neighbours that the map
    /// reports as a traversable corridor. A shared neighbour is simply written again. An existing
    /// entry is replaced with a fresh state, which also discards any suppression work already done
    /// on it.
    /// </summary>
    private static void SeedFromRoom(GameWorld world, PlacedStructure room, SiteFloor floor, int initialProgress)
    {
        var map = world.Site.GetMap(floor);
        var registry = world.RoomRegistry;
        for (var dy = 0; dy < room.Height; dy++)
        {
            for (var dx = 0; dx < room.Width; dx++)
            {
                foreach (var (nx, ny) in Neighbors4(room.GridX + dx, room.GridY + dy))
                {
                    if (!map.IsCorridorAt(nx, ny)) continue;
                    if (PowerLineHelper.IsNonTraversableCorridor(map, registry, nx, ny)) continue;
                    var key = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
                    world.FleshCorridorCells[key] = new FleshCellState
                    {
                        Progress = initialProgress,
                        SourceRoomId = room.InstanceId,
                    };
                }
            }
        }
    }

    /// <summary>
    /// Keys are copied up front, and new cells are collected in newCells and inserted only after
    /// the loop. A cell created in this tick therefore cannot grow or spread until the next tick.
    /// </summary>
    private static void TickSpread(GameWorld world, int deltaMinutes)
    {
        var keys = world.FleshCorridorCells.Keys.ToList();
        var newCells = new List<(string Key, FleshCellState State)>();
        var newlyInfectedSectors = new HashSet<string>(StringComparer.Ordinal);

        foreach (var key in keys)
        {
            if (!world.FleshCorridorCells.TryGetValue(key, out var state)) continue;
            // Cells already at 100 are skipped entirely: they neither grow nor seed neighbours.
            // Only cells that are still growing push the infection outward.
            if (state.Progress >= InfectionThreshold) continue;

            var parts = key.Split(':');
            var floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
            var cx = int.Parse(parts[1]);
            var cy = int.Parse(parts[2]);
            var source = world.FindStructure(state.SourceRoomId);
            var spreadMult = GetSpreadRateMultiplier(world, source);
            // Progress grows by deltaMinutes / 3 scaled by the multiplier, capped at 100; the whole
            // steps are taken against game time so fractional growth carries across short ticks.
            var progressBefore = state.Progress;
            var rate = SpreadProgressPerTick * (double)spreadMult / 3.0;
            // Example with a multiplier of 1, giving a rate of 1/3: at GameMinute 10 with a
            // 5-minute tick, floor(3.33) − floor(1.67) = 3 − 1 = 2 progress. This relies on
            // GameMinute having already advanced by deltaMinutes before this call.
            var gained = (int)(Math.Floor(rate * world.GameMinute) -
                               Math.Floor(rate * (world.GameMinute - deltaMinutes)));
            state.Progress = Math.Min(InfectionThreshold, state.Progress + gained);

            // Every growing cell queues each eligible uninfected neighbour again on every tick
            // until that neighbour exists, so spread is not itself random.
            foreach (var (nx, ny) in Neighbors4(cx, cy))
            {
                var nKey = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
                // This only checks cells already in the dictionary, not newCells. Two source cells
                // can therefore queue the same neighbour in one tick.
                if (world.FleshCorridorCells.ContainsKey(nKey)) continue;
                var map = world.Site.GetMap(floor);
                if (!map.IsCorridorAt(nx, ny)) continue;
                if (PowerLineHelper.IsNonTraversableCorridor(map, world.RoomRegistry, nx, ny)) continue;
                if (IsBlockedByBioSeal(world, floor, nx, ny)) continue;
                // The firebreak test checks both the source cell and the target cell, so a
                // composite corridor blocks spread both out of it and into it.
                if (IsBlockedByCompositeFirebreak(world, floor, cx, cy, nx, ny)) continue;

                // The child starts at a third of the parent's progress, with 5 as the minimum. A
                // parent at 45 gives 15, and one at 10 gives 5 (10/3 = 3, raised to 5).
                newCells.Add((nKey, new FleshCellState
                {
                    Progress = Math.Max(5, state.Progress / 3),
                    SourceRoomId = state.SourceRoomId,
                }));
                // The world-space centre of the neighbour cell, used to build its sector key.
                var wx = nx * map.CellSize + map.CellSize / 2f;
                var wy = ny * map.CellSize + map.CellSize / 2f;
                newlyInfectedSectors.Add(SectorHelper.BuildSectorKey(world, floor, wx, wy));
            }

            // Fires only on the tick a cell crosses 60. The alert key includes the cell key, so
            // each cell can raise its own alert.
            if (state.Progress >= 60 && progressBefore < 60)
            {
                CassieAlertHelper.Broadcast(world, "BIO-610-02", CassiePriority.Warning,
                    "SCP-610 flesh zone spreading to adjacent corridor sector.", $"bio:610:02:{key}", 30);
            }
        }

        // When two sources queued the same cell, the first one queued wins and later ones are
        // dropped.
        foreach (var (nKey, ns) in newCells)
        {
            if (!world.FleshCorridorCells.ContainsKey(nKey))
                world.FleshCorridorCells[nKey] = ns;
        }

    }

    /// <summary>
    /// A person is placed in a cell by dividing their position by CellSize. They are only at risk
    /// if that cell has reached Progress 30.
    /// </summary>
    private static void TickPersonnelDamage(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
        {
            var map = world.Site.GetMap(person.Floor);
            var cx = (int)(person.PosX / map.CellSize);
            var cy = (int)(person.PosY / map.CellSize);
            var key = TopologyHelper.BuildPollutionCellKey(person.Floor, cx, cy);
            if (!world.FleshCorridorCells.TryGetValue(key, out var cell) || cell.Progress < 30)
                continue;

            // Any Medic on the same floor within EngineerProximity cancels the roll, including the
            // person themself if they are a Medic.
            var medicNear = world.Personnel.Any(p =>
                p.Type == PersonnelType.Medic &&
                p.Floor == person.Floor &&
                SectorHelper.Distance(p.PosX, p.PosY, person.PosX, person.PosY) <= EngineerProximity);
            if (medicNear) continue;

            // The hit chance scales linearly with tick length: a 10-minute tick gives 0.03. Each
            // hit costs 15 mental state, floored at 0, plus 5 minor damage.
            var hazardProb = 0.003 * deltaMinutes;
            if (rng.NextDouble() >= hazardProb) continue;
            person.MentalState = Math.Max(0, person.MentalState - 15);
            PersonnelVitalsSystem.ApplyDamage(world, person, 5f, InjuryLevel.Minor, "SCP-610");
        }
    }

    /// <summary>
    /// Engineer work on a cell builds up in WorkDoneMinutes. A cell is deleted once that total
    /// reaches WorkRequiredMinutes. Deletions are collected during the loop and applied afterwards.
    /// </summary>
    private static void TickSuppression(GameWorld world, int deltaMinutes)
    {
        var suppressed = new List<string>();
        foreach (var key in world.FleshCorridorCells.Keys.ToList())
        {
            if (!world.FleshCorridorCells.TryGetValue(key, out var cell)) continue;
            var parts = key.Split(':');
            var floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
            var cx = int.Parse(parts[1]);
            var cy = int.Parse(parts[2]);
            var map = world.Site.GetMap(floor);
            var wx = cx * map.CellSize + map.CellSize / 2f;
            var wy = cy * map.CellSize + map.CellSize / 2f;
            // The engineer test uses an axis-aligned square of half-width EngineerProximity around
            // the cell centre, not a circle.
            var worker = world.Personnel.Any(p =>
                p.Type == PersonnelType.Engineer &&
                p.Floor == floor &&
                MathF.Abs(p.PosX - wx) < EngineerProximity &&
                MathF.Abs(p.PosY - wy) < EngineerProximity);
            // A cell with SuppressQueued set gains work even with no engineer nearby. Work already
            // done is kept on ticks where nobody works the cell.
            if (!worker && !cell.SuppressQueued) continue;
            cell.WorkDoneMinutes += deltaMinutes;
            if (cell.WorkDoneMinutes >= cell.WorkRequiredMinutes)
                suppressed.Add(key);
        }

        foreach (var key in suppressed)
            world.FleshCorridorCells.Remove(key);
    }

    /// <summary>
    /// Counts at most once per tick, and only on a tick whose GameMinute is an exact multiple of
    /// 1440. Example: last active on day 4, and the tick at minute 7200 falls on day 5, so the
    /// streak becomes 1.
    /// </summary>
    private static void TickPurifiedStreak(GameWorld world)
    {
        if (world.GameMinute % (60 * 24) != 0) return;
        // A negative LastActiveCellDay means no infection has been recorded, so no streak is
        // counted.
        if (world.Scp610Flesh.LastActiveCellDay < 0) return;
        if (world.GameDay <= world.Scp610Flesh.LastActiveCellDay) return;
        world.Scp610Flesh.PurifiedStreakDays++;
    }

    private static bool IsBlockedByBioSeal(GameWorld world, SiteFloor floor, int x, int y)
    {
        var map = world.Site.GetMap(floor);
        return TopologyHelper.IsBioSealedCorridorAt(map, world.RoomRegistry, x, y);
    }

    /// <summary>
    /// Returns true if either endpoint stands on a corridor whose definition carries the
    /// CompositeCorridor tag. Cells that are not corridors never block.
    /// </summary>
    private static bool IsBlockedByCompositeFirebreak(GameWorld world, SiteFloor floor, int fromX, int fromY,
        int toX, int toY)
    {
        var map = world.Site.GetMap(floor);
        var registry = world.RoomRegistry;
        foreach (var (x, y) in new[] { (fromX, fromY), (toX, toY) })
        {
            var structure = map.GetStructureAt(x, y);
            if (structure is not { IsCorridor: true }) continue;
            var corridor = registry.GetCorridor(structure.DefinitionId);
            if (corridor != null && corridor.Tags.HasFlag(RoomTags.CompositeCorridor))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Yields the left, right, up and down neighbours, without bounds checks. Callers filter the
    /// results through IsCorridorAt.
    /// </summary>
    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
