/*
 * Simulates how staff near the SCP-053 chamber build up adult exposure, and once a day turns that
 * exposure into random equipment failures, staff hostility and an audit penalty. Update is the
 * entry point. It first repowers rooms whose failure timers have run out, then adds exposure on
 * each tick. On day-boundary ticks it rolls the risks and clears exposure. The shared counters
 * live on world.Scp053, and TickExposure, the daily roll, the status label and the breach
 * multiplier all read them. An equipment failure records a repair deadline per room in
 * DisabledRooms, which RestorePoweredRooms later consumes.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp053ProximitySystem
{
    private const string Scp053Id = "scp-053";
    private const float ProximityRadius = 300f;
    private const int ExposureThresholdMinutes = 10;
    private const int EquipmentFailureDurationMinutes = 180;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // This runs before the containment checks, so rooms cut off earlier still come back on
        // time even when the chamber is missing or not secure.
        RestorePoweredRooms(world);

        var room053 = Get053Room(world);
        if (room053 is null) return;

        if (room053.ContainmentStatus != ContainmentStatus.Secure)
            return;

        // Taken before TickExposure, which clears the count when the day rolls over on this tick.
        var visitorMinutesBeforeTick = world.Scp053.VisitorMinutesToday;
        TickExposure(world, room053, deltaMinutes);

        // Daily effects fire only on ticks where GameMinute lands exactly on a multiple of 1440.
        if (world.GameMinute % 1440 != 0)
            return;

        // Below 10 exposure minutes nothing is rolled and the count is kept, so exposure carries
        // into the next day.
        if (world.Scp053.AdultExposureMinutes < ExposureThresholdMinutes)
            return;

        var protocolMul = ContainmentMeasureHelper.GetProtocolRiskMultiplier(world, room053, Scp053Id);

        // A stronger protocol lowers both chances: a multiplier of 1 gives 35%, and a multiplier
        // of 2 gives 17.5%.
        if (rng.NextDouble() < 0.35 / protocolMul)
            TryEquipmentFailure(world, room053, rng);

        if (rng.NextDouble() < 0.25 / protocolMul)
            TryAdultHostility(world, room053, rng);

        // The 3-point rating penalty needs both a visitor tally over 10 minutes and at least one
        // inactive containment measure.
        if (visitorMinutesBeforeTick > ExposureThresholdMinutes &&
            !ContainmentMeasureHelper.AreAllMeasuresActive(world, room053, Scp053Id))
        {
            AuditSystem.AdjustRating(world, -3, "SCP-053 单人访视超时");
        }

        // Exposure is cleared only after a day's roll, so the next day's risk depends only on new
        // exposure.
        world.Scp053.AdultExposureMinutes = 0;
    }

    /// <summary>
    /// The checks run in priority order: uncontained, active exposure, failure cooldown, then the
    /// compliant label.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        var room = Get053Room(world);
        if (room is null)
            return "未收容";

        if (world.Scp053.AdultExposureMinutes > 0)
            return $"成人暴露 {world.Scp053.AdultExposureMinutes} 分 · 敌意/故障风险";

        if (world.Scp053.EquipmentFailureCooldownUntilMinute > world.GameMinute)
            return "器械故障冷却中";

        return "单人访视规程合规";
    }

    public static float GetBreachRiskMultiplier(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp053Id)
            return 1f;

        // Adult exposure is checked first, so the larger 1.4 wins when both conditions hold.
        if (world.Scp053.AdultExposureMinutes >= ExposureThresholdMinutes)
            return 1.4f;

        if (world.Scp053.VisitorMinutesToday > ExposureThresholdMinutes)
            return 1.2f;

        return 1f;
    }

    private static void TickExposure(GameWorld world, PlacedStructure room, int deltaMinutes)
    {
        // Day rollover resets only the visitor tally; adult exposure keeps running until the daily
        // roll clears it.
        if (world.GameDay != world.Scp053.LastVisitorDay)
        {
            world.Scp053.VisitorMinutesToday = 0;
            world.Scp053.LastVisitorDay = world.GameDay;
        }

        var adults = CountAdultsNear(world, room);
        if (adults == 0)
        {
            // With nobody near, exposure decays one point per minute and stops at 0. For example,
            // 8 points and a 5-minute tick leave 3.
            world.Scp053.AdultExposureMinutes = Math.Max(0, world.Scp053.AdultExposureMinutes - deltaMinutes);
            return;
        }

        // Exposure scales with headcount, so 3 adults for 5 minutes add 15, while visitor minutes
        // count elapsed time only once.
        world.Scp053.AdultExposureMinutes += deltaMinutes * adults;
        world.Scp053.VisitorMinutesToday += deltaMinutes;
    }

    private static void TryEquipmentFailure(GameWorld world, PlacedStructure room, Random rng)
    {
        if (world.Scp053.EquipmentFailureCooldownUntilMinute > world.GameMinute)
            return;

        // Candidates are other powered rooms on the same floor within 2 grid steps; rooms that are
        // already unpowered are skipped.
        var floor = world.GetStructureFloor(room.InstanceId);
        var neighbors = world.GetAllRooms()
            .Where(r => r.InstanceId != room.InstanceId
                && world.GetStructureFloor(r.InstanceId) == floor
                && RoomProximityHelper.ManhattanGridDistance(r, room) <= 2
                && r.Powered)
            .ToList();

        // With no candidate, no cooldown starts, so the next daily roll can try again.
        if (neighbors.Count == 0) return;

        var target = neighbors[rng.Next(neighbors.Count)];
        target.Powered = false;

        // Repair time is 180 to 359 minutes, since rng.Next excludes its upper bound.
        var repairMinutes = EquipmentFailureDurationMinutes + rng.Next(0, EquipmentFailureDurationMinutes);
        world.Scp053.DisabledRooms[target.InstanceId] = world.GameMinute + repairMinutes;
        // The cooldown is 720 minutes, half a day.
        world.Scp053.EquipmentFailureCooldownUntilMinute = world.GameMinute + 1440 / 2;

        world.AddEvent(
            "053 器械故障",
            "SCP-053 敌意场导致 " + target.DefinitionId + " 电力/器械异常断电。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);

        CassieAlertHelper.Broadcast(world, "EQP-053-01", CassiePriority.Warning,
            "SCP-053 proximity equipment failure. Restore adjacent relay power.",
            "eqp:053:01", 360);
    }

    private static void TryAdultHostility(GameWorld world, PlacedStructure room, Random rng)
    {
        // At most one hostility incident happens per 360 minutes.
        if (world.GameMinute - world.Scp053.LastHostilityMinute < 6 * 60)
            return;

        var nearbyAdults = world.Personnel
            .Where(p => IsAdultStaff(p) && RoomProximityHelper.DistanceToRoom(world, p, room) < ProximityRadius)
            .ToList();

        if (nearbyAdults.Count == 0) return;

        var victim = nearbyAdults[rng.Next(nearbyAdults.Count)];
        // The victim loses 15 mental points, floored at 0, and is sent to medical with a minor
        // injury.
        victim.MentalState = Math.Max(0, victim.MentalState - 15f);
        victim.Injury = InjuryLevel.Minor;
        victim.State = PersonnelState.Medical;
        world.Scp053.LastHostilityMinute = world.GameMinute;

        world.AddEvent(
            "053 成人敌意",
            $"{victim.Name} 在 SCP-053 单元附近出现偏执敌意反应。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void RestorePoweredRooms(GameWorld world)
    {
        // Iterates over a copy so entries can be removed from the dictionary inside the loop.
        foreach (var kv in world.Scp053.DisabledRooms.ToList())
        {
            if (world.GameMinute < kv.Value) continue;

            var room = world.GetAllRooms().FirstOrDefault(r => r.InstanceId == kv.Key);
            // Rooms that no longer exist or are under construction are not repowered, but their
            // entry is still dropped.
            if (room is not null && !room.IsUnderConstruction)
                room.Powered = true;

            world.Scp053.DisabledRooms.Remove(kv.Key);
        }
    }

    private static int CountAdultsNear(GameWorld world, PlacedStructure room)
    {
        // Counts only non-evacuated adult staff within 300 units.
        return world.Personnel.Count(p =>
            IsAdultStaff(p)
            && !p.Evacuated
            && RoomProximityHelper.DistanceToRoom(world, p, room) < ProximityRadius);
    }


    /// <summary>
    /// Five personnel types count as adults; every other type is ignored by exposure and hostility.
    /// </summary>
    private static bool IsAdultStaff(StaffMember person) => person.Type switch
    {
        PersonnelType.Scientist or PersonnelType.Security or PersonnelType.Engineer
            or PersonnelType.Medic or PersonnelType.Mtf => true,
        _ => false
    };

    /// <summary>
    /// Only a secure, finished room matches, so a breached or unbuilt chamber stops all 053
    /// simulation.
    /// </summary>
    private static PlacedStructure? Get053Room(GameWorld world)
        => world.GetAllRooms().FirstOrDefault(r =>
            r.AssignedScpId == Scp053Id
            && r.ContainmentStatus == ContainmentStatus.Secure
            && !r.IsUnderConstruction);
}
