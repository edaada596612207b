/*
 * Handles the network-isolation rule for SCP-079 in two ways. OnScpAssigned sends a warning mail
 * and event when an SCP that needs a network-isolated room is placed elsewhere, but it does not
 * block the assignment. On each tick, Update rolls for every powered, unbreached room holding
 * scp-079 that is not compliant. A hit opens a checkpoint door, broadcasts a CASSIE alert, lowers
 * the audit rating and may open an ethics case. A per-room counter in RemoteDoorEventStreakDays
 * grows with each event and is cleared only once the room becomes compliant.
 */
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>Network-isolated containment cells and the SCP-079 remote door anomaly.</summary>
public static class NetworkIsolationSystem
{
    /// <summary>
    /// Chance of a remote door event per minute, scaled by tick length and the joint research
    /// multiplier.
    /// </summary>
    private const double RemoteDoorRatePerMinute = 0.0008;
    private const int EthicsStreakDays = 3;
    private const string Scp079Id = "scp-079";

    public static bool IsInNetworkIsolatedRoom(GameWorld world, PlacedStructure room)
    {
        var def = world.RoomRegistry.GetRoom(room.DefinitionId);
        // A room counts if the topology marks it as isolated or if its definition id is the
        // dedicated 079 room.
        return TopologyHelper.IsNetworkIsolatedContainment(def)
               || def?.Id == "room.containment.scp-079";
    }

    public static void OnScpAssigned(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        if (!scp.RequiresNetworkIsolatedRoom)
            return;
        if (IsInNetworkIsolatedRoom(world, room))
            return;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.network.warn.{scp.Id}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "网络隔离违规 — " + scp.Name,
            Body = $"{scp.Name} 须收容于物理断网单元（079 断网机房），并启用 faraday-cage 措施。"
                   + "否则可能触发远程门禁异常与系统渗透。",
            GameMinute = world.GameMinute,
        });
        world.AddEvent("网络隔离", $"{scp.Name} 未处于断网收容单元，渗透风险极高。", GameEventSeverity.Warning);
    }

    public static void Update(GameWorld world, System.Random rng, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp079Id)
                continue;
            if (!room.Powered || room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get(Scp079Id);
            if (scp is null)
                continue;

            if (IsCompliant(world, room, scp))
            {
                world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays.Remove(room.InstanceId.ToString());
                continue;
            }

            // Example: a 10-minute tick with a multiplier of 1 gives 0.0008 × 10 = 0.008, a 0.8%
            // chance. A rate of 1 or more always fires, since NextDouble stays below 1.
            var rate = RemoteDoorRatePerMinute * deltaMinutes * JointResearchSystem.Get079RemoteDoorEventMultiplier(world);
            if (rng.NextDouble() >= rate)
                continue;

            TriggerRemoteDoorEvent(world, room, scp);
        }
    }

    public static bool IsCompliant(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        if (!IsInNetworkIsolatedRoom(world, room))
            return false;
        var flags = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, scp.Id);
        // Placement alone is not enough; the satisfied containment measures must also include
        // NetworkIsolated.
        return flags.HasFlag(ScpBehaviorFlags.NetworkIsolated);
    }

    private static void TriggerRemoteDoorEvent(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        world.ContainmentProcedures.NetworkIsolation.LastRemoteDoorEventMinute = world.GameMinute;
        var roomKey = room.InstanceId.ToString();
        // The counter rises by one per event, not per calendar day, and is keyed by room instance
        // id.
        var streak = world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays.GetValueOrDefault(roomKey) + 1;
        world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays[roomKey] = streak;

        // Only the first three door keys in dictionary order are candidates, and one of them is
        // picked at random.
        var doors = CheckpointDoorSystem.AllRuntimes.Keys.Take(3).ToList();
        if (doors.Count > 0)
        {
            var pick = doors[System.Random.Shared.Next(doors.Count)];
            CheckpointDoorSystem.ManualOpen(world, pick);
        }

        CassieAlertHelper.Broadcast(
            world,
            "NET-079-02",
            CassiePriority.Critical,
            "SCP-079 remote door anomaly detected. Checkpoint override engaged.",
            "net:079:02",
            cooldownMinutes: 240,
            holdSeconds: 5f);

        world.AddEvent("远程门禁", $"{scp.Name} 网络隔离失效，随机检查点遭远程开启。", GameEventSeverity.Critical);
        AuditSystem.AdjustRating(world, -2, "079 远程门禁异常");

        // Example: the third event in one room brings the counter to 3. LastEthicsCaseDay limits
        // ethics cases to one per game day across all 079 rooms.
        if (streak >= EthicsStreakDays && world.ContainmentProcedures.NetworkIsolation.LastEthicsCaseDay != world.GameDay)
        {
            world.ContainmentProcedures.NetworkIsolation.LastEthicsCaseDay = world.GameDay;
            EthicsSystem.OpenResearchOversight(world, Scp079Id, "SCP-079 网络隔离");
        }
    }
}
