/*
 * Spreads pipe infestation from non-breached "scp-015" and "scp-221" rooms into
 * world.PipeInfestationCells on each day-boundary tick of Update. The same tick may trigger
 * breaches, then advances queued seals with engineer labour and may broadcast an overdue warning.
 * TryQueueSeal marks a cell for sealing; only queued cells gain work and are removed when done.
 * All steps share the cell dictionary, so spread, breach thresholds and seal removal affect each
 * other within the same call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp015PipeSpreadSystem
{
    private const long MinutesPerDay = 1440L;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Everything below, including seal progress, runs only on calls that land exactly on a day
        // boundary.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        // True if any scp-221 room is not breached. Any scp-221 room reached in the loop below
        // therefore always sees this as true.
        var hasScp221 = world.GetAllRooms().Any(r =>
            r.AssignedScpId == "scp-221" &&
            r.ContainmentStatus != ContainmentStatus.Breach);

        foreach (var (rm, floor) in world.GetAllRoomsWithFloor())
        {
            if (rm.AssignedScpId is not ("scp-015" or "scp-221") || rm.ContainmentStatus == ContainmentStatus.Breach)
                continue;
            var scp = world.ScpRegistry.Get(rm.AssignedScpId!);
            if (scp == null)
                continue;

            var allMeasures = ContainmentMeasureHelper.AreAllMeasuresActive(world, rm, scp.Id);
            // rng.Next(0, spreadChance) gives 0 to spreadChance−1 steps. An scp-015 room without
            // all measures, next to a live scp-221, gets 3+1=4, so 0 to 3 cells; an scp-221 room
            // gets 3 or 4.
            var spreadChance = allMeasures ? 2 : 3;
            if (rm.AssignedScpId == "scp-221" && hasScp221)
                spreadChance = allMeasures ? 3 : 4;
            if (hasScp221 && rm.AssignedScpId == "scp-015")
                spreadChance += 1;

            var spreadSteps = rng.Next(0, spreadChance);
            // The first connected key is skipped, and at most spreadSteps of the following keys
            // are taken.
            foreach (var (f, x, y) in PipeNetworkHelper.GetConnectedTileKeys(world, rm, 12).Skip(1).Take(spreadSteps))
            {
                var key = TopologyHelper.BuildPollutionCellKey(f, x, y);
                // New cells start at 10 to 29 progress. Cells that already exist record the extra
                // source and gain 5 to 14, capped at 100.
                if (!world.PipeInfestationCells.TryGetValue(key, out var cell))
                {
                    world.PipeInfestationCells[key] = new PipeInfestationCellState
                    {
                        Floor = (int)f,
                        X = x,
                        Y = y,
                        SpreadProgress = rng.Next(10, 30),
                        SourceScpId = rm.AssignedScpId!
                    };
                }
                else
                {
                    cell.MergeSource(rm.AssignedScpId!);
                    cell.SpreadProgress = Math.Min(100, cell.SpreadProgress + rng.Next(5, 15));
                }
            }

            // This breach needs more than 8 infested cells site-wide, missing measures in this
            // room, and a 15% roll. It can fire once per scp-015 room per day.
            if (rm.AssignedScpId == "scp-015" && world.PipeInfestationCells.Count > 8 && !allMeasures && rng.NextDouble() < 0.15)
            {
                ScpBreachRouter.TriggerBreach(world, rm, scp.Id, "SCP-015 管道网络失控蔓延。");
                CassieAlertHelper.Broadcast(world, "UTL-015-02", CassiePriority.Critical, "SCP-015 pipe network breach. Engineer seal required.", "utl:015:02", 480);
            }
        }

        // The joint breach needs more than 12 cells with at least one unqueued. It hits the first
        // non-breached scp-221 room on a 12% roll.
        if (hasScp221 && world.PipeInfestationCells.Count > 12 &&
            world.PipeInfestationCells.Values.Any(c => !c.SealQueued))
        {
            var main221 = world.GetAllRooms().FirstOrDefault(r =>
                r.AssignedScpId == "scp-221" &&
                r.ContainmentStatus != ContainmentStatus.Breach);
            if (main221 != null && rng.NextDouble() < 0.12)
            {
                ScpBreachRouter.TriggerBreach(world, main221, "scp-221",
                    "SCP-221 缝管网络与 SCP-015 联合失控。");
                CassieAlertHelper.Broadcast(world, "UTL-221-01", CassiePriority.Critical, "SCP-221 seam pipe network breach. Joint seal with SCP-015 required.", "utl:221:01", 480);
            }
        }

        TickSealMaintenance(world, deltaMinutes);
        CheckOverdueSeals(world);
    }

    /// <summary>
    /// Returns false for unknown or already-queued cells. Queuing restarts the seal work at zero.
    /// </summary>
    public static bool TryQueueSeal(GameWorld world, string cellKey)
    {
        if (!world.PipeInfestationCells.TryGetValue(cellKey, out var cell))
            return false;
        if (cell.SealQueued)
            return false;

        cell.SealQueued = true;
        cell.SealWorkDone = 0;
        // A "both" source is shown as "015+221"; otherwise the prefix is stripped, so "scp-015"
        // becomes "015".
        var src = cell.SourceScpId == "both" ? "015+221" : cell.SourceScpId.Replace("scp-", "");
        world.AddEvent("管道 seal", $"已排队 SCP-{src} 管道 seal 维护。", GameEventSeverity.Info);
        return true;
    }

    public static void On221ProcedureComplete(GameWorld world)
    {
        world.Scp221.JointSealProtocolUnlocked = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp221.joint.{world.GameMinute}",
            Sender = "设施工程部",
            Subject = "SCP-221 联合 seal 协议",
            Body = "procedure 已解锁：015 与 221 共存时，同一污染格 seal 工时按 1.5–2× 计。",
            GameMinute = world.GameMinute
        });
    }

    public static int GetInfestedCellCount(GameWorld world) => world.PipeInfestationCells.Count;

    /// <summary>
    /// Iterates over a snapshot so finished cells can be removed from the dictionary mid-loop.
    /// </summary>
    private static void TickSealMaintenance(GameWorld world, int deltaMinutes)
    {
        foreach (var (key, cell) in world.PipeInfestationCells.ToList())
        {
            if (!cell.SealQueued)
                continue;

            var engineers = world.Personnel.Count(p => p.Type == PersonnelType.Engineer && !p.Evacuated);
            if (engineers <= 0)
                continue;

            // Every non-evacuated engineer counts toward every queued cell. For example, a
            // 30-minute delta with 4 engineers adds 120 work to each queued cell.
            cell.SealWorkDone += deltaMinutes * engineers;
            if (cell.SealWorkDone >= cell.GetSealWorkRequired())
            {
                world.PipeInfestationCells.Remove(key);
                world.AddEvent("管道 seal", "管道区段已完成 seal。", GameEventSeverity.Info);
            }
        }
    }

    /// <summary>
    /// Warns only with 5 or more cells, at least one not yet queued, and only on every third day
    /// boundary, when GameMinute is a multiple of 4320.
    /// </summary>
    private static void CheckOverdueSeals(GameWorld world)
    {
        if (world.PipeInfestationCells.Count < 5)
            return;
        if (world.PipeInfestationCells.Values.All(c => c.SealQueued))
            return;
        if (world.GameMinute % (MinutesPerDay * 3) != 0)
            return;

        CassieAlertHelper.Broadcast(world, "UTL-015-01", CassiePriority.Warning, "Pipe infestation overdue for seal maintenance.", "utl:015:01", 1440);
    }
}
