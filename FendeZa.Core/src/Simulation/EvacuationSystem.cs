/*
 * Runs a facility evacuation protocol. Begin raises the active flag. While it is raised, Update
 * marks each non-security person who reaches a powered surface evacuation room by recording their
 * id in the protocol set and setting their own flag. End lowers the flag and restores only the
 * people recorded in the set. A person counts as evacuated if either the set or their own flag
 * says so, and progress is the evacuated share of non-security staff.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class EvacuationSystem
{
    public static void Begin(GameWorld world)
    {
        world.FacilityProtocol.EvacuationActive = true;
    }

    public static void End(GameWorld world)
    {
        world.FacilityProtocol.EvacuationActive = false;
        // Only people evacuated by the protocol come back; other removals also set the flag.
        foreach (var person in world.Personnel)
            if (world.FacilityProtocol.EvacuatedStaffIds.Contains(person.Id))
                person.Evacuated = false;
        // The set is emptied only after the flags are restored, so the next evacuation starts with
        // no record.
        world.FacilityProtocol.EvacuatedStaffIds.Clear();
    }

    public static void Update(GameWorld world)
    {
        if (!world.FacilityProtocol.EvacuationActive)
            return;

        foreach (var person in world.Personnel)
        {
            // Security staff stay on post, and people already counted are not added again.
            if (person.Type == PersonnelType.Security || IsEvacuated(world, person))
                continue;

            if (IsAtEvacuationPoint(world, person))
            {
                world.FacilityProtocol.EvacuatedStaffIds.Add(person.Id);
                person.Evacuated = true;
            }
        }
    }

    public static bool IsEvacuated(GameWorld world, StaffMember person) =>
        world.FacilityProtocol.EvacuatedStaffIds.Contains(person.Id) || person.Evacuated;

    public static void RestoreFromSave(GameWorld world, IEnumerable<Guid> evacuatedIds)
    {
        world.FacilityProtocol.EvacuatedStaffIds.Clear();
        foreach (var id in evacuatedIds)
        {
            world.FacilityProtocol.EvacuatedStaffIds.Add(id);
            // An id that matches no current person stays in the set but sets no flag.
            var p = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (p != null) p.Evacuated = true;
        }
    }

    public static bool IsAtEvacuationPoint(GameWorld world, StaffMember person)
    {
        // Only people on the surface floor can reach an evacuation point.
        if (person.Floor != SiteFloor.Surface)
            return false;

        foreach (var (room, floor) in world.Site.AllRooms())
        {
            // Rooms that are unpowered or not on the surface never count as evacuation points.
            if (floor != SiteFloor.Surface || !room.Powered)
                continue;
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is null || !def.Tags.HasFlag(RoomTags.Evacuation))
                continue;
            // A person assigned to this room passes when they are within tolerance 20 of their own
            // movement target. Anyone, assigned or not, passes within tolerance 28 of the room
            // centre.
            if (person.AssignedRoomId == room.InstanceId &&
                MapEntityHelper.HasArrived(person.PosX, person.PosY, person.TargetX, person.TargetY, 20f))
                return true;
            var center = MapEntityHelper.RoomCenter(world.Site.GetMap(SiteFloor.Surface), room);
            if (MapEntityHelper.HasArrived(person.PosX, person.PosY, center.X, center.Y, 28f))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Applies the same surface, power and Evacuation-tag filter as IsAtEvacuationPoint, returned
    /// as a list.
    /// </summary>
    public static List<PlacedStructure> GetEvacuationRooms(GameWorld world) =>
        world.Site.AllRooms()
            .Where(p => p.Floor == SiteFloor.Surface && p.Structure.Powered)
            .Select(p => p.Structure)
            .Where(r =>
            {
                var d = world.RoomRegistry.GetRoom(r.DefinitionId);
                return d is not null && d.Tags.HasFlag(RoomTags.Evacuation);
            })
            .ToList();

    public static int GetEvacuatedCount(GameWorld world) =>
        world.Personnel.Count(p => IsEvacuated(world, p));

    public static double GetEvacuationProgress(GameWorld world)
    {
        var evacuable = world.Personnel.Count(p => p.Type != PersonnelType.Security);
        // With no evacuable staff, progress reports complete instead of dividing by zero. For
        // example, 3 evacuated out of 4 non-security staff gives 0.75.
        if (evacuable == 0)
            return 1.0;
        return (double)GetEvacuatedCount(world) / evacuable;
    }
}
