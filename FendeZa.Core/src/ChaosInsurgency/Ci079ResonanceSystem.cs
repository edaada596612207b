/*
 * Decides whether SCP-079 resonance is active and reports it to other CI systems. It scans every
 * room assigned "scp-079". A room counts if it is breached, fails the network isolation check, or
 * has a remote door event streak of at least 2 days. Update sends one critical CASSIE broadcast
 * per active period. The raid and bomb systems read the event weight multiplier and EMP bonus from
 * here.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

/// <summary>SCP-079 侵入与 CI 行动联动。</summary>
public static class Ci079ResonanceSystem
{
    /// <summary>
    /// Set once the sync broadcast has gone out and cleared whenever resonance is inactive or Reset
    /// runs. Because it is static, it is shared by every GameWorld passed to Update.
    /// </summary>
    private static bool _syncAlertSent;

    public static void Reset()
    {
        _syncAlertSent = false;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (!IsActive(world))
        {
            // Clearing the flag while inactive re-arms the alert, so a later reactivation
            // broadcasts again.
            _syncAlertSent = false;
            return;
        }

        if (_syncAlertSent)
            return;

        _syncAlertSent = true;
        CiHelper.Broadcast(world, "CI-079-SYNC", Cassie.CassiePriority.Critical,
            "SCP-079 network compromise correlates with hostile infiltration activity. CI resonance detected.");
    }

    public static bool IsActive(GameWorld world)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-079")
                continue;
            // When the registry has no "scp-079" definition, the room is skipped entirely, so even
            // a breach there does not count.
            var definition = world.ScpRegistry.Get("scp-079");
            if (definition is null)
                continue;

            if (room.ContainmentStatus == Build.ContainmentStatus.Breach)
                return true;

            if (!NetworkIsolationSystem.IsCompliant(world, room, definition))
                return true;

            // The streak map is keyed by the room's InstanceId as a string, and a missing key
            // counts as 0.
            if (world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays
                    .GetValueOrDefault(room.InstanceId.ToString(), 0) >= 2)
                return true;
        }

        return false;
    }

    public static string DescribeReason(GameWorld world)
    {
        if (!IsActive(world))
            return "未激活";

        // Walks the rooms again in the same order as IsActive and returns a label for the first
        // matching condition. Breach is tested here before the definition lookup.
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-079")
                continue;
            if (room.ContainmentStatus == Build.ContainmentStatus.Breach)
                return "SCP-079 已突破收容";
            var definition = world.ScpRegistry.Get("scp-079");
            if (definition is not null && !NetworkIsolationSystem.IsCompliant(world, room, definition))
                return "079 网络隔离不合规";
            var streak = world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays
                .GetValueOrDefault(room.InstanceId.ToString(), 0);
            if (streak >= 2)
                return $"079 远程门禁异常 streak {streak}";
        }

        // Fallback label used when IsActive is true but the loop finds no room-specific reason.
        return "079 渗透活跃";
    }

    /// <summary>
    /// The raid system multiplies its trigger chance by this value. The bomb system divides its
    /// daily chance by it, so 0.15 becomes about 0.107 while resonance is active.
    /// </summary>
    public static float GetEventWeightMultiplier(GameWorld world) =>
        IsActive(world) ? 1.4f : 1f;

    /// <summary>
    /// Added to the raid's 0.4 EMP chance, giving 0.6 while resonance is active.
    /// </summary>
    public static float GetEmpBonus(GameWorld world) => IsActive(world) ? 0.2f : 0f;
}
