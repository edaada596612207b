/*
 * Keeps per-room SCP-076 sarcophagus state in world.Scp076Sarcophagus, created lazily by
 * GetOrCreate under the room's InstanceId string. A breach cuts integrity and starts a revival
 * cooldown that grows longer as integrity falls; while it runs, the breach-chance multiplier drops
 * to 0.1. Update decays integrity and sends warnings only on day-boundary ticks. It advances
 * queued maintenance on every tick, with nearby engineers accumulating work until integrity is
 * restored.
 */
using System;
using System.Linq;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-076-1 sarcophagus integrity, cooldown, and maintenance.</summary>
public static class Scp076SarcophagusSystem
{
    private const long MinutesPerDay = 1440;
    private const int BaseCooldownDays = 7;

    /// <summary>Gets or creates sarcophagus state for a containment room.</summary>
    public static Scp076SarcophagusState GetOrCreate(GameWorld world, PlacedStructure room)
    {
        // The query methods also go through here, so merely asking about any room creates and
        // stores a default state for it.
        var key = room.InstanceId.ToString();
        if (!world.Scp076Sarcophagus.TryGetValue(key, out var state))
        {
            state = new Scp076SarcophagusState();
            world.Scp076Sarcophagus[key] = state;
        }
        return state;
    }

    /// <summary>True when sarcophagus cooldown blocks normal revival chance.</summary>
    public static bool IsOnBreachCooldown(GameWorld world, PlacedStructure room)
    {
        var state = GetOrCreate(world, room);
        // With the default -1, this is false whenever GameMinute is zero or more.
        return state.BreachCooldownUntilMinute > world.GameMinute;
    }

    /// <summary>Multiplier applied to revival breach chance (0.1 when cooldown active).</summary>
    public static float GetBreachChanceMultiplier(GameWorld world, PlacedStructure room)
    {
        if (!IsOnBreachCooldown(world, room)) return 1f;
        return 0.1f;
    }

    /// <summary>Returns days remaining until cooldown expires (0 if expired).</summary>
    public static int GetCooldownRemainingDays(GameWorld world, PlacedStructure room)
    {
        var state = GetOrCreate(world, room);
        if (state.BreachCooldownUntilMinute <= world.GameMinute) return 0;
        var minutes = state.BreachCooldownUntilMinute - world.GameMinute;
        // Partial days round up: 1441 minutes left gives 2, and exactly 1440 gives 1.
        return (int)Math.Ceiling(minutes / (double)MinutesPerDay);
    }

    /// <summary>Called when SCP-076-1 breaks containment.</summary>
    public static void OnBreach(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != "scp-076") return;

