/*
 * Runs one escorted move of a contained SCP between two rooms on the same floor and in the same
 * Light or Heavy containment zone, with world.ActiveScpTransfer holding the operation.
 * TryStartTransfer checks the rooms, zone and security, picks escorts and sends them to the source
 * room centre. UpdateMovement then works in two phases. It waits for every escort to arrive,
 * orders the SCP toward the target and sets ScpEnRoute. It then waits for the SCP to reach the
 * target centre and completes the move. The operation is cancelled if either room disappears or
 * the source stops holding the SCP. RestoreAfterLoad re-issues the movement orders after a save is
 * loaded.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;
using FendeZa.Core.World;

/// <summary>SCP 内部押送（M3-D）：安保派遣、移动、同一收容区内迁移。</summary>
public static class ScpTransferSystem
{
    /// <summary>
    /// Distance in map units that counts as arrived, used for both escorts and the SCP.
    /// </summary>
    private const float ArrivalThreshold = 28f;

    public static int CountAvailableSecurity(GameWorld world, SiteFloor? floor = null)
    {
        // Reports zero while any transfer runs, since only one operation can exist at a time.
        if (world.ActiveScpTransfer != null)
            return 0;
        // Same filter as PickEscorts, except that the floor is optional here.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security &&
            !p.HasManualOrder &&
            p.CassieDirective == CassieDirective.None &&
            !p.Evacuated &&
            (!floor.HasValue || p.Floor == floor.Value));
    }

    public static PlacedStructure? FindEmptyDedicatedRoomForScp(
        GameWorld world,
        string scpId,
        SiteZone zone,
        SiteFloor floor)
    {
        var scpDef = world.ScpRegistry.Get(scpId);
        // Returns the first matching room in GetAllRoomsWithFloor order.
        foreach (var (room, roomFloor) in world.GetAllRoomsWithFloor())
        {
            if (roomFloor != floor)
                continue;
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (!TempContainmentHelper.IsDedicatedContainment(def))
                continue;
            if (room.IsUnderConstruction || !string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            if (TempContainmentHelper.GetRoomZone(world, room) != zone)
                continue;
            if (!string.IsNullOrEmpty(def!.AllowedScpId) && def.AllowedScpId != scpId)
                continue;
            // The containment-level check is skipped when the SCP is not in the registry.
            if (scpDef != null && def.ContainmentLevel < scpDef.RequiredContainmentLevel)
                continue;
            return room;
        }

        return null;
    }

    public static (bool Ok, string? Error) TryStartTransfer(GameWorld world, Guid sourceRoomId, Guid targetRoomId,
        string scpId)
    {
        if (world.ActiveScpTransfer != null)
            return (false, "已有 SCP 押送任务进行中。");

        var source = world.FindStructure(sourceRoomId);
        var target = world.FindStructure(targetRoomId);
        if (source == null || target == null)
            return (false, "无效的收容单元。");
        // The source must hold exactly this SCP, and the target must be empty.
        if (source.AssignedScpId != scpId)
            return (false, "源收容单元未收容该 SCP。");
        if (!string.IsNullOrEmpty(target.AssignedScpId))
            return (false, "目标收容单元已被占用。");

        var sourceFloor = world.GetStructureFloor(sourceRoomId);
        var targetFloor = world.GetStructureFloor(targetRoomId);
        if (sourceFloor != targetFloor)
            return (false, "首版仅支持同楼层押送。");

        var srcZone = TempContainmentHelper.GetRoomZone(world, source);
        var dstZone = TempContainmentHelper.GetRoomZone(world, target);
        // Both zones must match, and the shared zone must be Light or Heavy containment.
        if (srcZone != dstZone ||
            srcZone is not (SiteZone.LightContainment or SiteZone.HeavyContainment))
            return (false, "押送须在相同收容区域内进行。");

        var scpDef = world.ScpRegistry.Get(scpId);
        if (scpDef == null)
            return (false, "未知 SCP。");

        var targetDef = world.RoomRegistry.GetRoom(target.DefinitionId);
        if (targetDef == null)
            return (false, "无效目标设施。");
        // Only dedicated rooms enforce AllowedScpId. A temporary target accepts any SCP.
        if (TempContainmentHelper.IsDedicatedContainment(targetDef) &&
            !string.IsNullOrEmpty(targetDef.AllowedScpId) &&
            targetDef.AllowedScpId != scpId)
            return (false, "目标专用收容间不匹配。");

        var required = ScpTransferBalance.GetRequiredSecurity(scpDef);
        // Escorts come only from the source floor, and the first qualifying guards in personnel
        // order are taken.
        var escorts = PickEscorts(world, sourceFloor, required);
        if (escorts.Count < required)
            return (false, $"安保人数不足（需要 {required} 人，可用 {escorts.Count} 人）。");

        var op = new ScpTransferOperation
        {
            ScpId = scpId,
            SourceRoomId = sourceRoomId,
            TargetRoomId = targetRoomId,
            RequiredSecurity = required,
            EscortStaffIds = escorts.Select(e => e.Id).ToList()
        };
        // The operation is stored before any order is given, so CountAvailableSecurity reports
        // zero from this point.
        world.ActiveScpTransfer = op;

        var sourcePoint = MapEntityHelper.RoomCenter(world.Site.GetMap(sourceFloor), source);
        for (var i = 0; i < escorts.Count; i++)
            EntityPositionSystem.OrderStaffToPoint(world, escorts[i], sourcePoint, sourceFloor, i);

        var name = scpDef.Name;
        world.AddEvent("SCP 押送", $"已派遣 {required} 名安保押送 {name}。", GameEventSeverity.Info);

        return (true, null);
    }

    public static void UpdateMovement(GameWorld world)
    {
        var op = world.ActiveScpTransfer;
        if (op == null)
            return;

        var source = world.FindStructure(op.SourceRoomId);
        var target = world.FindStructure(op.TargetRoomId);
        if (source == null || target == null)
        {
            CancelTransfer(world, "押送目标已失效。");
            return;
        }

        // If the SCP is no longer assigned to the source, for example after it was reassigned, the
        // transfer is cancelled.
        if (source.AssignedScpId != op.ScpId)
        {
            CancelTransfer(world, "押送源收容状态已变化。");
            return;
        }

        var floor = world.GetStructureFloor(op.SourceRoomId);
        var sourcePoint = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), source);

        if (!op.ScpEnRoute)
        {
            // Phase one: the SCP is not moved until every listed escort stands at the source room
            // centre.
            if (!AllEscortsArrived(world, op, sourcePoint, floor))
                return;

            // Takes the first entity with this definition ID; its loose state is not checked.
            var scp = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == op.ScpId);
            if (scp == null)
            {
                CancelTransfer(world, "未找到 SCP 实体。");
                return;
            }

            var targetFloor = world.GetStructureFloor(op.TargetRoomId);
            EntityPositionSystem.OrderScpToRoom(world, scp, target, targetFloor);
            // Later ticks skip phase one and only watch the SCP's distance to the target.
            op.ScpEnRoute = true;
            return;
        }

        var scpEntity = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == op.ScpId);
        if (scpEntity == null)
        {
            CancelTransfer(world, "未找到 SCP 实体。");
            return;
        }

        var targetPoint = MapEntityHelper.RoomCenter(world.Site.GetMap(world.GetStructureFloor(op.TargetRoomId)), target);
        if (!MapEntityHelper.HasArrived(scpEntity.PosX, scpEntity.PosY, targetPoint.X, targetPoint.Y, ArrivalThreshold))
            return;

        // Room reassignment happens only here, after the SCP arrives, so a cancelled transfer
        // leaves the source room holding the SCP.
        CompleteTransfer(world, op, source, target);
    }

    public static bool TryAutoTransferFromTempToDedicated(
        GameWorld world,
        PlacedStructure newRoom,
        string scpId)
    {
        var zone = TempContainmentHelper.GetRoomZone(world, newRoom);
        var floor = world.GetStructureFloor(newRoom.InstanceId);
        // Looks for a temporary room holding the SCP in the same zone and on the same floor. If
        // there is none, it returns false without an event.
        var tempRoom = TempContainmentHelper.FindTempRoomWithScp(world, scpId, zone, floor);
        if (tempRoom == null)
            return false;

        var (ok, error) = TryStartTransfer(world, tempRoom.InstanceId, newRoom.InstanceId, scpId);
        // A failed attempt posts a warning with the error text, and the SCP stays in its temporary
        // room.
        if (!ok && error != null)
        {
            var name = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
            world.AddEvent("SCP 押送受阻", $"{name} 无法自动迁入新建收容间：{error}", GameEventSeverity.Warning);
        }

        return ok;
    }

    /// <summary>
    /// Takes at most count guards, so a short list tells TryStartTransfer there is not enough
    /// security.
    /// </summary>
    private static List<StaffMember> PickEscorts(GameWorld world, SiteFloor floor, int count) =>
        world.Personnel
            .Where(p =>
                p.Type == PersonnelType.Security &&
                !p.HasManualOrder &&
                p.CassieDirective == CassieDirective.None &&
                !p.Evacuated &&
                p.Floor == floor)
            .Take(count)
            .ToList();

    private static bool AllEscortsArrived(
        GameWorld world,
        ScpTransferOperation op,
        Vector2F point,
        SiteFloor floor)
    {
        foreach (var id in op.EscortStaffIds)
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == id);
            // Escorts no longer in personnel are skipped, so they do not stall phase one.
            if (staff == null)
                continue;
            // An escort on another floor blocks arrival even if its coordinates would match.
            if (staff.Floor != floor)
                return false;
            if (!MapEntityHelper.HasArrived(staff.PosX, staff.PosY, point.X, point.Y, ArrivalThreshold))
                return false;
        }

        // Checks the stored ID count against the requirement, not how many escorts are still
        // present.
        return op.EscortStaffIds.Count >= op.RequiredSecurity;
    }

    private static void CompleteTransfer(
        GameWorld world,
        ScpTransferOperation op,
        PlacedStructure source,
        PlacedStructure target)
    {
        var scpId = op.ScpId;
        var scpDef = world.ScpRegistry.Get(scpId);
        var targetDef = world.RoomRegistry.GetRoom(target.DefinitionId);

        // Clears the source, including any temporary expiry, so it can take a new SCP.
        source.AssignedScpId = null;
        source.ContainmentStatus = ContainmentStatus.Empty;
        source.TempContainmentExpiresAtMinute = 0;

        target.AssignedScpId = scpId;
        if (TempContainmentHelper.IsTemporaryContainment(targetDef))
        {
            target.ContainmentStatus = ContainmentStatus.Secure;
            // A temporary target gets a fresh 20-minute expiry. Both branches mark the room Secure
            // and reset degradation.
            target.TempContainmentExpiresAtMinute = world.GameMinute + 20;
            TempContainmentDegradationSystem.ResetForRoom(target);
        }
        else
        {
            target.ContainmentStatus = ContainmentStatus.Secure;
            target.TempContainmentExpiresAtMinute = 0;
            TempContainmentDegradationSystem.ResetForRoom(target);
        }

        // Opens a transfer access window on the target before the measure, observation and network
        // hooks react to the new assignment.
        DualAuthAccessSystem.BeginAccessWindow(world, target, DualAuthReason.Transfer, scpId);
        ContainmentMeasureHelper.SyncMeasuresOnAssign(world, target, scpId);
        ObservationRotationSystem.OnScpAssigned(world, target, scpId);
        if (scpDef != null)
            NetworkIsolationSystem.OnScpAssigned(world, target, scpDef);

        ReleaseEscorts(world, op);
        // Cleared before SyncScpEntities, so entity sync already sees no active transfer.
        world.ActiveScpTransfer = null;
        EntityPositionSystem.SyncScpEntities(world);

        var name = scpDef?.Name ?? scpId;
        var roomName = targetDef?.Name ?? "收容单元";
        world.AddEvent("押送完成", $"{name} 已迁入 {roomName}。", GameEventSeverity.Info);
    }

    private static void CancelTransfer(GameWorld world, string reason)
    {
        // Escorts are returned to patrol before the operation is dropped. A warning event is
        // posted even when nothing was active.
        if (world.ActiveScpTransfer != null)
            ReleaseEscorts(world, world.ActiveScpTransfer);

        world.ActiveScpTransfer = null;
        world.AddEvent("SCP 押送取消", reason, GameEventSeverity.Warning);
    }

    /// <summary>读档后恢复进行中的押送目标点。</summary>
    public static void RestoreAfterLoad(GameWorld world)
    {
        var op = world.ActiveScpTransfer;
        if (op == null)
            return;

        var source = world.FindStructure(op.SourceRoomId);
        var target = world.FindStructure(op.TargetRoomId);
        // An invalid operation is dropped without an event, because the rooms no longer match the
        // saved state.
        if (source == null || target == null || source.AssignedScpId != op.ScpId)
        {
            world.ActiveScpTransfer = null;
            return;
        }

        var floor = world.GetStructureFloor(op.SourceRoomId);
        var sourcePoint = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), source);

        if (!op.ScpEnRoute)
        {
            // Re-issues each escort order with its original index, matching TryStartTransfer.
            for (var i = 0; i < op.EscortStaffIds.Count; i++)
            {
                var staff = world.Personnel.FirstOrDefault(p => p.Id == op.EscortStaffIds[i]);
                if (staff != null)
                    EntityPositionSystem.OrderStaffToPoint(world, staff, sourcePoint, floor, i);
            }

            return;
        }

        var scp = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == op.ScpId);
        if (scp == null)
        {
            world.ActiveScpTransfer = null;
            return;
        }

        var targetFloor = world.GetStructureFloor(op.TargetRoomId);
        // In the SCP phase, only the SCP's order is restored; escorts keep whatever orders they
        // had when the game was saved.
        EntityPositionSystem.OrderScpToRoom(world, scp, target, targetFloor);
    }

    private static void ReleaseEscorts(GameWorld world, ScpTransferOperation op)
    {
        foreach (var id in op.EscortStaffIds)
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == id);
            // IDs with no matching staff are skipped, and the rest go back to patrol.
            if (staff != null)
                EntityPositionSystem.ReleaseSecurityToPatrol(staff);
        }
    }
}
