/*
 * Shared queries and broadcasts for the insurgency systems. It counts available guards and
 * sleepers, decides who may host a sleeper, and checks whether staff are at a room, by assignment
 * or by distance. It also ranks secure low-class object containment rooms as theft targets, and
 * queues CASSIE announcements keyed by code for cooldowns.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.ChaosInsurgency;

public static class CiHelper
{
    /// <summary>
    /// Day-boundary checks elsewhere compare GameMinute modulo this value to zero.
    /// </summary>
    public const int MinutesPerDay = 1440;
    public const int MinutesPerHour = 60;

    public static int CountSecurity(GameWorld world)
    {
        return world.Personnel.Count(p => p.Type == PersonnelType.Security && !p.Evacuated && !p.OnMandatoryLeave);
    }

    public static int CountSleepers(GameWorld world)
    {
        // Counts every flagged person, including evacuated staff and staff on leave.
        return world.Personnel.Count(p => p.IsCiSleeper);
    }

    public static bool CanPlantSleeper(PersonnelType type)
    {
        return type is PersonnelType.Scientist or PersonnelType.DClass or PersonnelType.Engineer
            or PersonnelType.Medic;
    }

    public static IEnumerable<StaffMember> EligibleStaff(GameWorld world)
    {
        return world.Personnel.Where(p => CanPlantSleeper(p.Type) && !p.IsContractor && p.Type != PersonnelType.Mtf);
    }

    /// <summary>
    /// Returns the first surface room defined as Gate A, or null if none exists.
    /// </summary>
    public static PlacedStructure? FindGateA(GameWorld world)
    {
        foreach (var (room, floor) in world.Site.AllRooms())
        {
            if (floor == SiteFloor.Surface && room.DefinitionId == "room.gate.a")
            {
                return room;
            }
        }

        return null;
    }

    /// <summary>
    /// An assigned room counts as presence regardless of position. Otherwise the person must be on
    /// the room's floor and within 220 units of its centre; squared distances are compared (48400)
    /// to avoid a square root.
    /// </summary>
    public static bool IsStaffInRoom(GameWorld world, StaffMember person, Guid roomId)
    {
        if (person.AssignedRoomId == roomId)
        {
            return true;
        }

        PlacedStructure? room = world.FindStructure(roomId);
        if (room is null)
        {
            return false;
        }

        SiteFloor roomFloor = world.GetStructureFloor(roomId);
        if (person.Floor != roomFloor)
        {
            return false;
        }

        Vector2F center = MapEntityHelper.RoomCenter(world.Site.GetMap(roomFloor), room);
        float dx = person.PosX - center.X;
        float dy = person.PosY - center.Y;
        return dx * dx + dy * dy <= 220f * 220f;
    }

    /// <summary>
    /// Counts guards assigned to or standing near Gate A, excluding only evacuated ones. Returns 0
    /// when the site has no Gate A.
    /// </summary>
    public static int CountGuardsNearGate(GameWorld world)
    {
        PlacedStructure? gate = FindGateA(world);
        if (gate is null)
        {
            return 0;
        }

        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security
            && !p.Evacuated
            && IsStaffInRoom(world, p, gate.InstanceId));
    }

    /// <summary>
    /// Returns false, not vacant, when the SCP has no observation rotation or its room no longer
    /// exists.
    /// </summary>
    public static bool IsObservationVacant(GameWorld world, string scpId)
    {
        ObservationRotationEntry? rotation = world.ObservationProcedure.Rotations.FirstOrDefault(r => r.ScpId == scpId);
        if (rotation is null)
        {
            return false;
        }

        PlacedStructure? room = world.FindStructure(rotation.RoomId);
        if (room is null)
        {
            return false;
        }

        return ObservationStaffSystem.CountObserversForContainment(world, room) < 1;
    }

    /// <summary>
    /// Yields lazily, one entry per secure room holding a Safe or Euclid object or apparatus,
    /// including rooms with score 0. A temporary containment room without dual-auth holding a
    /// threat-5 SCP with no observer scores 3 + 2 + 2 = 7, the maximum.
    /// </summary>
    public static IEnumerable<(PlacedStructure Room, ScpDefinition Scp, int Score)> GetTheftCandidates(GameWorld world)
    {
        foreach (PlacedStructure room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId) || room.ContainmentStatus != ContainmentStatus.Secure)
            {
                continue;
            }

            ScpDefinition? scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is null || scp.ObjectClass is not ("Safe" or "Euclid"))
            {
                continue;
            }

            if (scp.EntityKind is not (ScpEntityKind.Object or ScpEntityKind.Apparatus))
            {
                continue;
            }

            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            int score = 0;
            if (TempContainmentHelper.IsTemporaryContainment(def))
            {
                score += 3;
            }

            if (!room.ActiveMeasureIds.Contains("dual-auth-safe") && scp.ThreatLevel >= 5)
            {
                score += 2;
            }

            if (IsObservationVacant(world, scp.Id))
            {
                score += 2;
            }

            yield return (room, scp, score);
        }
    }

    /// <summary>
    /// Only Emergency priority or higher gets the urgent headline and an 8-second hold; everything
    /// else gets 5 seconds. The lowercased code is the deduplication key passed with the cooldown.
    /// </summary>
    public static void Broadcast(GameWorld world, string code, CassiePriority priority, string message, int cooldownMinutes = 30)
    {
        world.Cassie.Enqueue(
            new CassieAnnouncement
            {
                Code = code,
                Headline = priority >= CassiePriority.Emergency ? "紧急通报。" : "注意。",
                Message = message,
                Priority = priority,
                GameMinute = world.GameMinute,
                HoldSeconds = priority >= CassiePriority.Emergency ? 8f : 5f
            },
            code.ToLowerInvariant(),
            cooldownMinutes);
    }
}