        var state = GetOrCreate(world, room);
        // Each breach costs 40 integrity, floored at 0.
        state.Integrity = Math.Max(0, state.Integrity - 40);
        state.LastBreachMinute = world.GameMinute;
        // The cooldown lengthens with damage: integrity 60 gives 7 × (1 + 40/50) = 12.6 days,
        // which is 18144 minutes, and integrity 0 gives 21 days.
        var cooldownDays = BaseCooldownDays * (1f + (100 - state.Integrity) / 50f);
        state.BreachCooldownUntilMinute = world.GameMinute + (long)(cooldownDays * MinutesPerDay);
        CassieAlertHelper.Broadcast(world, "SCP-076-01", CassiePriority.Critical,
            "SCP-076-1 sarcophagus integrity compromised. Revival cooldown active.", "scp:076:01", 720, 5f);
    }

    /// <summary>Daily integrity decay and maintenance tick (call at day boundary).</summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Decay runs only at day boundaries; other ticks only advance maintenance.
        if (world.GameMinute % MinutesPerDay != 0L)
        {
            TickMaintenance(world, deltaMinutes);
            return;
        }

        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-076") continue;
            // Breached rooms neither decay nor raise alerts, but TickMaintenance still advances
            // their queued work.
            if (room.ContainmentStatus == ContainmentStatus.Breach) continue;

            var state = GetOrCreate(world, room);
            var scp = world.ScpRegistry.Get("scp-076");
            if (scp == null) continue;

            var isAggressiveSatisfied = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, scp.Id)
                .HasFlag(ScpBehaviorFlags.AggressiveEntity);
            var securityNear = CountSecurityNear(world, room);
            // The required guard count is half the threat level, and at least 1.
            var threatGuard = Math.Max(1, scp.ThreatLevel / 2);

            if (!isAggressiveSatisfied || securityNear < threatGuard)
            {
                // Integrity decays by 1 to 3 points, since Next's upper bound is exclusive. This
                // happens when either the aggressive-entity measures are unmet or security within
                // 220 is short, and it uses Random.Shared rather than a caller-supplied generator.
                state.Integrity = Math.Max(0, state.Integrity - Random.Shared.Next(1, 4));
            }

            // Integrity of exactly 0 falls outside this warning band.
            if (state.Integrity <= 30 && state.Integrity > 0)
            {
                CassieAlertHelper.Broadcast(world, "SCP-076-02", CassiePriority.Warning,
                    "SCP-076-1 sarcophagus integrity critical. Schedule maintenance.", "scp:076:02", 1440, 5f);
            }

            // This fires on the daily tick before a cooldown that ends within the next 1440
            // minutes; the > 0 test excludes the unset -1.
            if (state.BreachCooldownUntilMinute > 0 && state.BreachCooldownUntilMinute <= world.GameMinute + MinutesPerDay
                && state.BreachCooldownUntilMinute > world.GameMinute)
            {
                CassieAlertHelper.Broadcast(world, "SCP-076-02", CassiePriority.Attention,
                    "SCP-076 revival cooldown ending within 24 hours.", "scp:076:03", 1440, 5f);
            }
        }

        // Maintenance also advances on the day-boundary tick itself.
        TickMaintenance(world, deltaMinutes);
    }

    /// <summary>Queues sarcophagus maintenance work.</summary>
    public static bool TryQueueMaintenance(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != "scp-076") return false;
        var state = GetOrCreate(world, room);
        // If maintenance is already queued, this returns false without touching progress; a new
        // queue restarts work from zero.
        if (state.MaintenanceQueued) return false;
        state.MaintenanceQueued = true;
        state.MaintenanceWorkDone = 0;
        world.AddEvent("石棺维护", "已排队 SCP-076-1 石棺结构维护。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    private static void TickMaintenance(GameWorld world, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-076") continue;
            var state = GetOrCreate(world, room);
            if (!state.MaintenanceQueued) continue;

            var engineers = world.Personnel.Count(p =>
                p.Type == PersonnelType.Engineer && !p.Evacuated
                && RoomProximityHelper.DistanceToRoom(world, p, room) < 250f);
            if (engineers <= 0) continue;

            // Work scales with the number of engineers within 250: two engineers on 1-minute ticks
            // finish the required 360 in 180 ticks. The reset drops any work beyond 360.
            state.MaintenanceWorkDone += deltaMinutes * engineers;
            if (state.MaintenanceWorkDone >= Scp076SarcophagusState.MaintenanceWorkRequired)
            {
                state.Integrity = Math.Min(100, state.Integrity + 25);
                state.MaintenanceQueued = false;
                state.MaintenanceWorkDone = 0;
                world.AddEvent("石棺维护", "SCP-076-1 石棺结构维护完成。", GameEventSeverity.Info, GameEventCategory.Unknown);
            }
        }
    }

    /// <summary>
    /// Security uses a 220 radius, tighter than the 250 that engineers need for maintenance.
    /// </summary>
    private static int CountSecurityNear(GameWorld world, PlacedStructure room) =>
        world.Personnel.Count(p => p.Type == PersonnelType.Security && !p.Evacuated
            && RoomProximityHelper.DistanceToRoom(world, p, room) < 220f);
}
