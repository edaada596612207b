/*
 * Places and demolishes site structures. TryPlace checks definition, unlock, floor, caps,
 * adjacency, power, checkpoint rules, free cells and sector bans, in that order, returning the
 * first failure. It then works out which floors a vertical room spans, charges the combined cost
 * minus any workshop discount and creates one under-construction instance per floor. Last, it
 * picks at most one advisory warning and refreshes power. TryDemolish refuses structures tied to
 * an SCP transfer, an occupant or an upgrade. Otherwise it records pollution and log entries,
 * removes the structure, resyncs gate or checkpoint doors and pays any refund.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public sealed class BuildService
{
    public BuildResult TryPlace(GameWorld world, string definitionId, int x, int y, int rotation, bool isCorridor)
    {
        var registry = world.RoomRegistry;
        // Placement always targets the floor the player is viewing. Vertical penetration may later
        // add other floors.
        SiteFloor targetFloor = world.Site.ViewFloor;
        var map = world.Site.GetMap(targetFloor);
        var zoneMap = world.Site.GetZoneMap(targetFloor);

        // Exactly one of the two branches below fills these, so later code treats corridors and
        // rooms uniformly.
        int width;
        int height;
        int cost;
        RoomTags tags;

        if (isCorridor)
        {
            var corridor = registry.GetCorridor(definitionId);
            if (corridor is null)
                return BuildResult.Fail("走廊类型不存在。");
            if (!world.IsTechUnlocked(corridor.UnlockTechId))
                return BuildResult.Fail("该走廊尚未解锁。");
            // Corridors are single cells and ignore rotation.
            width = 1;
            height = 1;
            cost = corridor.Cost;
            tags = corridor.Tags;
        }
        else
        {
            var room = registry.GetRoom(definitionId);
            if (room is null)
                return BuildResult.Fail("房间类型不存在。");
            if (!world.IsTechUnlocked(room.UnlockTechId))
                return BuildResult.Fail("该房间尚未解锁。");

            // Rooms use the rotated footprint for every check that follows.
            var (rw, rh) = GetRotatedSize(room.DefaultWidth, room.DefaultHeight, rotation);
            width = rw;
            height = rh;
            cost = room.Cost;
            tags = room.Tags;

            if (room.RequiredFloor is { } reqFloor && reqFloor != targetFloor)
                return BuildResult.Fail($"该设施只能建造在{SiteFloorHelper.GetDisplayName(reqFloor)}。");

            var (okMax, reasonMax) = BuildAvailability.CheckMaxPerSite(world, room);
            if (!okMax)
                return BuildResult.Fail(reasonMax!);

            var (okTempLimit, reasonTempLimit) = TempContainmentHelper.CheckTempZoneLimit(
                world, room, targetFloor, x, y, width, height);
            if (!okTempLimit)
                return BuildResult.Fail(reasonTempLimit!);

            if (tags.HasFlag(RoomTags.RequiresStorageAdjacency) && !map.HasAdjacentStorage(x, y, width, height, registry))
                return BuildResult.Fail("生产车间必须邻接仓储室。");

            var (okPower, powerReason) = PowerPlacementHelper.Check(world, room, targetFloor, x, y, width, height);
            if (!okPower)
                return BuildResult.Fail(powerReason!);

            // A room must touch a corridor only when this floor already has at least one corridor,
            // so the first room on an empty floor is allowed. Checkpoints are exempt because they
            // sit on corridors.
            bool checkpoint = tags.HasFlag(RoomTags.Checkpoint);
            if (!checkpoint && !map.HasAdjacentCorridor(x, y, width, height))
            {
                if (map.Structures.Any(s => s.IsCorridor))
                    return BuildResult.Fail("房间必须邻接走廊。");
            }

            // A checkpoint must cover cells that CanReplaceCorridorFootprint accepts, and it must
            // straddle a boundary between two zones.
            if (checkpoint)
            {
                if (!CheckpointPlacementHelper.CanReplaceCorridorFootprint(map, x, y, width, height))
                    return BuildResult.Fail("检查点只能建造在走廊上。");
                if (!CheckpointPlacementHelper.IsZoneJunction(zoneMap, x, y, width, height))
                    return BuildResult.Fail("检查点只能建造在两个区域的交界处。");
            }

            if (VerticalConnectorSystem.IsVerticalLink(room)
                && !VerticalConnectorSystem.CanPlaceConnector(world, definitionId, targetFloor, x, y))
                return BuildResult.Fail("该位置无法放置竖井。");
        }

        // Checkpoints skip CanPlace because their cells are expected to hold corridor. Those
        // corridor pieces are removed before the checkpoint is placed.
        if (isCorridor)
        {
            if (!map.CanPlace(definitionId, x, y, width, height, isCorridor: true))
                return BuildResult.Fail("该位置无法放置。");
        }
        else if (!tags.HasFlag(RoomTags.Checkpoint) && !map.CanPlace(definitionId, x, y, width, height, isCorridor: false))
            return BuildResult.Fail("该位置无法放置。");

        if (SitePollutionSystem.BlocksPlacement(world, targetFloor, x, y, width, height))
            return BuildResult.Fail("目标区域存在 breach 污染，须先净化。");

        if (WarheadSectorSystem.BlocksNuclearSectorBuild(world, targetFloor, x, y, width, height))
            return BuildResult.Fail("目标区域处于核辐射禁区，须等待禁建期结束或完成净化。");

        if (ChemicalSealProtocolSystem.BlocksSectorBuild(world, targetFloor, x, y, width, height))
            return BuildResult.Fail("目标区域处于化学禁建期，须等待禁建期结束或完成净化。");

        if (SectorFallenSystem.BlocksPlacement(world, targetFloor, x, y, width, height))
            return BuildResult.Fail("该分区已沦陷，施工暂停直至净化完成。");

        // Only rooms can penetrate vertically. Without a plan, the build uses just the target
        // floor.
        VerticalConnectorSystem.VerticalPenetrationPlan? vertPlan = null;
        bool penetratesVertical = !isCorridor
                                  && registry.GetRoom(definitionId) is not null
                                  && VerticalConnectorSystem.TryPlanVerticalPenetration(
                                      world, definitionId, targetFloor, x, y, width, height, out vertPlan);
        IReadOnlyList<SiteFloor> createdFloors = penetratesVertical && vertPlan is not null
            ? vertPlan.PlacementFloors
            : new[] { targetFloor };

        // The per-floor cost is multiplied by the number of floors. For example, 5000 over three
        // floors is 15000, and a discount of 2000 leaves a net cost of 13000.
        int totalCost = cost * createdFloors.Count;
        int discount = WorkshopMaterialSystem.GetAvailableBuildDiscount(world, totalCost);
        int netCost = totalCost - discount;
        if (world.Balance < netCost)
            return BuildResult.Fail(penetratesVertical && createdFloors.Count > 1
                ? $"资金不足（含贯通 {createdFloors.Count} 层，需 ¥{netCost:N0}）。"
                : "资金不足。");

        // The balance drops by the amount DeductSpend returns. The discount is consumed only after
        // the funds check has passed.
        world.Balance -= ProjectBudgetSystem.DeductSpend(
            world, ProjectBudgetCategory.Construction, netCost);
        WorkshopMaterialSystem.ConsumeBuildDiscount(world, discount);

        if (!isCorridor && tags.HasFlag(RoomTags.Checkpoint))
            RemoveCorridorFootprint(map, x, y, width, height);

        PlacedStructure? primaryInstance = null;
        // One instance per floor, all sharing the plan's LinkGroupId. primaryInstance is the first
        // in createdFloors order, and it is the one returned.
        foreach (var placeFloor in createdFloors)
        {
            var placeMap = world.Site.GetMap(placeFloor);
            if (!isCorridor && tags.HasFlag(RoomTags.Checkpoint) && placeFloor == targetFloor)
                RemoveCorridorFootprint(placeMap, x, y, width, height);

            var instance = new PlacedStructure
            {
                DefinitionId = definitionId,
                GridX = x,
                GridY = y,
                Width = width,
                Height = height,
                Rotation = rotation,
                IsCorridor = isCorridor,
                Floor = placeFloor,
                LinkGroupId = penetratesVertical ? vertPlan!.LinkGroupId : null,
                ThrottleNormallyClosed = isCorridor
                    && TopologyHelper.IsThrottleCorridor(registry.GetCorridor(definitionId)),
            };
            VerticalEvacuationPolicy.ApplyDefaultEvacGrade(instance);
            int buildWork = ConstructionSystem.GetRequiredWorkMinutes(world, definitionId, isCorridor);
            // Structures start as construction projects sized by GetRequiredWorkMinutes, not as
            // finished rooms.
            ConstructionSystem.BeginNewBuild(instance, buildWork);
            placeMap.Place(instance);
            primaryInstance ??= instance;
        }

        string? name = isCorridor
            ? registry.GetCorridor(definitionId)?.Name
            : registry.GetRoom(definitionId)?.Name;
        int projectWork = ConstructionSystem.GetRequiredWorkMinutes(world, definitionId, isCorridor);
        if (penetratesVertical && createdFloors.Count > 1)
        {
            var floorList = string.Join("、", createdFloors.Select(SiteFloorHelper.GetDisplayName));
            world.AddEvent("施工立项",
                $"已在 {floorList} 同步立项 {name}（贯通竖井），各层需工程组施工 {ConstructionSystem.FormatDuration(projectWork)}。",
                GameEventSeverity.Info);
        }
        else
        {
            world.AddEvent("施工立项",
                $"已在{SiteFloorHelper.GetDisplayName(targetFloor)}立项 {name}，需工程组施工 {ConstructionSystem.FormatDuration(projectWork)}。",
                GameEventSeverity.Info);
        }

        // The default reminder stays unless one of the conditions below applies. The chain is
        // else-if, so only the first matching advisory replaces it.
        string? warning = "需工程师处于工作中并在工地附近，施工才会推进。";
        if (!isCorridor && registry.GetRoom(definitionId) is { } placedRoom)
        {
            // The zone is sampled at the footprint centre cell. For example, x = 4 and width = 3
            // gives column 5.
            var placementZone = zoneMap.GetZone(x + width / 2, y + height / 2);

            if (penetratesVertical && vertPlan!.SkippedFloors.Count > 0)
            {
                var skipped = string.Join("、", vertPlan.SkippedFloors.Select(SiteFloorHelper.GetDisplayName));
                warning = $"相邻层 {skipped} 无法贯通（无走廊或格子被占用），仅已在可放置楼层立项。";
            }
            else if (placedRoom.AllowedZones is { Length: > 0 }
                     && placementZone != SiteZone.Unassigned
                     && !placedRoom.AllowedZones.Contains(placementZone))
            {
                warning = $"建议建造在 {string.Join("/", placedRoom.AllowedZones.Select(SiteZoneHelper.GetShortName))}" +
                          $"（当前：{SiteZoneHelper.GetDisplayName(placementZone)}）。";
            }
            else if (placedRoom.Tags.HasFlag(RoomTags.Containment)
                     && placedRoom.Zone != SiteZone.Unassigned
                     && placementZone != placedRoom.Zone
                     && placementZone != SiteZone.Unassigned)
            {
                warning = "非首选区域建造，突破风险上升。";
            }
            else if (!placedRoom.Tags.HasFlag(RoomTags.Containment)
                     && (placementZone is SiteZone.LightContainment or SiteZone.HeavyContainment))
                warning = "在收容区内建造后勤/行政设施，可能影响分区合规。";
            else if (placementZone == SiteZone.Unassigned)
                warning = "未划分区域，建议在建造页使用「区域划分」标注分区。";
            else if (TopologyHelper.RequiresSectorCertification(placementZone)
                     && !SectorCertificationSystem.IsCertified(world, targetFloor, placementZone))
                warning = $"{SiteZoneHelper.GetDisplayName(placementZone)} 未经分区认证，突破风险上升。";
            else if (DeepStructuralAssessmentSystem.RequiresAssessment(targetFloor, placementZone, placedRoom)
                     && !DeepStructuralAssessmentSystem.IsAssessed(world, targetFloor, placementZone))
                warning = "深层 HCZ 未完成的承重评估，施工可能引发结构沉降。";
            else if (ConstructionNoiseSystem.NeedsShedWarning(
                         world, targetFloor, x, y, width, height, projectWork))
                warning = "大型工地邻近 Euclid 收容单元，建议铺设施工隔离工棚（room.construction.shed）。";
            else if (placedRoom.Tags.HasFlag(RoomTags.Containment)
                     && !string.IsNullOrEmpty(placedRoom.AllowedScpId))
            {
                var scpDef = world.ScpRegistry.Get(placedRoom.AllowedScpId!);
                if (scpDef?.RequiresGroundwaterMonitoring == true)
                {
                    // A temporary structure holding only position and size, used just for the well
                    // coverage query. It is never placed on a map.
                    var preview = new PlacedStructure
                    {
                        DefinitionId = placedRoom.Id,
                        GridX = x,
                        GridY = y,
                        Width = width,
                        Height = height,
                    };
                    if (!GroundwaterMonitoringSystem.HasWellCoverage(world, preview, targetFloor))
                        warning = "106/682 区域未部署地下水位监测井，渗水可能引发地基损伤。";
                }
            }
        }
        else if (isCorridor && definitionId == "corridor.standard")
        {
            foreach (var (room, roomFloor) in world.GetAllRoomsWithFloor())
            {
                if (string.IsNullOrEmpty(room.AssignedScpId))
                    continue;
                if (world.ScpRegistry.Get(room.AssignedScpId)?.RequiresBioSealedAdjacency != true)
                    continue;
                if (roomFloor != targetFloor)
                    continue;

                warning = "生物危害收容单元邻近建议铺设生物密封走廊（corridor.bio.sealed）。";
                break;
            }
        }

        // Power is recomputed after placement so the new structures are included.
        PowerSystem.Update(world);

        return BuildResult.Ok(primaryInstance, warning);
    }

    /// <summary>
    /// refund is zeroed first, so every refusal path reports no refund.
    /// </summary>
    public bool TryDemolish(GameWorld world, Guid instanceId, out decimal refund)
    {
        refund = 0m;
        var (found, floor) = world.Site.FindStructure(instanceId);
        if (found is null)
            return false;

        if (world.ActiveScpTransfer is not null
            && (world.ActiveScpTransfer.SourceRoomId == instanceId
                || world.ActiveScpTransfer.TargetRoomId == instanceId))
        {
            world.AddEvent("设施拆除", "SCP 押送进行中，无法拆除相关设施。", GameEventSeverity.Warning);
            return false;
        }

        if (!found.IsCorridor && found.AssignedScpId is not null)
        {
            var demoRoom = world.RoomRegistry.GetRoom(found.DefinitionId);
            if (TempContainmentHelper.IsTemporaryContainment(demoRoom))
                world.AddEvent("设施拆除", "临时收容间仍收容 SCP，无法拆除。", GameEventSeverity.Warning);
            else
                world.AddEvent("设施拆除", "请先将 SCP 押送至同区域临时收容间后再拆除。", GameEventSeverity.Warning);
            return false;
        }

        if (found.IsUpgrading)
        {
            var room = world.RoomRegistry.GetRoom(found.DefinitionId);
            world.AddEvent("设施升级", $"{room?.Name ?? "设施"} 升级施工中，无法拆除。", GameEventSeverity.Warning);
            return false;
        }

        // The refund is computed from the structure before it is removed.
        var (refundAmount, refundRate) = DemolitionRefundSystem.CalculateRefund(found, world.RoomRegistry);
        refund = refundAmount;

        if (!found.IsCorridor)
        {
            // Breach history is read before MarkRoomPollution, so the marking made here does not
            // count toward it.
            bool hadBreachHistory = found.HadBreachHistory || SitePollutionSystem.IsRoomPolluted(world, found, floor);
            SitePollutionSystem.MarkRoomPollution(world, found, floor);
            FormerDirectorLogSystem.OnRoomDemolished(world, instanceId, hadBreachHistory);
        }
        else
            FormerDirectorLogSystem.OnRoomDemolished(world, instanceId, false);

        // Gate and checkpoint status are captured before removal, because the structure is gone
        // afterwards. The door systems are then resynced to the new layout.
        bool wasGate = !found.IsCorridor && found.DefinitionId.StartsWith("room.gate.", StringComparison.Ordinal);
        bool wasCheckpoint = CheckpointPlacementHelper.IsCheckpoint(found);
        world.Site.GetMap(floor).Remove(instanceId);
        if (wasGate)
            GateDoorSystem.SyncFromWorld(world);
        if (wasCheckpoint)
            CheckpointDoorSystem.SyncFromWorld(world);

        if (refund > 0)
            world.Balance += refund;

        var refundText = refund > 0
            ? $"回收 ¥{refund:N0}（残值 {DemolitionRefundSystem.FormatRateLabel(refundRate)}）"
            : "无残值回收";
        world.AddEvent("拆除完成", $"设施已拆除，{refundText}。", GameEventSeverity.Info);
        return true;
    }

    public static (int Width, int Height) GetRotatedSize(int w, int h, int rotation)
        => rotation % 2 == 0 ? (w, h) : (h, w);

    /// <summary>
    /// Collects the distinct corridor ids under the footprint first and then removes them, so the
    /// map is not changed while it is being scanned.
    /// </summary>
    private static void RemoveCorridorFootprint(SiteMap map, int x, int y, int width, int height)
    {
        var instanceIds = new HashSet<Guid>();
        for (var dy = 0; dy < height; dy++)
        {
            for (var dx = 0; dx < width; dx++)
            {
                var structure = map.GetStructureAt(x + dx, y + dy);
                if (structure is not null && structure.IsCorridor)
                    instanceIds.Add(structure.InstanceId);
            }
        }

        foreach (var id in instanceIds)
            map.Remove(id);
    }
}
