/*
 * Works out how elevator shafts, stairwell shafts and the surface gate D room link the Surface,
 * Middle and Deep floors, for diagnostics and scoring. Analyze gathers the distinct link group ids
 * for each shaft type and counts how many distinct floors each group's linked connectors span. It
 * also checks floor pairs through connectors that are usable under the current lockdown.
 * GetConnectivityScore and CanReachFloor build on these checks. Nothing is changed, and every
 * query rescans all rooms.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

public static class VerticalLinkSystem
{
    /// <summary>
    /// 跨层连通性只读报告：供诊断使用。
    /// </summary>
    public sealed record ConnectivityReport(
        int ElevatorShafts,
        int StairShafts,
        int FullChains,
        int PartialChains,
        bool SurfaceToMiddleLinked,
        bool MiddleToDeepLinked,
        bool SurfaceToDeepViaGateD);

    public static ConnectivityReport Analyze(GameWorld world)
    {
        // Keying by LinkGroupId makes several rooms of one shaft count once; rooms with no group
        // id are left out entirely.
        var elevators = CollectLinkGroups(world, "room.vertical.elevator");
        var stairs = CollectLinkGroups(world, "room.vertical.stairwell");

        // A group spanning three or more distinct floors is a full chain and exactly two is
        // partial; a group on a single floor is in neither count. These counts ignore power and
        // lockdown, while the floor-pair flags below require usable connectors.
        var fullElev = elevators.Count(g => CountLinkedFloors(world, g) >= 3);
        var fullStair = stairs.Count(g => CountLinkedFloors(world, g) >= 3);
        var partialElev = elevators.Count(g => CountLinkedFloors(world, g) == 2);
        var partialStair = stairs.Count(g => CountLinkedFloors(world, g) == 2);

        return new ConnectivityReport(
            ElevatorShafts: elevators.Count,
            StairShafts: stairs.Count,
            FullChains: fullElev + fullStair,
            PartialChains: partialElev + partialStair,
            SurfaceToMiddleLinked: HasFloorPairLink(world, SiteFloor.Surface, SiteFloor.Middle),
            MiddleToDeepLinked: HasFloorPairLink(world, SiteFloor.Middle, SiteFloor.Deep),
            SurfaceToDeepViaGateD: HasGateDDeepLink(world));
    }

    /// <summary>连通分运行时评分辅助：全轨+至深层 > 仅上下层 > 无。</summary>
    public static double GetConnectivityScore(GameWorld world)
    {
        // Weights: 0.35 for each adjacent pair link, 0.15 for gate D, and 0.05 per full chain
        // capped at 0.15. For example, both pair links plus two full chains give 0.35 + 0.35 +
        // 0.10 = 0.80.
        var report = Analyze(world);
        var score = 0.0;
        if (report.SurfaceToMiddleLinked)
        {
            score += 0.35;
        }

        if (report.MiddleToDeepLinked)
        {
            score += 0.35;
        }

        if (report.SurfaceToDeepViaGateD)
        {
            score += 0.15;
        }

        score += Math.Min(0.15, report.FullChains * 0.05);
        return Math.Min(1.0, score);
    }

    /// <summary>可达性判断：仅供评分/诊断。</summary>
    public static bool CanReachFloor(GameWorld world, SiteFloor from, SiteFloor to)
    {
        if (from == to)
        {
            return true;
        }

        // When the floors' numeric values differ by two and a gate D group reaches Deep, the
        // answer comes only from IsGateDUsable, and the shaft route through Middle is not tried.
        if (Math.Abs((int)from - (int)to) == 2 && HasGateDDeepLink(world))
        {
            return IsGateDUsable(world, from, to);
        }

        // The second clause is a two-hop route through Middle. If either end is Middle, that hop's
        // check returns true because a == b, so the clause reduces to the direct link.
        return HasFloorPairLink(world, from, to)
               || (HasFloorPairLink(world, from, SiteFloor.Middle) && HasFloorPairLink(world, SiteFloor.Middle, to));
    }

    private static HashSet<Guid> CollectLinkGroups(GameWorld world, string definitionId)
    {
        var groups = new HashSet<Guid>();
        foreach (var (room, _) in world.GetAllRoomsWithFloor())
        {
            if (room.DefinitionId != definitionId)
            {
                continue;
            }

            if (room.LinkGroupId is { } g)
            {
                groups.Add(g);
            }
        }

        return groups;
    }

    /// <summary>
    /// A set is used so that several connectors on the same floor count as one floor.
    /// </summary>
    private static int CountLinkedFloors(GameWorld world, Guid linkGroupId)
    {
        var floors = new HashSet<SiteFloor>();
        foreach (var (_, f) in VerticalConnectorSystem.GetLinkedConnectors(world, linkGroupId))
        {
            floors.Add(f);
        }

        return floors.Count;
    }

    /// <summary>
    /// A room qualifies only if it is a vertical connector, is usable under the current lockdown,
    /// and has a link group. The whole group's floors are then tested, so the usable room may sit
    /// on a third floor. The first matching group ends the search.
    /// </summary>
    private static bool HasFloorPairLink(GameWorld world, SiteFloor a, SiteFloor b)
    {
        if (a == b)
        {
            return true;
        }

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (!VerticalConnectorSystem.IsVerticalConnector(def))
            {
                continue;
            }

            if (!VerticalConnectorSystem.IsConnectorUsable(world, room, floor, world.Cassie.IsLockdownActive))
            {
                continue;
            }

            if (room.LinkGroupId is not { } groupId)
            {
                continue;
            }

            var floors = VerticalConnectorSystem.GetLinkedConnectors(world, groupId)
                .Select(p => p.Floor)
                .ToHashSet();
            if (floors.Contains(a) && floors.Contains(b))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the first surface gate D room that has a link group is examined, and the method returns
    /// at once whether or not that group reaches Deep. Power and lockdown are not checked here.
    /// </summary>
    private static bool HasGateDDeepLink(GameWorld world)
    {
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (floor != SiteFloor.Surface || room.DefinitionId != "room.gate.d")
            {
                continue;
            }

            if (room.LinkGroupId is not { } groupId)
            {
                continue;
            }

            return VerticalConnectorSystem.GetLinkedConnectors(world, groupId)
                .Any(p => p.Floor == SiteFloor.Deep);
        }

        return false;
    }

    private static bool IsGateDUsable(GameWorld world, SiteFloor from, SiteFloor to)
    {
        // Unlike HasGateDDeepLink, this picks the first powered gate D room on the surface map.
        var gateRoom = world.Site.GetMap(SiteFloor.Surface).GetRooms()
            .FirstOrDefault(r => r.DefinitionId == "room.gate.d" && r.Powered);
        if (gateRoom?.LinkGroupId is not { } groupId)
        {
            return false;
        }

        // If no linked connector is on Deep, FirstOrDefault yields a default tuple whose Structure
        // is null, and the next check catches that.
        var deepConn = VerticalConnectorSystem.GetLinkedConnectors(world, groupId)
            .FirstOrDefault(p => p.Floor == SiteFloor.Deep).Structure;
        if (deepConn is null)
        {
            return false;
        }

        var lockdown = world.Cassie.IsLockdownActive;
        // Both gate ends must be usable under the current lockdown, and one endpoint of the trip
        // must be Surface.
        return VerticalConnectorSystem.IsConnectorUsable(world, gateRoom, SiteFloor.Surface, lockdown)
               && VerticalConnectorSystem.IsConnectorUsable(world, deepConn, SiteFloor.Deep, lockdown)
               && (from == SiteFloor.Surface || to == SiteFloor.Surface);
    }
}
