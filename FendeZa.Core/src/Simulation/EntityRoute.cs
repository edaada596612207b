/*
 * Holds a movement plan for a map entity: waypoints, floor changes and gate passages, plus the
 * final point and floor, together with progress counters that movement code advances. The two
 * factories build a route that names only its end point. LooksLikeFailedRoute spots an empty route
 * that leaves the entity where it started although the destination lies elsewhere. IsComplete
 * needs every counter past its list and the entity standing at the final point on the final floor.
 */
using FendeZa.Core.Build;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public sealed class EntityRoute
{
    public List<Vector2F> Waypoints { get; init; } = new List<Vector2F>();
    public SiteFloor FinalFloor { get; init; } = SiteFloor.Middle;
    public List<(int Index, SiteFloor ToFloor, float TravelSeconds)> FloorTransitions { get; init; } =
        new List<(int, SiteFloor, float)>();

    public List<(int Index, Guid GateId, SiteFloor FromFloor)> GatePassages { get; set; } = new();
    public float FinalX { get; init; }
    public float FinalY { get; init; }

    /// <summary>
    /// Progress counters: IsComplete treats each one as finished once it reaches the count of its
    /// matching list.
    /// </summary>
    public int Index { get; set; }
    public Dictionary<int, List<Guid>>? FloorTransitionGates { get; set; }
    public int TransitionIndex { get; set; }
    public float TransitionTimer { get; set; }
    public int GatePassageIndex { get; set; }
    public bool IsFailedRoute { get; set; }
    /// <summary>
    /// The floor the route was asked to reach, kept even when the route failed and ends on the
    /// starting floor, so a rebuild heads for the same floor.
    /// </summary>
    public SiteFloor? TargetFloor { get; set; }

    /// <summary>
    /// Waypoint, transition and gate lists stay empty, so IsComplete here depends only on the floor
    /// and on arriving at (x, y).
    /// </summary>
    public static EntityRoute Direct(float x, float y, SiteFloor floor = SiteFloor.Middle) =>
        new() { FinalX = x, FinalY = y, FinalFloor = floor };

    public static EntityRoute StayAt(float x, float y, SiteFloor floor = SiteFloor.Middle) =>
        new() { FinalX = x, FinalY = y, FinalFloor = floor };

    public static bool LooksLikeFailedRoute(
        EntityRoute route,
        SiteFloor fromFloor,
        float fromX,
        float fromY,
        SiteFloor destFloor,
        float destX,
        float destY)
    {
        // True only when the route has no waypoints or floor changes and ends at the starting
        // point on the starting floor, yet the destination is another floor or another point.
        // Example: from (5,5) to (20,5) on Middle, a route ending at (5,5) counts as failed; if
        // the destination were (5,5), it would not.
        return route.Waypoints.Count == 0
               && route.FloorTransitions.Count == 0
               && fromFloor == route.FinalFloor
               && MapEntityHelper.HasArrived(fromX, fromY, route.FinalX, route.FinalY)
               && (fromFloor != destFloor || !MapEntityHelper.HasArrived(destX, destY, route.FinalX, route.FinalY));
    }

    public bool IsComplete(float x, float y, SiteFloor floor) =>
        floor == FinalFloor &&
        Index >= Waypoints.Count &&
        TransitionIndex >= FloorTransitions.Count &&
        GatePassageIndex >= GatePassages.Count &&
        MapEntityHelper.HasArrived(x, y, FinalX, FinalY);
}
