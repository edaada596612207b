/*
 * Maps an SCP's object class and threat level to a preferred site zone and an occupancy weight,
 * and builds its dedicated containment room id.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Containment;

public static class ScpZoneHelper
{
    public static SiteZone GetPreferredZone(string objectClass, int threatLevel) => objectClass switch
    {
        "Safe" => SiteZone.LightContainment,
        "Keter" => SiteZone.HeavyContainment,
        "Euclid" when threatLevel >= 5 => SiteZone.HeavyContainment,
        "Euclid" => SiteZone.LightContainment,
        _ => threatLevel >= 5 ? SiteZone.HeavyContainment : SiteZone.Entrance
    };

    /// <summary>
    /// Keter weight is half the threat level clamped to 3–5. Threat 4 gives 2, raised to 3; threat
    /// 11 gives 5, the cap.
    /// </summary>
    public static int GetOccupancyWeight(string objectClass, int threatLevel) => objectClass switch
    {
        "Safe" => 1,
        "Keter" => Math.Clamp(threatLevel / 2, 3, 5),
        _ => threatLevel >= 6 ? 3 : 2
    };

    public static string GetDedicatedRoomId(string scpId) =>
        $"room.containment.{scpId}";
}
