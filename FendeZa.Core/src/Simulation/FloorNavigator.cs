/*
 * Plans and carries out movement for entities whose trip may change floors. BuildRoute hands
 * same-floor trips to CorridorNavigator. For floors two apart it first tries a powered gate_d
 * shortcut; otherwise it steps one floor at a time. At each floor it picks a linked stair or
 * elevator pair and joins the corridor legs into a single waypoint list, where floor-transition
 * entries mark the waypoint at which to switch floors. AdvanceAlongRoute runs once per frame: it
 * first waits at any gate passage, then handles a pending floor transition on a timer, and
 * otherwise moves within the floor. Progress is kept in the route object's counters and timer, so
 * the same route instance must be passed on every frame until arrival.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 通用多楼层导航 — 逐层跨楼层寻路 + 转场推进。
///
/// 垂直连通集中在三种结构：
///   电梯 — 非封锁时优先使用
///   楼梯 — 封锁时优先使用
///   维修通道(gate_d) — 仅地表↔深层，通电时双向快速转场
/// </summary>
public static class FloorNavigator
{
    // 电梯：来回穿梭 ~2s
    private const float ElevatorTransitionSeconds = 2f;

    // 楼梯：单层步行转场 ~3.2s
    private const float StairTransitionSeconds = 3.2f;

    // Gate-D 维修通道：通电时快速双向转场 ~2.5s
    private const float GateDTransitionSeconds = 2.5f;

    /// <summary>
    /// 构建跨楼层路线 — 同层走 CorridorNavigator，跨层走垂直连接器。
    /// </summary>
    /// <param name="world">游戏世界。</param>
    /// <param name="fromFloor">起点楼层。</param>
    /// <param name="fromX">起点世界坐标 X。</param>
    /// <param name="fromY">起点世界坐标 Y。</param>
    /// <param name="toFloor">终点楼层。</param>
    /// <param name="toX">终点世界坐标 X。</param>
    /// <param name="toY">终点世界坐标 Y。</param>
    /// <param name="destRoom">终点房间。</param>
    /// <param name="isCorridorBlocked">走廊封锁查询（可选）。</param>
    /// <param name="preferBackupRoutes">优先使用备用（次优）路线。</param>
    /// <returns>构建好的实体路线。</returns>
    public static EntityRoute BuildRoute(
        GameWorld world,
        SiteFloor fromFloor, float fromX, float fromY,
        SiteFloor toFloor, float toX, float toY,
        PlacedStructure destRoom,
        Func<SiteFloor, int, int, bool>? isCorridorBlocked = null,
        bool preferBackupRoutes = false)
    {
        // 同楼层 — 委托给 CorridorNavigator
        if (fromFloor == toFloor)
        {
            // The floor-agnostic blocker is bound to this floor, and the corridor result is then
            // wrapped in an EntityRoute so callers get the same type as for multi-floor trips.
            var corridorRoute = CorridorNavigator.BuildRoute(
                world.Site.GetMap(fromFloor), world.RoomRegistry,
                fromX, fromY, toX, toY, destRoom,
                BlockerForFloor(isCorridorBlocked, fromFloor), world, fromFloor, preferBackupRoutes);
            var corridorEntity = new EntityRoute
            {
                Waypoints = corridorRoute.Waypoints,
                FinalX = corridorRoute.FinalX,
                FinalY = corridorRoute.FinalY,
                FinalFloor = toFloor,
                Index = corridorRoute.Index,
            };
            // The whole route is one leg, so gate passages are scanned from waypoint 0.
            GateRouteHelper.ApplyGatePassages(world, fromFloor, corridorEntity, destRoom, 0);
            return corridorEntity;
        }

        // Gate-D 维修通道快捷路径：仅适用于 G↔D 且 gate_d 已接通供电
        if (TryBuildGateDShortcut(world, fromFloor, toFloor, fromX, fromY, toX, toY, destRoom,
                isCorridorBlocked, preferBackupRoutes, out var gateDRoute))
        {
            // A true result always comes with a non-null route, because the shortcut assigns it
            // just before returning true.
            return gateDRoute!;
        }

        // 跨楼层 — 逐层计算楼层序列
        var floorPath = BuildFloorPath(fromFloor, toFloor);
        // The floor path includes both end floors, so fewer than two entries means no floor
        // change; the entity is told to stay put.
        if (floorPath.Count < 2)
        {
            return EntityRoute.StayAt(fromX, fromY, fromFloor);
        }

        var waypoints = new List<Vector2F>();
        // Each transition records the index of the last waypoint on the leg, which is the
        // connector reached, along with the floor to switch to and the delay in seconds.
        var transitions = new List<(int WaypointIndex, SiteFloor NextFloor, float Duration)>();
        // Gate passages can only be applied once the full waypoint list exists, so each leg's
        // floor, start index and connector are remembered here and applied after the loop.
        var transitionGates = new List<(SiteFloor Floor, int WaypointIndex, PlacedStructure Connector)>();

        // Lockdown is read once, so every leg of this route is chosen under the same lockdown
        // state.
        var isLockdown = world.Cassie.IsLockdownActive;
        var currentFloor = fromFloor;
        var currentX = fromX;
        var currentY = fromY;

        // There is one iteration per adjacent floor pair; a path of four floors gives three legs
        // and three transitions.
        for (var i = 0; i < floorPath.Count - 1; i++)
        {
            var nextFloor = floorPath[i + 1];

            // 在当前楼层寻找最佳连接器 — 同时选出起点和终点的连接件
            var bestPair = FindBestConnector(world, currentFloor, nextFloor,
                currentX, currentY, isLockdown);
            if (bestPair is null)
            {
                // If any floor pair lacks a usable connector, the whole trip fails and the entity
                // stays at its original start, not at the floor reached so far.
                return EntityRoute.StayAt(fromX, fromY, fromFloor);
            }

            var (fromConnector, toConnector, duration) = bestPair.Value;

            // 当前楼层走到起点连接件
            var fromMap = world.Site.GetMap(currentFloor);
            var connectorWorld = MapEntityHelper.RoomCenter(fromMap, fromConnector);
            // The leg's first index is captured before appending, so gate passages on this leg can
            // be located later.
            var legWaypointStart = waypoints.Count;
            var corridorLeg = CorridorNavigator.BuildRoute(
                fromMap, world.RoomRegistry,
                currentX, currentY, connectorWorld.X, connectorWorld.Y,
                fromConnector,
                BlockerForFloor(isCorridorBlocked, currentFloor), world, currentFloor, preferBackupRoutes);
            waypoints.AddRange(corridorLeg.Waypoints);
            transitionGates.Add((currentFloor, legWaypointStart, fromConnector));

            // The transition fires at the last waypoint of this leg, which is where the corridor
            // route to the connector ends.
            transitions.Add((waypoints.Count - 1, nextFloor, duration));

            // 切换到下一层
            currentFloor = nextFloor;
            var toMap = world.Site.GetMap(nextFloor);
            var exitConnectorWorld = MapEntityHelper.RoomCenter(toMap, toConnector);
            // There is no walking between floors; the next leg starts at the paired connector's
            // centre, and AdvanceAlongRoute teleports the entity there.
            currentX = exitConnectorWorld.X;
            currentY = exitConnectorWorld.Y;
        }

        // 最后一段 — 目标楼层从连接件走到实际目标
        var toMapFinal = world.Site.GetMap(toFloor);
        // The start index of the final leg is kept so gate passages on the destination floor are
        // searched only from this point onward.
        var finalStartIndex = waypoints.Count;
        var finalLeg = CorridorNavigator.BuildRoute(
            toMapFinal, world.RoomRegistry,
            currentX, currentY, toX, toY, destRoom,
            BlockerForFloor(isCorridorBlocked, toFloor), world, toFloor, preferBackupRoutes);
        waypoints.AddRange(finalLeg.Waypoints);

        var result = new EntityRoute
        {
            Waypoints = waypoints,
            FinalX = toX,
            FinalY = toY,
            FinalFloor = toFloor,
            FloorTransitions = transitions,
        };
        // Connector gates are applied leg by leg, each from its own start index, and then the
        // destination room's gates are applied on the last leg.
        foreach (var (floor, startIndex, connector) in transitionGates)
        {
            GateRouteHelper.ApplyGatePassages(world, floor, result, connector, startIndex);
        }

        GateRouteHelper.ApplyGatePassages(world, toFloor, result, destRoom, finalStartIndex);
        return result;
    }

    /// <summary>
    /// 推进到下一路线点，在楼层转场点处传送（含计时延迟）。
    /// </summary>
    /// <param name="floor">实体当前楼层。</param>
    /// <param name="x">实体世界坐标 X。</param>
    /// <param name="y">实体世界坐标 Y。</param>
    /// <param name="route">实体路线。</param>
    /// <param name="speed">移动速度。</param>
    /// <param name="deltaSeconds">帧时间。</param>
    /// <param name="world">游戏世界 — 用于门禁处理（null = 跳过门禁检查）。</param>
    /// <param name="passengerId">实体 ID — 用于门禁计数。</param>
    /// <param name="isLooseScp">是否为逃逸 SCP — 传给门禁开启请求。</param>
    /// <param name="wanderPhase">游荡相位。</param>
    /// <param name="wanderAmount">游荡幅度（0=无）。</param>
    /// <param name="scpEntity">侵入实体；用于走廊门破坏、穿透与传送门破坏。</param>
    public static void AdvanceAlongRoute(
        ref SiteFloor floor, ref float x, ref float y,
        EntityRoute route, float speed, float deltaSeconds,
        GameWorld? world = null, string? passengerId = null, bool isLooseScp = false,
        float wanderPhase = 0f, float wanderAmount = 0f,
        ScpMapEntity? scpEntity = null)
    {
        // 门禁处理 — 如果有门禁且无法穿越，等待
        if (world is not null && passengerId is not null
            && TryWaitAtGate(world, ref floor, ref x, ref y, route, passengerId, isLooseScp, scpEntity))
        {
            // Waiting at a gate uses up the whole frame: there is no transition progress and no
            // movement.
            return;
        }

        // 检查是否有待处理的楼层转场
        if (route.TransitionIndex < route.FloorTransitions.Count)
        {
            // Only the next pending transition is examined. It triggers once the entity is past
            // its waypoint, or on it and within 20 units of that waypoint.
            var (wpIndex, nextFloor, duration) = route.FloorTransitions[route.TransitionIndex];
            // 到达或超出转场路点时准备转场
            if (route.Index > wpIndex
                || (route.Index == wpIndex
                    && MapEntityHelper.HasArrived(x, y, route.Waypoints[wpIndex].X, route.Waypoints[wpIndex].Y, 20f)))
            {
                // 转场通道门检查 — 如果通道上有门，要求开启并通过
                if (world is not null && passengerId is not null)
                {
                    // Gates are keyed by the transition's waypoint index. Open requests are sent
                    // on every frame the entity waits, which keeps its passenger registration
                    // active.
                    if (route.FloorTransitionGates?.TryGetValue(wpIndex, out var gateIds) == true)
                    {
                        foreach (var gateId in gateIds)
                        {
                            RequestPassageOpen(world, gateId, passengerId, isLooseScp);
                        }

                        // While any gate stays shut, the method returns before the timer advances,
                        // so the transition delay only starts counting once every gate has been
                        // passed.
                        if (!TryPassFloorTransitionGates(world, gateIds, scpEntity))
                        {
                            return;
                        }
                    }
                }

                // The timer accumulates across frames; for example, a 2-second elevator with
                // 0.5-second frames teleports on the fourth frame.
                route.TransitionTimer += deltaSeconds;
                if (route.TransitionTimer >= duration)
                {
                    // 传送到下一层
                    floor = nextFloor;
                    // Advancing the index and resetting the timer makes the next transition start
                    // fresh from zero.
                    route.TransitionIndex++;
                    route.TransitionTimer = 0f;
                    // 跳到转场点之后的路点
                    var nextIndex = wpIndex + 1;
                    // If corridor movement has already carried Index past the transition point it
                    // is left alone; otherwise it jumps to the first waypoint of the next floor's
                    // leg.
                    if (route.Index <= wpIndex)
                    {
                        route.Index = nextIndex;
                    }

                    // Position snaps to that waypoint so the entity appears at the start of the
                    // new floor's leg; if the route has no further waypoints, the position is
                    // unchanged.
                    if (route.Index < route.Waypoints.Count)
                    {
                        var wp = route.Waypoints[route.Index];
                        x = wp.X;
                        y = wp.Y;
                    }
                }

                return; // 转场期间停止水平移动
            }
        }

        // 同楼层移动
        var wx = x;
        var wy = y;
        // This is the ordinary case with no gate wait and no transition due; CorridorNavigator
        // advances both the position and the route's waypoint progress.
        CorridorNavigator.AdvanceAlongRoute(ref wx, ref wy, route, speed, deltaSeconds, wanderPhase, wanderAmount);
        x = wx;
        y = wy;
    }

    /// <summary>
    /// 根据封锁状态返回移动速度倍率 — 封锁时尚有待完成的楼层转场则用较低倍率。
    /// </summary>
    public static float GetMovementSpeedMultiplier(GameWorld world, EntityRoute route)
    {
        if (!world.Cassie.IsLockdownActive)
        {
            return 1f;
        }

        // 尚有楼层转场时慢速
        if (route.TransitionIndex < route.FloorTransitions.Count)
        {
            // Example: during lockdown with one transition still pending this returns 0.6; after
            // the last transition it returns 1, even while lockdown lasts.
            return 0.6f;
        }

        return 1f;
    }

    // ── 内部工具 ──

    private static bool TryPassFloorTransitionGates(
        GameWorld world,
        IReadOnlyList<Guid> gateIds,
        ScpMapEntity? scpEntity)
    {
        // If every gate is already open, the entity passes with no further checks.
        if (!gateIds.Any(id => !IsPassageOpen(world, id)))
        {
            return true;
        }

        // A non-SCP entity has no way past a closed gate, so it keeps waiting.
        if (scpEntity is null)
        {
            return false;
        }

        var scpDef = world.ScpRegistry.Get(scpEntity.ScpDefinitionId);
        if (scpDef is null)
        {
            return false;
        }

        // A break is attempted on each closed gate. The return values are ignored because the gate
        // state is re-checked right after.
        foreach (var gateId in gateIds.Where(id => !IsPassageOpen(world, id)))
        {
            ScpDoorBreakSystem.TryForceBreakPassage(world, scpEntity, scpDef, gateId);
        }

        if (!gateIds.Any(id => !IsPassageOpen(world, id)))
        {
            return true;
        }

        // If gates are still closed after the break attempts, only an SCP definition that phases
        // through closed doors gets past.
        return ScpMovementSystem.PhasesThroughClosedDoors(scpDef);
    }

    /// <summary>
    /// Returns true when the entity must hold position this frame. Gate passages are handled one at
    /// a time, in route order, using GatePassageIndex.
    /// </summary>
    private static bool TryWaitAtGate(
        GameWorld world,
        ref SiteFloor floor,
        ref float x,
        ref float y,
        EntityRoute route,
        string passengerId,
        bool isLooseScp,
        ScpMapEntity? scpEntity)
    {
        if (route.GatePassageIndex >= route.GatePassages.Count)
        {
            return false;
        }

        var (wpIndex, passageId, passageFloor) = route.GatePassages[route.GatePassageIndex];
        // A passage on another floor is not relevant yet; it becomes current once a transition
        // places the entity on that floor.
        if (passageFloor != floor)
        {
            return false;
        }

        if (route.Waypoints.Count == 0 || wpIndex >= route.Waypoints.Count)
        {
            return false;
        }

        var gateWp = route.Waypoints[wpIndex];
        // This uses the same arrival rule as floor transitions: past the gate's waypoint, or on it
        // and within 20 units.
        var atOrPastGate = route.Index > wpIndex
            || (route.Index == wpIndex
                && MapEntityHelper.HasArrived(x, y, gateWp.X, gateWp.Y, 20f));
        if (!atOrPastGate)
        {
            return false;
        }

        RequestPassageOpen(world, passageId, passengerId, isLooseScp);

        if (!IsPassageOpen(world, passageId))
        {
            if (scpEntity is not null)
            {
                var scpDef = world.ScpRegistry.Get(scpEntity.ScpDefinitionId);
                // A successful break still returns true below for this frame, so the open state is
                // re-checked next frame. A phasing SCP skips the passage without releasing a
                // registration, and a missing definition just keeps the entity waiting.
                if (scpDef is not null
                    && !ScpDoorBreakSystem.TryForceBreakPassage(world, scpEntity, scpDef, passageId))
                {
                    if (ScpMovementSystem.PhasesThroughClosedDoors(scpDef))
                    {
                        route.GatePassageIndex++;
                        return false;
                    }

                    return true;
                }
            }

            return true;
        }

        // A gate counts as passed only when the route has moved beyond its waypoint and the
        // entity's grid cell no longer overlaps the passage. Only then is the passenger released,
        // so the door is not freed while the entity is still standing in it.
        var passed = route.Index > wpIndex && !IsEntityOnPassage(world, floor, x, y, passageId);
        if (passed)
        {
            ReleasePassenger(passageId, passengerId);
            route.GatePassageIndex++;
        }

        return false;
    }

    private static bool IsEntityOnPassage(
        GameWorld world,
        SiteFloor floor,
        float x,
        float y,
        Guid passageId)
    {
        // A passage that cannot be found is treated as not occupied, so the entity can be counted
        // as having passed.
        var passage = world.FindStructure(passageId);
        if (passage is null)
        {
            return false;
        }

        var map = world.Site.GetMap(floor);
        // World coordinates are converted to grid cells by dividing and truncating; for example, x
        // = 95 with a cell size of 32 gives column 2.
        var gridX = (int)(x / map.CellSize);
        var gridY = (int)(y / map.CellSize);
        if (CheckpointPlacementHelper.IsCheckpoint(passage))
        {
            return CheckpointPlacementHelper.ContainsCell(passage, gridX, gridY);
        }

        return MapDoorHelper.GetDoorCells(map, passage).Any(cell =>
            cell.X == gridX && cell.Y == gridY);
    }

    private static void RequestPassageOpen(
        GameWorld world,
        Guid passageId,
        string passengerId,
        bool isLooseScp)
    {
        // Checkpoints and ordinary gate doors keep separate open-request state, so each request is
        // routed by passage type.
        if (CheckpointPlacementHelper.IsCheckpoint(world.FindStructure(passageId)))
        {
            CheckpointDoorSystem.RequestOpen(world, passageId, passengerId, isLooseScp);
        }
        else
        {
            GateDoorSystem.RequestOpen(world, passageId, passengerId, isLooseScp);
        }
    }

    private static bool IsPassageOpen(GameWorld world, Guid passageId)
    {
        return CheckpointPlacementHelper.IsCheckpoint(world.FindStructure(passageId))
            ? CheckpointDoorSystem.IsPassable(world, passageId)
            : GateDoorSystem.IsPassable(world, passageId);
    }

    private static void ReleasePassenger(Guid passageId, string passengerId)
    {
        // Release goes to both systems, since only the one holding a registration for this passage
        // is affected by the call.
        GateDoorSystem.ReleasePassenger(passageId, passengerId);
        CheckpointDoorSystem.ReleasePassenger(passageId, passengerId);
    }

    /// <summary>
    /// 尝试使用 Gate-D 维修通道快捷路径 — 当 G↔D 且 gate_d 已接通时跳过逐层寻路。
    /// </summary>
    private static bool TryBuildGateDShortcut(
        GameWorld world,
        SiteFloor fromFloor, SiteFloor toFloor,
        float fromX, float fromY, float toX, float toY,
        PlacedStructure destRoom,
        Func<SiteFloor, int, int, bool>? isCorridorBlocked,
        bool preferBackupRoutes,
        out EntityRoute? route)
    {
        // Route is null on every false return. Only floor pairs whose enum values are exactly two
        // apart get past the first check.
        route = null;

        // 仅处理距离恰好为 2 的 G↔D 跨度
        if (Math.Abs((int)fromFloor - (int)toFloor) != 2)
        {
            return false;
        }

        // 确保范围判定在考虑 gate_d 之前不会直接拒绝
        if (!VerticalLinkSystem.CanReachFloor(world, fromFloor, toFloor))
        {
            // Floor reachability must already allow this pair before the gate_d link is
            // considered.
            return false;
        }

        // 找到 G 上启用的 gate_d
        var surface = SiteFloor.Surface;
        var deepFloor = SiteFloor.Deep;
        var surfaceMap = world.Site.GetMap(surface);
        // Only the first Surface room that matches the gate_d definition, has a link group and is
        // powered is used.
        var gate = surfaceMap.GetRooms().FirstOrDefault(r =>
            r.DefinitionId == "room.gate.d" && r.LinkGroupId is not null && r.Powered);
        if (gate is null)
        {
            return false;
        }

        var isLockdown = world.Cassie.IsLockdownActive;
        if (!VerticalConnectorSystem.IsConnectorUsable(world, gate, surface, isLockdown))
        {
            return false;
        }

        // 找到 D 上同一 LinkGroupId 的配对门
        var gateToDeep = VerticalConnectorSystem.GetLinkedConnectors(world, gate.LinkGroupId!.Value)
            .FirstOrDefault(p => p.Floor == deepFloor).Structure;
        if (gateToDeep is null)
        {
            return false;
        }

        if (!VerticalConnectorSystem.IsConnectorUsable(world, gateToDeep, deepFloor, isLockdown))
        {
            return false;
        }

        // 规范路由的起止方向
        var fromFloorRef = fromFloor;
        var toFloorRef = toFloor;
        var fromMap = world.Site.GetMap(fromFloorRef);
        var toMap = world.Site.GetMap(toFloorRef);

        PlacedStructure fromConnector;
        PlacedStructure toConnector;

        // Travel direction decides which end of the pair the entity walks to first and which one
        // it emerges from.
        if (fromFloorRef == surface)
        {
            fromConnector = gate;
            toConnector = gateToDeep;
        }
        else
        {
            fromConnector = gateToDeep;
            toConnector = gate;
        }

        // 构建同层走廊腿段
        var waypoints = new List<Vector2F>();
        var fromConWorld = MapEntityHelper.RoomCenter(fromMap, fromConnector);
        var leg1 = CorridorNavigator.BuildRoute(
            fromMap, world.RoomRegistry,
            fromX, fromY, fromConWorld.X, fromConWorld.Y, fromConnector,
            BlockerForFloor(isCorridorBlocked, fromFloorRef), world, fromFloorRef, preferBackupRoutes);
        waypoints.AddRange(leg1.Waypoints);

        // Math.Max keeps the transition index at 0 rather than -1 when the first leg has no
        // waypoints.
        var fromConnectorWpIndex = Math.Max(0, waypoints.Count - 1);

        var toConWorld = MapEntityHelper.RoomCenter(toMap, toConnector);
        // The second leg starts at the partner connector's centre, because the transition itself
        // moves the entity between floors.
        var leg2 = CorridorNavigator.BuildRoute(
            toMap, world.RoomRegistry,
            toConWorld.X, toConWorld.Y, toX, toY, destRoom,
            BlockerForFloor(isCorridorBlocked, toFloorRef), world, toFloorRef, preferBackupRoutes);
        waypoints.AddRange(leg2.Waypoints);

        var result = new EntityRoute
        {
            Waypoints = waypoints,
            FinalX = toX,
            FinalY = toY,
            FinalFloor = toFloor,
            FloorTransitions = [(fromConnectorWpIndex, toFloorRef, GateDTransitionSeconds)],
        };

        // Gate work happens in three layers: passages on the first leg from index 0, the gate_d
        // pair at the transition waypoint, and passages on the second leg from the index after it.
        GateRouteHelper.ApplyGatePassages(world, fromFloorRef, result, fromConnector, 0);
        GateRouteHelper.ApplyGateDPair(result, fromConnectorWpIndex, fromConnector.InstanceId,
            fromFloorRef, toConnector.InstanceId, toFloorRef);
        GateRouteHelper.ApplyGatePassages(world, toFloorRef, result, destRoom, fromConnectorWpIndex + 1);

        route = result;
        return true;
    }

    private static Func<int, int, bool>? BlockerForFloor(
        Func<SiteFloor, int, int, bool>? blocker,
        SiteFloor floor)
    {
        // The floor is bound into a two-argument blocker for CorridorNavigator; a null blocker
        // stays null, meaning nothing is blocked.
        return blocker is null ? null : (x, y) => blocker(floor, x, y);
    }

    // ── 楼层序列 ──

    private static List<SiteFloor> BuildFloorPath(SiteFloor from, SiteFloor to)
    {
        var path = new List<SiteFloor>();
        // The path moves one enum value per step and includes both ends; for example, floors 3 to
        // 1 give [3, 2, 1]. This relies on floors being consecutive integers.
        var step = (int)from < (int)to ? 1 : -1;
        var current = (int)from;
        while (true)
        {
            path.Add((SiteFloor)current);
            if (current == (int)to)
            {
                break;
            }

            current += step;
        }

        return path;
    }

    // ── 连接器查找 ──

    private static (PlacedStructure FromConnector, PlacedStructure ToConnector, float Duration)? FindBestConnector(
        GameWorld world, SiteFloor fromFloor, SiteFloor toFloor,
        float nearX, float nearY, bool lockdown)
    {
        var nearMap = world.Site.GetMap(fromFloor);
        var nearGridX = (int)(nearX / nearMap.CellSize);
        var nearGridY = (int)(nearY / nearMap.CellSize);
        (PlacedStructure, PlacedStructure, float)? candidate = null;
        // Distances are measured in grid cells. The best pair found so far is kept together with
        // its transition duration.
        var bestDist = int.MaxValue;

        var map = world.Site.GetMap(fromFloor);
        foreach (var conn in map.GetRooms())
        {
            var def = world.RoomRegistry.GetRoom(conn.DefinitionId);
            // Candidate filters: the room must be a traversable connector, must not be gate_d
            // (handled by the shortcut), must be usable under the current lockdown state, and must
            // belong to a link group.
            if (!VerticalConnectorSystem.IsTraversableConnector(def, conn))
            {
                continue;
            }

            if (VerticalConnectorSystem.IsGateDConnector(conn))
            {
                continue;
            }

            if (!VerticalConnectorSystem.IsConnectorUsable(world, conn, fromFloor, lockdown))
            {
                continue;
            }

            // 仅取有联动组的楼梯/电梯（gate_d 已排除）
            if (conn.LinkGroupId is not { } gid)
            {
                continue;
            }

            foreach (var (otherConn, otherFloor) in VerticalConnectorSystem.GetLinkedConnectors(world, gid))
            {
                // Only partners on the target floor that are themselves usable are paired with
                // this connector.
                if (otherFloor != toFloor)
                {
                    continue;
                }

                if (!VerticalConnectorSystem.IsConnectorUsable(world, otherConn, toFloor, lockdown))
                {
                    continue;
                }

                var connGridX = conn.GridX + (conn.Width / 2);
                var connGridY = conn.GridY + (conn.Height / 2);
                // This is the Manhattan distance between the connector's integer-centred cell and
                // the entity's cell. For example, a connector at (10,4) of size 3×2 has centre
                // (11,5), and an entity at (8,9) is 3 + 4 = 7 away.
                var dist = Math.Abs(connGridX - nearGridX) + Math.Abs(connGridY - nearGridY);
                if (VerticalEvacuationPolicy.IsEvacuationRoutingActive(world))
                {
                    // While evacuation routing is active, a per-connector bias is added to the
                    // distance.
                    dist += VerticalEvacuationPolicy.GetConnectorDistBias(conn);
                }

                // 选择策略：封锁时偏好楼梯，非封锁时偏好电梯
                var duration = VerticalConnectorSystem.IsStairwell(def)
                    ? StairTransitionSeconds : ElevatorTransitionSeconds;

                // A preferred type may replace the current best even when slightly farther:
                // stairwells within 2 cells during lockdown, elevators within 3 otherwise. For
                // example, with a best of 10, an elevator at 12 wins and the best becomes 12.
                if (lockdown && VerticalConnectorSystem.IsStairwell(def) && dist <= bestDist + 2)
                {
                    bestDist = dist;
                    candidate = (conn, otherConn, duration);
                }
                else if (!lockdown && VerticalConnectorSystem.IsElevator(def) && dist <= bestDist + 3)
                {
                    bestDist = dist;
                    candidate = (conn, otherConn, duration);
                }
                else if (dist < bestDist)
                {
                    bestDist = dist;
                    candidate = (conn, otherConn, duration);
                }
            }
        }

        // Null means no usable linked pair exists on this floor, and BuildRoute then gives up on
        // the trip.
        return candidate;
    }
}
