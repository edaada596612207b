/*
 * Runs SCP-1048's once-a-day theft of building materials and the queued confiscation of its
 * replicas. Update acts only when the game clock sits exactly on a day boundary. For each powered,
 * non-breached room holding SCP-1048 that has a production room nearby or sees more than 50 units
 * of stock, it may steal a share of materials and add one to a per-room replica count keyed by the
 * room's instance id. At three or more replicas the site threat, the audit rating and a breach
 * follow. TryConfiscateReplicas only queues a room, and TickConfiscation empties that queue at the
 * end of the same daily Update.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp1048BuilderBearSystem
{
    private const long MinutesPerDay = 1440;

    /// <summary>
    /// Rooms with no entry read as zero replicas, using the same instance-id string key that Update
    /// writes.
    /// </summary>
    public static int GetReplicaCount(GameWorld world, PlacedStructure room) =>
        world.Scp1048ReplicaCount.GetValueOrDefault(room.InstanceId.ToString());

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Returning here also skips TickConfiscation at the end, so queued confiscations are only
        // processed on day-boundary updates.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-1048" || !room.Powered ||
                room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get("scp-1048");
            if (scp is null)
                continue;

            var key = room.InstanceId.ToString();
            bool hasWorkshop = HasWorkshopNearby(world, room);
            bool measure = world.Logistics.BuildingMaterials > 50;

            // Either a nearby production room or more than 50 units of stock is enough to allow a
            // theft roll.
            if (!hasWorkshop && !measure)
                continue;

            bool allMeasures = ContainmentMeasureHelper.AreAllMeasuresActive(world, room, scp.Id);
            double chance = allMeasures ? 0.25 : 0.5;

            // With all measures active a roll succeeds 25% of the time, otherwise 50%, because
            // NextDouble above the chance skips the room.
            if (rng.NextDouble() > chance)
                continue;

            // Next(5, 16) yields 5 to 15 percent, and without full measures this doubles to 10 to
            // 30 percent. Example: 200 units at a 10% roll doubled to 20% steals 40.
            float stealPercent = rng.Next(5, 16) / 100f;
            if (!allMeasures)
                stealPercent *= 2f;

            // At least one unit is taken even from tiny stock, and the clamp keeps stock at zero
            // or above. A workshop-only trigger with 0 units still adds a replica.
            int stolen = Math.Max(1, (int)(world.Logistics.BuildingMaterials * stealPercent));
            world.Logistics.BuildingMaterials = Math.Max(0, world.Logistics.BuildingMaterials - stolen);

            int replicas = world.Scp1048ReplicaCount.GetValueOrDefault(key, 0) + 1;
            world.Scp1048ReplicaCount[key] = replicas;

            world.AddEvent("建造者熊", $"SCP-1048 盗用 {stolen} 单位建材建造复制品（当前 {replicas} 件）。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);

            CassieAlertHelper.Broadcast(world, "WRK-1048-01", CassiePriority.Attention,
                "SCP-1048 unauthorized construction detected. Secure workshop materials.",
                "wrk:1048:01", 720, 5f);

            // This fires again on each later daily theft while the count stays at 3 or more.
            // Breached rooms are already skipped by the check at the top of the loop.
            if (replicas >= 3)
            {
                world.SiteThreatBonus += 1;
                SiteThreatSystem.Recalculate(world);
                AuditSystem.AdjustRating(world, -2, "SCP-1048 未授权建造");
                EthicsSystem.OpenResearchOversight(world, "scp-1048", "SCP-1048");
                ScpBreachRouter.TriggerBreach(world, room, scp.Id,
                    "SCP-1048 复制品失控，收容单元内发生未授权建造。");
            }
        }

        TickConfiscation(world, deltaMinutes);
    }

    public static bool TryConfiscateReplicas(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != "scp-1048")
            return false;

        var key = room.InstanceId.ToString();
        // HashSet.Add returns false when the room is already queued, so a repeat request is
        // rejected without a second event.
        if (!world.Scp1048ConfiscationQueued.Add(key))
            return false;

        world.AddEvent("建造者熊", "已排队搜缴 SCP-1048 复制品。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    private static void TickConfiscation(GameWorld world, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-1048")
                continue;

            var key = room.InstanceId.ToString();
            if (!world.Scp1048ConfiscationQueued.Contains(key))
                continue;

            // Any non-evacuated engineer anywhere on the site is enough, because the engineer's
            // floor is not checked here.
            int engineers = world.Personnel.Count(p =>
                p.Type == PersonnelType.Engineer && !p.Evacuated);

            if (engineers <= 0)
                continue;

            // The replica count goes back to zero and the room leaves the queue, so it can be
            // queued again later.
            world.Scp1048ReplicaCount[key] = 0;
            world.Scp1048ConfiscationQueued.Remove(key);
            world.AddEvent("建造者熊", "SCP-1048 复制品已搜缴完毕。", GameEventSeverity.Info, GameEventCategory.Unknown);
        }
    }

    private static bool HasWorkshopNearby(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        foreach (var other in world.GetAllRooms())
        {
            if (other.InstanceId == room.InstanceId)
                continue;

            var def = world.RoomRegistry.GetRoom(other.DefinitionId);
            if (def is null || !def.Tags.HasFlag(RoomTags.Production))
                continue;
            if (world.GetStructureFloor(other.InstanceId) != floor)
                continue;

            // Candidates must be other rooms tagged Production on the same floor, and the grid
            // distance must be 11 or less.
            if (RoomProximityHelper.ManhattanGridDistance(other, room) < 12)
                return true;
        }

        return false;
    }
}
