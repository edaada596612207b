/*
 * Holds the saved data for observer rotation, one ObservationRotationEntry per SCP gathered in
 * ObservationProcedureState. It also holds a helper that estimates research output from contained
 * SCPs and active tech projects. EstimateMonthlyResearchOutput walks EnumerateScpResearchOutput,
 * prices each SCP with ComputeScpPoints over a 43200-minute month, and adds the tech estimate.
 * CountActiveObservationRooms counts powered observation rooms that have a linked SCP and a
 * scientist on duty.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public sealed class ObservationRotationEntry
{
    public required string ScpId { get; init; }
    public Guid RoomId { get; set; }
    public Guid? CurrentObserverId { get; set; }
    public long ShiftEndsAtMinute { get; set; }
    public Guid? ManualOverrideObserverId { get; set; }
    /// <summary>
    /// 0 means no vacancy is running; a positive value is the minute the post became empty.
    /// </summary>
    public long VacancySinceMinute { get; set; }
    /// <summary>
    /// Holds GameMinute divided by the alert interval, not a minute. Starting at -1 lets bucket 0
    /// still raise an alert.
    /// </summary>
    public long LastAlertMinute { get; set; } = -1;
}

public sealed class ObservationProcedureState
{
    public List<ObservationRotationEntry> Rotations { get; } = new();

    public void Reset() => Rotations.Clear();
}

internal static class ObservationResearchHelper
{
    /// <summary>
    /// 720 × 60 = 43200 minutes.
    /// </summary>
    public const int MinutesPerGameMonth = 720 * 60;
    private const int ObservationRate = 8;
    private const int ContainmentRate = 3;

    public static int EstimateMonthlyResearchOutput(GameWorld world)
    {
        var efficiency = StaffQuotaSystem.GetResearchEfficiency(world);
        var total = 0;
        foreach (var (scpId, rate, _) in EnumerateScpResearchOutput(world))
            total += ComputeScpPoints(world, scpId, rate, MinutesPerGameMonth, efficiency);

        total += EstimateTechResearchMonthlyOutput(world);
        return total;
    }

    public static int EstimateTechResearchMonthlyOutput(GameWorld world)
    {
        var ethicsMul = ResearchVisibility.GetEthicsAdjustedMultiplier(world);
        if (ethicsMul <= 0f || world.ActiveResearchProgress.Count == 0)
            return 0;

        var efficiency = StaffQuotaSystem.GetResearchEfficiency(world);
        // 90 × 60 × 24 = 129600 points per project before multipliers. Example: two projects with
        // ethics multiplier 1 and efficiency 0.5 give 129600.
        var perProjectPerDay = 90f * 60f * 24f;
        return (int)(perProjectPerDay * ethicsMul * efficiency * world.ActiveResearchProgress.Count);
    }

    /// <summary>
    /// Yields at most once per SCP id, taken from the first powered containment room holding it.
    /// The id is marked as handled before the registry lookup, so an unknown id in an earlier room
    /// also suppresses later rooms with that id.
    /// </summary>
    public static IEnumerable<(string ScpId, int Rate, bool ObserveMode)> EnumerateScpResearchOutput(GameWorld world)
    {
        var handledScps = new HashSet<string>();
        foreach (var room in world.GetAllRooms())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is null || !def.Tags.HasFlag(RoomTags.Containment) || !room.Powered)
                continue;
            if (string.IsNullOrEmpty(room.AssignedScpId) || !handledScps.Add(room.AssignedScpId))
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is null)
                continue;

            // An SCP that needs observation earns the higher rate only with at least one observer
            // and yields nothing otherwise. Other SCPs earn the containment rate or 0, depending
            // on their report level.
            if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation))
            {
                if (ObservationStaffSystem.CountObserversForContainment(world, room) < 1)
                    continue;
                yield return (room.AssignedScpId, ObservationRate, true);
                continue;
            }

            var reportLevel = world.ScpResearchReportLevel.GetValueOrDefault(room.AssignedScpId);
            var rate = AppliedResearchSystem.CountsContainmentTowardMilestone(world, room.AssignedScpId, reportLevel)
                ? ContainmentRate
                : 0;
            yield return (room.AssignedScpId, rate, false);
        }
    }

    public static int CountActiveObservationRooms(GameWorld world)
    {
        var count = 0;
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId || !room.Powered)
                continue;
            var scpId = ObservationStaffSystem.GetLinkedScpId(world, room, floor);
            if (string.IsNullOrEmpty(scpId))
                continue;
            if (ObservationStaffSystem.CountScientistsOnDuty(world, room.InstanceId) < 1)
                continue;
            count++;
        }

        return count;
    }

    public static int ComputeScpPoints(GameWorld world, string scpId, int ratePerMinute, int deltaMinutes, float efficiency)
    {
        var scp = world.ScpRegistry.Get(scpId);
        if (scp is null)
            return 0;

        // Example: one month at rate 8, efficiency 1 and threat 3, with both multipliers at 1,
        // gives 43200 × 8 × 1.3 = 449280.
        var threatBonus = 1f + scp.ThreatLevel * 0.1f;
        var specialtyMultiplier = GetScpObservationSpecialtyMultiplier(world, scpId);
        var bioMultiplier = AppliedResearchSystem.GetBioResearchMultiplier(world, scpId);
        return (int)(deltaMinutes * ratePerMinute * efficiency * threatBonus * specialtyMultiplier * bioMultiplier);
    }

    private static float GetScpObservationSpecialtyMultiplier(GameWorld world, string scpId)
    {
        // Averages over every scientist on the site who is not blocked by trauma, not only those
        // observing this SCP. Returns 1 when there are none.
        var scientists = world.Personnel
            .Where(p => p.Type == PersonnelType.Scientist && !TraumaChainSystem.BlocksDuty(p))
            .ToList();
        if (scientists.Count == 0)
            return 1f;

        var scp = world.ScpRegistry.Get(scpId);
        return scientists.Sum(s => StaffSpecializationSystem.GetScpSpecialtyMultiplier(s, scp)) / scientists.Count;
    }
}
