/*
 * Simulates SCP-409 crystallization as per-cell states in world.CrystallizedCells, keyed by floor
 * and grid coordinates. Update runs four passes in a fixed order: a random breach roll for
 * contained 409 rooms, progress growth with shattering at 100, harm to staff standing on developed
 * cells, and engineer purification of queued cells. A breach seeds the room footprint and its
 * adjacent corridors, shattering seeds neighbours, and purification or shattering removes cells,
 * so the dictionary both drives and records the spread.
 */
using FendeZa.Core.World;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-409 结晶传染与净化。
/// </summary>
public static class Scp409CrystallizationSystem
{
    /// <summary>
    /// This is used as SpreadProgressPerTick * deltaMinutes / 3 in integer math: a 30-minute step
    /// adds 20 progress, and a 1-minute step adds 0.
    /// </summary>
    private const int SpreadProgressPerTick = 2;
    /// <summary>
    /// Cells below this progress do not affect staff. Seeded rooms start at 35 and shatter
    /// fragments at 25, so new cells are harmless until they grow.
    /// </summary>
    private const int ContactThreshold = 40;
    private const int ShatterThreshold = 100;
    /// <summary>
    /// Measured in the same position units as staff PosX and PosY, from the cell's grid centre.
    /// </summary>
    private const float EngineerProximity = 200f;

    public static bool IsCrystallized(GameWorld world, SiteFloor floor, int x, int y)
    {
        string key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        return world.CrystallizedCells.ContainsKey(key);
    }

