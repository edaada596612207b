/*
 * Models how well staff remember SCP-055's file as a Clearness level, capped at 3 and not lowered
 * below 0. The level drops by one for each elapsed day while 055 is contained and its room is
 * powered. Research on 055 restores 2. A staffed adjacent observation room restores 1, but only on
 * ticks where decay happened. At level 1 a review memo is broadcast. GetMemeticLeakMultiplier
 * turns low clearness into a higher leak factor for callers.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public static class Scp055MemorySystem
{
    private const string Scp055Id = "scp-055";
    private const long DecayIntervalMinutes = 1440;

    public static bool Is055Contained(GameWorld world)
        => world.GetAllRooms().Any(r => r.AssignedScpId == Scp055Id
            && r.ContainmentStatus == ContainmentStatus.Secure
            && !r.IsUnderConstruction);

    public static void OnResearchCompleted(GameWorld world, string techId)
    {
        if (!ResearchNodeIds.TryParseScpId(techId, out var scpId) || scpId != Scp055Id)
            return;

        // Adds 2, capped at 3: from 2 this gives 3, and from 0 it gives 2.
        world.Scp055Memory.Clearness = Math.Min(3, world.Scp055Memory.Clearness + 2);
        world.AddEvent("055 复核", "研究人员完成 SCP-055 相关研究，档案清晰度暂时恢复。",
            FendeZa.Core.Events.GameEventSeverity.Info, FendeZa.Core.Events.GameEventCategory.Unknown);
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0) return;
        if (!Is055Contained(world)) return;

        var room = world.GetAllRooms().FirstOrDefault(r =>
            r.AssignedScpId == Scp055Id && r.Powered);
        if (room is null) return;

        // A negative LastDecayMinute means decay has not started, so the first powered tick starts
        // counting days from the current minute.
        if (world.Scp055Memory.LastDecayMinute < 0)
            world.Scp055Memory.LastDecayMinute = world.GameMinute;

        // This is taken before the loop advances LastDecayMinute, so it reports how many days this
        // tick consumed.
        var elapsedDays = (int)((world.GameMinute - world.Scp055Memory.LastDecayMinute) / DecayIntervalMinutes);
        while (world.GameMinute - world.Scp055Memory.LastDecayMinute >= DecayIntervalMinutes)
        {
            // Advancing by exact days keeps the leftover minutes. For example, with last at 0 and
            // now at 3000, two days decay and last becomes 2880.
            world.Scp055Memory.LastDecayMinute += DecayIntervalMinutes;
            if (world.Scp055Memory.Clearness > 0)
                world.Scp055Memory.Clearness--;
        }

        // Restoration happens only on ticks where decay also ran, so with an observer present,
        // clearness 2 drops to 1 and returns to 2. The day check compares GameDay with the last
        // memo minute divided into 1440-minute days.
        if (HasObservationAdjacent(world, room) &&
            world.GameDay > world.Scp055Memory.LastReviewAlertMinute / DecayIntervalMinutes &&
            elapsedDays > 0 &&
            world.Scp055Memory.Clearness < 3)
        {
            world.Scp055Memory.Clearness = Math.Min(3, world.Scp055Memory.Clearness + 1);
        }

        // The memo repeats at most once per 720 minutes while clearness stays at 1.
        if (world.Scp055Memory.Clearness == 1 &&
            world.GameMinute - world.Scp055Memory.LastReviewAlertMinute > 720)
        {
            world.Scp055Memory.LastReviewAlertMinute = world.GameMinute;
            CassieAlertHelper.Broadcast(world, "MEM-055-01", CassiePriority.Warning,
                "SCP-055 memetic review memo due. Re-read containment briefing.", "mem:055:01", 720);
        }
    }

    public static float GetMemeticLeakMultiplier(GameWorld world)
    {
        if (!Is055Contained(world)) return 1f;

        // For example, clearness 0 with a firewall multiplier of 0.8 gives 1.3 × 0.8 = 1.04.
        var clarityMul = world.Scp055Memory.Clearness switch
        {
            0 => 1.3f,
            1 => 1.15f,
            _ => 1f
        };

        return clarityMul * MemeticFirewallSystem.GetLeakReductionMultiplier(world);
    }

    /// <summary>
    /// Any value outside 1 to 3, including 0, gets the last label.
    /// </summary>
    public static string GetClearnessLabel(int clearness) => clearness switch
    {
        3 => "清晰",
        2 => "尚可",
        1 => "模糊",
        _ => "遗忘"
    };

    private static bool HasObservationAdjacent(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        foreach (var (obsRoom, obsFloor) in world.GetAllRoomsWithFloor())
        {
            if (obsFloor != floor || obsRoom.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId)
                continue;
            if (!obsRoom.Powered) continue;
            if (!ContainmentAdjacencyHelper.AreStructuresAdjacent(map, obsRoom, room))
                continue;
            // Returns at the first powered adjacent observation room on the floor, based only on
            // whether a non-evacuated staff member is assigned to it; later rooms are not checked.
            return world.Personnel.Any(p => !p.Evacuated && p.ObservationDutyRoomId == obsRoom.InstanceId);
        }

        return false;
    }
}
