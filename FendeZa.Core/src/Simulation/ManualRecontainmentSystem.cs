/*
 * Runs two player-started operations: escorting a loose SCP entity back into an empty, powered
 * containment room, and restoring an object whose assigned room is in a failure state. TryStart
 * and TryRecoverObject check their conditions and store one operation record on the world, in
 * ActiveRecontainment or ActiveObjectRecovery. Update is then called every tick with elapsed
 * seconds and advances both records. Each operation adds hold seconds only while its guard and
 * position conditions hold, drops back to zero as soon as they fail, and completes once the hold
 * reaches its threshold. Completion or CancelOperation clears the records and sends security back
 * to patrol.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class ManualRecontainmentSystem
{
    /// <summary>
    /// Number of security staff that must stand within ObjectRecoverySearchRadius of the failed
    /// room's centre, both to start an object recovery and to keep its timer running.
    /// </summary>
    private const int ObjectRecoveryMinGuards = 1;
    /// <summary>
    /// Seconds of unbroken guard presence an object recovery needs; any tick below the guard
    /// minimum resets the count to zero.
    /// </summary>
    private const float ObjectRecoveryMinSeconds = 20f;
    /// <summary>
    /// Seconds the entity must stay inside the target room, with enough guards near it, before
    /// recontainment completes.
    /// </summary>
    private const float EntityRecontainHoldSeconds = 45f;
    /// <summary>
    /// Map-unit radius around the room centre used to count guards for object recovery;
    /// EntityEscortRadius is the same kind of radius around the entity itself.
    /// </summary>
    private const float ObjectRecoverySearchRadius = 84f;
    private const float EntityEscortRadius = 84f;

    /// <summary>
    /// Checks run in order, and the first one that fails returns its message and changes nothing:
    /// no recontainment is running, the entity is loose, the definition is known, a room is
    /// available, and there are enough security staff.
    /// </summary>
    public static (bool Success, string? Error) TryStart(GameWorld world, string scpDefinitionId)
    {
        if (world.ActiveRecontainment != null)
            return (false, "已有进行中的收容规程任务。");

        var scp = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == scpDefinitionId);
        if (scp == null)
            return (false, "该异常未处于失控状态。");

        var def = world.ScpRegistry.Get(scpDefinitionId);
        if (def == null)
            return (false, "未知异常实体。");

        var room = RecontainmentSystem.FindRecontainmentRoom(world, def);
        if (room == null)
            return (false, "无可用收容单元（需通电、等级达标且空置）。");

        var guardCount = world.Personnel.Count(p => p.Type == PersonnelType.Security);
        // The threat level is halved with integer division and the result is at least 1. For
        // example, threat 1 gives 0 and is raised to 1, threat 5 gives 2 and threat 6 gives 3.
        // This counts every security member on site; the nearby count is enforced later, in
        // UpdateEntityRecontainment.
        var required = Math.Max(1, def.ThreatLevel / 2);
        if (guardCount < required)
            return (false, $"安保编制不足，至少需要 {required} 名安保人员。");

        // Only the definition id and the room instance id are stored, so each tick looks the
        // entity and the room up again.
        world.ActiveRecontainment = new ActiveRecontainmentOperation
        {
            ScpDefinitionId = scpDefinitionId,
            TargetRoomId = room.InstanceId
        };

        ScpRecontainFailureSystem.OnOperationStarted(world, scpDefinitionId);
        DualAuthAccessSystem.BeginAccessWindow(
            world,
            room,
            DualAuthReason.Recontainment,
            scpDefinitionId);

        // Clearing the hunt target stops the entity from pursuing a person while it is being
        // guided to the room.
        scp.HuntTargetPersonId = null;

        // Every security member gets the escort directive, not just those nearby. Dropping
        // HasManualOrder lets AssignSecurityEscort move them.
        foreach (var staff in world.Personnel.Where(p => p.Type == PersonnelType.Security))
        {
            staff.CassieDirective = CassieDirective.RecontainScp;
            staff.HasManualOrder = false;
        }

        var roomName = world.RoomRegistry.GetRoom(room.DefinitionId)?.Name ?? "收容单元";
        world.AddEvent("收容规程", $"已对 {def.Name} 启动手动收容规程，目标：{roomName}。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);

        // The interim-protocol mail is sent only while the formal protocol is still locked. Its
        // progress out of 10 matches the count at which CompleteOperation unlocks the measures.
        if (!ContainmentMeasureHelper.IsProtocolUnlocked(world, scpDefinitionId))
        {
            var progress = ContainmentMeasureHelper.GetManualRecontainProgress(world, scpDefinitionId);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.recontain.start.{scpDefinitionId}.{world.GameMinute}",
                Sender = "站点安保部",
                Subject = "临时收容规程 — " + def.Name,
                Body = $"安保部队已按临时规程押送 {def.Name}。正式收容措施尚未解锁（进度 {progress}/{10}）。\n\n" +
                       "完成科研「收容规程」或累计 10 次成功手动收容可解锁专属措施并降低突破风险。",
                GameMinute = world.GameMinute
            });
        }

        return (true, null);
    }

    public static void Update(GameWorld world, float deltaSeconds)
    {
        // Entity recontainment is advanced before object recovery, and both use the same elapsed
        // seconds for their hold timers.
        UpdateEntityRecontainment(world, deltaSeconds);
        UpdateObjectRecovery(world, deltaSeconds);
    }

    public static (bool Success, string? Error) TryRecoverObject(GameWorld world, string scpDefinitionId)
    {
        // Refused while either kind of operation is running.
        if (world.ActiveObjectRecovery != null)
            return (false, "已有进行中的封存/复位任务。");

        if (world.ActiveRecontainment != null)
            return (false, "已有进行中的收容规程任务。");

        // Takes the first room assigned to this SCP whose failure kind is not None.
        var room = world.GetAllRooms().FirstOrDefault(r =>
            r.AssignedScpId == scpDefinitionId &&
            r.ObjectFailureKind != ObjectFailureKind.None);
        if (room == null)
            return (false, "该异常未处于原位失效状态。");

        var def = world.ScpRegistry.Get(scpDefinitionId);
        if (def == null)
            return (false, "未知异常。");

        // Guards must already be inside the search radius when the operation starts, not just
        // somewhere on site.
        var guards = CountGuardsNearRoom(world, room);
        if (guards < ObjectRecoveryMinGuards)
            return (false, $"至少需要 {ObjectRecoveryMinGuards} 名安保人员进驻失效单元。");

        world.ActiveObjectRecovery = new ActiveObjectRecoveryOperation
        {
            RoomId = room.InstanceId,
            ScpDefinitionId = scpDefinitionId
        };

        world.AddEvent("封存/复位", $"已对 {def.Name} 启动封存/复位规程，安保正在进驻失效单元。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);

        return (true, null);
    }

    private static void UpdateEntityRecontainment(GameWorld world, float deltaSeconds)
    {
        var op = world.ActiveRecontainment;
        if (op == null) return;

        // Cancelling with a reason also reports a failure to ScpRecontainFailureSystem, because
        // the entity operation is still set when CancelOperation reads it.
        var entity = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == op.ScpDefinitionId);
        if (entity == null)
        {
            CancelOperation(world, "目标异常已不存在。");
            return;
        }

        var scpDef = world.ScpRegistry.Get(op.ScpDefinitionId);
        if (scpDef == null)
        {
            CancelOperation(world, "未知异常。");
            return;
        }

        var room = world.FindStructure(op.TargetRoomId);
        if (room == null)
        {
            CancelOperation(world, "目标收容单元不可用。");
            return;
        }

        // The escort is re-assigned on every tick, before the position check, so guards keep
        // following the entity whether or not it is in the room yet.
        AssignSecurityEscort(world, entity);

        // While the entity is outside the room, its progress resets and it is steered toward a
        // point inside the room.
        if (!IsScpInRoom(world, entity, room))
        {
            op.HoldSeconds = 0;
            GuideScpToRoom(world, entity, room);
            return;
        }

        // Counts guards on the entity's floor within EntityEscortRadius of the entity and applies
        // the same requirement formula as TryStart. For example, threat 4 needs 2 guards nearby
        // for 45 unbroken seconds, which is 90 ticks of 0.5 seconds each.
        var guardCount = CountGuardsNear(world, entity, scpDef);
        var required = Math.Max(1, scpDef.ThreatLevel / 2);
        if (guardCount < required)
        {
            op.HoldSeconds = 0;
            return;
        }

        op.HoldSeconds += deltaSeconds;
        if (op.HoldSeconds < EntityRecontainHoldSeconds)
            return;

        CompleteOperation(world, entity, scpDef, room, guardCount);
    }

    private static void UpdateObjectRecovery(GameWorld world, float deltaSeconds)
    {
        var op = world.ActiveObjectRecovery;
        if (op == null) return;

        var room = world.FindStructure(op.RoomId);
        var def = world.ScpRegistry.Get(op.ScpDefinitionId);
        // If the room or definition is gone, or the failure was cleared some other way, the record
        // is dropped with no event and no hooks.
        if (room == null || def == null || room.ObjectFailureKind == ObjectFailureKind.None)
        {
            world.ActiveObjectRecovery = null;
            return;
        }

        if (CountGuardsNearRoom(world, room) < ObjectRecoveryMinGuards)
        {
            op.HoldSeconds = 0;
            return;
        }

        op.HoldSeconds += deltaSeconds;
        if (op.HoldSeconds < ObjectRecoveryMinSeconds)
            return;

        // Puts the room back to Secure with no failure, and marks that it has had a breach.
        room.ContainmentStatus = ContainmentStatus.Secure;
        room.ObjectFailureKind = FendeZa.Core.Build.ObjectFailureKind.None;
        room.HadBreachHistory = true;

        // Each id below calls the matching object system's recovery handler; ids not listed only
        // get the generic reset.
        if (def.Id == "scp-914")
            world.Logistics.Scp914OutputSuspended = false;
        if (def.Id == "scp-500")
            world.Logistics.Scp500InventoryCompromised = false;
        if (def.Id == "scp-178")
            Scp178GogglesSystem.OnObjectRecovery(world);
        if (def.Id == "scp-127")
            Scp127CheckoutSystem.OnObjectRecovery(world);
        if (def.Id == "scp-1609")
            Scp1609MulchSystem.OnObjectRecovery(world, room);
        if (def.Id == "scp-261")
            Scp261VendingSystem.OnObjectRecovery(world);
        if (def.Id == "scp-207")
            Scp207ColaSystem.OnObjectRecovery(world);
        if (def.Id == "scp-572")
            Scp572BladeSystem.OnObjectRecovery(world);
        if (def.Id == "scp-1162")
            Scp1162MirrorSystem.OnObjectRecovery(world, room);
        if (def.Id == "scp-198")
            Scp198DoorSystem.OnObjectRecovery(world, room);
        if (def.Id == "scp-1875")
            Scp1875ChessMailSystem.OnObjectRecovery(world);
        if (def.Id == "scp-220")
            Scp220GasLampSystem.OnObjectRecovery(world);
        if (def.Id == "scp-109")
            Scp109CanteenSystem.OnObjectRecovery(world);
        if (def.Id == "scp-102")
            Scp102ApartmentSystem.OnObjectRecovery(world, room);
        if (def.Id == "scp-423")
            Scp423FredBookSystem.OnObjectRecovery(world);
        if (def.Id == "scp-135")
            Scp135MusicLightSystem.OnObjectRecovery(world);
        if (def.Id == "scp-398")
            Scp398TeaServiceSystem.OnObjectRecovery(world);

        // Clears the violent and possessed flags on every person who has either one, whatever the
        // person's type and whichever object was recovered.
        foreach (var dClass in world.Personnel.Where(p => p.ViolentEpisode || p.PossessedBy035))
        {
            dClass.ViolentEpisode = false;
            dClass.PossessedBy035 = false;
        }

        world.AddEvent("封存/复位", $"{def.Name} 已完成封存/复位，收容单元恢复 Secure 状态。",
            GameEventSeverity.Info, GameEventCategory.Unknown);

        FendeZa.Core.Modding.ModHookRegistry.InvokeBreachResolved(
            world, def.Id, room.InstanceId, BreachResolutionMethod.ObjectRecovery);
        MissionSystem.OnRecontain(world);

        // The record is cleared last, after the mod hook and the mission update have run.
        world.ActiveObjectRecovery = null;
    }

    public static void CancelOperation(GameWorld world, string? reason = null)
    {
        // Clears both records even if only one was active, and sends all security back to patrol
        // even when only an object recovery is cancelled.
        if (world.ActiveRecontainment == null && world.ActiveObjectRecovery == null)
            return;

        var cancelledScpId = world.ActiveRecontainment?.ScpDefinitionId;
        world.ActiveRecontainment = null;
        world.ActiveObjectRecovery = null;
        ClearRecontainDirectives(world);

        // A failure is recorded only when an entity operation was active and a reason was given; a
        // call without a reason ends the operation quietly.
        if (!string.IsNullOrEmpty(cancelledScpId) && !string.IsNullOrEmpty(reason))
            ScpRecontainFailureSystem.OnOperationCancelled(world, cancelledScpId, reason);

        if (!string.IsNullOrEmpty(reason))
        {
            world.AddEvent("收容规程", reason, GameEventSeverity.Info, GameEventCategory.Unknown);
        }
    }

    private static void CompleteOperation(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        PlacedStructure room,
        int guardCount)
    {
        // Whether the protocol was unlocked is read before ApplyRecontainment, so the state before
        // this completion decides whether the experience counter goes up.
        var protocolUnlocked = ContainmentMeasureHelper.IsProtocolUnlocked(world, scp.Id);
        RecontainmentSystem.ApplyRecontainment(world, entity, scp, room);

        if (!protocolUnlocked)
        {
            // The counter starts at 0 and goes up once per completion while the protocol is
            // locked. The 9th success sends progress mail showing 9/10. The 10th unlocks the
            // measures and syncs them to every room assigned this SCP, after which the protocol
            // counts as unlocked and the counter stops.
            if (!world.ScpManualRecontainCount.ContainsKey(scp.Id))
                world.ScpManualRecontainCount[scp.Id] = 0;
            world.ScpManualRecontainCount[scp.Id]++;

            var count = world.ScpManualRecontainCount[scp.Id];
            if (count >= 10)
            {
                ContainmentMeasureHelper.UnlockMeasuresFromResearch(world, scp.Id);
                world.AddEvent("收容规程解锁", $"{scp.Name} 的正式收容规程已通过实战经验解锁。",
                    GameEventSeverity.Info, GameEventCategory.Unknown);

                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.protocol.unlock.{scp.Id}.{world.GameMinute}",
                    Sender = "研究部",
                    Subject = "收容规程解锁 — " + scp.Name,
                    Body = $"经 {count} 次临时收容验证，站点已掌握 {scp.Name} 的完整收容措施。突破风险显著降低。",
                    GameMinute = world.GameMinute
                });

                foreach (var r in world.GetAllRooms().Where(x => x.AssignedScpId == scp.Id))
                    ContainmentMeasureHelper.SyncMeasuresOnAssign(world, r, scp.Id);
            }
            else
            {
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.recontain.progress.{scp.Id}.{world.GameMinute}",
                    Sender = "站点安保部",
                    Subject = "临时收容经验 — " + scp.Name,
                    Body = $"手动收容成功。临时经验进度：{count}/{10}。",
                    GameMinute = world.GameMinute
                });
            }
        }

        var roomName = world.RoomRegistry.GetRoom(room.DefinitionId)?.Name ?? "收容单元";
        world.AddEvent("重新收容", $"{scp.Name} 已通过收容规程被 {guardCount} 名安保押送至 {roomName}。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        IncidentNarrative.SendRecontainMail(world, scp.Name, roomName);

        FendeZa.Core.Modding.ModHookRegistry.InvokeBreachResolved(
            world, scp.Id, room.InstanceId, BreachResolutionMethod.ManualRecontain);

        // Runs after everything else, clearing the operation field and returning all security
        // staff to patrol.
        world.ActiveRecontainment = null;
        ClearRecontainDirectives(world);
    }

    private static void AssignSecurityEscort(GameWorld world, ScpMapEntity entity)
    {
        // The slot goes up only for guards actually re-ordered this tick, so those guards get
        // slots 0, 1, 2 and so on.
        var slot = 0;
        foreach (var guard in world.Personnel.Where(p =>
                     p.Type == PersonnelType.Security &&
                     p.CassieDirective == CassieDirective.RecontainScp))
        {
            // A guard is re-ordered toward the entity's current position when it is more than 80
            // units away on the same floor, or when its route has stalled. A guard on another
            // floor is re-ordered only if stalled.
            if (HasReachedEscortTarget(guard, entity) || EntityPositionSystem.IsStaffRouteStalledPublic(guard))
                EntityPositionSystem.OrderStaffCassieMove(world, guard, entity.PosX, entity.PosY, entity.Floor, slot++);
        }
    }

    /// <summary>
    /// Returns true only on the same floor when the squared distance is above 6400, meaning more
    /// than 80 units. For example, dx 60 and dy 60 give 7200, so it returns true.
    /// </summary>
    private static bool HasReachedEscortTarget(StaffMember person, ScpMapEntity entity)
    {
        if (person.Floor != entity.Floor) return false;
        var dx = person.PosX - entity.PosX;
        var dy = person.PosY - entity.PosY;
        return dx * dx + dy * dy > 6400f;
    }

    private static void GuideScpToRoom(GameWorld world, ScpMapEntity entity, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        // The seed is the definition id's hash XOR the game minute, so calls within the same game
        // minute pick the same point. Because string hashes are randomized per process in .NET,
        // the points differ between runs.
        var target = MapEntityHelper.RandomPointInRoom(
            world.Site.GetMap(floor),
            room,
            new Random(entity.ScpDefinitionId.GetHashCode() ^ (int)world.GameMinute));
        EntityPositionSystem.SetScpTargetPublic(world, entity, target, room, floor);
    }

    private static void ClearRecontainDirectives(GameWorld world)
    {
        foreach (var staff in world.Personnel.Where(p => p.Type == PersonnelType.Security))
        {
            staff.CassieDirective = CassieDirective.None;
            EntityPositionSystem.ReleaseSecurityToPatrol(staff);
        }
    }

    private static bool IsScpInRoom(GameWorld world, ScpMapEntity scp, PlacedStructure room)
    {
        // The entity counts as inside only if it is on the room's floor and its position lies in
        // the room on that floor's map.
        var floor = world.GetStructureFloor(room.InstanceId);
        if (scp.Floor != floor) return false;
        var map = world.Site.GetMap(floor);
        return MapEntityHelper.IsPointInRoom(map, room, scp.PosX, scp.PosY);
    }

    private static int CountGuardsNearRoom(GameWorld world, PlacedStructure room)
    {
        // Measures from the room's centre on the room's own floor; guards on other floors are
        // never counted.
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security &&
            p.Floor == floor &&
            Distance(p.PosX, p.PosY, center.X, center.Y) <= ObjectRecoverySearchRadius);
    }

    private static int CountGuardsNear(GameWorld world, ScpMapEntity entity, ScpDefinition scp)
    {
        // Counts security on the entity's floor within EntityEscortRadius of the entity's current
        // position.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security &&
            p.Floor == entity.Floor &&
            Distance(p.PosX, p.PosY, entity.PosX, entity.PosY) <= EntityEscortRadius);
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
