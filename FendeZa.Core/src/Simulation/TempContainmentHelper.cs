/*
 * Answers temporary containment questions for placement and lookup: whether a room counts as
 * temporary or dedicated, which zone a room or a proposed footprint falls in, and how many
 * temporary rooms a zone holds. CheckTempZoneLimit uses the zone and count helpers to allow
 * temporary rooms only in light or heavy containment, up to three per zone. The two Find methods
 * scan rooms on one floor and return the first match in enumeration order, or null.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 2026-05-15 临时收容间：异常预收容与专用收容区隔离。
/// </summary>
public static class TempContainmentHelper
{
    public const string TempRoomIdLcz = "room.containment.temp.lcz";
    public const string TempRoomIdHcz = "room.containment.temp.hcz";

    private const int MaxTempRoomsPerZone = 3;

    /// <summary>
    /// Tag-based check on the definition; a null definition gives false.
    /// </summary>
    public static bool IsTemporaryContainment(RoomDefinition? def)
        => def?.Tags.HasFlag(RoomTags.TemporaryContainment) == true;

    /// <summary>
    /// Id-based check against the two room ids above, used by the counting and search methods
    /// instead of the tag check.
    /// </summary>
    public static bool IsTemporaryRoom(PlacedStructure room)
        => room.DefinitionId is TempRoomIdLcz or TempRoomIdHcz;

    public static bool IsDedicatedContainment(RoomDefinition? def)
        => def?.Tags.HasFlag(RoomTags.Containment) == true && !IsTemporaryContainment(def);

    public static int CountTempRoomsInZone(GameWorld world, SiteZone zone)
        => world.GetAllRoomsWithFloor().Count(p => IsTemporaryRoom(p.Room) && world.Site.GetZoneMap(p.Floor).GetRoomZone(p.Room) == zone);

    /// <summary>
    /// The zone is sampled at the footprint's centre cell using integer division; gridX 10 with
    /// width 3 gives x 11.
    /// </summary>
    public static SiteZone GetPlacementZone(GameWorld world, SiteFloor floor, int gridX, int gridY, int width, int height)
        => world.Site.GetZoneMap(floor).GetZone(gridX + width / 2, gridY + height / 2);

    public static SiteZone GetRoomZone(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        return world.Site.GetZoneMap(floor).GetRoomZone(room);
    }

    /// <summary>
    /// 临时收容间上限检查：须建在轻/重收容区内，且每区不超过上限。
    /// </summary>
    public static (bool Ok, string? Message) CheckTempZoneLimit(GameWorld world, RoomDefinition def,
        SiteFloor floor, int gridX, int gridY, int width, int height)
    {
        // Non-temporary definitions always pass, so callers can run this check on every placement.
        if (!IsTemporaryContainment(def))
            return (true, null);

        var zone = GetPlacementZone(world, floor, gridX, gridY, width, height);
        if (zone is not (SiteZone.LightContainment or SiteZone.HeavyContainment))
            return (false, "临时收容间须建造在轻收容区或重收容区内。");

        // Counts existing rooms only, so three already in the zone blocks a fourth.
        if (CountTempRoomsInZone(world, zone) >= MaxTempRoomsPerZone)
            return (false, $"{SiteZoneHelper.GetShortName(zone)} 临时收容间已达上限（{MaxTempRoomsPerZone} 间）。");

        return (true, null);
    }

    public static PlacedStructure? FindEmptyTempRoomInZone(GameWorld world, SiteZone zone, SiteFloor floor)
    {
        foreach (var (room, f) in world.GetAllRoomsWithFloor())
        {
            // Rooms still under construction are never offered as empty, but FindTempRoomWithScp
            // does not skip them.
            if (f != floor || !IsTemporaryRoom(room) || room.IsUnderConstruction)
                continue;
            if (!string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            if (GetRoomZone(world, room) != zone)
                continue;
            return room;
        }
        return null;
    }

    public static PlacedStructure? FindTempRoomWithScp(GameWorld world, string scpId, SiteZone zone, SiteFloor floor)
    {
        foreach (var (room, f) in world.GetAllRoomsWithFloor())
        {
            if (f != floor || !IsTemporaryRoom(room))
                continue;
            if (room.AssignedScpId != scpId)
                continue;
            if (GetRoomZone(world, room) != zone)
                continue;
            return room;
        }
        return null;
    }

}
