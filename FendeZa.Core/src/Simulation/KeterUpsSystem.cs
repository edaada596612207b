/*
 * Keeps a per-room reserve for non-breached Keter rooms in PowerNetwork.KeterUpsMinutes, keyed by
 * room instance id. A room with no entry counts as full at the current maximum. While the room is
 * powered the reserve recharges minute for minute up to that maximum. While it is unpowered the
 * reserve drains, sends throttled warnings once at 10 minutes or less, and at zero is clamped and
 * handed to ContainmentSystem as a power-loss breach.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>Keter 收容单元 UPS：断电后持续供能，余量耗尽由 <see cref="ContainmentSystem"/> 触发泄露。</summary>
public static class KeterUpsSystem
{
    public const float DefaultUpsMinutes = 45f;
    public const float UpgradedUpsMinutes = 60f;
    public const float WarningThresholdMinutes = 10f;
    private const string UpsTechId = "tech.power.keter_ups";

    public static void Update(GameWorld world, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId) || room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp == null || scp.ObjectClass != "Keter")
                continue;

            // The maximum is recomputed on every call, so unlocking the tech or changing the
            // research multiplier takes effect on the next update. A stored value above a lowered
            // maximum is cut back only while the room is powered.
            var maxMinutes = GetMaxUpsMinutes(world);
            if (room.Powered)
            {
                // Example: 20 remaining plus a delta of 5 gives 25, capped at the maximum (45
                // without the tech and with a multiplier of 1).
                var restored = world.PowerNetwork.KeterUpsMinutes.GetValueOrDefault(room.InstanceId, maxMinutes);
                world.PowerNetwork.KeterUpsMinutes[room.InstanceId] = Math.Min(maxMinutes, restored + deltaMinutes);
                continue;
            }

            // The first outage seeds a full reserve, so a room that has never lost power starts
            // draining from the maximum.
            if (!world.PowerNetwork.KeterUpsMinutes.ContainsKey(room.InstanceId))
                world.PowerNetwork.KeterUpsMinutes[room.InstanceId] = maxMinutes;
            var remaining = world.PowerNetwork.KeterUpsMinutes[room.InstanceId] - deltaMinutes;
            world.PowerNetwork.KeterUpsMinutes[room.InstanceId] = remaining;

            // Called on every tick inside this range; the per-room cooldown in NotifyLowUps limits
            // how often the alert actually goes out.
            if (remaining <= WarningThresholdMinutes && remaining > 0f)
                NotifyLowUps(world, room, scp, remaining);

            if (remaining <= 0f)
            {
                // Clamps the reserve to zero so the stored value is never left negative after the
                // breach call.
                world.PowerNetwork.KeterUpsMinutes[room.InstanceId] = 0f;
                ContainmentSystem.TriggerPowerLossBreach(world, room, scp, "Keter 单元 UPS 耗尽");
            }
        }
    }

    /// <summary>
    /// Returns true for a Keter room with no stored entry, because it counts as full. Power and
    /// breach state are not checked.
    /// </summary>
    public static bool HasActiveUps(GameWorld world, PlacedStructure room)
    {
        if (string.IsNullOrEmpty(room.AssignedScpId))
            return false;
        var scp = world.ScpRegistry.Get(room.AssignedScpId);
        if (scp?.ObjectClass != "Keter")
            return false;
        return world.PowerNetwork.KeterUpsMinutes.GetValueOrDefault(room.InstanceId, GetMaxUpsMinutes(world)) > 0f;
    }

    /// <summary>
    /// Does not check the object class; any room without an entry reports the maximum.
    /// </summary>
    public static float GetUpsMinutesRemaining(GameWorld world, PlacedStructure room) =>
        world.PowerNetwork.KeterUpsMinutes.GetValueOrDefault(room.InstanceId, GetMaxUpsMinutes(world));

    /// <summary>
    /// Example: with the tech (60) and a multiplier of 1.25, the maximum is 75.
    /// </summary>
    public static float GetMaxUpsMinutes(GameWorld world) =>
        (world.IsTechUnlocked(UpsTechId) ? UpgradedUpsMinutes : DefaultUpsMinutes)
        * AppliedResearchSystem.GetUpsMinutesMultiplier(world);

    public static bool IsKeterRoom(GameWorld world, PlacedStructure room)
    {
        if (string.IsNullOrEmpty(room.AssignedScpId))
            return false;
        return world.ScpRegistry.Get(room.AssignedScpId)?.ObjectClass == "Keter";
    }

    private static void NotifyLowUps(
        GameWorld world,
        PlacedStructure room,
        Containment.ScpDefinition scp,
        float remaining)
    {
        // The key is per room, so each Keter room has its own window. The same value 15 goes to
        // both the cooldown check and Enqueue. The remaining time is truncated for display, so 9.6
        // shows as 9.
        if (world.Cassie.IsOnResponseCooldown($"pwr:ups:{room.InstanceId}", world.GameMinute, 15))
            return;

        world.Cassie.MarkResponseCooldown($"pwr:ups:{room.InstanceId}", world.GameMinute);
        world.Cassie.Enqueue(new Cassie.CassieAnnouncement
        {
            Code = "PWR-UPS-01",
            Headline = "警告。",
            Message =
                $"{scp.Name} 收容单元 UPS 剩余 {(int)remaining} 分钟，请立即恢复供电。",
            Priority = Cassie.CassiePriority.Emergency,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "Keter UPS 预警"
        }, $"pwr:ups:{room.InstanceId}", 15);
        world.AddEvent(
            "Keter UPS",
            $"{scp.Name} UPS 余量不足（剩余 {(int)remaining} 分钟）。",
            GameEventSeverity.Warning);
    }
}