    /// <summary>
    /// Spread runs before purification, so a queued cell that reaches 100 in this step shatters and
    /// is removed along with its accumulated purge work.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        TickContainedRisk(world, rng, deltaMinutes);
        TickSpread(world, deltaMinutes, rng);
        TickContact(world, deltaMinutes, rng);
        TickPurification(world, deltaMinutes);
    }

    public static void OnBreach(GameWorld world, PlacedStructure room)
    {
        SiteFloor floor = world.GetStructureFloor(room.InstanceId);
        // 35 is below ContactThreshold, so staff are not harmed until the zone grows; corridors
        // get half, which is 17 by integer division.
        SeedCrystallization(world, room, floor, initialProgress: 35);
        world.AddEvent("晶体化泄漏", "SCP-409 收容失效，石英晶体化效应开始蔓延。须工程师净化受影响区域。",
            GameEventSeverity.Critical);
        CassieAlertHelper.Broadcast(world, "BIO-CR9-01", CassiePriority.Critical,
            "SCP-409 crystallization breach. Quarantine affected sectors. Engineer purge required.",
            "bio:cr9:01", 360, 5f);
    }

    private static void TickContainedRisk(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach ((PlacedStructure room, SiteFloor floor) in world.GetAllRoomsWithFloor())
        {
            // Only powered, non-breached 409 rooms roll for a breach.
            if (room.AssignedScpId != "scp-409" ||
                room.ContainmentStatus == ContainmentStatus.Breach ||
                !room.Powered)
            {
                continue;
            }

            ScpDefinition? definition = world.ScpRegistry.Get("scp-409");
            if (definition == null)
            {
                continue;
            }

            float riskMultiplier = 1f;
            // Missing the CrystallizationRisk measure multiplies risk by 2.5; the bio-seal and
            // pairing multipliers stack on top of that.
            if (!ContainmentMeasureHelper.GetSatisfiedFlags(world, room, definition.Id)
                    .HasFlag(ScpBehaviorFlags.CrystallizationRisk))
            {
                riskMultiplier *= 2.5f;
            }

            if (!BioSealedCorridorSystem.HasBioSealCoverage(world, room, floor))
            {
                riskMultiplier *= BioSealedCorridorSystem.GetCrossContaminationMultiplier(world, room, definition.Id);
            }

            riskMultiplier *= ContainmentCrossContaminationSystem.GetPairMultiplier(world, room, definition.Id);

            // The chance per call is 0.0004 * multiplier * deltaMinutes, so a room without the
            // measure, other multipliers at 1, gets 0.01 on a 10-minute step. The loop breaks
            // after the first breach, so at most one room breaks per call.
            if (rng.NextDouble() < 0.0004 * riskMultiplier * deltaMinutes)
            {
                ScpBreachRouter.TriggerBreach(world, room, definition.Id,
                    $"{definition.Name} 因花岗岩封存失效突破收容！");
                break;
            }
        }
    }

    private static void TickSpread(GameWorld world, int deltaMinutes, Random rng)
    {
        if (world.CrystallizedCells.Count == 0)
        {
            return;
        }

        // Keys are copied first because ShatterCell removes and adds entries during the loop;
        // cells it adds are not in the copy and do not grow this step.
        foreach (string key in world.CrystallizedCells.Keys.ToList())
        {
            if (!world.CrystallizedCells.TryGetValue(key, out CrystallizationCellState? state))
            {
                continue;
            }

            // Cells already at or above the threshold are neither advanced nor shattered here.
            if (state.Progress >= ShatterThreshold)
            {
                continue;
            }

            state.Progress = Math.Min(ShatterThreshold, state.Progress + SpreadProgressPerTick * deltaMinutes / 3);
            if (state.Progress >= ShatterThreshold)
            {
                // Parsing assumes the key splits on ':' into floor number, x and y.
                string[] parts = key.Split(':');
                SiteFloor floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
                int x = int.Parse(parts[1]);
                int y = int.Parse(parts[2]);
                ShatterCell(world, floor, x, y, state, rng);
            }
        }
    }

    private static void ShatterCell(GameWorld world, SiteFloor floor, int x, int y,
        CrystallizationCellState state, Random rng)
    {
        string key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        world.CrystallizedCells.Remove(key);
        // Each shatter permanently raises SiteThreatBonus by 1.
        world.SiteThreatBonus += 1;
        world.AddEvent("晶体碎裂", "SCP-409 晶体化区域完成转化并碎裂，碎片可能继续传染。", GameEventSeverity.Critical);

        // Each of the four orthogonal neighbours is seeded at progress 25 with a 55% chance, about
        // 2.2 new cells per shatter on average. Existing cells are left untouched, so a shatter
        // never resets a neighbour.
        ReadOnlySpan<(int Dx, int Dy)> deltas = [(1, 0), (-1, 0), (0, 1), (0, -1)];
        foreach ((int dx, int dy) in deltas)
        {
            if (rng.NextDouble() <= 0.55)
            {
                string neighbor = TopologyHelper.BuildPollutionCellKey(floor, x + dx, y + dy);
                if (!world.CrystallizedCells.ContainsKey(neighbor))
                {
                    world.CrystallizedCells[neighbor] = new CrystallizationCellState
                    {
                        Progress = 25,
                        SourceRoomId = state.SourceRoomId,
                        WorkRequiredMinutes = 360,
                        WorkDoneMinutes = 0
                    };
                }
            }
        }
    }

    private static void TickContact(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (StaffMember staff in world.Personnel.Where(p => !p.Evacuated))
        {
            SiteMap map = world.Site.GetMap(staff.Floor);
            // The staff member's cell is found by dividing position by CellSize and truncating
            // toward zero.
            int cellX = (int)(staff.PosX / map.CellSize);
            int cellY = (int)(staff.PosY / map.CellSize);
            string key = TopologyHelper.BuildPollutionCellKey(staff.Floor, cellX, cellY);
            if (!world.CrystallizedCells.TryGetValue(key, out CrystallizationCellState? state))
            {
                continue;
            }

            if (state.Progress < ContactThreshold)
            {
                continue;
            }

            // The penalty and Medical state apply on every call while the staff member stands on a
            // cell at 40 or more progress, not once per contact.
            staff.MentalState = Math.Max(0f, staff.MentalState - 20f);
            staff.State = PersonnelState.Medical;
            // The death chance scales with progress: at 80 progress and a 10-minute step it is
            // 0.002 * 10 * 0.8 = 0.016.
            if (rng.NextDouble() < 0.002 * deltaMinutes * (state.Progress / 100f))
            {
                staff.Health = 0f;
                world.AddEvent("晶体化伤亡", $"{staff.Name} 接触 SCP-409 晶体化区域后转化并碎裂。", GameEventSeverity.Critical);
            }
        }
    }

    private static void TickPurification(GameWorld world, int deltaMinutes)
    {
        if (world.CrystallizedCells.Count == 0)
        {
            return;
        }

        foreach (string key in world.CrystallizedCells.Keys.ToList())
        {
            if (!world.CrystallizedCells.TryGetValue(key, out CrystallizationCellState? state))
            {
                continue;
            }

            // Only cells that are both queued and still have pending work are processed.
            if (!state.PurgeQueued || !state.HasPendingWork)
            {
                continue;
            }

            string[] parts = key.Split(':');
            SiteFloor floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
            int x = int.Parse(parts[1]);
            int y = int.Parse(parts[2]);
            SiteMap map = world.Site.GetMap(floor);
            Vector2F center = MapEntityHelper.GridCenter(map, x, y);
            // An engineer counts if Working, not evacuated, on the same floor and within
            // EngineerProximity of the cell centre. Each one adds deltaMinutes of work, so two
            // engineers on 30-minute steps finish a 360-minute cell in 6 steps.
            int engineersOnSite = world.Personnel.Count(p =>
                p.Type == PersonnelType.Engineer && p.State == PersonnelState.Working && p.Floor == floor &&
                !p.Evacuated && Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity);

            if (engineersOnSite < 1)
            {
                continue;
            }

            state.WorkDoneMinutes = Math.Min(state.WorkRequiredMinutes, state.WorkDoneMinutes + deltaMinutes * engineersOnSite);
            // The cell is removed as soon as its work reaches the requirement.
            if (!state.HasPendingWork)
            {
                world.CrystallizedCells.Remove(key);
                world.AddEvent("晶体净化", "SCP-409 晶体化污染已净化。", GameEventSeverity.Info);
            }
        }
    }

    /// <summary>
    /// Returns false when the cell is not crystallized. Queuing only sets a flag; work starts once
    /// engineers are near the cell.
    /// </summary>
    public static bool TryQueuePurge(GameWorld world, SiteFloor floor, int x, int y)
    {
        string key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        if (!world.CrystallizedCells.TryGetValue(key, out CrystallizationCellState? state))
        {
            return false;
        }

        state.PurgeQueued = true;
        world.AddEvent("晶体净化", $"已排队净化晶体化区域 ({floor} {x},{y})。", GameEventSeverity.Info);
        return true;
    }

    public static void SeedCrystallization(GameWorld world, PlacedStructure room, SiteFloor floor, int initialProgress)
    {
        room.ObjectFailureKind = ObjectFailureKind.CrystallizationZone;
        // Every cell in the room footprint is overwritten, so reseeding a room resets progress and
        // any purge work on those cells.
        for (int y = 0; y < room.Height; y++)
        {
            for (int x = 0; x < room.Width; x++)
            {
                string key = TopologyHelper.BuildPollutionCellKey(floor, room.GridX + x, room.GridY + y);
                world.CrystallizedCells[key] = new CrystallizationCellState
                {
                    Progress = initialProgress,
                    SourceRoomId = room.InstanceId,
                    WorkRequiredMinutes = 360,
                    WorkDoneMinutes = 0
                };
            }
        }

        // Corridor cells get half the initial progress and are skipped if they are already
        // crystallized.
        SpreadToAdjacentCorridors(world, room, floor, initialProgress / 2);
    }

    private static void SpreadToAdjacentCorridors(GameWorld world, PlacedStructure room, SiteFloor floor, int progress)
    {
        SiteMap map = world.Site.GetMap(floor);
        foreach ((int x, int y) in GetAdjacentCorridorCells(world, map, room))
        {
            string key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
            if (world.CrystallizedCells.ContainsKey(key))
            {
                continue;
            }

            world.CrystallizedCells[key] = new CrystallizationCellState
            {
                Progress = progress,
                SourceRoomId = room.InstanceId,
                WorkRequiredMinutes = 360
            };
        }
    }

    private static IEnumerable<(int X, int Y)> GetAdjacentCorridorCells(GameWorld world, SiteMap map, PlacedStructure room)
    {
        // Scans a one-cell ring around the footprint, diagonal corners included, and keeps only
        // corridor cells. For example, a 3x2 room at (5,5) checks x from 4 to 8 and y from 4 to 7,
        // minus the interior.
        HashSet<(int X, int Y)> corridorSet = map.GetCorridorCells().ToHashSet();
        for (int y = room.GridY - 1; y <= room.GridY + room.Height; y++)
        {
            for (int x = room.GridX - 1; x <= room.GridX + room.Width; x++)
            {
                if (x >= room.GridX && x < room.GridX + room.Width &&
                    y >= room.GridY && y < room.GridY + room.Height)
                {
                    continue;
                }

                if (!corridorSet.Contains((x, y)))
                {
                    continue;
                }

                yield return (x, y);
            }
        }
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        float dx = ax - bx;
        float dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
