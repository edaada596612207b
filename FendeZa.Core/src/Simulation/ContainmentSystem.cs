/*
 * Runs the per-tick containment check over containment rooms and handles placing SCPs into rooms.
 * Update visits each room whose definition carries the Containment tag. An unoccupied room leaves
 * breach state once nothing from it roams. A temporary room breaches when its timer lapses, an
 * unpowered room breaches unless Cassie stabilization or a UPS covers it, and an under-rated room
 * rolls a breach chance. TryAssignScp validates a room, clears the SCP from other rooms, writes
 * the assignment, then notifies a long chain of dependent systems. The two relocate methods only
 * find a target room and hand off to ScpTransferSystem, and Update skips the power and level
 * checks for the SCP being transferred.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.RegionalNetwork;

namespace FendeZa.Core.Simulation;

/// <summary>Tracks containment integrity, SCP assignments, and breaches.</summary>
public static class ContainmentSystem
{
    /// <summary>
    /// Delegates to TempContainmentHelper, passing a null definition through unchanged.
    /// </summary>
    public static bool IsTemporaryContainment(RoomDefinition? def) =>
        TempContainmentHelper.IsTemporaryContainment(def);

    public static void Update(GameWorld world, Random rng, int deltaMinutes)
    {
        // Counted once before the loop, so every suppression roll in this tick compares against
        // the same number, and a suppression does not reduce it.
        var securityCount = world.Personnel.Count(p => p.Type == PersonnelType.Security);

        foreach (var room in world.GetAllRooms())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            // Rooms with no definition or without the Containment tag are ignored entirely.
            if (def is null || !def.Tags.HasFlag(RoomTags.Containment))
                continue;

            if (string.IsNullOrEmpty(room.AssignedScpId))
            {
                // A breached SCP still roaming the site keeps its source room in breach state.
                var hasFreeRoamingScp = ScpBreachQuery.GetRoamingEntities(world).Any(e =>
                    e.ContainmentRoomId == room.InstanceId);
                // A breach is reset only when no object failure is recorded and no roaming entity
                // came from this room; otherwise the breach status carries over to later ticks.
                if (room.ContainmentStatus == ContainmentStatus.Breach &&
                    room.ObjectFailureKind == ObjectFailureKind.None &&
                    !hasFreeRoamingScp)
                {
                    room.ContainmentStatus = ContainmentStatus.Empty;
                }

                continue;
            }

            // An assigned id that the registry cannot resolve leaves the room untouched this tick.
            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is null)
                continue;

            // The expiry check runs before the transfer and power checks, so a lapsed temporary
            // room breaches even when unpowered; a timer value of 0 means no deadline.
            if (IsTemporaryContainment(def) && room.TempContainmentExpiresAtMinute > 0 &&
                world.GameMinute >= room.TempContainmentExpiresAtMinute)
            {
                var tempSourceId = world.ActiveScpTransfer?.SourceRoomId;
                // The room being emptied by the active transfer is spared. Any other lapsed room
                // breaches, and its timer is zeroed so the breach fires once.
                if (tempSourceId == null || tempSourceId != room.InstanceId)
                {
                    TriggerTempExpiryBreach(world, room, scp, "临时收容时限已到");
                    continue;
                }
            }

            // The SCP currently in transit skips the power and level checks for this tick.
            if (world.ActiveScpTransfer?.ScpId == room.AssignedScpId)
                continue;

            if (!room.Powered)
            {
                // Either a Cassie stabilization entry valid at the current minute or an active UPS
                // keeps an unpowered room contained. Either way, the room skips the level checks
                // below.
                var cassiePower = world.Cassie.Enabled &&
                                  world.Cassie.ResponseState.IsRoomStabilized(room.InstanceId, world.GameMinute);
                var upsPower = KeterUpsSystem.HasActiveUps(world, room);
                if (!upsPower && !cassiePower)
                {
                    var tempLabel = IsTemporaryContainment(def) ? "临时收容间电力中断" : "收容单元电力中断";
                    TriggerBreach(world, room, scp, tempLabel);
                }

                continue;
            }

            // Temporary rooms are exempt from the containment-level comparison and are held Secure
            // while powered.
            if (IsTemporaryContainment(def))
            {
                room.ContainmentStatus = ContainmentStatus.Secure;
            }
            else if (def.ContainmentLevel < scp.RequiredContainmentLevel)
            {
                var densityDanger = ZoneDensitySystem.GetDensityMultiplier(world, room, scp.Id);
                var wirelessOutage =
                    SisterSiteInboundTransferSystem.GetInboundArrivalRiskMultiplier(world, scp.Id);
                // Example: a 10-minute tick, threat 3 and every multiplier at 1 give 0.001*10*3 =
                // 0.03, a 3% chance. The chance grows linearly with tick length and is not capped,
                // so a value of 1 or more always breaches.
                var breachChance = 0.001 * deltaMinutes * scp.ThreatLevel *
                                   AuditSystem.GetContainmentRiskMultiplier(world) * densityDanger * wirelessOutage *
                                   ReverseEngineeringSystem.GetBreachRateMultiplier(world, scp.Id);
                if (rng.NextDouble() < breachChance)
                {
                    // Suppression needs at least as many security staff as the threat level and
                    // applies only to the Entity kind; every other case becomes a full breach.
                    if (securityCount >= scp.ThreatLevel && scp.EntityKind == ScpEntityKind.Entity)
                    {
                        // Breach is set only while the loose SCP is spawned and synced, then the
                        // room is set back to Secure within the same step.
                        room.ContainmentStatus = ContainmentStatus.Breach;
                        EntityPositionSystem.SpawnLooseScp(world, scp.Id, room);
                        EntityPositionSystem.SyncScpEntities(world);
                        room.ContainmentStatus = ContainmentStatus.Secure;
                        world.AddEvent("安保压制", $"安保部队已现场压制 {scp.Name}，收容单元待检修。",
                            GameEventSeverity.Warning);
                        MissionSystem.OnRecontain(world);
                    }
                    else
                    {
                        ScpBreachRouter.TriggerBreach(world, room, scp.Id,
                            scp.Name + " 因收容等级不足突破收容！");
                    }
                }
            }
            else
            {
                // Rooms whose level meets the requirement are set Secure again on every tick.
                room.ContainmentStatus = ContainmentStatus.Secure;
            }
        }

        // A final sync after the loop so entity positions reflect every status change made in this
        // pass.
        EntityPositionSystem.SyncScpEntities(world);
    }

    /// <summary>
    /// Returns (true, null) on success, including when the SCP is already in this room. Failures
    /// before ClearScpFromOtherRooms return a message without modifying any room.
    /// </summary>
    public static (bool Success, string Message) TryAssignScp(GameWorld world, Guid roomId, string scpId)
    {
        var room = world.FindStructure(roomId);
        if (room is null || room.IsCorridor)
            return (false, "无效的收容单元。");
        if (room.IsUnderConstruction)
            return (false, "收容单元尚在施工中。");

        var def = world.RoomRegistry.GetRoom(room.DefinitionId);
        if (def is null || !def.Tags.HasFlag(RoomTags.Containment))
            return (false, "该设施不是收容单元。");

        var scp = world.ScpRegistry.Get(scpId);
        if (scp is null)
            return (false, "未知异常实体。");

        var roomZone = world.ZoneMap.GetRoomZone(room);
        // The zone cap is checked before the already-assigned test, so reassigning the same SCP
        // can still fail when the zone is at its cap.
        if (!ZoneDensityHardCapSystem.CanAssignToZone(world, roomZone, out var capMessage))
            return (false, capMessage);

        if (room.AssignedScpId == scpId)
            return (true, null);
        if (!string.IsNullOrEmpty(room.AssignedScpId))
            return (false, "收容单元已被占用。");

        // The single-SCP restriction applies only to non-temporary rooms. The error names the
        // allowed SCP, or shows its raw id if it is unregistered.
        if (!IsTemporaryContainment(def) && !string.IsNullOrEmpty(def.AllowedScpId) &&
            def.AllowedScpId != scpId)
        {
            var allowedName = world.ScpRegistry.Get(def.AllowedScpId)?.Name ?? def.AllowedScpId;
            return (false, $"该单元专用于 {allowedName}。");
        }

        // Other rooms holding this SCP are cleared only once the dedicated-room check has passed,
        // so a rejection leaves the SCP where it was.
        ClearScpFromOtherRooms(world, scpId, roomId);

        // A room in the Unassigned zone never counts as a mismatch.
        var zoneMismatch = roomZone != SiteZone.Unassigned &&
                           roomZone != scp.PreferredZone;
        // A low level does not block assignment. It raises the event to Warning, and Update then
        // rolls breach chances for the room each tick.
        var levelLow = !IsTemporaryContainment(def) && def.ContainmentLevel < scp.RequiredContainmentLevel;

        room.AssignedScpId = scpId;
        room.ContainmentStatus = ContainmentStatus.Secure;
        if (IsTemporaryContainment(def))
        {
            room.ContainmentStatus = ContainmentStatus.Secure;
            // Example: a temporary room assigned at minute 500 expires at 520. Dedicated rooms
            // zero the timer, so the expiry branch in Update never matches them.
            room.TempContainmentExpiresAtMinute = world.GameMinute + 20;
            TempContainmentDegradationSystem.ResetForRoom(room);
        }
        else
        {
            room.TempContainmentExpiresAtMinute = 0;
            TempContainmentDegradationSystem.ResetForRoom(room);
        }
        EntityPositionSystem.SyncScpEntities(world);
        Platform.SteamAchievementTracker.Notify(world, Platform.AchievementEventKind.FirstContainment);
        Platform.SteamAchievementTracker.AddStat("STAT_TOTAL_CONTAINED", 1);

        // Only one event is raised: a zone mismatch takes precedence over the temporary-room
        // notice and the normal assignment message.
        if (zoneMismatch)
        {
            // The mail id joins the SCP id and the current minute, so two wrong-zone assignments
            // of one SCP in the same minute share an id.
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.zone.mismatch.{scp.Id}.{world.GameMinute}",
                Sender = "站点安保部",
                Subject = $"收容区域违规 — {scp.Name}",
                Body = NarrativeCatalog.FormatWrongZoneAssignMail(
                    scp.Name,
                    SiteZoneHelper.GetDisplayName(scp.PreferredZone),
                    SiteZoneHelper.GetDisplayName(roomZone)),
                GameMinute = world.GameMinute
            });
            world.AddEvent("收容分配", $"{scp.Name} 已分配至 {def.Name}（非首选区域，突破风险上升）。",
                GameEventSeverity.Warning);
        }
        else if (IsTemporaryContainment(def))
        {
            world.AddEvent("临时收容",
                $"{scp.Name} 已进入 {def.Name}，须在 {20} 游戏分钟内迁入专用收容间。",
                GameEventSeverity.Warning);
        }
        else
        {
            world.AddEvent("收容分配", $"{scp.Name} 已分配至 {def.Name}。",
                levelLow ? GameEventSeverity.Warning : GameEventSeverity.Info);
        }

        ZoneDensitySystem.CheckOvercapacityEvents(world);

        // SCP now in containment — clear any overdue tracking.
        ScpOverdueEventSystem.ClearOverdueTracking(world, scpId);
        Goc.GocStrikeSystem.OnScpContained(world, scpId);
        world.PendingScpIds.Remove(scpId);
        Containment.ContainmentMeasureHelper.SyncMeasuresOnAssign(world, room, scpId);

        MemeticContainmentSystem.OnScpAssigned(world, room, scp);
        NetworkIsolationSystem.OnScpAssigned(world, room, scp);
        ObservationRotationSystem.OnScpAssigned(world, room, scpId);
        GroundwaterMonitoringSystem.OnScpAssigned(world, room, scp);
        Scp2700DeepVaultSystem.OnScpAssigned(world, room);

        // Only this one SCP id refreshes a terrain anomaly zone, using the floor of the assigned
        // room.
        if (scpId == "scp-1812")
        {
            var floor = world.GetStructureFloor(roomId);
            Scp1812TerrainAnomalySystem.RefreshAnomalyZone(world, room, floor);
        }

        // Mod hooks run after the core subsystems above have been notified and before the
        // remaining SCP-specific handlers.
        Modding.ModHookRegistry.InvokeAssignScp(world, scpId, roomId);

        DClassTestScheduleSystem.OnScpAssigned(world, scpId);
        Scp035HostRotationSystem.OnScpAssigned(world, room, scpId);
        Scp3199EggScanSystem.OnScpAssigned(world, room, scpId);
        Scp054PlumbingSystem.OnScpAssigned(world, room, scpId);

        return (true, null);
    }

    /// <summary>Moves SCP from a dedicated containment room into an empty temporary containment room in the same zone.</summary>
    public static (bool Success, string Message) TryRelocateToTemporary(GameWorld world, Guid sourceRoomId)
    {
        var source = world.FindStructure(sourceRoomId);
        if (source is null || string.IsNullOrEmpty(source.AssignedScpId))
            return (false, "该收容单元无 SCP。");

        var sourceDef = world.RoomRegistry.GetRoom(source.DefinitionId);
        // Only dedicated rooms may move out to a temporary room, and the search is limited to the
        // source room's zone and floor.
        if (!TempContainmentHelper.IsDedicatedContainment(sourceDef))
            return (false, "仅专用收容间需先迁入临时收容间。");

        var zone = TempContainmentHelper.GetRoomZone(world, source);
        var floor = world.GetStructureFloor(sourceRoomId);
        var temp = TempContainmentHelper.FindEmptyTempRoomInZone(world, zone, floor);
        if (temp is null)
            return (false, $"同区域无空闲临时收容间（{SiteZoneHelper.GetShortName(zone)} 最多 {3} 间）。");

        var scpId = source.AssignedScpId!;
        // Success means ScpTransferSystem accepted the transfer; its failure message is passed
        // through unchanged.
        var (ok, message) = ScpTransferSystem.TryStartTransfer(world, sourceRoomId, temp.InstanceId, scpId);
        return ok ? (true, null) : (false, message);
    }

    /// <summary>Moves SCP from a temporary containment room into an empty dedicated room in the same zone.</summary>
    public static (bool Success, string Message) TryRelocateFromTempToDedicated(
        GameWorld world,
        Guid tempRoomId)
    {
        var temp = world.FindStructure(tempRoomId);
        if (temp is null || string.IsNullOrEmpty(temp.AssignedScpId))
            return (false, "该临时收容间无 SCP。");

        var def = world.RoomRegistry.GetRoom(temp.DefinitionId);
        if (!TempContainmentHelper.IsTemporaryContainment(def))
            return (false, "仅临时收容间可迁入专用单元。");

        var scpId = temp.AssignedScpId!;
        var zone = TempContainmentHelper.GetRoomZone(world, temp);
        var floor = world.GetStructureFloor(tempRoomId);
        // The search for a suitable dedicated room is delegated with the SCP id, zone and floor.
        // The failure message names the SCP, falling back to its id.
        var dedicated = ScpTransferSystem.FindEmptyDedicatedRoomForScp(world, scpId, zone, floor);
        if (dedicated is null)
        {
            var scpName = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
            return (false,
                $"同层 {SiteZoneHelper.GetShortName(zone)} 无空闲且等级合规的 {scpName} 专用收容间。");
        }

        var (ok, message) = ScpTransferSystem.TryStartTransfer(world, tempRoomId, dedicated.InstanceId, scpId);
        return ok ? (true, null) : (false, message);
    }

    private static void TriggerTempExpiryBreach(
        GameWorld world,
        PlacedStructure room,
        Containment.ScpDefinition scp,
        string reason)
    {
        // Zeroing the timer first keeps the expiry branch in Update from matching this room again.
        room.TempContainmentExpiresAtMinute = 0;
        ScpBreachRouter.TriggerBreach(world, room, scp.Id,
            scp.Name + " " + reason + "，已突破临时收容。");
    }

    /// <summary>
    /// Lets other systems raise a power-loss breach with the same message format Update uses for
    /// unpowered rooms.
    /// </summary>
    public static void TriggerPowerLossBreach(
        GameWorld world,
        PlacedStructure room,
        Containment.ScpDefinition scp,
        string reason) =>
        TriggerBreach(world, room, scp, reason);

    private static void TriggerBreach(
        GameWorld world,
        PlacedStructure room,
        Containment.ScpDefinition scp,
        string reason)
    {
        ScpBreachRouter.TriggerBreach(world, room, scp.Id,
            scp.Name + " 因" + reason + "突破收容。");
    }

    /// <summary>
    /// Resets the assignment, status and temporary timer of every other room holding this SCP, so
    /// no stale copy remains; the target room is skipped.
    /// </summary>
    private static void ClearScpFromOtherRooms(GameWorld world, string scpId, Guid exceptRoomId)
    {
        foreach (var r in world.GetAllRooms())
        {
            if (r.InstanceId == exceptRoomId)
                continue;
            if (r.AssignedScpId == scpId)
            {
                r.AssignedScpId = null;
                r.ContainmentStatus = ContainmentStatus.Empty;
                r.TempContainmentExpiresAtMinute = 0;
            }
        }
    }
}
