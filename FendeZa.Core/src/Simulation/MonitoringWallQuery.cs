/*
 * Builds the camera feeds for the monitoring wall, at most one per SCP that needs observation
 * rotation and has a powered, finished, non-breached containment room. GetFeeds does all the work
 * from GameWorld state and keeps no state of its own. IsWallAvailable and CountVacantAlerts
 * rebuild that list on every call. For each feed it resolves the floor, a linked observation room,
 * the rotation label, the observer count and how long the rotation has been vacant.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// IsPrimary is true only for scp-173. ObservationRoomId is null when no linked or adjacent
/// observation room is found. The two vacancy flags turn on at 15 and 30 vacant minutes.
/// </summary>
public sealed record CctvFeedDescriptor(
    string ScpId,
    string DisplayName,
    Guid ContainmentRoomId,
    Guid? ObservationRoomId,
    SiteFloor Floor,
    bool IsPrimary,
    int ObserverCount,
    string RotationLabel,
    bool IsVacantAlert,
    bool IsVacancyBreachRisk,
    bool IndirectCompliant);

public static class MonitoringWallQuery
{
    /// <summary>
    /// SCPs are ranked by their position here. Array.IndexOf gives -1 for any id not listed, so
    /// unlisted SCPs sort ahead of these three.
    /// </summary>
    private static readonly string[] PreferredOrder = ["scp-173", "scp-096", "scp-650"];

    public static bool IsWallAvailable(GameWorld world)
        => GetFeeds(world).Count > 0;

    public static IReadOnlyList<CctvFeedDescriptor> GetFeeds(GameWorld world)
    {
        var feeds = new List<CctvFeedDescriptor>();

        foreach (var scp in world.ScpRegistry.All.Values.OrderBy(s =>
                     Array.IndexOf(PreferredOrder, s.Id)))
        {
            if (!ObservationRotationSystem.RequiresRotation(scp))
                continue;

            // With no match, FirstOrDefault returns a default tuple, so Room is null. The
            // null check below depends on this.
            var containment = world.GetAllRoomsWithFloor()
                .FirstOrDefault(p => p.Room.AssignedScpId == scp.Id
                                     && p.Room.ContainmentStatus != ContainmentStatus.Breach)
                .Room;

            if (containment == null || !containment.Powered || containment.IsUnderConstruction)
                continue;

            var floor = world.GetStructureFloor(containment.InstanceId);
            var observation = FindLinkedObservationRoom(world, containment, floor);
            var rotation = ObservationRotationSystem.GetRotationStatusLabel(world, scp.Id);
            var observers = ObservationStaffSystem.CountObserversForContainment(world, containment);

            var entry = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.ScpId == scp.Id);
            // A VacancySinceMinute of 0 or less counts as no vacancy. Example: vacant since minute
            // 100 at game minute 120 gives 20, which raises IsVacantAlert but not
            // IsVacancyBreachRisk.
            var vacancyMinutes = entry is { VacancySinceMinute: > 0 }
                ? world.GameMinute - entry.VacancySinceMinute
                : 0L;

            feeds.Add(new CctvFeedDescriptor(
                scp.Id,
                CognitiveHazardUiSystem.FilterDisplayName(world, scp.Id, scp.Name),
                containment.InstanceId,
                observation?.InstanceId,
                floor,
                scp.Id == "scp-173",
                observers,
                rotation,
                vacancyMinutes >= 15L,
                vacancyMinutes >= 30L,
                ObservationRotationSystem.IsIndirectMonitoringCompliant(world, containment, scp)));
        }

        // scp-173 comes first, then the rest by PreferredOrder index. OrderBy is stable, so ties
        // keep registry order.
        return feeds
            .OrderByDescending(f => f.IsPrimary)
            .ThenBy(f => Array.IndexOf(PreferredOrder, f.ScpId))
            .ToList();
    }

    public static int CountVacantAlerts(GameWorld world)
        => GetFeeds(world).Count(f => f.IsVacantAlert);

    /// <summary>
    /// Only powered observation rooms on the same floor are searched. The first pass looks for one
    /// that ObservationStaffSystem links to this containment room. Failing that, the second pass
    /// takes any one adjacent on the floor map, and the method returns null if neither pass finds a
    /// room.
    /// </summary>
    private static PlacedStructure? FindLinkedObservationRoom(
        GameWorld world, PlacedStructure containment, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);

        foreach (var (room, roomFloor) in world.GetAllRoomsWithFloor())
        {
            if (roomFloor != floor || room.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId
                                   || !room.Powered)
                continue;

            if (ObservationStaffSystem.FindLinkedContainment(world, room, floor)?.InstanceId
                == containment.InstanceId)
                return room;
        }

        foreach (var (room, roomFloor) in world.GetAllRoomsWithFloor())
        {
            if (roomFloor != floor || room.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId
                                   || !room.Powered)
                continue;

            if (ContainmentAdjacencyHelper.AreStructuresAdjacent(map, room, containment))
                return room;
        }

        return null;
    }
}
