/*
 * Gives each SiteZone a full and a short display label, with a fallback label for any value not
 * listed, and finds where an SCP is housed. It does this by scanning the site's rooms and reading
 * the zone at the centre cell of the matching room on that room's floor.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Build;

public static class SiteZoneHelper
{
    public static string GetDisplayName(SiteZone zone) => zone switch
    {
        SiteZone.Unassigned => "未划分",
        SiteZone.Entrance => "入口区",
        SiteZone.Administrative => "行政办公区",
        SiteZone.LightContainment => "轻收容区",
        SiteZone.HeavyContainment => "重收容区",
        SiteZone.Support => "后勤支援区",
        SiteZone.DeepEmbedded => "深层嵌入区",
        _ => "未知"
    };

    public static string GetShortName(SiteZone zone) => zone switch
    {
        SiteZone.Unassigned => "未划分",
        SiteZone.Entrance => "入口",
        SiteZone.Administrative => "行政",
        SiteZone.LightContainment => "LCZ",
        SiteZone.HeavyContainment => "HCZ",
        SiteZone.Support => "后勤",
        SiteZone.DeepEmbedded => "深嵌",
        _ => "未知"
    };

    /// <summary>
    /// The zone of the first room, in floor order, that holds this SCP; Unassigned when no room
    /// holds it.
    /// </summary>
    public static SiteZone GetPlacementZone(GameWorld world, string scpId)
    {
        // The first match in the order AllRooms yields wins, so an SCP listed in two rooms reports
        // the earlier one.
        foreach (var (room, floor) in world.Site.AllRooms())
        {
            // The comparison is exact and case-sensitive.
            if (string.Equals(room.AssignedScpId, scpId, StringComparison.Ordinal))
                return world.Site.GetZoneMap(floor).GetRoomZone(room);
        }

        return SiteZone.Unassigned;
    }
}
