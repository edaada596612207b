/*
 * Shared queries and broadcasts for the Serpent's Hand systems. They find Safe-class Object or
 * Apparatus SCPs held in Secure rooms and score those rooms as theft targets. They count security
 * staff, either across the site or near a room, and check for an MTF unit at a room. From these
 * results they build the daily chance that an attempt starts. ShTheftSystem and ShInterceptSystem
 * call these helpers instead of reading the world directly.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.World;

namespace FendeZa.Core.SerpentsHand;

public static class ShHelper
{
    /// <summary>
    /// Returns true while the Chaos Insurgency has an unresolved theft. A null ActiveTheft fails
    /// the property pattern, so the result is false. Callers use this to stop two faction thefts
    /// from running at once.
    /// </summary>
    public static bool IsCiTheftBlocking(GameWorld world)
    {
        var ci = world.CiInsurgency.ActiveTheft;
        return ci is { Resolved: false };
    }

    /// <summary>
    /// Applies the same room and SCP filter as GetSafeTheftCandidates. It only returns a count,
    /// which TryBeginAmbient needs to be at least 2.
    /// </summary>
    public static int CountSafeObjectScps(GameWorld world)
    {
        int n = 0;
        foreach (var room in world.GetAllRooms())
        {
            if (room.ContainmentStatus != ContainmentStatus.Secure || string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp == null || scp.ObjectClass != "Safe")
                continue;
            if (scp.EntityKind is ScpEntityKind.Object or ScpEntityKind.Apparatus)
                n++;
        }
        return n;
    }

    public static IEnumerable<(PlacedStructure Room, ScpDefinition Scp, int Score)> GetSafeTheftCandidates(GameWorld world)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId) || room.ContainmentStatus != ContainmentStatus.Secure)
                continue;
            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp == null || scp.ObjectClass != "Safe")
                continue;
            if (scp.EntityKind is not (ScpEntityKind.Object or ScpEntityKind.Apparatus))
                continue;
            var roomDef = world.RoomRegistry.GetRoom(room.DefinitionId);
            // The score adds 3 for temporary containment, 3 for an empty observation post, 2 for
            // fewer than two nearby guards and 1 for a missing dual-auth-safe measure. The range
            // is 0 to 9, and a higher score makes a room a more likely target.
            int score = 0;
            if (TempContainmentHelper.IsTemporaryContainment(roomDef))
                score += 3;
            if (CiHelper.IsObservationVacant(world, scp.Id))
                score += 3;
            if (CountSecurityNear(world, room) < 2)
                score += 2;
            if (!room.ActiveMeasureIds.Contains("dual-auth-safe"))
                score++;
            yield return (room, scp, score);
        }
    }

    public static int CountSecurity(GameWorld world)
    {
        // Counts security staff across the whole site who are neither evacuated nor on mandatory
        // leave. The perimeter alert needs at least 2 of them.
        return world.Personnel.Count(p => p.Type == PersonnelType.Security && !p.Evacuated && !p.OnMandatoryLeave);
    }

    public static int CountSecurityNear(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);
        // Compares squared distance against 48400, which is 220 squared. This counts security
        // staff on the room's floor within 220 map units of the room centre.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security && !p.Evacuated && p.Floor == floor &&
            DistanceSq(p.PosX, p.PosY, center.X, center.Y) <= 48400f);
    }

    public static bool HasMtfAtRoom(GameWorld world, Guid roomId)
    {
        return world.ActiveMtfDeployments.Any(d =>
            d.TargetRoomId == roomId &&
            d.Phase is MtfDeploymentPhase.Staging or MtfDeploymentPhase.Engagement);
    }

    /// <summary>
    /// Starts from a base of 0.18 and adds bonuses for the highest-scoring target. With every bonus
    /// present the total is 0.18+0.12+0.10+0.08+0.06+0.05 = 0.59. If there are no candidates the
    /// result is 0, which makes TryBeginAmbient skip the roll.
    /// </summary>
    public static float ComputeDailyTriggerWeight(GameWorld world)
    {
        float w = 0.18f;
        var candidates = GetSafeTheftCandidates(world).ToList();
        if (candidates.Count == 0)
            return 0f;

        // OrderByDescending is stable, so when scores tie, the room that comes first in
        // GetAllRooms order is picked. TryBegin makes the same choice.
        var target = candidates.OrderByDescending(c => c.Score).First();
        if (CiHelper.IsObservationVacant(world, target.Scp.Id))
            w += 0.12f;
        if (CountSecurityNear(world, target.Room) < 3)
            w += 0.10f;
        if (world.GocInformationSharing.Active &&
            world.GocInformationSharing.ActiveTier == Goc.GocInfoShareChoice.Deep)
            w += 0.08f;
        if (world.SiteAuditRating < 50)
            w += 0.06f;
        if (world.GameMinute < world.SerpentsHand.McdSpecimenBonusUntilMinute)
            w += 0.05f;
        return Math.Min(0.95f, w);
    }

    /// <summary>
    /// Critical or higher priority gets the urgent headline and an 8-second hold, and other
    /// priorities get 5 seconds. The lowercased code is passed as the key for the cooldown.
    /// </summary>
    public static void Broadcast(GameWorld world, string code, CassiePriority priority, string message, int cooldownMinutes = 30)
    {
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = priority >= CassiePriority.Critical ? "紧急通报。" : "注意。",
            Message = message,
            Priority = priority,
            GameMinute = world.GameMinute,
            HoldSeconds = priority >= CassiePriority.Critical ? 8f : 5f
        }, code.ToLowerInvariant(), cooldownMinutes);
    }

    private static float DistanceSq(float x1, float y1, float x1b, float y1b)
    {
        float dx = x1 - x1b, dy = y1 - y1b;
        return dx * dx + dy * dy;
    }
}
