/*
 * Tracks a hydrology stress score for the SCP-054 chamber and breaches it when water supply or
 * room power fail for too long. Update records when the room lost power on every tick. It runs
 * ProcessDaily only on day-boundary ticks. There, stress rises or falls with water plant health,
 * power and maintenance, a warning is broadcast once, and the escape conditions are checked. All
 * counters live on world.Scp054.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp054PlumbingSystem
{
    private const string Scp054Id = "scp-054";
    private const int HydrologyStressThreshold = 80;
    private const int UnpoweredEscapeHours = 12;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        var room = Get054Room(world);
        if (room is null) return;

        // A chamber already in breach is frozen, with no power tracking, no stress changes and no
        // repeated escape.
        if (room.ContainmentStatus == ContainmentStatus.Breach) return;

        // This runs every tick, before the daily gate, so the start of an outage is recorded to
        // the tick.
        TrackPowerLoss(world, room);

        if (world.GameMinute % 1440 != 0)
            return;

        ProcessDaily(world, room, rng);
    }

    public static string GetStatusLabel(GameWorld world)
    {
        var room = Get054Room(world);
        if (room is null)
            return "未收容";

        // Uses the same health test as ProcessDaily: the plant is operational and there are at
        // least 10 units of clean water.
        var operational = WaterCirculationSystem.IsWaterPlantOperational(world) && world.CleanWater >= 10;
        return operational
            ? $"水文应力 {world.Scp054.HydrologyStress}% · 喷泉正常"
            : $"水文应力 {world.Scp054.HydrologyStress}% · 净水异常";
    }

    public static float GetBreachRiskMultiplier(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp054Id) return 1f;

        if (world.Scp054.HydrologyStress >= HydrologyStressThreshold)
            return 2f;

        if (world.Scp054.PlantDownDays > 0)
            return 1.5f;

        return 1f;
    }

    public static void OnScpAssigned(GameWorld world, PlacedStructure room, string scpId)
    {
        if (scpId != Scp054Id) return;
        world.Scp054.LastFountainCheckDay = world.GameDay;
    }

    private static void ProcessDaily(GameWorld world, PlacedStructure room, Random rng)
    {
        var healthy = WaterCirculationSystem.IsWaterPlantOperational(world) && world.CleanWater >= 10;
        var maintained = HasPreferredMaintainer(world, room);

        if (!healthy)
        {
            world.Scp054.PlantDownDays++;
            // Unhealthy water adds 12 stress per day, capped at 100.
            world.Scp054.HydrologyStress = Math.Min(100, world.Scp054.HydrologyStress + UnpoweredEscapeHours);
        }
        else
        {
            world.Scp054.PlantDownDays = 0;
            world.Scp054.HydrologyStress = Math.Max(0, world.Scp054.HydrologyStress - 4);
        }

        // Power and maintenance stack on top of water. Unhealthy water plus an unpowered room adds
        // 18 a day, so stress climbs from 0 to 100 in 6 days. Healthy water, power and a
        // maintainer together take off 6 a day.
        if (!room.Powered)
        {
            world.Scp054.HydrologyStress = Math.Min(100, world.Scp054.HydrologyStress + 6);
        }
        else if (maintained)
        {
            world.Scp054.HydrologyStress = Math.Max(0, world.Scp054.HydrologyStress - 2);
        }

        // EscapeWarningSent limits the warning to one broadcast until stress drops below 40. In
        // the band from 40 to 50, the warning neither repeats nor resets.
        if (world.Scp054.HydrologyStress >= 50 && !world.Scp054.EscapeWarningSent)
        {
            CassieAlertHelper.Broadcast(world, "H2O-054-01", CassiePriority.Warning,
                "SCP-054 hydrology stress elevated. Verify fountain and clean water supply.", "h2o:054:01", 1440 / 2);
            world.Scp054.EscapeWarningSent = true;
        }

        if (ShouldTriggerEscape(world, room))
        {
            CassieAlertHelper.Broadcast(world, "H2O-054-02", CassiePriority.Critical,
                "SCP-054 water containment failure. Escape event imminent.", "h2o:054:02", 360);
            ScpBreachRouter.TriggerBreach(world, room, Scp054Id,
                "SCP-054 水文断裂，水压失控导致实体逃逸。");
            // Returning here skips the warning reset and the fountain-check day update.
            return;
        }

        if (world.Scp054.HydrologyStress < 40)
            world.Scp054.EscapeWarningSent = false;

        world.Scp054.LastFountainCheckDay = world.GameDay;
    }

    private static bool ShouldTriggerEscape(GameWorld world, PlacedStructure room)
    {
        // PlantDownDays is incremented before this check, so this branch needs at least two
        // consecutive unhealthy daily checks plus a plant-down crisis level.
        if (world.Scp054.PlantDownDays > 1 &&
            WaterCirculationSystem.GetWaterCrisisLevel(world) == WaterCrisisLevel.PlantDown)
            return true;

        // Hours are counted with integer division, so 719 unpowered minutes count as 11 and escape
        // needs a full 720. Because this runs only in the daily pass, the outage is judged at day
        // boundaries.
        if (!room.Powered && world.Scp054.UnpoweredSinceMinute >= 0 &&
            (world.GameMinute - world.Scp054.UnpoweredSinceMinute) / 60 >= UnpoweredEscapeHours)
            return true;

        return world.Scp054.HydrologyStress >= 100;
    }

    private static void TrackPowerLoss(GameWorld world, PlacedStructure room)
    {
        if (room.Powered)
        {
            // -1 marks the room as powered; any non-negative value is the minute the current
            // outage began.
            world.Scp054.UnpoweredSinceMinute = -1;
            return;
        }

        // Keeps the earliest minute, so a continuing outage is not restarted each tick.
        if (world.Scp054.UnpoweredSinceMinute < 0)
            world.Scp054.UnpoweredSinceMinute = world.GameMinute;
    }

    private static bool HasPreferredMaintainer(GameWorld world, PlacedStructure room)
    {
        // Only non-evacuated scientists within 220 units count, and only those whose name hash is
        // even. String hash codes in .NET are randomized per process, so which names pass can
        // differ between runs.
        return world.Personnel.Any(p =>
            !p.Evacuated
            && p.Type == PersonnelType.Scientist
            && RoomProximityHelper.DistanceToRoom(world, p, room) < 220f
            && (p.Name.GetHashCode(StringComparison.Ordinal) & 1) == 0);
    }

    /// <summary>
    /// Any containment status matches here, which lets Update see a breach and stop.
    /// </summary>
    private static PlacedStructure? Get054Room(GameWorld world)
        => world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp054Id && !r.IsUnderConstruction);
}
