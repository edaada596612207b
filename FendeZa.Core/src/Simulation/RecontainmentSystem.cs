/*
 * Returns a loose SCP to a containment room. FindRecontainmentRoom picks the room, and
 * ApplyRecontainment binds the SCP to it, resets the entity and releases staff with intercept or
 * recontain directives. RecontainFromMtf then adds the mod hook and the mission notification.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Modding;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class RecontainmentSystem
{
    public static void Update(GameWorld world)
    {
    }

    public static void RecontainFromMtf(GameWorld world, ScpMapEntity entity, ScpDefinition scp, PlacedStructure room)
    {
        ApplyRecontainment(world, entity, scp, room);
        ModHookRegistry.InvokeBreachResolved(world, scp.Id, room.InstanceId, BreachResolutionMethod.MtfRecall);
        MissionSystem.OnRecontain(world);
    }

    public static void ApplyRecontainment(GameWorld world, ScpMapEntity entity, ScpDefinition scp, PlacedStructure room)
    {
        room.AssignedScpId = scp.Id;
        room.ContainmentStatus = ContainmentStatus.Secure;
        ContainmentMeasureHelper.SyncMeasuresOnAssign(world, room, scp.Id);

        entity.IsLoose = false;
        entity.IsChemStasis = false;
        entity.LooseSinceMinute = 0;
        entity.EscalationStage = 0;
        entity.HuntTargetPersonId = null;
        entity.ClearTrail();
        entity.ContainmentRoomId = room.InstanceId;
        // The random generator is seeded from the SCP id's hash code, so within one process the
        // same SCP lands on the same point in a given room. The target is set equal to the
        // position so the entity starts at rest.
        Vector2F c = MapEntityHelper.RandomPointInRoom(world.Map, room, new Random(scp.Id.GetHashCode()));
        entity.PosX = c.X;
        entity.PosY = c.Y;
        entity.TargetX = c.X;
        entity.TargetY = c.Y;
        EntityPositionSystem.SyncScpEntities(world);

        foreach (StaffMember staff in world.Personnel)
        {
            // These directives are cleared on every staff member, not only those aimed at this
            // SCP, and security staff are sent back to patrol.
            if (staff.CassieDirective == Cassie.CassieDirective.InterceptScp ||
                staff.CassieDirective == Cassie.CassieDirective.RecontainScp)
            {
                staff.CassieDirective = Cassie.CassieDirective.None;
                staff.InterceptTargetInstanceId = null;
                if (staff.Type == PersonnelType.Security)
                    EntityPositionSystem.ReleaseSecurityToPatrol(staff);
            }
        }
    }

    public static PlacedStructure? FindRecontainmentRoom(GameWorld world, ScpDefinition scp)
    {
        PlacedStructure? preferred = null;
        PlacedStructure? fallback = null;
        int fallbackLevel = -1;

        foreach (PlacedStructure r in world.GetAllRooms())
        {
            RoomDefinition? def = world.RoomRegistry.GetRoom(r.DefinitionId);
            // A candidate must be a containment room that is finished, unassigned, powered and at
            // or above the SCP's required containment level.
            if (def?.Tags.HasFlag(RoomTags.Containment) != true || r.IsUnderConstruction || !string.IsNullOrEmpty(r.AssignedScpId) || !r.Powered)
                continue;
            if (def.ContainmentLevel < scp.RequiredContainmentLevel)
                continue;
            // A room reserved for this SCP is chosen at once. Otherwise the highest-level
            // unreserved room is kept, with the first one seen winning ties. Rooms reserved for
            // other SCPs are never chosen, and null means no room qualified.
            if (def.AllowedScpId == scp.Id)
            {
                preferred = r;
                break;
            }
            if (string.IsNullOrEmpty(def.AllowedScpId) && def.ContainmentLevel > fallbackLevel)
            {
                fallbackLevel = def.ContainmentLevel;
                fallback = r;
            }
        }

        return preferred ?? fallback;
    }
}
