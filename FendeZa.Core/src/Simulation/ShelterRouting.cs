/*
 * Chooses the nearest powered room carrying a given tag and a random point inside it. There are
 * two public entry points: one for shelters on any reachable floor, and one for evacuation rooms
 * on the surface only. A cheap Manhattan estimate first ranks every eligible room. The cheapest
 * few within a cost window then get a full route cost from FloorNavigator, and the lowest of those
 * wins. Rooms on floors the person cannot reach are dropped in both phases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Nearest powered shelter / evacuation room with cross-floor travel cost (evacuation rooms on the surface only).
/// </summary>
public static class ShelterRouting
{
    /// <summary>
    /// Width of the coarse cost window. With a cheapest estimate of 2000, rooms costing up to 20000
    /// stay in the shortlist.
    /// </summary>
    private const float ManhattanCoarseCap = 18000f;
    /// <summary>
    /// At most this many rooms get the expensive route build.
    /// </summary>
    private const int MaxExactCandidates = 6;

    public static bool TryFindNearestShelter(
        GameWorld world,
        StaffMember person,
        Random rng,
        out PlacedStructure? shelter,
        out SiteFloor floor,
        out Vector2F point)
    {
        return TryFindNearestTaggedRoom(
            world,
            person,
            rng,
            RoomTags.Shelter,
            true,
            out shelter,
            out floor,
            out point);
    }

    public static bool TryFindNearestEvacuation(
        GameWorld world,
        StaffMember person,
        Random rng,
        out PlacedStructure? room,
        out SiteFloor floor,
        out Vector2F point)
    {
        return TryFindNearestTaggedRoom(
            world,
            person,
            rng,
            RoomTags.Evacuation,
            false,
            out room,
            out floor,
            out point,
            surfaceOnly: true);
    }

    private static bool TryFindNearestTaggedRoom(
        GameWorld world,
        StaffMember person,
        Random rng,
        RoomTags tag,
        bool anyFloor,
        out PlacedStructure? room,
        out SiteFloor floor,
        out Vector2F point,
        bool surfaceOnly = false)
    {
        room = null;
        floor = SiteFloor.Middle;
        point = default;
        var coarse = new List<(PlacedStructure room, SiteFloor floor, float cost)>();

        foreach ((PlacedStructure candidate, SiteFloor candidateFloor) in world.GetAllRoomsWithFloor())
        {
            if (surfaceOnly && candidateFloor != SiteFloor.Surface)
            {
                continue;
            }
            // A same-floor restriction applies only when neither anyFloor nor surfaceOnly is set.
            // Evacuation searches therefore consider surface rooms from any floor.
            if (!anyFloor && !surfaceOnly && candidateFloor != person.Floor)
            {
                continue;
            }
            if (!candidate.Powered)
            {
                continue;
            }
            RoomDefinition? def = world.RoomRegistry.GetRoom(candidate.DefinitionId);
            if (def == null || !def.Tags.HasFlag(tag))
            {
                continue;
            }
            float manhattan = EstimateManhattan(world, person, candidateFloor, candidate);
            // Unreachable floors come back as float.MaxValue and are excluded.
            if (manhattan >= float.MaxValue)
            {
                continue;
            }
            coarse.Add((candidate, candidateFloor, manhattan));
        }

        if (coarse.Count == 0)
        {
            return false;
        }

        coarse.Sort((a, b) => a.cost.CompareTo(b.cost));
        float cap = coarse[0].cost + ManhattanCoarseCap;
        // The list is already sorted, so Take keeps the cheapest rooms inside the window.
        List<(PlacedStructure room, SiteFloor floor, float cost)> shortlist = coarse
            .Where(c => c.cost <= cap)
            .Take(MaxExactCandidates)
            .ToList();

        PlacedStructure? best = null;
        SiteFloor bestFloor = SiteFloor.Middle;
        float bestCost = float.MaxValue;

        foreach ((PlacedStructure candidate, SiteFloor candidateFloor, _) in shortlist)
        {
            float cost = EstimateRouteCost(world, person, candidateFloor, candidate);
            // bestCost starts at float.MaxValue, so rooms whose route failed are never chosen. On
            // a tie the earlier room wins, which is the one with the lower coarse estimate.
            if (cost >= bestCost)
            {
                continue;
            }
            bestCost = cost;
            best = candidate;
            bestFloor = candidateFloor;
        }

        // Every shortlisted route failed.
        if (best == null)
        {
            return false;
        }

        room = best;
        floor = bestFloor;
        // The person is sent to a random point inside the chosen room, not its center.
        point = MapEntityHelper.RandomPointInRoom(world.Site.GetMap(floor), room, rng);
        return true;
    }

    public static float EstimateTravelCost(
        GameWorld world,
        StaffMember person,
        SiteFloor destFloor,
        PlacedStructure room)
    {
        return EstimateRouteCost(world, person, destFloor, room);
    }

    private static float EstimateManhattan(
        GameWorld world,
        StaffMember person,
        SiteFloor destFloor,
        PlacedStructure room)
    {
        if (!VerticalLinkSystem.CanReachFloor(world, person.Floor, destFloor))
        {
            return float.MaxValue;
        }

        SiteMap destMap = world.Site.GetMap(destFloor);
        Vector2F destPoint = MapEntityHelper.RoomCenter(destMap, room);
        // Each floor of separation adds 4200. A person at (100,100) one floor away from a room
        // centered at (400,500) scores 300 + 400 + 4200 = 4900.
        float extraFloor = Math.Abs((int)person.Floor - (int)destFloor) * 4200f;
        return MathF.Abs(person.PosX - destPoint.X) + MathF.Abs(person.PosY - destPoint.Y) + extraFloor;
    }

    private static float EstimateRouteCost(
        GameWorld world,
        StaffMember person,
        SiteFloor destFloor,
        PlacedStructure room)
    {
        if (!VerticalLinkSystem.CanReachFloor(world, person.Floor, destFloor))
        {
            return float.MaxValue;
        }

        SiteMap destMap = world.Site.GetMap(destFloor);
        Vector2F destPoint = MapEntityHelper.RoomCenter(destMap, room);
        EntityRoute route = FloorNavigator.BuildRoute(
            world,
            person.Floor,
            person.PosX,
            person.PosY,
            destFloor,
            destPoint.X,
            destPoint.Y,
            room,
            null,
            true);

        // A route that looks failed makes the room unusable.
        if (EntityRoute.LooksLikeFailedRoute(
            route,
            person.Floor,
            person.PosX,
            person.PosY,
            destFloor,
            destPoint.X,
            destPoint.Y))
        {
            return float.MaxValue;
        }

        // Someone already within 40 units of the room center on the same floor gets the minimum
        // cost of 1.
        if (route.Waypoints.Count == 0
            && person.Floor == destFloor
            && MapEntityHelper.HasArrived(person.PosX, person.PosY, destPoint.X, destPoint.Y, 40f))
        {
            return 1f;
        }

        // Each waypoint costs 10 and each floor transition costs 80. For example, 12 waypoints and
        // 1 transition give 200. A route with no waypoints falls back to the Manhattan estimate.
        float cost = route.Waypoints.Count * 10f + route.FloorTransitions.Count * 80f;
        if (route.Waypoints.Count == 0)
        {
            cost = EstimateManhattan(world, person, destFloor, room);
        }
        return cost;
    }
}
