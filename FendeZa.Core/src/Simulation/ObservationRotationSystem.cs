/*
 * Keeps one rotation entry per SCP that needs observation or is face-sensitive, tied to the
 * containment room holding it. Update creates missing entries and drops those whose SCP no longer
 * sits in a non-breached room. Then, for each live entry, it hands over the post when the
 * 480-minute shift ends and times how long the post has been empty. Vacancy time drives alerts and
 * GetObservationBreachMultiplier, and a manual override pins one observer and stops handovers.
 * GetPreferredObserverId tells callers which scientist should hold the post.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Observer shift rotation for SCPs that require continuous observation.
/// </summary>
public static class ObservationRotationSystem
{
    public const int ShiftDurationMinutes = 480;
    private const int VacancyAlertMinutes = 15;
    private const int VacancyBreachMinutes = 30;

    public static bool RequiresRotation(ScpDefinition scp) =>
        scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation)
        || scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive);

    public static void OnScpAssigned(GameWorld world, PlacedStructure room, string scpId)
    {
        var scp = world.ScpRegistry.Get(scpId);
        if (scp == null || !RequiresRotation(scp))
            return;

        // If an entry for this SCP already exists it is pointed at the new room, since entries are
        // keyed by SCP id.
        EnsureRotation(world, scpId, room.InstanceId);
    }

    public static void EnsureRotationsForContainedScps(GameWorld world)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp == null || !RequiresRotation(scp))
                continue;

            // Skipped when any entry exists for the SCP, so an SCP held in several rooms keeps
            // whichever room its entry was created or last assigned with.
            if (world.ObservationProcedure.Rotations.Any(r => r.ScpId == scp.Id))
                continue;

            EnsureRotation(world, scp.Id, room.InstanceId);
        }
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // Creating entries and then pruning them before the loop means every pass works only on
        // entries whose SCP sits in some non-breached room.
        EnsureRotationsForContainedScps(world);
        PruneStaleEntries(world);

        foreach (var entry in world.ObservationProcedure.Rotations)
        {
            var room = world.FindStructure(entry.RoomId);
            // An entry whose recorded room no longer holds its SCP is skipped. Only OnScpAssigned
            // points an entry at a different room.
            if (room == null || room.AssignedScpId != entry.ScpId)
                continue;
            // While the room is in breach, no shift advances and no vacancy is timed.
            if (room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            if (world.GameMinute >= entry.ShiftEndsAtMinute)
                AdvanceShift(world, entry);

            TrackVacancy(world, entry, room);
        }
    }

    public static Guid? GetPreferredObserverId(GameWorld world, Guid observationOrContainmentRoomId)
    {
        var entry = FindEntryForRoom(world, observationOrContainmentRoomId);
        if (entry == null)
            return null;

        // The override wins over the rotation, but each candidate must still pass IsValidObserver
        // at call time. Null means neither is currently valid.
        if (entry.ManualOverrideObserverId is { } manual && IsValidObserver(world, manual, entry.RoomId))
            return manual;

        if (entry.CurrentObserverId is { } cur && IsValidObserver(world, cur, entry.RoomId))
            return cur;

        return null;
    }

    public static bool TrySetManualOverride(GameWorld world, string scpId, Guid? observerId)
    {
        var entry = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.ScpId == scpId);
        if (entry == null)
            return false;

        if (observerId is { } pid && !IsValidObserver(world, pid, entry.RoomId))
            return false;

        // Passing null clears the override and leaves CurrentObserverId as it was. A valid id also
        // becomes the current observer and ends any running vacancy.
        entry.ManualOverrideObserverId = observerId;
        if (observerId is { } oid)
        {
            entry.CurrentObserverId = oid;
            entry.VacancySinceMinute = 0;
        }

        return true;
    }

    public static void ClearManualOverride(GameWorld world, string scpId)
    {
        var entry = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.ScpId == scpId);
        if (entry != null)
            entry.ManualOverrideObserverId = null;
    }

    private static int GetVacancyBreachMinutes(GameWorld world, string scpId) =>
        ReverseEngineeringSystem.GetObservationVacancyGraceMinutes(world, scpId);

    public static float GetObservationBreachMultiplier(GameWorld world, PlacedStructure room, string scpId)
    {
        var entry = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.ScpId == scpId);
        if (entry == null)
            return 1f;

        if (ObservationStaffSystem.CountObserversForContainment(world, room) >= 1)
            return 1f;

        if (entry.VacancySinceMinute <= 0)
            return 1f;

        // Example: a vacancy since minute 100 with a 30-minute grace gives 1.4 at minute 120 and 2
        // from minute 130. The grace is checked first, so a grace of 15 or less goes straight to
        // 2.
        var elapsed = world.GameMinute - entry.VacancySinceMinute;
        var breachAt = GetVacancyBreachMinutes(world, scpId);
        if (elapsed >= breachAt)
            return 2f;
        if (elapsed >= VacancyAlertMinutes)
            return 1.4f;
        return 1f;
    }

    public static string GetRotationStatusLabel(GameWorld world, string scpId)
    {
        var entry = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.ScpId == scpId);
        if (entry == null)
            return "未排班";

        var room = world.FindStructure(entry.RoomId);
        if (room == null)
            return "未排班";

        // Observer presence is checked first. A vacancy label appears only once a vacancy start
        // has been recorded; otherwise the post shows as waiting.
        if (ObservationStaffSystem.CountObserversForContainment(world, room) >= 1)
        {
            var minutesLeft = Math.Max(0, entry.ShiftEndsAtMinute - world.GameMinute);
            var name = entry.CurrentObserverId is { } id
                ? world.Personnel.FirstOrDefault(p => p.Id == id)?.Name ?? "观察员"
                : "观察员";
            if (entry.ManualOverrideObserverId == null)
                return $"{name} 值守（{minutesLeft} 分钟后轮换）";
            return $"锁定：{name}（{minutesLeft} 分钟后轮换）";
        }

        if (entry.VacancySinceMinute > 0)
        {
            var vacantAge = world.GameMinute - entry.VacancySinceMinute;
            var breachAt = GetVacancyBreachMinutes(world, scpId);
            if (vacantAge < breachAt)
                return $"缺岗 {vacantAge} 分钟 — 须立即补员";
            return $"缺岗 {vacantAge} 分钟 — 突破风险陡增";
        }

        return "等待观察员到岗";
    }

    public static bool IsIndirectMonitoringCompliant(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        // Only face-sensitive SCPs have this requirement. It is met by a satisfied containment
        // measure for that flag or by at least one observer.
        if (!scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive))
            return true;
        var satisfied = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, scp.Id);
        return satisfied.HasFlag(ScpBehaviorFlags.FaceSensitive)
               || ObservationStaffSystem.CountObserversForContainment(world, room) >= 1;
    }

    private static void EnsureRotation(GameWorld world, string scpId, Guid roomId)
    {
        // Entries are unique per SCP id. An existing entry only has its room updated and keeps its
        // shift end and observer.
        var existing = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.ScpId == scpId);
        if (existing != null)
        {
            existing.RoomId = roomId;
            return;
        }

        world.ObservationProcedure.Rotations.Add(new ObservationRotationEntry
        {
            ScpId = scpId,
            RoomId = roomId,
            ShiftEndsAtMinute = world.GameMinute + ShiftDurationMinutes
        });
    }

    private static void PruneStaleEntries(GameWorld world)
    {
        // Iterates a copy so entries can be removed from the list inside the loop. An entry
        // survives while its SCP sits in any non-breached room, not necessarily the one recorded.
        foreach (var entry in world.ObservationProcedure.Rotations.ToList())
        {
            var aliveInRoom = world.GetAllRooms().Any(r =>
                r.AssignedScpId == entry.ScpId &&
                r.ContainmentStatus != ContainmentStatus.Breach);
            if (!aliveInRoom)
                world.ObservationProcedure.Rotations.Remove(entry);
        }
    }

    private static void AdvanceShift(GameWorld world, ObservationRotationEntry entry)
    {
        // With an override the same observer keeps the post and only the shift end moves.
        if (entry.ManualOverrideObserverId != null)
        {
            entry.ShiftEndsAtMinute = world.GameMinute + ShiftDurationMinutes;
            return;
        }

        var room = world.FindStructure(entry.RoomId);
        if (room == null)
        {
            entry.ShiftEndsAtMinute = world.GameMinute + ShiftDurationMinutes;
            return;
        }

        var next = PickNextObserver(world, entry);
        entry.CurrentObserverId = next?.Id;
        entry.ShiftEndsAtMinute = world.GameMinute + ShiftDurationMinutes;
        // With no candidate, the vacancy timer is set to this minute even if one was already
        // running. Finding someone clears it.
        entry.VacancySinceMinute = next == null ? world.GameMinute : 0;
    }

    private static StaffMember? PickNextObserver(GameWorld world, ObservationRotationEntry entry)
    {
        StaffMember? best = null;
        var bestScore = float.MaxValue;
        var room = world.FindStructure(entry.RoomId);

        foreach (var p in world.Personnel)
        {
            if (p.Type != PersonnelType.Scientist || p.HasManualOrder || p.CassieDirective != CassieDirective.None)
                continue;
            if (p.State is PersonnelState.Eating or PersonnelState.Medical)
                continue;
            if (TraumaChainSystem.BlocksDuty(p))
                continue;
            if (!CanObserveRoom(world, p, room))
                continue;
            if (!ShiftScheduleSystem.IsOnDuty(p, world))
                continue;
            // Excluding the current observer forces a handover. If that observer is the only
            // eligible scientist, nobody is picked and the post becomes vacant.
            if (entry.CurrentObserverId == p.Id)
                continue;

            // The lowest score wins, and ties keep the earlier person in Personnel order. Example:
            // fatigue 20 with mental state 50 scores 25, and fatigue 22 with mental state 10
            // scores 23, so the second is chosen.
            var score = MathF.Abs(p.Fatigue) + p.MentalState * 0.1f;
            if (score < bestScore)
            {
                bestScore = score;
                best = p;
            }
        }

        return best;
    }

    private static void TrackVacancy(GameWorld world, ObservationRotationEntry entry, PlacedStructure room)
    {
        // Vacancy depends on the observers actually counted at the containment, not on
        // CurrentObserverId.
        if (ObservationStaffSystem.CountObserversForContainment(world, room) >= 1)
        {
            entry.VacancySinceMinute = 0;
            return;
        }

        // A vacancy starting at game minute 0 stores 0, which reads as no vacancy, so the timer
        // starts again on the next pass.
        if (entry.VacancySinceMinute <= 0)
            entry.VacancySinceMinute = world.GameMinute;

        var vacantFor = world.GameMinute - entry.VacancySinceMinute;
        if (vacantFor < VacancyAlertMinutes)
            return;

        var alertKey = $"obs:rot:{entry.ScpId}";
        // Alerts at most once per 15-minute bucket. Minutes 30 and 44 share bucket 2, and minute
        // 45 starts bucket 3.
        if (entry.LastAlertMinute == world.GameMinute / VacancyAlertMinutes)
            return;
        entry.LastAlertMinute = world.GameMinute / VacancyAlertMinutes;

        var scp = world.ScpRegistry.Get(entry.ScpId);
        CassieAlertHelper.Broadcast(world, "OBS-ROT-01", CassiePriority.Warning,
            $"Observation rotation vacancy for {scp?.Name ?? entry.ScpId}. Assign observer immediately.",
            alertKey, VacancyAlertMinutes, 5f);
        world.AddEvent("观察缺岗", $"{scp?.Name ?? entry.ScpId} 观察岗空岗 {vacantFor} 分钟，须立即补员。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static ObservationRotationEntry? FindEntryForRoom(GameWorld world, Guid roomId)
    {
        // Accepts a containment room id directly, or an observation room id resolved through its
        // linked containment.
        var direct = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.RoomId == roomId);
        if (direct != null)
            return direct;

        var room = world.FindStructure(roomId);
        if (room?.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId)
            return null;

        var floor = world.GetStructureFloor(roomId);
        var containment = ObservationStaffSystem.FindLinkedContainment(world, room, floor);
        return containment == null
            ? null
            : world.ObservationProcedure.Rotations.FirstOrDefault(r => r.RoomId == containment.InstanceId);
    }

    private static bool IsValidObserver(GameWorld world, Guid personId, Guid containmentRoomId)
    {
        var staff = world.Personnel.FirstOrDefault(p => p.Id == personId);
        if (staff == null || staff.Type != PersonnelType.Scientist)
            return false;
        if (TraumaChainSystem.BlocksDuty(staff))
            return false;
        if (!CanObserveRoom(world, staff, world.FindStructure(containmentRoomId)))
            return false;
        if (!ShiftScheduleSystem.IsOnDuty(staff, world))
            return false;

        // If any observer is already counted at the containment, an otherwise eligible scientist
        // is accepted. If none is, the scientist must hold an observation duty assignment for this
        // room.
        var room = world.FindStructure(containmentRoomId);
        if (room != null && ObservationStaffSystem.CountObserversForContainment(world, room) >= 1)
            return true;
        return staff.ObservationDutyRoomId == containmentRoomId;
    }

    private static bool CanObserveRoom(GameWorld world, StaffMember person, PlacedStructure? room)
    {
        // A missing room puts no zone restriction on the observer.
        if (room == null)
            return true;
        var floor = world.GetStructureFloor(room.InstanceId);
        var zone = world.Site.GetZoneMap(floor).GetRoomZone(room);
        return EthicsMandatoryLeaveSystem.CanEnterZone(world, person, zone);
    }
}
