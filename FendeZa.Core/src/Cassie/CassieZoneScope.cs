/*
 * A value type that pairs a site zone with a wing, used to decide where C.A.S.S.I.E policies
 * apply. Light and heavy containment are split into east and west by comparing a position against
 * the zone's centroid X. Every other zone gets the wing All. A scope can be built from a room,
 * from an SCP entity (through its containment room or the nearest room), or from a world point.
 * Record struct equality lets scopes act as dictionary or set keys and be compared directly.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

/// <summary>C.A.S.S.I.E 响应分区：LCZ/HCZ 东翼/西翼；管理/后勤为单一区域。</summary>
public readonly record struct CassieZoneScope(SiteZone Zone, CassieWing Wing)
{
    public static readonly CassieZoneScope LczEast = new(SiteZone.LightContainment, CassieWing.East);
    public static readonly CassieZoneScope LczWest = new(SiteZone.LightContainment, CassieWing.West);
    public static readonly CassieZoneScope HczEast = new(SiteZone.HeavyContainment, CassieWing.East);
    public static readonly CassieZoneScope HczWest = new(SiteZone.HeavyContainment, CassieWing.West);
    public static readonly CassieZoneScope Administrative = new(SiteZone.Administrative, CassieWing.All);
    public static readonly CassieZoneScope Support = new(SiteZone.Support, CassieWing.All);

    /// <summary>
    /// Fixed list in the order LCZ east, LCZ west, HCZ east, HCZ west, administrative, support. No
    /// entrance scope is included.
    /// </summary>
    public static IReadOnlyList<CassieZoneScope> PanelScopes { get; } =
    [
        LczEast, LczWest, HczEast, HczWest, Administrative, Support,
    ];

    /// <summary>
    /// Combinations not listed here fall back to the zone's generic display name. Entrance has its
    /// own text here but not in GetShortLabel.
    /// </summary>
    public string GetDisplayName() => (Zone, Wing) switch
    {
        (SiteZone.LightContainment, CassieWing.East) => "LCZ 东翼",
        (SiteZone.LightContainment, CassieWing.West) => "LCZ 西翼",
        (SiteZone.HeavyContainment, CassieWing.East) => "HCZ 东翼",
        (SiteZone.HeavyContainment, CassieWing.West) => "HCZ 西翼",
        (SiteZone.Administrative, _) => "行政办公区",
        (SiteZone.Support, _) => "后勤支援区",
        (SiteZone.Entrance, _) => "入口区",
        _ => SiteZoneHelper.GetDisplayName(Zone),
    };

    public string GetShortLabel() => (Zone, Wing) switch
    {
        (SiteZone.LightContainment, CassieWing.East) => "LCZ-E",
        (SiteZone.LightContainment, CassieWing.West) => "LCZ-W",
        (SiteZone.HeavyContainment, CassieWing.East) => "HCZ-E",
        (SiteZone.HeavyContainment, CassieWing.West) => "HCZ-W",
        (SiteZone.Administrative, _) => "行政",
        (SiteZone.Support, _) => "后勤",
        _ => SiteZoneHelper.GetShortName(Zone),
    };

    public static CassieZoneScope FromRoom(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        var zoneMap = world.GetZoneMapForFloor(floor);
        var zone = zoneMap.GetRoomZone(room);
        var wing = ResolveWing(zoneMap, zone, room);
        return new CassieZoneScope(zone, wing);
    }

    /// <summary>
    /// A containment room that still exists takes priority, with the entity's floor used for zone
    /// lookup. Otherwise the nearest room's centre decides, and a floor with no rooms gives
    /// Unassigned/All, which callers skip.
    /// </summary>
    public static CassieZoneScope FromEntity(GameWorld world, ScpMapEntity entity)
    {
        if (entity.ContainmentRoomId is { } rid && world.FindStructure(rid) is { } containment)
            return FromRoom(world, containment, entity.Floor);

        world.GetMapForFloor(entity.Floor);
        var nearest = FindNearestRoom(world, entity.Floor, entity.PosX, entity.PosY);
        if (nearest == null)
            return new CassieZoneScope(SiteZone.Unassigned, CassieWing.All);
        return FromRoom(world, nearest, entity.Floor);
    }

    /// <summary>
    /// World coordinates are divided by the cell size and truncated to grid indices. For example,
    /// 37.5 with 16-unit cells gives column 2.
    /// </summary>
    public static CassieZoneScope FromWorldPoint(GameWorld world, SiteFloor floor, float wx, float wy)
    {
        var map = world.GetMapForFloor(floor);
        var cell = map.CellSize;
        int gx = (int)(wx / cell);
        int gy = (int)(wy / cell);
        var zoneMap = world.GetZoneMapForFloor(floor);
        var zone = zoneMap.GetZone(gx, gy);
        var wing = ResolveWingFromGrid(zoneMap, zone, gx);
        return new CassieZoneScope(zone, wing);
    }

    /// <summary>
    /// The zone must match exactly, but the wing All on either side matches any wing. This is
    /// looser than MatchesEntity, which requires full equality.
    /// </summary>
    public bool MatchesRoom(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        var scope = FromRoom(world, room, floor);
        if (scope.Zone != Zone)
            return false;
        if (Wing == CassieWing.All || scope.Wing == CassieWing.All)
            return true;
        return scope.Wing == Wing;
    }

    public bool MatchesEntity(GameWorld world, ScpMapEntity entity) =>
        FromEntity(world, entity).Equals(this);

    /// <summary>
    /// The room's centre column uses integer division. For example, GridX 10 and Width 5 give
    /// column 12: against a centroid X of 14 that is West, and against a centroid of 12 it is East,
    /// since equality counts as East.
    /// </summary>
    private static CassieWing ResolveWing(SiteZoneMap zoneMap, SiteZone zone, PlacedStructure room)
    {
        if (zone is not (SiteZone.LightContainment or SiteZone.HeavyContainment))
            return CassieWing.All;

        var (centroidX, _) = zoneMap.GetZoneCentroid(zone);
        return room.GridX + room.Width / 2 < centroidX ? CassieWing.West : CassieWing.East;
    }

    private static CassieWing ResolveWingFromGrid(SiteZoneMap zoneMap, SiteZone zone, int gridX)
    {
        if (zone is not (SiteZone.LightContainment or SiteZone.HeavyContainment))
            return CassieWing.All;

        var (centroidX, _) = zoneMap.GetZoneCentroid(zone);
        return gridX < centroidX ? CassieWing.West : CassieWing.East;
    }

    /// <summary>
    /// Compares squared distances from each room's centre in world units; a strict comparison keeps
    /// the first room on ties.
    /// </summary>
    private static PlacedStructure? FindNearestRoom(
        GameWorld world,
        SiteFloor floor,
        float wx,
        float wy)
    {
        var map = world.GetMapForFloor(floor);
        PlacedStructure? best = null;
        float bestDist = float.MaxValue;

        foreach (var room in map.GetRooms())
        {
            float cx = room.GridX * map.CellSize + room.Width * map.CellSize / 2f;
            float cy = room.GridY * map.CellSize + room.Height * map.CellSize / 2f;
            float dist = (cx - wx) * (cx - wx) + (cy - wy) * (cy - wy);
            if (dist < bestDist)
            {
                bestDist = dist;
                best = room;
            }
        }

        return best;
    }
}
