/*
 * Each tick, rolls for SCP-650 to harass staff near any powered, non-breached room that holds it
 * without monitoring. The victim is the nearest non-evacuated, non-medical person, and they must
 * be within 400. A hit lowers their mental state, may add acute trauma, logs an event and
 * broadcasts an alert. It can then also trigger a breach.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp650StartlingStatueSystem
{
    /// <summary>
    /// Monitoring counts as active when all containment measures are active, or when at least one
    /// observer is assigned.
    /// </summary>
    public static bool IsMonitoringActive(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != "scp-650") return false;
        if (ContainmentMeasureHelper.AreAllMeasuresActive(world, room, "scp-650")) return true;
        return ObservationStaffSystem.CountObserversForContainment(world, room) >= 1;
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != "scp-650") continue;
            if (!room.Powered || room.ContainmentStatus == ContainmentStatus.Breach) continue;
            if (IsMonitoringActive(world, room)) continue;

            var victim = world.Personnel
                .Where(p => !p.Evacuated && p.State != PersonnelState.Medical)
                .OrderBy(p => RoomProximityHelper.DistanceToRoom(world, p, room))
                .FirstOrDefault();
            if (victim == null || RoomProximityHelper.DistanceToRoom(world, victim, room) > 400f) continue;

            // For example, a 10-minute tick gives a 3% chance of a hit on the chosen victim.
            var prob = 0.003 * deltaMinutes;
            if (rng.NextDouble() >= prob) continue;

            victim.MentalState = Math.Max(0, victim.MentalState - 5);
            if (rng.NextDouble() < 0.1)
                TraumaChainSystem.ApplyTrauma(world, victim, "scp-650", TraumaSeverity.Acute);
            world.AddEvent("650 尾随", $"{victim.Name} 报告 SCP-650 出现在其身后（监控缺岗）。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            CassieAlertHelper.Broadcast(world, "OBS-650-01", CassiePriority.Attention,
                "SCP-650 observation gap detected. Assign monitoring staff.", "obs:650:01", 240, 5f);

            // The breach roll happens only after a hit. With a 10-minute tick, the combined chance
            // is 0.03 × 0.02 = 0.0006 per room per tick.
            if (rng.NextDouble() < 0.002 * deltaMinutes)
                ScpBreachRouter.TriggerBreach(world, room, "scp-650", "SCP-650 因长期监控缺岗突破收容。");
        }
    }
}
