/*
 * Answers whether a room type can be built right now, returning a flag and a display reason.
 * GetRoomAvailability checks the viewed floor first, then CheckMaxPerSite (lab slot limit, then
 * per-site cap), then a cap of three temporary containment rooms per containment zone.
 */
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

public static class BuildAvailability
{
    public static int CountPlaced(GameWorld world, string definitionId)
        => world.GetAllRooms().Count(r => r.DefinitionId == definitionId);

    /// <summary>
    /// A failing lab-limit result is returned unchanged. A MaxPerSite of zero or less means no cap.
    /// For example, with a cap of 2 and two rooms already placed, the check fails.
    /// </summary>
    public static (bool Ok, string? Reason) CheckMaxPerSite(GameWorld world, RoomDefinition room)
    {
        var labPre = LabSlotSystem.CheckLabBuildLimit(world, room);
        if (!labPre.Allowed)
            return labPre;

        if (room.MaxPerSite <= 0)
            return (true, null);

        if (CountPlaced(world, room.Id) >= room.MaxPerSite)
            return (false, $"全站仅可建造 {room.MaxPerSite} 个{room.Name}。");

        return (true, null);
    }

    public static (bool Ok, string? Reason) GetRoomAvailability(GameWorld world, RoomDefinition room)
    {
        if (room.RequiredFloor is { } rf && rf != world.Site.ViewFloor)
            return (false, $"需切换至{SiteFloorHelper.GetDisplayName(rf)}");

        var (okMax, reasonMax) = CheckMaxPerSite(world, room);
        if (!okMax)
            return (false, reasonMax);

        if (TempContainmentHelper.IsTemporaryContainment(room))
        {
            // Any other temporary containment id maps to Unassigned, which skips the three-room
            // cap.
            var zone = room.Id switch
            {
                "room.containment.temp.lcz" => SiteZone.LightContainment,
                "room.containment.temp.hcz" => SiteZone.HeavyContainment,
                _ => SiteZone.Unassigned,
            };
            if ((zone == SiteZone.LightContainment || zone == SiteZone.HeavyContainment) &&
                TempContainmentHelper.CountTempRoomsInZone(world, zone) >= 3)
                return (false, $"{SiteZoneHelper.GetShortName(zone)} 临时收容间已达上限（3 间）。");
        }

        return (true, null);
    }
}
