/*
 * Three static systems drive SCP-096 face-cover orders, staff room assignment and staffing quotas,
 * all reading and writing shared `GameWorld` state. A face-cover order runs for a timed window on
 * `world.SiteWideFaceCoverOrder`. `TryIssue` opens that window. `Update` expires it, latches the
 * minute the witness chain first holds three chain-sourced entries, and escalates once if no order
 * is active after the grace period. Assignment validates a room against the staff type's tags,
 * then sets `HomeRoomId` and sends the person to a random point in that room. Quota methods total
 * staff requirements and housing capacity of rooms to give efficiency multipliers and a hiring
 * gate.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>「全站蒙眼令」响应（逾期未发布时 096 目击链扩至全层传播）。</summary>
public static class SiteWideFaceCoverOrderSystem
{
    /// <summary>
    /// Order length in game minutes: issued at minute 100, `ActiveUntilMinute` is 160, so
    /// `IsActive` is true through minute 159.
    /// </summary>
    private const int OrderDurationMinutes = 60;
    /// <summary>
    /// If the threshold is latched at minute 200 with no active order, escalation happens on the
    /// first `Update` at or after minute 215.
    /// </summary>
    private const int ChainEscalationGraceMinutes = 15;

    /// <summary>
    /// Both the flag and the time window must hold, so an order past its end already reads inactive
    /// even before `Update` resets it.
    /// </summary>
    public static bool IsActive(GameWorld world) =>
        world.SiteWideFaceCoverOrder.Active && world.GameMinute < world.SiteWideFaceCoverOrder.ActiveUntilMinute;


    /// <summary>
    /// Issuing again while an order is active restarts the 60-minute window from the current
    /// minute.
    /// </summary>
    public static bool TryIssue(GameWorld world, out string message)
    {
        message = null;
        if (!world.ScpEntities.Any(e => e.ScpDefinitionId == "scp-096" && e.IsLoose))
        {
            message = "SCP-096 未失控。";
            return false;
        }
        // On failure the CASSIE check supplies the message returned to the caller.
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out message))
            return false;

        var order = world.SiteWideFaceCoverOrder;
        order.Active = true;
        order.IssuedAtMinute = world.GameMinute;
        order.ActiveUntilMinute = world.GameMinute + OrderDurationMinutes;
        CassieAlertHelper.Broadcast(
            world,
            "SCP-096-06",
            CassiePriority.Critical,
            "Site-wide facial occlusion order issued. All non-security personnel avoid direct visual contact.",
            "scp:096:06",
            30,
            5f);
        world.AddEvent("全站蒙眼令", "CASSIE 已发布全站蒙眼令（60 游戏分钟）。非安保人员视为面部防护，链式目击传播暂停。",
            GameEventSeverity.Critical);
        message = "全站蒙眼令已发布（60 分钟）。";
        return true;
    }

    /// <summary>
    /// Meant to run each tick; later steps depend on the latch and flags written by earlier ticks.
    /// </summary>
    public static void Update(GameWorld world)
    {
        var order = world.SiteWideFaceCoverOrder;
        // Expiry is checked before the loose-096 test, so an order still lapses after 096 is
        // contained.
        if (order.Active && world.GameMinute >= order.ActiveUntilMinute)
            order.Reset();

        var ninety6 = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == "scp-096" && e.IsLoose);
        if (ninety6 == null)
            return;

        // Latches the first minute with three or more chain-sourced witnesses; a stored value of
        // zero or less counts as unset.
        if (world.Scp096WitnessChain.Count(w => w.Source == WitnessExposureSource.Chain) >= 3 &&
            order.ChainThresholdMetMinute <= 0)
        {
            order.ChainThresholdMetMinute = world.GameMinute;
        }

        // An active order only defers escalation without clearing the latch, so after it lapses
        // escalation can still fire if the grace period has passed.
        if (order.ChainThresholdMetMinute <= 0 || IsActive(world))
            return;

        if (world.GameMinute < order.ChainThresholdMetMinute + ChainEscalationGraceMinutes)
            return;

        // This method only ever sets `ExpandedToFullFloor`, which makes the broadcast and event
        // fire a single time.
        if (!order.ExpandedToFullFloor)
        {
            order.ExpandedToFullFloor = true;
            CassieAlertHelper.Broadcast(
                world,
                "SCP-096-05",
                CassiePriority.Emergency,
                "Witness chain escalation. Facial occlusion order overdue. Chain propagation expanded to full floor.",
                "scp:096:05",
                20,
                5f);
            world.AddEvent("096 目击链", "未在 15 分钟内发布全站蒙眼令，096 目击链已扩至全层传播。",
                GameEventSeverity.Critical);
        }
    }

    /// <summary>
    /// Security staff never gain protection from the order; every other type does while it is
    /// active.
    /// </summary>
    public static bool ProvidesFaceProtection(GameWorld world, FendeZa.Core.Personnel.StaffMember person)
    {
        if (!IsActive(world))
            return false;
        return person.Type != PersonnelType.Security;
    }
}

/// <summary>人事指派（Phase 16）。</summary>
public static class StaffAssignmentSystem
{
    /// <summary>
    /// Counts by `HomeRoomId` alone, whatever state the staff member is in.
    /// </summary>
    public static int GetAssignedCount(GameWorld world, Guid roomId) =>
        world.Personnel.Count(p => p.HomeRoomId == roomId);

    public static IEnumerable<StaffMember> GetAssignedStaff(GameWorld world, Guid roomId) =>
        world.Personnel.Where(p => p.HomeRoomId == roomId);

    /// <summary>
    /// Only corridor and type/tag compatibility are checked; no room capacity limit applies here.
    /// </summary>
    public static bool CanAssignToRoom(
        StaffMember staff,
        PlacedStructure room,
        RoomDefinition def,
        out string reason)
    {
        reason = null;
        if (room.IsCorridor)
        { reason = "无法指派到走廊。"; return false; }

        if (!IsRoomCompatible(staff.Type, room, def))
        { reason = $"{TypeLabel(staff.Type)} 无法常驻此类型设施。"; return false; }

        return true;
    }

    public static bool TryAssign(
        GameWorld world,
        StaffMember staff,
        PlacedStructure room,
        out string message)
    {
        message = null;
        // An unregistered definition fails before any staff field is changed.
        var def = world.RoomRegistry.GetRoom(room.DefinitionId);
        if (def == null)
        { message = "未知设施类型。"; return false; }

        if (!CanAssignToRoom(staff, room, def, out message))
            return false;

        // The home room, cleared manual order and Working state are set before the cross-floor
        // system is notified and before the staff target is moved.
        staff.HomeRoomId = room.InstanceId;
        staff.HasManualOrder = false;
        staff.State = PersonnelState.Working;
        CrossFloorDeploymentSystem.OnAssignedToRoom(world, staff, room);

        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        // The seed mixes the staff id hash with the game minute truncated to int, so the same
        // person assigned in the same minute gets the same point.
        var rng = new Random(staff.Id.GetHashCode() ^ (int)world.GameMinute);
        var point = FendeZa.Core.World.MapEntityHelper.RandomPointInRoom(map, room, rng);
        EntityPositionSystem.SetStaffTargetPublic(world, staff, point, room.InstanceId, floor);

        var roomName = def.Name;
        message = $"已将 {staff.Name} 指派至 {roomName}。";
        world.AddEvent("人事指派", message, GameEventSeverity.Info);
        return true;
    }

    /// <summary>
    /// Only the home room and cross-floor tracking are cleared; `State` and any movement target are
    /// left as they were.
    /// </summary>
    public static void ClearAssignment(StaffMember staff)
    {
        staff.HomeRoomId = null;
        CrossFloorDeploymentSystem.OnClearedAssignment(staff);
    }

    /// <summary>
    /// Returns null when there is no home room or the structure no longer exists, and falls back to
    /// the raw definition id when the registry has no entry.
    /// </summary>
    public static string GetHomeRoomLabel(GameWorld world, StaffMember staff)
    {
        if (staff.HomeRoomId == null)
            return null;
        var room = world.FindStructure(staff.HomeRoomId.Value);
        if (room == null)
            return null;
        return world.RoomRegistry.GetRoom(room.DefinitionId)?.Name ?? room.DefinitionId;
    }

    private static bool IsRoomCompatible(PersonnelType type, PlacedStructure room, RoomDefinition def)
    {
        // Engineers may be posted to any room with pending work, whatever its tags.
        if (type == PersonnelType.Engineer && room.HasPendingWork)
            return true;

        return type switch
        {
            PersonnelType.Scientist =>
                def.Tags.HasFlag(RoomTags.Research) || def.Tags.HasFlag(RoomTags.Management),
            PersonnelType.Engineer =>
                def.Tags.HasFlag(RoomTags.Production) || def.Tags.HasFlag(RoomTags.PowerSource) ||
                def.Tags.HasFlag(RoomTags.Storage) || def.Tags.HasFlag(RoomTags.Management),
            PersonnelType.Security =>
                def.Tags.HasFlag(RoomTags.Security) || def.Tags.HasFlag(RoomTags.Gate) ||
                def.Tags.HasFlag(RoomTags.Checkpoint),
            PersonnelType.Medic =>
                def.Tags.HasFlag(RoomTags.Medical),
            PersonnelType.MtfCandidate or PersonnelType.Mtf =>
                def.Tags.HasFlag(RoomTags.MtfTraining) || def.Tags.HasFlag(RoomTags.MtfRange) ||
                def.Tags.HasFlag(RoomTags.MtfBarracks) || def.Tags.HasFlag(RoomTags.MtfCommand),
            PersonnelType.DClass =>
                room.DefinitionId == "room.housing.dclass" || def.Tags.HasFlag(RoomTags.Containment),
            _ => false
        };
    }

    private static string TypeLabel(PersonnelType type) => type switch
    {
        PersonnelType.Scientist => "科研人员",
        PersonnelType.Security => "安保人员",
        PersonnelType.Engineer => "工程人员",
        PersonnelType.DClass => "D 级人员",
        PersonnelType.Medic => "医疗人员",
        PersonnelType.MtfCandidate => "特遣候选",
        PersonnelType.Mtf => "MTF 队员",
        _ => "人员"
    };
}

/// <summary>人事编制（Phase 14）。</summary>
public static class StaffQuotaSystem
{
    /// <summary>
    /// Rooms under construction count for nothing; a room with an unknown definition contributes
    /// only its `BonusStaffRequired`.
    /// </summary>
    public static int GetTotalStaffRequired(GameWorld world) =>
        world.GetAllRooms()
            .Where(r => !r.IsUnderConstruction)
            .Sum(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def == null ? r.BonusStaffRequired : UpgradeSystem.GetEffectiveStaffRequired(def, r);
            });

    public static int GetStaffCountByType(GameWorld world, PersonnelType type) =>
        world.Personnel.Count(p => p.Type == type);

    /// <summary>
    /// D-class housing is recognised by definition id, so `dClassOnly` false sums every other
    /// housing-tagged room.
    /// </summary>
    public static int GetHousingCapacity(GameWorld world, bool dClassOnly = false) =>
        world.GetAllRooms()
            .Where(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                if (def == null || !def.Tags.HasFlag(RoomTags.Housing))
                    return false;
                var isDClass = r.DefinitionId == "room.housing.dclass";
                return dClassOnly ? isDClass : !isDClass;
            })
            .Sum(r => world.RoomRegistry.GetRoom(r.DefinitionId)?.Capacity ?? 0);

    /// <summary>
    /// Counts all personnel in the category, not only those actually placed in housing.
    /// </summary>
    public static int GetHousedCount(GameWorld world, bool dClassOnly) =>
        world.Personnel.Count(p => dClassOnly
            ? p.Type == PersonnelType.DClass
            : p.Type != PersonnelType.DClass);

    /// <summary>
    /// Strictly greater: housed equal to capacity is full but not over.
    /// </summary>
    public static bool IsOverCapacity(GameWorld world, PersonnelType type)
    {
        if (type == PersonnelType.DClass)
            return GetHousedCount(world, true) > GetHousingCapacity(world, true);
        return GetHousedCount(world, false) > GetHousingCapacity(world, false);
    }

    /// <summary>
    /// Worked example: 10 required and 4 scientists gives 0.4, clamped to 0.5; 12 scientists gives
    /// 1.2, clamped to 1. The clamped value is then scaled by the specialty and morale multipliers.
    /// </summary>
    public static float GetResearchEfficiency(GameWorld world)
    {
        var required = world.GetAllRooms()
            .Where(r => !r.IsUnderConstruction)
            .Where(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def != null && def.Tags.HasFlag(RoomTags.Research);
            })
            .Sum(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def == null ? r.BonusStaffRequired : UpgradeSystem.GetEffectiveStaffRequired(def, r);
            });

        // With no research demand the method returns 1 early and skips the specialty and morale
        // multipliers entirely.
        if (required <= 0)
            return 1f;

        var scientists = GetStaffCountByType(world, PersonnelType.Scientist);
        var ratio = scientists / (float)required;
        var quotaEff = Math.Clamp(ratio, 0.5f, 1f);
        var specMul = StaffSpecializationSystem.GetAverageScientistSpecialtyMultiplier(world);
        var moraleMul = SiteMoraleSystem.GetResearchMultiplier(world);
        return quotaEff * specMul * moraleMul;
    }

    /// <summary>
    /// Same clamp as research (engineers against production demand, 0.5 to 1) with no further
    /// multipliers.
    /// </summary>
    public static float GetProductionEfficiency(GameWorld world)
    {
        var required = world.GetAllRooms()
            .Where(r => !r.IsUnderConstruction)
            .Where(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def != null && def.Tags.HasFlag(RoomTags.Production);
            })
            .Sum(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def == null ? r.BonusStaffRequired : UpgradeSystem.GetEffectiveStaffRequired(def, r);
            });

        if (required <= 0)
            return 1f;

        var engineers = GetStaffCountByType(world, PersonnelType.Engineer);
        var ratio = engineers / (float)required;
        return Math.Clamp(ratio, 0.5f, 1f);
    }

    /// <summary>
    /// At least one free slot is needed: capacity 20 with 20 housed blocks hiring. All non-D-class
    /// types share one housing pool.
    /// </summary>
    public static bool CanHire(GameWorld world, PersonnelType type)
    {
        if (type == PersonnelType.DClass)
            return GetHousingCapacity(world, dClassOnly: true) > GetHousedCount(world, dClassOnly: true);
        return type != PersonnelType.DClass &&
               GetHousingCapacity(world) > GetHousedCount(world, dClassOnly: false);
    }
}
