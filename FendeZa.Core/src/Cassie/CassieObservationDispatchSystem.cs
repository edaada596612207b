/*
 * Each update, this finds containment rooms whose observation post has been empty for at least
 * five game minutes and sends a scientist there. It only runs when C.A.S.S.I.E is enabled, the
 * observation tech is unlocked and the auto-fill toggle is on. It skips rotation entries whose
 * room no longer holds the listed SCP, rooms in breach, and rooms in a manual-only zone. Update
 * checks each entry in turn and hands qualifying ones to TryDispatchObserver. That method picks
 * the best-rested scientist on the same floor, writes the choice back into the rotation entry, and
 * orders a move to a linked observation room. If no scientist is available, it raises a throttled
 * alert instead.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

/// <summary>BF-033 值班空缺时 C.A.S.S.I.E 派遣科研员进收容间观察席。</summary>
public static class CassieObservationDispatchSystem
{
    public const string ObservationAutoTechId = "tech.cassie.observation.auto";

    public static bool IsUnlocked(GameWorld world) =>
        world.UnlockedTechs.Contains(ObservationAutoTechId);

    public static bool IsEnabled(GameWorld world) =>
        world.Cassie.Enabled
        && IsUnlocked(world)
        && world.CassieAutomation.AutoObservationFillEnabled;

    /// <summary>
    /// Grace period, in game minutes, between a post becoming empty and C.A.S.S.I.E filling it.
    /// </summary>
    private const int VacancyDispatchDelayMinutes = 5;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // deltaMinutes is only used as a gate here; a zero or negative tick does nothing.
        if (deltaMinutes <= 0 || !IsEnabled(world))
            return;

        foreach (var entry in world.ObservationProcedure.Rotations)
        {
            var containment = world.FindStructure(entry.RoomId);
            // A rotation entry is stale when its room was removed or now holds a different SCP, so
            // it is left alone.
            if (containment == null || containment.AssignedScpId != entry.ScpId)
                continue;
            if (containment.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            // The zone policy is resolved from the containment room's own floor, so each room
            // follows its own wing's mode.
            var zoneScope = CassieZoneScope.FromRoom(
                world, containment, world.GetStructureFloor(containment.InstanceId));
            if (CassieZonePolicySystem.IsManualOnly(world, zoneScope))
                continue;

            int observerCount = ObservationStaffSystem.CountObserversForContainment(world, containment);
            if (observerCount >= 1)
                continue;

            // A recorded vacancy minute wins. With none recorded and no observer, the current
            // minute is used, so the delay check below sees zero elapsed minutes and skips this
            // tick. With an observer id still set, -1 is used and the entry is skipped.
            long vacancyAt = entry.VacancySinceMinute > 0
                ? entry.VacancySinceMinute
                : entry.CurrentObserverId == null ? world.GameMinute : -1;

            if (vacancyAt <= 0)
                continue;

            // Example: a vacancy starting at minute 100 is skipped at minutes 100 to 104 and
            // dispatched from minute 105 on.
            if (world.GameMinute - vacancyAt < VacancyDispatchDelayMinutes)
                continue;

            TryDispatchObserver(world, entry, containment);
        }
    }

    private static void TryDispatchObserver(
        GameWorld world,
        ObservationRotationEntry entry,
        PlacedStructure containment)
    {
        var floor = world.GetStructureFloor(containment.InstanceId);
        var scientist = PickObserver(world, entry, floor);
        if (scientist == null)
        {
            // LastAlertMinute on the entry limits the failure alert to once per 120 game minutes
            // per rotation. The broadcast's own cooldown key adds a second limit of the same
            // length.
            if (world.GameMinute - entry.LastAlertMinute > 120)
            {
                entry.LastAlertMinute = world.GameMinute;
                CassieAlertHelper.Broadcast(
                    world,
                    "OBS-AUTO-02",
                    CassiePriority.Attention,
                    $"Observation auto-fill failed for {world.ScpRegistry.Get(entry.ScpId)?.Name ?? entry.ScpId}: no available scientist.",
                    cooldownKey: $"obs:auto:fail:{entry.ScpId}",
                    cooldownMinutes: 120,
                    holdSeconds: 5f);
            }

            return;
        }

        // Clearing VacancySinceMinute marks the post as filled, so later updates do not dispatch
        // again while the post is held.
        entry.CurrentObserverId = scientist.Id;
        entry.VacancySinceMinute = 0;
        scientist.CassieDirective = CassieDirective.ObservationPost;
        scientist.State = PersonnelState.Working;

        // Movement is ordered after the directive and state are set. If no linked observation room
        // is found, the scientist is sent to the containment room itself.
        var target = FindObservationTargetRoom(world, containment, floor);
        if (target != null)
            EntityPositionSystem.OrderStaffCassieMoveToRoom(world, scientist, target);

        string scpName = world.ScpRegistry.Get(entry.ScpId)?.Name ?? entry.ScpId;
        CassieAlertHelper.Broadcast(
            world,
            "OBS-AUTO-01",
            CassiePriority.Attention,
            $"C.A.S.S.I.E assigned {scientist.Name} to observation post for {scpName}.",
            cooldownKey: $"obs:auto:ok:{entry.ScpId}",
            cooldownMinutes: 60,
            holdSeconds: 5f);
    }

    /// <summary>
    /// Only an on-duty, unassigned scientist on the room's floor qualifies. Among those, the lowest
    /// score wins: |fatigue| plus a tenth of the mental state. For example, fatigue 20 with mental
    /// 50 scores 25 and beats fatigue 10 with mental 200, which scores 30. Because the comparison
    /// is strict, ties keep the first scientist in the personnel list.
    /// </summary>
    private static StaffMember? PickObserver(
        GameWorld world,
        ObservationRotationEntry entry,
        SiteFloor floor)
    {
        StaffMember? best = null;
        float bestScore = float.MaxValue;

        foreach (var staff in world.Personnel)
        {
            if (staff.Type != PersonnelType.Scientist)
                continue;
            if (staff.HasManualOrder)
                continue;
            // Scientists already holding an ObservationPost directive are excluded, so no one is
            // given two posts.
            if (staff.CassieDirective is
                CassieDirective.ShelterInPlace or
                CassieDirective.MedicalSupport or
                CassieDirective.InterceptScp or
                CassieDirective.EvacuateToSurface or
                CassieDirective.ObservationPost)
                continue;
            if (staff.State is PersonnelState.Eating or PersonnelState.Medical)
                continue;
            if (TraumaChainSystem.BlocksDuty(staff))
                continue;
            if (!ShiftScheduleSystem.IsOnDuty(staff, world))
                continue;
            if (staff.Floor != floor)
                continue;
            // The scientist already recorded as this entry's observer is never picked again for
            // it.
            if (staff.Id == entry.CurrentObserverId)
                continue;

            float score = Math.Abs(staff.Fatigue) + staff.MentalState * 0.1f;
            if (score < bestScore)
            {
                bestScore = score;
                best = staff;
            }
        }

        return best;
    }

    /// <summary>
    /// Returns the first powered observation room on the same floor whose linked containment is
    /// this room, otherwise the containment itself, so the result is never null.
    /// </summary>
    private static PlacedStructure? FindObservationTargetRoom(
        GameWorld world,
        PlacedStructure containment,
        SiteFloor floor)
    {
        foreach (var (room, rf) in world.GetAllRoomsWithFloor())
        {
            if (rf != floor)
                continue;
            if (room.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId)
                continue;
            if (!room.Powered)
                continue;

            if (ObservationStaffSystem.FindLinkedContainment(world, room, floor)?.InstanceId
                == containment.InstanceId)
                return room;
        }

        return containment;
    }
}
