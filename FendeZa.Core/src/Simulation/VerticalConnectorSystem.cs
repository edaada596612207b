/*
 * Keeps elevators, stairwells, power buses and GATE-D stacked across floors as link groups.
 * Structures of one definition whose centre cell (grid origin plus half the size, rounded down)
 * matches on different floors share one LinkGroupId. FindConnectorAt is the lookup most methods
 * rest on, scanning one floor at a time. TryPlanVerticalPenetration chooses the floors a new shaft
 * goes on, AssignLinkGroup and SyncPowerBusLinkGroup stamp group ids onto placed pieces, and
 * IsConnectorUsable and IsTraversableConnector decide whether routing may use a piece. Group ids
 * live as mutable state on PlacedStructure, so other systems read and change the same values.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

/// <summary>垂直通道（电梯 / 楼梯）、三层通高连通组与电力母线。</summary>
public static partial class VerticalConnectorSystem
{
    /// <summary>
    /// Power buses are grouped by matching other buses at the same centre, not by matching shafts.
    /// </summary>
    public const string PowerBusRoomId = "room.power.vertical.bus";
    /// <summary>
    /// Draw per powered bus in a group, so a group with three powered buses draws 24.
    /// </summary>
    public const int PowerDrawPerLinkedFloor = 8;

    /// <summary>电梯 / 楼梯 — 占位须在所有已开放竖井层位置精确匹配。</summary>
    public static bool IsPenetratingConnector(RoomDefinition? def) =>
        IsElevator(def) || IsStairwell(def);

    /// <summary>顶层 / 底层 / 深层的相邻楼层。</summary>
    public static IEnumerable<SiteFloor> GetAdjacentFloors(SiteFloor floor)
    {
        // A floor gets at most two neighbours: enum value 0 yields only value 1, and Deep yields
        // only the value just before it.
        if (floor > 0)
            yield return floor - 1;
        if (floor < SiteFloor.Deep)
            yield return floor + 1;
    }

    public static bool CanPlaceVerticalConnectorOnFloor(
        GameWorld world,
        string definitionId,
        SiteFloor floor,
        int x,
        int y,
        int width,
        int height)
    {
        // Only elevators and stairwells pass, so power buses and other vertical links are rejected
        // here.
        if (!IsPenetratingConnector(world.RoomRegistry.GetRoom(definitionId)))
            return false;

        var map = world.Site.GetMap(floor);
        // The centre uses integer division: a 3-wide room at x=10 has cx 11, and a 4-wide one has
        // cx 12. Because matching is by centre, rooms of different sizes can share a column.
        var cx = x + width / 2;
        var cy = y + height / 2;
        // A connector of this definition already centred here means this floor is already in the
        // column.
        if (FindConnectorAt(world, floor, definitionId, cx, cy) is not null)
            return false;
        if (!map.CanPlace(definitionId, x, y, width, height))
            return false;
        // The corridor rule applies only once the floor has at least one corridor, so the first
        // connector on a floor without corridors may stand alone.
        if (map.Structures.Any(s => s.IsCorridor) && !map.HasAdjacentCorridor(x, y, width, height))
            return false;
        return true;
    }

    /// <summary>
    /// 规划竖井 / 电梯间 / 楼梯通高连通组。
    /// 起始层及其相邻楼层中可放置者加入规划，不可放置的相邻楼层记为跳过。
    /// </summary>
    public static bool TryPlanVerticalPenetration(
        GameWorld world,
        string definitionId,
        SiteFloor originFloor,
        int x,
        int y,
        int width,
        int height,
        out VerticalPenetrationPlan plan)
    {
        // Failure still assigns a plan with the origin as its only placement floor, so the return
        // value must be checked.
        if (!IsPenetratingConnector(world.RoomRegistry.GetRoom(definitionId)))
        {
            plan = new VerticalPenetrationPlan(
                Guid.NewGuid(),
                new[] { originFloor },
                Array.Empty<SiteFloor>(),
                Array.Empty<SiteFloor>());
            return false;
        }

        var cx = x + width / 2;
        var cy = y + height / 2;
        Guid? linkGroupId = null;
        var alreadyLinked = new List<SiteFloor>();

        // Every floor is scanned, not just neighbours. If several existing pieces carry groups,
        // the last non-null one in floor order wins, and a null group never overwrites one found
        // earlier.
        foreach (var floor in SiteFloorHelper.All())
        {
            var existing = FindConnectorAt(world, floor, definitionId, cx, cy);
            if (existing is null)
                continue;
            alreadyLinked.Add(floor);
            linkGroupId = existing.LinkGroupId ?? linkGroupId;
        }

        // An elevator already standing on some floor with group G makes the plan reuse G. With no
        // existing piece, a fresh group is created.
        var group = linkGroupId ?? Guid.NewGuid();
        var placementFloors = new List<SiteFloor>();
        var skippedFloors = new List<SiteFloor>();

        // The origin is added only when it is free and placeable. An origin that fails is not
        // listed as skipped, so the plan may hold only neighbours, or nothing, while still
        // returning true.
        if (!alreadyLinked.Contains(originFloor) &&
            CanPlaceVerticalConnectorOnFloor(world, definitionId, originFloor, x, y, width, height))
        {
            placementFloors.Add(originFloor);
        }

        // Only direct neighbours are tried. Each one is either already linked (ignored here),
        // placeable (placement), or blocked (skipped). For example, a blocked floor below goes to
        // SkippedFloors while a free floor above goes to PlacementFloors.
        foreach (var floor in GetAdjacentFloors(originFloor))
        {
            if (alreadyLinked.Contains(floor))
                continue;
            if (CanPlaceVerticalConnectorOnFloor(world, definitionId, floor, x, y, width, height))
                placementFloors.Add(floor);
            else
                skippedFloors.Add(floor);
        }

        plan = new VerticalPenetrationPlan(group, placementFloors, alreadyLinked, skippedFloors);
        return true;
    }

    public static bool IsPowerBus(RoomDefinition? def) => def?.Id == PowerBusRoomId;

    public static bool IsVerticalConnector(RoomDefinition? def) =>
        def is not null && def.Tags.HasFlag(RoomTags.VerticalConnector);

    public static bool IsVerticalLink(RoomDefinition? def) => IsVerticalConnector(def) || IsPowerBus(def);

    public static bool IsElevator(RoomDefinition? def) => def?.Id == "room.vertical.elevator";

    public static bool IsStairwell(RoomDefinition? def) => def?.Id == "room.vertical.stairwell";

    /// <summary>The surface GATE-D, which joins the shaft column whether or not it is linked yet.</summary>
    public static bool IsGateDConnector(PlacedStructure structure) => structure.DefinitionId == "room.gate.d";

    /// <summary>
    /// Power buses branch off first. Other vertical links take the group of the first other-floor
    /// piece of the same definition at this centre that already has one. Non-link structures, and
    /// the first piece in a column, get a fresh Guid.
    /// </summary>
    public static Guid AssignLinkGroup(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        var def = world.RoomRegistry.GetRoom(structure.DefinitionId);
        if (IsPowerBus(def))
            return AssignPowerBusLinkGroup(world, structure, floor);

        if (!IsVerticalLink(def))
            return Guid.NewGuid();

        var cx = structure.GridX + structure.Width / 2;
        var cy = structure.GridY + structure.Height / 2;

        foreach (var other in SiteFloorHelper.All())
        {
            if (other == floor)
                continue;
            var existing = FindConnectorAt(world, other, structure.DefinitionId, cx, cy);
            if (existing?.LinkGroupId is { } groupId)
                return groupId;
        }

        return Guid.NewGuid();
    }

    public static Guid AssignPowerBusLinkGroup(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        var cx = structure.GridX + structure.Width / 2;
        var cy = structure.GridY + structure.Height / 2;

        foreach (var other in SiteFloorHelper.All())
        {
            if (other == floor)
                continue;
            // Only buses are searched, so this never returns a shaft's group.
            if (FindConnectorAt(world, other, PowerBusRoomId, cx, cy)?.LinkGroupId is { } groupId)
                return groupId;
        }

        return Guid.NewGuid();
    }

    /// <summary>同一中心位置的母线必须共享连接组。</summary>
    public static void SyncPowerBusLinkGroup(GameWorld world, int cx, int cy)
    {
        // Holds at most one bus per floor, the first one FindConnectorAt returns.
        var peers = new List<PlacedStructure>();
        foreach (var floor in SiteFloorHelper.All())
        {
            if (FindConnectorAt(world, floor, PowerBusRoomId, cx, cy) is { } peer)
                peers.Add(peer);
        }

        if (peers.Count == 0)
            return;

        // Floor order decides the shared id: the first peer with a group donates it to all,
        // overwriting different ids on later floors. If none has one, a single new Guid is shared,
        // so even a lone bus gets a group.
        var group = peers.Select(p => p.LinkGroupId).FirstOrDefault(id => id is not null) ?? Guid.NewGuid();
        foreach (var peer in peers)
            peer.LinkGroupId = group;
    }

    public static bool HasPowerBusPeer(GameWorld world, SiteFloor floor, int cx, int cy)
    {
        // True when a bus sits at this centre on any floor other than the given one.
        return SiteFloorHelper.All().Any(f =>
            f != floor && FindConnectorAt(world, f, PowerBusRoomId, cx, cy) is not null);
    }

    /// <summary>每个连接组只统计一次，按组内通电的母线数计电。</summary>
    public static int GetTotalPowerBusConsumption(GameWorld world)
    {
        var total = 0;
        var countedGroups = new HashSet<Guid>();
        // Every powered bus is visited, but each group is counted only at its first powered
        // member. Group G with three buses, two of them powered, adds 8 × 2 = 16 once. An
        // ungrouped powered bus adds 8.
        foreach (var (room, _) in world.GetAllRoomsWithFloor())
        {
            if (room.DefinitionId != PowerBusRoomId || !room.Powered)
                continue;

            if (room.LinkGroupId is { } groupId)
            {
                if (!countedGroups.Add(groupId))
                    continue;

                // Counts every powered structure carrying this group id, whatever its definition.
                var poweredLinked = GetLinkedConnectors(world, groupId)
                    .Count(p => p.Structure.Powered);
                total += PowerDrawPerLinkedFloor * poweredLinked;
            }
            else
            {
                total += PowerDrawPerLinkedFloor;
            }
        }

        return total;
    }

    public static bool CanPlaceConnector(GameWorld world, string definitionId, SiteFloor floor, int x, int y)
    {
        var def = world.RoomRegistry.GetRoom(definitionId);
        if (!IsVerticalLink(def))
            return true;

        // The centre here uses the definition's default size, not a placed size.
        var cx = x + def!.DefaultWidth / 2;
        var cy = y + def.DefaultHeight / 2;

        foreach (var other in SiteFloorHelper.All())
        {
            if (other == floor)
                continue;
            if (FindConnectorAt(world, other, definitionId, cx, cy) is not null)
                return true;
        }

        return true;
    }

    public static PlacedStructure? FindConnectorAt(
        GameWorld world,
        SiteFloor floor,
        string definitionId,
        int cx,
        int cy)
    {
        var map = world.Site.GetMap(floor);
        // Returns the first room in map order with this definition and centre; later matches on
        // the same floor are not seen.
        foreach (var room in map.GetRooms())
        {
            if (room.DefinitionId != definitionId)
                continue;

            var roomCx = room.GridX + room.Width / 2;
            var roomCy = room.GridY + room.Height / 2;
            if (roomCx == cx && roomCy == cy)
                return room;
        }

        return null;
    }

    public static IEnumerable<(PlacedStructure Structure, SiteFloor Floor)> GetLinkedConnectors(
        GameWorld world,
        Guid linkGroupId)
    {
        // Walks every room on every floor for each call, and both power accounting and
        // CountLinkedFloors call it per group.
        foreach (var (room, floor) in world.Site.AllRooms())
        {
            if (room.LinkGroupId == linkGroupId)
                yield return (room, floor);
        }
    }

    /// <summary>连通组实际覆盖的不同楼层数。</summary>
    public static int CountLinkedFloors(GameWorld world, Guid? linkGroupId)
    {
        if (linkGroupId is null)
            return 0;

        // Counts distinct floors, so two pieces of one group on the same floor count once.
        return GetLinkedConnectors(world, linkGroupId.Value)
            .Select(p => p.Floor)
            .Distinct()
            .Count();
    }

    /// <summary>楼梯始终可通行；电梯须通电且竖井未故障，封锁期间还须所在走廊可通行。</summary>
    public static bool IsConnectorUsable(
        GameWorld world,
        PlacedStructure connector,
        SiteFloor floor,
        bool lockdownActive)
    {
        var def = world.RoomRegistry.GetRoom(connector.DefinitionId);

        // Order matters here. Stairwells return before any power, failure or lockdown check.
        // GATE-D is judged by power alone, before the tag check, so it counts even without the
        // VerticalConnector tag.
        if (IsStairwell(def))
            return true;

        if (IsGateDConnector(connector))
            return connector.Powered;

        if (!IsVerticalConnector(def))
            return false;

        if (!connector.Powered && IsElevator(def))
            return false;

        // Shaft failure is looked up by the elevator's group, so an elevator with no group skips
        // this check.
        if (IsElevator(def) && connector.LinkGroupId is { } elevGroup &&
            ElevatorFailureWaveSystem.IsShaftFailed(world, elevGroup))
        {
            return false;
        }

        if (lockdownActive && IsElevator(def))
        {
            var cx = connector.GridX + connector.Width / 2;
            var cy = connector.GridY + connector.Height / 2;
            // During lockdown an elevator stays usable when CASSIE is off, or when the corridor at
            // its centre cell on this floor is passable. The floor's enum value is passed as the
            // floor index.
            if (!world.Cassie.Enabled || CassieIsolationResponse.IsCorridorPassable(world.Cassie, (int)floor, cx, cy))
                return true;
            return false;
        }

        // Tagged connectors that are neither elevators nor stairwells reach here and count as
        // usable whatever their power.
        return true;
    }

    /// <summary>寻路图中是否视为竖井节点（相邻楼层走廊相连）。</summary>
    public static bool IsTraversableConnector(RoomDefinition? def, PlacedStructure room) =>
        !IsPowerBus(def) && (IsVerticalConnector(def) || IsGateDConnector(room));

    public static bool TryAutoLinkGateD(GameWorld world, PlacedStructure gateD, SiteFloor floor)
    {
        if (gateD.DefinitionId != "room.gate.d")
            return false;

        var cx = gateD.GridX + gateD.Width / 2;
        var cy = gateD.GridY + gateD.Height / 2;
        // Looks only on Deep at the gate's centre, preferring an elevator over a stairwell there.
        var shaftOnDeep =
            FindConnectorAt(world, SiteFloor.Deep, "room.vertical.elevator", cx, cy) ??
            FindConnectorAt(world, SiteFloor.Deep, "room.vertical.stairwell", cx, cy);

        // Fails when no shaft stands there or the shaft has no group yet, leaving the gate's group
        // unchanged.
        if (shaftOnDeep?.LinkGroupId is not { } groupId)
            return false;

        gateD.LinkGroupId = groupId;
        return true;
    }

    /// <summary>
    /// Result of TryPlanVerticalPenetration: the group to stamp on new pieces, the floors to build
    /// on, the floors already holding the connector, and the neighbours that failed placement.
    /// </summary>
    public sealed record VerticalPenetrationPlan(
        Guid LinkGroupId,
        IReadOnlyList<SiteFloor> PlacementFloors,
        IReadOnlyList<SiteFloor> AlreadyLinkedFloors,
        IReadOnlyList<SiteFloor> SkippedFloors);
}
