/*
 * Once per game day, on ticks landing exactly on a day boundary, checks each powered, non-breached
 * room holding SCP-513. A room with acoustic coverage and all containment measures active is left
 * alone. Otherwise nearby personnel lose mental state and may take acute trauma, and a room
 * without coverage may breach, which ends the day's pass for all remaining rooms.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-513 auditory perception — acoustic dampening corridors reduce idée-fixe stress (FUN-174).
/// </summary>
public static class Scp513CowbellSystem
{
    private const long MinutesPerDay = 1440;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != "scp-513" || !room.Powered
                || room.ContainmentStatus == Build.ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get("scp-513");
            if (scp == null)
                continue;

            var hasCoverage = AcousticDampeningSystem.HasAcousticCoverage(
                world, room, floor);
            var measuresOk = ContainmentMeasureHelper.AreAllMeasuresActive(world, room, scp.Id);
            if (hasCoverage && measuresOk)
                continue;

            var sonicPerception = AcousticDampeningSystem.GetSonicPerceptionMultiplier(
                world, room, scp.Id);
            // Affects personnel within 280 world units of the room, excluding evacuated staff.
            var personnel = world.Personnel.Where(p =>
                    !p.Evacuated && RoomProximityHelper.DistanceToRoom(world, p, room) < 280)
                .ToList();

            foreach (var p in personnel)
            {
                // Stress uses the rng passed in, so this draw follows
                // the simulation's seed.
                var stress = (rng.Next(2, 6) * sonicPerception);
                p.MentalState = Math.Max(0, p.MentalState - stress);
                if (p.MentalState < 35 && rng.NextDouble() < 0.08 * sonicPerception)
                    TraumaChainSystem.ApplyTrauma(world, p, "scp-513", TraumaSeverity.Acute);
            }

            // Breach odds use the tick's deltaMinutes even though the pass runs once a day; for
            // example, 0.2% for a 1-minute tick at multiplier 1. A room with coverage but failing
            // measures still stresses staff but cannot breach.
            if (!hasCoverage
                && rng.NextDouble() < 0.002 * sonicPerception * deltaMinutes)
            {
                ScpBreachRouter.TriggerBreach(world, room, scp.Id,
                    "SCP-513 牛铃声响泄露，听觉模因污染走廊。");
                Cassie.CassieAlertHelper.Broadcast(
                    world,
                    "ACO-513-01",
                    Cassie.CassiePriority.Warning,
                    "SCP-513 auditory memetic leak. Deploy acoustic dampening.",
                    "aco:513:01",
                    cooldownMinutes: 480);
                return;
            }

        }
    }
}
