/*
 * Picks which scientists hold observation duty and counts how many scientists are watching a
 * containment cell. UpdateAssignments clears the SCP link on every observation room, collects duty
 * slots (powered observation rooms first, then powered, unbreached containment cells whose SCP
 * requires observation and have no adjacent powered observation room), matches scientists to
 * slots, and then writes each scientist's ObservationDutyRoomId and movement orders. The matching
 * reads the ObservationDutyRoomId values left by the previous pass before the apply loop
 * overwrites them, which is how a current holder keeps a slot. Adjacency throughout means sharing
 * a grid edge, not a corner.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>观察室员工指派与岗位检查。</summary>
public static class ObservationStaffSystem
{
    private const string ObservationRoomId = "room.containment.observation";

    /// <summary>
    /// Returns true at the first SCP that is not loose, whose definition has RequiresObservation,
    /// and whose containment room exists, is powered and is not in breach; with no such SCP,
    /// including an empty list, it returns false.
    /// </summary>
    public static bool HasActiveObservationNeed(GameWorld world)
    {
        foreach (var scp in world.ScpEntities)
        {
            if (scp.IsLoose)
                continue;

            var def = world.ScpRegistry.Get(scp.ScpDefinitionId);
            if (def is null || !def.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation))
                continue;

            if (scp.ContainmentRoomId is not { } roomId)
                continue;

            var cell = world.FindStructure(roomId);
            if (cell is null || !cell.Powered || cell.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            return true;
        }

        return false;
    }

    public static string ObservationRoomDefinitionId => ObservationRoomId;

    /// <summary>
    /// Radius in the same units as PosX/PosY, measured as straight-line distance from the
    /// containment room's center.
    /// </summary>
    const float ObserverRange = 200f;

    /// <summary>
    /// Gives the AssignedScpId of the closest adjacent containment cell on the floor, or null when
    /// no adjacent cell has an SCP assigned.
    /// </summary>
    public static string? GetLinkedScpId(GameWorld world, PlacedStructure observation, SiteFloor floor)
        => FindLinkedContainment(world, observation, floor)?.AssignedScpId;

    /// <summary>
    /// Matches on duty room or assigned room only, with no floor or position check, so a scientist
    /// still walking there is counted; a person matching both fields counts once.
    /// </summary>
    public static int CountScientistsOnDuty(GameWorld world, Guid observationRoomId)
        => world.Personnel.Count(p =>
            p.Type == PersonnelType.Scientist
            && (p.ObservationDutyRoomId == observationRoomId
                || p.AssignedRoomId == observationRoomId));

    /// <summary>
    /// Counts the union of two groups: scientists on the containment's floor strictly within
    /// ObserverRange of its center, and scientists standing inside a powered, adjacent observation
    /// room that is their duty or assigned room.
    /// </summary>
    public static int CountObserversForContainment(GameWorld world, PlacedStructure containment)
    {
        var floor = world.GetStructureFloor(containment.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, containment);
        // Set of ids, so a scientist who is both near the cell and inside an adjacent observation
        // room is counted once.
        var count = new HashSet<Guid>();

        foreach (var person in world.Personnel)
        {
            if (person.Floor != floor)
                continue;
            if (person.Type is not PersonnelType.Scientist)
                continue;
            // A scientist at (120, 160) from a center at (0, 0) is exactly 200 away and is not
            // counted, since the test is strictly less than.
            if (Distance(person.PosX, person.PosY, center.X, center.Y) < ObserverRange)
                count.Add(person.Id);
        }

        foreach (var (room, rf) in world.GetAllRoomsWithFloor())
        {
            if (rf != floor || room.DefinitionId != ObservationRoomId || !room.Powered)
                continue;
            if (!AreStructuresAdjacent(map, room, containment))
                continue;
            foreach (var person in world.Personnel)
            {
                if (person.Type != PersonnelType.Scientist || person.Floor != floor)
                    continue;
                if (person.ObservationDutyRoomId != room.InstanceId
                    && person.AssignedRoomId != room.InstanceId)
                    continue;
                if (!MapEntityHelper.IsPointInRoom(map, room, person.PosX, person.PosY))
                    continue;
                count.Add(person.Id);
            }
        }

        return count.Count;
    }

    /// <summary>
    /// Order matters: ComputeAssignments must see last pass's duty rooms to keep holders, so the
    /// loop below overwrites them only after matching is done.
    /// </summary>
    public static void UpdateAssignments(GameWorld world)
    {
        ClearObservationRoomAssignments(world);

        var dutySlots = CollectDutySlots(world);
        var assignments = ComputeAssignments(world, dutySlots);

        // 仅科学家响应 Cassie 观察指派
        foreach (var person in world.Personnel.Where(p => p.Type == PersonnelType.Scientist))
        {
            // 玩家手动指派的科学家（漫游、巡逻等）不被 Cassie 覆盖；待命态可被 Cassie 指派
            if (person.HasManualOrder)
                continue;

            // Scientists on these emergency directives lose observation duty and are left to that
            // directive.
            if (person.CassieDirective is CassieDirective.InterceptScp or CassieDirective.RepairPower
                or CassieDirective.MedicalSupport or CassieDirective.RecontainScp
                or CassieDirective.EvacuateToSurface)
            {
                person.ObservationDutyRoomId = null;
                continue;
            }

            // When some SCP still needs observation the shelter directive is dropped to None; the
            // holder and nearest-scientist searches already skipped this scientist this pass, so a
            // slot usually follows on a later pass.
            if (person.CassieDirective == CassieDirective.ShelterInPlace)
            {
                if (!HasActiveObservationNeed(world))
                {
                    person.ObservationDutyRoomId = null;
                    continue;
                }

                person.CassieDirective = CassieDirective.None;
            }

            // Eating or medical scientists drop duty instead of being pulled away.
            if (person.State is PersonnelState.Eating or PersonnelState.Medical)
            {
                person.ObservationDutyRoomId = null;
                continue;
            }

            // No slot for this scientist this pass, so any earlier duty is released.
            if (!assignments.TryGetValue(person.Id, out var slot))
            {
                person.ObservationDutyRoomId = null;
                continue;
            }

            // The room is looked up again and must still be powered before duty is written.
            var room = world.FindStructure(slot.RoomId);
            if (room is null || !room.Powered)
            {
                person.ObservationDutyRoomId = null;
                continue;
            }

            person.ObservationDutyRoomId = slot.RoomId;
            person.State = PersonnelState.Working;
            // A move order is issued only when the scientist is not already assigned to the room
            // or their route has stalled, so a settled observer is not re-routed every pass.
            if (person.AssignedRoomId != slot.RoomId || EntityPositionSystem.IsStaffRouteStalledPublic(person))
                EntityPositionSystem.OrderStaffCassieMoveToRoom(world, person, room);
        }
    }

    /// <summary>
    /// True for a working scientist holding a duty room, or for anyone on the ObservationPost
    /// directive.
    /// </summary>
    public static bool ShouldSkipAutoTarget(StaffMember person)
    {
        if (person.ObservationDutyRoomId is not null
            && person.Type == PersonnelType.Scientist
            && person.State == PersonnelState.Working)
            return true;

        return person.CassieDirective == CassieDirective.ObservationPost;
    }

    public static PlacedStructure? FindLinkedContainment(
        GameWorld world,
        PlacedStructure observation,
        SiteFloor floor)
        => FindAdjacentContainment(world, observation, floor);

    /// <summary>
    /// Clears AssignedScpId on every observation room, powered or not.
    /// </summary>
    private static void ClearObservationRoomAssignments(GameWorld world)
    {
        foreach (var (room, _) in world.GetAllRoomsWithFloor())
        {
            if (room.DefinitionId != ObservationRoomId)
                continue;
            room.AssignedScpId = null;
        }
    }

    /// <summary>
    /// Priority 0 is an observation room and 1 a containment cell covered directly because no
    /// observation room sits next to it.
    /// </summary>
    private sealed record DutySlot(Guid RoomId, SiteFloor Floor, int Priority);

    /// <summary>
    /// Slots sort by priority, then by floor value; the sort is stable, so equal keys keep
    /// enumeration order. For example, (A, floor 2, 0), (B, floor 1, 1), (C, floor 1, 0) become C,
    /// A, B.
    /// </summary>
    private static List<DutySlot> CollectDutySlots(GameWorld world)
    {
        var slots = new List<DutySlot>();

        // 先加观察室（优先级 0），再加无相邻观察室的收容（优先级 1）
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.DefinitionId != ObservationRoomId || !room.Powered)
                continue;

            slots.Add(new DutySlot(room.InstanceId, floor, 0));
        }

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            var roomDef = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (roomDef is null || !roomDef.Tags.HasFlag(RoomTags.Containment))
                continue;
            if (string.IsNullOrEmpty(room.AssignedScpId) || !room.Powered)
                continue;
            if (room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is null || !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation))
                continue;

            // A cell with an adjacent powered observation room is served through that room's own
            // slot.
            if (HasAdjacentObservationRoom(world, room, floor))
                continue;

            slots.Add(new DutySlot(room.InstanceId, floor, 1));
        }

        return slots.OrderBy(s => s.Priority).ThenBy(s => s.Floor).ToList();
    }

    /// <summary>
    /// Each slot, in order, goes first to the first scientist already holding it who is unmanaged,
    /// directive-free and not eating or in medical care; otherwise the slot is left alone if any
    /// unmanaged scientist is already tied to it; otherwise the nearest eligible scientist takes
    /// it, and failing that the rotation system's preferred observer. The set makes sure each
    /// scientist gets at most one slot.
    /// </summary>
    private static Dictionary<Guid, DutySlot> ComputeAssignments(GameWorld world, List<DutySlot> slots)
    {
        var byPerson = new Dictionary<Guid, DutySlot>();
        var assignedScientists = new HashSet<Guid>();

        foreach (var slot in slots)
        {
            var physicalHolder = world.Personnel.FirstOrDefault(p =>
                p.Type == PersonnelType.Scientist
                && p.ObservationDutyRoomId == slot.RoomId
                && !p.HasManualOrder
                && p.CassieDirective == CassieDirective.None
                && p.State is not (PersonnelState.Eating or PersonnelState.Medical));
            // Add returns false when this holder already took an earlier slot; the count check
            // below then skips this slot because the holder is still tied to it.
            if (physicalHolder is not null && assignedScientists.Add(physicalHolder.Id))
            {
                byPerson[physicalHolder.Id] = slot;
                continue;
            }

            if (CountScientistsAssignedToSlot(world, slot.RoomId) >= 1)
                continue;

            var candidate = PickBestScientist(world, slot, assignedScientists);
            // The preferred-observer fallback checks only that the person is not yet assigned, not
            // their type, state or directive.
            if (candidate is null && ObservationRotationSystem.GetPreferredObserverId(world, slot.RoomId) is { } preferredId)
                candidate = world.Personnel.FirstOrDefault(p => p.Id == preferredId && !assignedScientists.Contains(p.Id));
            if (candidate is null)
                continue;

            byPerson[candidate.Id] = slot;
            assignedScientists.Add(candidate.Id);
        }

        return byPerson;
    }

    /// <summary>
    /// Counts scientists whose AssignedRoomId is the room too, so one heading to or stationed there
    /// blocks a fresh pick.
    /// </summary>
    private static int CountScientistsAssignedToSlot(GameWorld world, Guid roomId)
        => world.Personnel.Count(p =>
            p.Type == PersonnelType.Scientist
            && (p.ObservationDutyRoomId == roomId || p.AssignedRoomId == roomId)
            && !p.HasManualOrder
            && p.CassieDirective == CassieDirective.None);

    /// <summary>
    /// Lowest DistanceScore wins; because the test is strict, ties keep the earlier person, and
    /// null comes back when nobody passes the filters.
    /// </summary>
    private static StaffMember? PickBestScientist(
        GameWorld world,
        DutySlot slot,
        HashSet<Guid> alreadyAssigned)
    {
        StaffMember? best = null;
        var bestScore = float.MaxValue;

        foreach (var person in world.Personnel)
        {
            if (person.Type != PersonnelType.Scientist)
                continue;
            if (person.HasManualOrder)
                continue;
            if (person.CassieDirective != CassieDirective.None)
                continue;
            if (person.State is PersonnelState.Eating or PersonnelState.Medical)
                continue;
            if (TraumaChainSystem.BlocksDuty(person))
                continue;
            if (!ShiftScheduleSystem.IsOnDuty(person, world))
                continue;
            if (alreadyAssigned.Contains(person.Id))
                continue;
            // A scientist already on duty in another room is skipped; one with no duty room or
            // with this slot's room may be picked.
            if (person.ObservationDutyRoomId is { } occupant && occupant != slot.RoomId)
                continue;

            var score = DistanceScore(world, person, slot);
            if (score < bestScore)
            {
                bestScore = score;
                best = person;
            }
        }

        return best;
    }

    /// <summary>
    /// On the same floor the score is the Manhattan distance to the room center; across floors it
    /// is 10000 plus 1000 per floor of difference, so a scientist two floors away scores 12000 and
    /// nearly any same-floor candidate beats them. A missing room scores float.MaxValue, which
    /// never beats the starting best.
    /// </summary>
    private static float DistanceScore(GameWorld world, StaffMember person, DutySlot slot)
    {
        var room = world.FindStructure(slot.RoomId);
        if (room is null)
            return float.MaxValue;

        var map = world.Site.GetMap(slot.Floor);
        var center = MapEntityHelper.RoomCenter(map, room);

        if (person.Floor != slot.Floor)
            return 10_000f + Math.Abs(person.Floor - slot.Floor) * 1000f;

        return Math.Abs(person.PosX - center.X) + Math.Abs(person.PosY - center.Y);
    }

    private static bool HasAdjacentObservationRoom(GameWorld world, PlacedStructure containment, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        foreach (var (room, rf) in world.GetAllRoomsWithFloor())
        {
            if (rf != floor || room.DefinitionId != ObservationRoomId || !room.Powered)
                continue;
            if (AreStructuresAdjacent(map, room, containment))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Picks, among containment-tagged rooms on the floor that have an SCP assigned and touch the
    /// observation room, the one whose grid origin is closest by Manhattan distance; power and
    /// breach are not checked, and ties keep the first found.
    /// </summary>
    private static PlacedStructure? FindAdjacentContainment(
        GameWorld world,
        PlacedStructure observation,
        SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        PlacedStructure? nearest = null;
        var bestDist = int.MaxValue;

        foreach (var (room, rf) in world.GetAllRoomsWithFloor())
        {
            if (rf != floor)
                continue;

            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is null || !def.Tags.HasFlag(RoomTags.Containment))
                continue;
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;

            if (!AreStructuresAdjacent(map, observation, room))
                continue;

            // An observation room at (10, 5) and a cell at (7, 5) give 3.
            var dist = Math.Abs(room.GridX - observation.GridX) + Math.Abs(room.GridY - observation.GridY);
            if (dist >= bestDist)
                continue;

            bestDist = dist;
            nearest = room;
        }

        return nearest;
    }

    /// <summary>
    /// Looks at the four edge neighbors of every cell of a and returns true on the first one inside
    /// b's rectangle. With a at (0, 0) sized 2 by 1, b at (2, 0) touches via (1, 0) and (2, 0); b
    /// at (2, 1) only touches a corner and gives false. Overlapping rectangles also give true.
    /// </summary>
    private static bool AreStructuresAdjacent(SiteMap map, PlacedStructure a, PlacedStructure b)
    {
        for (var relY = 0; relY < a.Height; relY++)
        {
            for (var relX = 0; relX < a.Width; relX++)
            {
                var cx = a.GridX + relX;
                var cy = a.GridY + relY;
                foreach (var (nx, ny) in Neighbors4(cx, cy))
                {
                    if (nx < b.GridX || nx >= b.GridX + b.Width || ny < b.GridY || ny >= b.GridY + b.Height)
                        continue;
                    return true;
                }
            }
        }

        return false;
    }

    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
