/*
 * Tracks corrosion trail cells left by a loose SCP-106 and turns them into emergence predictions,
 * a movement bias and a cleanup job. OnLooseMove writes cells keyed by floor and grid cell. Update
 * then ages those cells out, lets engineers spray queued cells away at a cost in medical supplies,
 * and sometimes broadcasts a CASSIE alert. GetPredictedEmergenceCells ranks the trail cells
 * together with the containment room's center, and GetMovementBiasTowardPrediction recomputes that
 * ranking on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class Scp106CorrosionTrailSystem
{
    private const string Scp106Id = "scp-106";
    private const long TrailLifetimeMinutes = 4320; // 3 days
    private const int NeutralizeMedicalCost = 2;

    public static void OnLooseMove(GameWorld world, ScpMapEntity entity, SiteFloor floor, float posX, float posY)
    {
        if (entity.ScpDefinitionId != Scp106Id || !entity.IsLoose)
            return;

        var map = world.Site.GetMap(floor);
        // World position is truncated to a cell index by the map's cell size. For example, posX 95
        // with cell size 10 lands in column 9.
        int cx = (int)(posX / map.CellSize);
        int cy = (int)(posY / map.CellSize);
        string key = TopologyHelper.BuildPollutionCellKey(floor, cx, cy);
        // Each pass adds 1 to the intensity, up to 5. Because CreatedAtMinute is refreshed on
        // every pass, the lifetime check counts from the most recent pass.
        int intensity = world.CorrosionTrailCells.TryGetValue(key, out var existing)
            ? Math.Min(5, existing.Intensity + 1)
            : 1;

        world.CorrosionTrailCells[key] = new CorrosionTrailCellState
        {
            Floor = (int)floor,
            X = cx,
            Y = cy,
            Intensity = intensity,
            CreatedAtMinute = world.GameMinute,
            NeutralizeQueued = existing?.NeutralizeQueued == true
        };
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        DecayTrails(world);
        ProcessNeutralizeQueue(world, deltaMinutes);
        UpdatePredictionAlert(world, rng);
    }

    public static IReadOnlyList<(SiteFloor Floor, int X, int Y, float Score)> GetPredictedEmergenceCells(GameWorld world)
    {
        var scored = new Dictionary<string, (SiteFloor f, int x, int y, float s)>();

        // Score trail cells by their intensity.
        foreach (var kv in world.CorrosionTrailCells)
        {
            var t = kv.Value;
            // Each trail cell scores twice its intensity, so 2 to 10.
            float pull = t.Intensity * 2f;
            scored[kv.Key] = ((SiteFloor)t.Floor, t.X, t.Y, pull);
        }

        // Also score center of SCP-106 containment room as likely destination.
        var room = world.GetAllRooms().FirstOrDefault(r =>
            r.AssignedScpId == Scp106Id || (r.HadBreachHistory && r.DefinitionId.Contains("106")));
        if (room is not null)
        {
            var floor = world.GetStructureFloor(room.InstanceId);
            var map = world.Site.GetMap(floor);
            var center = MapEntityHelper.RoomCenter(map, room);
            int cx = (int)(center.X / map.CellSize);
            int cy = (int)(center.Y / map.CellSize);
            string key = TopologyHelper.BuildPollutionCellKey(floor, cx, cy);
            var existing = scored.GetValueOrDefault(key);
            // The room center adds 1.5 plus any research bonus on top of a trail already there. An
            // intensity 3 trail at the center gives 6 + 1.5 = 7.5 before the bonus.
            scored[key] = (floor, cx, cy, existing.s + 1.5f + JointResearchSystem.Get106TrailPredictionBonus(world));
        }

        return scored.Values
            .OrderByDescending(v => v.s)
            .Take(3 + (JointResearchSystem.Get106TrailPredictionBonus(world) > 0f ? 1 : 0))
            .ToList();
    }

    public static bool TryQueueNeutralize(GameWorld world, SiteFloor floor, int x, int y)
    {
        string key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        if (!world.CorrosionTrailCells.TryGetValue(key, out var cell))
            return false;
        if (cell.NeutralizeQueued)
            return false;
        // Supplies are only checked here. The 2 units are deducted when the spray finishes in
        // ProcessNeutralizeQueue.
        if (world.Logistics.MedicalSupplies < NeutralizeMedicalCost)
            return false;

        cell.NeutralizeQueued = true;
        world.CorrosionTrailCells[key] = cell;
        return true;
    }

    public static float GetMovementBiasTowardPrediction(GameWorld world, SiteFloor floor, int x, int y)
    {
        var predictions = GetPredictedEmergenceCells(world);
        if (predictions.Count == 0)
            return 0f;

        foreach (var p in predictions)
        {
            // A cell counts as near when it is on the same floor and within 2 cells on both axes,
            // which is a 5x5 block around each prediction.
            if (p.Floor == floor && Math.Abs(p.X - x) <= 2 && Math.Abs(p.Y - y) <= 2)
                return 0.3f;
        }

        return 0f;
    }

    private static void DecayTrails(GameWorld world)
    {
        // Keys are collected first because the dictionary cannot be changed while it is being
        // enumerated.
        var remove = new List<string>();
        foreach (var kv in world.CorrosionTrailCells)
        {
            // Cells with no pass for more than 4320 minutes are dropped whatever their intensity.
            if (world.GameMinute - kv.Value.CreatedAtMinute > TrailLifetimeMinutes)
            {
                remove.Add(kv.Key);
                continue;
            }

            // Daily decay only happens when an update lands exactly on a day boundary. A cell at
            // intensity 1 is removed at that point.
            if (world.GameMinute % 1440 == 0)
            {
                var cell = kv.Value;
                if (cell.Intensity > 0)
                {
                    cell.Intensity--;
                    if (cell.Intensity <= 0)
                        remove.Add(kv.Key);
                }
            }
        }

        foreach (var key in remove)
            world.CorrosionTrailCells.Remove(key);
    }

    private static void ProcessNeutralizeQueue(GameWorld world, int deltaMinutes)
    {
        // ToList snapshots the queued cells so finished ones can be removed from the dictionary
        // inside the loop.
        foreach (var kv in world.CorrosionTrailCells.Where(c => c.Value.NeutralizeQueued).ToList())
        {
            // Work pauses at no cost while supplies are below 2 or while no non-evacuated engineer
            // is on the cell's floor.
            if (world.Logistics.MedicalSupplies < NeutralizeMedicalCost)
                continue;

            var engineers = world.Personnel.Count(p =>
                p.Type == PersonnelType.Engineer && !p.Evacuated && (int)p.Floor == kv.Value.Floor);
            if (engineers <= 0)
                continue;

            // One intensity per 30 minutes, counted against the game clock so short ticks carry
            // over. Example: a 60-minute tick removes 2 intensity.
            kv.Value.Intensity -= (int)(world.GameMinute / 30 - (world.GameMinute - deltaMinutes) / 30);
            if (kv.Value.Intensity <= 0)
            {
                // A long tick can push intensity below zero. The cell is removed and the supplies
                // are paid only at this point.
                world.Logistics.MedicalSupplies -= NeutralizeMedicalCost;
                world.CorrosionTrailCells.Remove(kv.Key);
                world.AddEvent("106 轨迹中和", "工程师完成腐蚀轨迹中和喷涂。",
                    Events.GameEventSeverity.Info, Events.GameEventCategory.Unknown);
            }
        }
    }

    private static void UpdatePredictionAlert(GameWorld world, Random rng)
    {
        if (!world.ScpEntities.Any(e => e.IsLoose && e.ScpDefinitionId == Scp106Id))
            return;
        if (world.CorrosionTrailCells.Count == 0)
            return;
        // There is at most one roll per 6-hour boundary, with a 25% chance, and the broadcast
        // itself has a 360-minute cooldown.
        if (world.GameMinute % 360 != 0)
            return;
        if (rng.NextDouble() > 0.25)
            return;

        CassieAlertHelper.Broadcast(world, "COR-106-01", CassiePriority.Warning,
            "SCP-106 corrosion trail detected. Predict emergence via trail overlay.",
            "cor:106:01", cooldownMinutes: 360, holdSeconds: 5f);
    }
}
