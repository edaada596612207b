/*
 * Runs the nightly SCP-745 incident check. On night ticks that fall on a three-hour boundary,
 * Update looks for a non-breached SCP-745 room that IsNearGate accepts and whose containment
 * measures are not all active. It then rolls an attack against personnel on the Surface and Middle
 * floors. An attack injures one random person, raises surface attention, logs an event, sends a
 * CASSIE warning and can escalate into a breach. The loop breaks after the first attack, so at
 * most one room produces an incident per check.
 */
using System;
using System.Linq;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-745「头灯」 — 夜间地表袭扰与实体突破。</summary>
public static class Scp745HeadlightsSystem
{
    private const long MinutesPerDay = 24L * 60;
    private const string Scp745Id = "scp-745";

    /// <summary>
    /// Night runs from 20:00 up to 06:00 of the day's clock; for example, GameMinute 1500 gives
    /// minute-of-day 60, which is night.
    /// </summary>
    public static bool IsNight(GameWorld world)
    {
        long minuteOfDay = world.GameMinute % MinutesPerDay;
        return minuteOfDay >= 20L * 60 || minuteOfDay < 6L * 60;
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!IsNight(world))
        {
            return;
        }

        // With the night test, checks happen only when GameMinute lands exactly on minute-of-day
        // 1260, 0 or 180 (21:00, 00:00, 03:00), so a tick that steps over those minutes makes no
        // check.
        if (world.GameMinute % 180L != 0)
        {
            return;
        }

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != Scp745Id ||
                room.ContainmentStatus == Build.ContainmentStatus.Breach)
            {
                continue;
            }

            var def = world.ScpRegistry.Get(Scp745Id);
            if (def is null || !IsNearGate(world, room, floor))
            {
                continue;
            }

            // When every containment measure for SCP-745 is active in this room, the room is
            // skipped for this check.
            if (ContainmentMeasureHelper.AreAllMeasuresActive(world, room, def.Id))
            {
                continue;
            }

            // Two or more non-evacuated Security staff on Surface or Middle stop the attack
            // outright; otherwise it goes ahead only when the roll is at most 0.15. The count is
            // tested first, so no random draw is taken when guards suffice.
            if (world.Personnel.Count(p => p.Type == PersonnelType.Security
                                           && !p.Evacuated
                                           && (p.Floor == FendeZa.Core.Build.SiteFloor.Surface
                                               || p.Floor == FendeZa.Core.Build.SiteFloor.Middle)) >= 2
                || rng.NextDouble() > 0.15)
            {
                continue;
            }

            // Picks one non-evacuated person on Surface or Middle by sorting on random keys; if
            // nobody qualifies, the attention, event and broadcast below still happen.
            var victim = world.Personnel.Where(p => !p.Evacuated
                                                    && (p.Floor == FendeZa.Core.Build.SiteFloor.Surface
                                                        || p.Floor == FendeZa.Core.Build.SiteFloor.Middle))
                .OrderBy(_ => rng.Next())
                .FirstOrDefault();
            if (victim is not null)
            {
                // Damage is 15 to 39 because the upper bound of Next is exclusive, and Health is
                // clamped at zero.
                victim.Health = Math.Max(0, victim.Health - rng.Next(15, 40));
                // The injury is overwritten rather than escalated, so an existing Serious injury
                // drops back to Minor whenever Health stays at 40 or above.
                victim.Injury = victim.Health < 40 ? InjuryLevel.Serious : InjuryLevel.Minor;
                victim.MentalState = Math.Max(0, victim.MentalState - 12);
            }

            SurfaceDisguiseSystem.AddAttention(world, 4f, "SCP-745 夜间巡逻事件");
            world.AddEvent("头灯袭击", "GATE 外围检测到 SCP-745 头灯实体袭击巡逻人员。",
                Events.GameEventSeverity.Warning);
            FendeZa.Core.Cassie.CassieAlertHelper.Broadcast(
                world, "SUR-745-01", Cassie.CassiePriority.Warning,
                "SCP-745 headlight entity active near surface gate. Increase perimeter security.",
                "sur:745:01", cooldownMinutes: 240);

            // After an attack there is a further 8% chance of a breach, with its own Critical
            // CASSIE alert on a longer cooldown.
            if (rng.NextDouble() < 0.08)
            {
                ScpBreachRouter.TriggerBreach(world, room, def.Id, "SCP-745 突破收容，在入口区游荡。");
                FendeZa.Core.Cassie.CassieAlertHelper.Broadcast(
                    world, "SUR-745-02", Cassie.CassiePriority.Critical,
                    "SCP-745 containment breach at surface perimeter.",
                    "sur:745:02", cooldownMinutes: 360);
            }

            break;
        }
    }

    /// <summary>
    /// Same Surface-or-Middle test that Update writes inline for guards and victims.
    /// </summary>
    public static bool RestrictToSurfaceLayers(FendeZa.Core.Build.SiteFloor floor)
        => floor == FendeZa.Core.Build.SiteFloor.Surface
           || floor == FendeZa.Core.Build.SiteFloor.Middle;

    /// <summary>
    /// Gates are rooms whose definition id is room.gate.a or room.gate.b; every room in the world
    /// is scanned for them.
    /// </summary>
    private static bool IsNearGate(GameWorld world, Build.PlacedStructure room, Build.SiteFloor floor)
    {
        foreach (var (gate, gateFloor) in world.GetAllRoomsWithFloor())
        {
            bool isGate;
            if (gate.DefinitionId == "room.gate.a" || gate.DefinitionId == "room.gate.b")
            {
                isGate = true;
            }
            else
            {
                isGate = false;
            }

            if (!isGate)
            {
                continue;
            }

            // A gate is considered when it shares the room's floor or when either the gate or the
            // room is on the Surface.
            if (gateFloor != floor && gateFloor != Build.SiteFloor.Surface && floor != Build.SiteFloor.Surface)
            {
                continue;
            }

            // Example: a Middle room 12 grid units from a Surface gate counts as near; at 25 units
            // it does not.
            if (RoomProximityHelper.ManhattanGridDistance(gate, room) < 20)
            {
                return true;
            }
        }

        // With no gate in range, any Surface room still counts as near a gate, and any other floor
        // does not.
        return floor == FendeZa.Core.Build.SiteFloor.Surface;
    }
}
