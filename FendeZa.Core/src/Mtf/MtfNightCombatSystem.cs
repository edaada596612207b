/*
 * Decides whether an SCP entity's location counts as lit at night and turns that into recall,
 * dispatch and friendly-fire modifiers, a cooldown-limited CASSIE warning and a status label.
 * Night is taken from the SCP-745 headlights system. Lighting is checked in this order: the
 * surface by day, a powered room holding the entity, an SCP room with a full-spectrum-light
 * measure, then any powered corridor on the same floor.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.Mtf;

/// <summary>
/// Night combat penalties in under-lit sectors (day/night cycle).
/// </summary>
public static class MtfNightCombatSystem
{
    public static bool IsNight(GameWorld world) => Scp745HeadlightsSystem.IsNight(world);

    public static bool HasAdequateIllumination(GameWorld world, ScpMapEntity entity)
    {
        // Daylight counts only on the surface. The public callers here all test IsNight first, so
        // the daytime path matters only for direct calls.
        if (entity.Floor == SiteFloor.Surface && !IsNight(world))
            return true;

        var room = FindEntityRoom(world, entity);
        if (room != null)
        {
            if (room.Powered)
                return true;

            // This counts only when the room has an assigned SCP and an active measure id
            // containing that text, matched case-insensitively.
            if (!string.IsNullOrEmpty(room.AssignedScpId)
                && room.ActiveMeasureIds.Any(id => id.Contains("full-spectrum-light", StringComparison.OrdinalIgnoreCase)))
                return true;
        }

        return HasPoweredCorridorOnFloor(world, entity.Floor);
    }

    public static float GetRecallPenalty(GameWorld world, ScpMapEntity entity)
    {
        if (!IsNight(world) || HasAdequateIllumination(world, entity))
            return 0f;
        // GetDispatchPenalty applies on every night, whereas this penalty applies only in
        // under-lit spots.
        return -0.10f;
    }

    public static float GetDispatchPenalty(GameWorld world)
    {
        if (!IsNight(world)) return 0f;
        return -0.08f;
    }

    public static float GetFriendlyFireBonus(GameWorld world, ScpMapEntity entity)
    {
        if (!IsNight(world) || HasAdequateIllumination(world, entity))
            return 0f;
        return 0.02f;
    }

    public static void BroadcastNightWarningIfNeeded(GameWorld world, ScpMapEntity entity)
    {
        if (!IsNight(world) || HasAdequateIllumination(world, entity))
            return;
        // The check uses the same key and 360-minute window that the broadcast below is given.
        if (world.Cassie.IsOnResponseCooldown("mtf:ngt:01", world.GameMinute, 360))
            return;

        Cassie.CassieAlertHelper.Broadcast(
            world,
            "MTF-NGT-01",
            Cassie.CassiePriority.Attention,
            "Night operations in under-lit sector. Recall efficiency reduced.",
            "mtf:ngt:01",
            360);
    }

    public static string GetStatusLabel(GameWorld world, ScpMapEntity entity)
    {
        if (!IsNight(world)) return "";
        return HasAdequateIllumination(world, entity) ? "夜间 · 廊道照明正常" : "夜间 · 照明不足 −10%";
    }

    private static PlacedStructure? FindEntityRoom(GameWorld world, ScpMapEntity entity)
    {
        // First a position test on the entity's own floor; the first room containing the point
        // wins.
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (floor != entity.Floor) continue;
            var map = world.Site.GetMap(floor);
            if (MapEntityHelper.IsPointInRoom(map, room, entity.PosX, entity.PosY))
                return room;
        }

        // As a fallback, any room on any floor whose assigned SCP matches the entity's definition
        // id, compared case-insensitively.
        return world.GetAllRooms().FirstOrDefault(r =>
            r.AssignedScpId.Equals(entity.ScpDefinitionId, StringComparison.OrdinalIgnoreCase));
    }

    private static bool HasPoweredCorridorOnFloor(GameWorld world, SiteFloor floor)
    {
        // Any powered structure on the floor whose definition id contains "corridor" counts,
        // regardless of how far it is from the entity.
        return world.GetAllRoomsWithFloor().Any(p =>
            p.Floor == floor && p.Room.Powered
            && p.Room.DefinitionId.Contains("corridor", StringComparison.OrdinalIgnoreCase));
    }
}
