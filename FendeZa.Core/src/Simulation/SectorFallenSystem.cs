/*
 * Tracks casualty counts and fallen state per sector in world.FallenSectors, keyed by strings that
 * SectorHelper builds. RegisterCasualty counts non-D-Class deaths. On the second death it calls
 * MarkSectorFallen, which sets an open-ended deadline of long.MaxValue. Update gives a sector a
 * 72-hour deadline once no roaming SCP stands in it. It removes an entry when that deadline passes
 * or when a queued purge finds an engineer nearby, and it sends non-combat staff in fallen sectors
 * to shelter in place. The placement, construction and position checks all come down to
 * IsSectorFallen, which compares the current minute with the entry's deadline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Zone-level sector fall: 2+ non-D-Class casualties in one zone mark it as fallen.
/// Once no loose SCP remains there, the sector must be purged within 72 h.
/// </summary>
public static class SectorFallenSystem
{
    /// <summary>
    /// 72 hours expressed in game minutes, which is 4320; it is added to the current minute when a
    /// cleared sector gets its purge deadline.
    /// </summary>
    private const long PurgeRetentionMinutes = 72 * 60;
    /// <summary>
    /// Maximum distance, in world units, from a zone's centroid cell center at which a working
    /// engineer completes a queued purge.
    /// </summary>
    private const float EngineerProximity = 200f;

    public static bool IsSectorFallen(GameWorld world, string sectorKey)
    {
        // The entry's deadline alone decides the result. A sector marked fallen has long.MaxValue,
        // so it stays fallen until CheckLooseClearedSectors sets a real deadline, and then until
        // that minute is reached.
        if (!world.FallenSectors.TryGetValue(sectorKey, out FallenSectorState state))
        {
            return false;
        }
        return world.GameMinute < state.PurgeDueMinute;
    }

    public static bool IsPositionInFallenSector(GameWorld world, SiteFloor floor, float posX, float posY)
    {
        string sectorKey = SectorHelper.BuildSectorKey(world, floor, posX, posY);
        return IsSectorFallen(world, sectorKey);
    }

    public static bool BlocksPlacement(GameWorld world, SiteFloor floor, int x, int y, int width, int height)
    {
        // Every cell of the width-by-height footprint is checked, and the first cell whose zone
        // lies in a fallen sector blocks the placement. A zero width or height checks nothing and
        // never blocks.
        SiteZoneMap zoneMap = world.Site.GetZoneMap(floor);
        for (int oy = 0; oy < height; oy++)
        {
            for (int ox = 0; ox < width; ox++)
            {
                SiteZone zone = zoneMap.GetZone(x + ox, y + oy);
                string sectorKey = TopologyHelper.BuildSectorKey(floor, zone);
                if (IsSectorFallen(world, sectorKey))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool BlocksConstructionWork(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        string sectorKey = SectorHelper.BuildSectorKeyForStructure(world, structure, floor);
        return IsSectorFallen(world, sectorKey);
    }

    public static bool HasCasualtyThresholdInSector(GameWorld world, ScpMapEntity entity)
    {
        string sectorKey = SectorHelper.BuildSectorKey(world, entity.Floor, entity.PosX, entity.PosY);
        // This only counts recorded casualties, so it is true for a placeholder entry with two or
        // more deaths whatever its deadline is.
        return world.FallenSectors.TryGetValue(sectorKey, out FallenSectorState state)
            && state.CasualtyCount >= 2;
    }

    public static void MarkSectorFallen(GameWorld world, string sectorKey, string reason)
    {
        // A sector already broadcast as fallen is not marked again, so the threat bonus and
        // accountability case happen once per entry until it is removed.
        if (world.FallenSectors.TryGetValue(sectorKey, out FallenSectorState? existing) && existing.BroadcastSent)
        {
            return;
        }

        // The casualty count is carried over from a placeholder, but the entry is replaced by a
        // new object. Any fields not set below, such as PurgeQueued, take the type's defaults
        // rather than the prior entry's values.
        int casualties = world.FallenSectors.TryGetValue(sectorKey, out FallenSectorState? prior)
            ? prior.CasualtyCount
            : 0;

        world.FallenSectors[sectorKey] = new FallenSectorState
        {
            SectorKey = sectorKey,
            FallenSinceMinute = world.GameMinute,
            CasualtyCount = casualties,
            BroadcastSent = true,
            PurgeDueMinute = long.MaxValue,
        };

        // Each fall raises the site-wide threat bonus by one.
        world.SiteThreatBonus++;
        EthicsSystem.OpenBreachAccountability(world, reason, "sector-fallen", 0);

        world.AddEvent(
            "区域沦陷",
            FormatSectorKey(sectorKey) + " 因持续突破被标记为沦陷区。施工暂停，非战斗人员须撤离。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);
    }

    /// <summary>
    /// Counts a death in the sector at the victim's position. With 0 prior deaths, the first
    /// non-D-Class death creates a placeholder with count 1. The second brings the count to 2 and
    /// marks the sector fallen. Later deaths only raise the count, because BroadcastSent is then
    /// true.
    /// </summary>
    public static void RegisterCasualty(GameWorld world, StaffMember victim)
    {
        if (victim.Type == PersonnelType.DClass)
        {
            return;
        }

        string sectorKey = SectorHelper.BuildSectorKey(world, victim.Floor, victim.PosX, victim.PosY);
        if (!world.FallenSectors.TryGetValue(sectorKey, out FallenSectorState? state))
        {
            // Placeholder entry for a sector's first casualty; BroadcastSent is false and its
            // deadline is zero, so IsSectorFallen does not report it as fallen.
            world.FallenSectors[sectorKey] = new FallenSectorState
            {
                SectorKey = sectorKey,
                FallenSinceMinute = 0,
                CasualtyCount = 0,
                PurgeDueMinute = 0,
            };
            state = world.FallenSectors[sectorKey];
        }

        // The count rises before the threshold check, so a sector's second death is the one that
        // triggers the fall.
        state.CasualtyCount++;
        if (state.CasualtyCount >= 2 && !state.BroadcastSent)
        {
            MarkSectorFallen(world, sectorKey, FormatSectorKey(sectorKey));
        }
    }

    /// <summary>
    /// The order matters. Newly cleared sectors get their deadline before purges are checked, and
    /// evacuation pressure reads the sector states that remain after this tick's removals.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        CheckLooseClearedSectors(world);
        TickPurge(world, deltaMinutes);
        ApplyEvacuationPressure(world);
    }

    private static void CheckLooseClearedSectors(GameWorld world)
    {
        // Roaming entities are gathered once and reused for every fallen sector in this pass.
        List<ScpMapEntity> loose = ScpBreachQuery.GetRoamingEntities(world).ToList();
        foreach (KeyValuePair<string, FallenSectorState> kv in world.FallenSectors.ToList())
        {
            // Only sectors that are fallen and still waiting for a deadline are checked, so the
            // purge event fires once per sector. Placeholders, whose deadline is 0, are skipped.
            if (kv.Value.PurgeDueMinute != long.MaxValue)
            {
                continue;
            }
            bool sectorHasLoose = loose.Any(e =>
                SectorHelper.BuildSectorKey(world, e.Floor, e.PosX, e.PosY) == kv.Key);
            if (!sectorHasLoose)
            {
                // For example, at GameMinute 1000 the deadline becomes 5320. The sector counts as
                // fallen until that minute.
                kv.Value.PurgeDueMinute = world.GameMinute + PurgeRetentionMinutes;
                world.AddEvent(
                    "沦陷区净化",
                    FormatSectorKey(kv.Key) + " 已无失控实体，须工程师在 72 游戏小时内完成净化。",
                    GameEventSeverity.Warning,
                    GameEventCategory.Unknown);
            }
        }
    }

    private static void TickPurge(GameWorld world, int deltaMinutes)
    {
        // The entries are copied to a list first because they are removed inside the loop.
        foreach (KeyValuePair<string, FallenSectorState> kv in world.FallenSectors.ToList())
        {
            FallenSectorState state = kv.Value;

            // The positive-deadline condition keeps placeholders, whose deadline is 0, out of this
            // removal even though their deadline is always in the past.
            if (world.GameMinute >= state.PurgeDueMinute && state.PurgeDueMinute > 0
                && state.PurgeDueMinute != long.MaxValue)
            {
                world.FallenSectors.Remove(kv.Key);
                continue;
            }

            // A purge proceeds only after TryQueuePurge has set PurgeQueued, the sector has a
            // deadline, and the key parses back into a floor and zone. The centroid lookup below
            // needs that floor and zone.
            if (!state.PurgeQueued || state.PurgeDueMinute == long.MaxValue
                || !TryParseSectorKey(kv.Key, out SiteFloor floor, out SiteZone zone))
            {
                continue;
            }

            (int centerX, int centerY) = world.Site.GetZoneMap(floor).GetZoneCentroid(zone);
            SiteMap map = world.Site.GetMap(floor);
            Vector2F center = MapEntityHelper.GridCenter(map, centerX, centerY);
            // Only engineers that are working, not evacuated, on the same floor and within
            // EngineerProximity of the centroid count.
            int engineersPresent = world.Personnel.Count(p =>
                p.Type == PersonnelType.Engineer
                && p.State == PersonnelState.Working
                && !p.Evacuated
                && p.Floor == floor
                && SectorHelper.Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity);

            // With an engineer within range of the zone centroid, the entry is removed.
            if (engineersPresent > 0)
            {
                world.FallenSectors.Remove(kv.Key);
            }
        }
    }

    private static void ApplyEvacuationPressure(GameWorld world)
    {
        foreach (StaffMember person in world.Personnel)
        {
            // Security staff, evacuated staff and anyone under a manual order keep their current
            // directive.
            if (person.Evacuated || person.Type == PersonnelType.Security || person.HasManualOrder)
            {
                continue;
            }

            if (!IsPositionInFallenSector(world, person.Floor, person.PosX, person.PosY))
            {
                continue;
            }

            // Staff assigned to intercept or recontain an SCP stay in the fight. Everyone else in
            // a fallen sector is told to shelter in place and is set to resting, and this is
            // reapplied on every Update.
            bool combat = person.CassieDirective == CassieDirective.InterceptScp
                || person.CassieDirective == CassieDirective.RecontainScp;
            if (!combat)
            {
                person.CassieDirective = CassieDirective.ShelterInPlace;
                person.State = PersonnelState.Resting;
            }
        }
    }

    public static bool TryQueuePurge(GameWorld world, string sectorKey)
    {
        if (!world.FallenSectors.TryGetValue(sectorKey, out FallenSectorState? state))
        {
            return false;
        }
        // Purging is refused while a sector has no deadline yet, which means a roaming SCP still
        // stands in it. A placeholder's deadline of 0 passes this check.
        if (state.PurgeDueMinute == long.MaxValue)
        {
            return false;
        }

        state.PurgeQueued = true;
        world.AddEvent(
            "沦陷区净化",
            "已排队净化 " + FormatSectorKey(sectorKey) + "。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);
        return true;
    }

    public static string FormatSectorKey(string sectorKey)
    {
        // Keys that do not parse are shown as they are.
        if (!TryParseSectorKey(sectorKey, out SiteFloor floor, out SiteZone zone))
        {
            return sectorKey;
        }
        return SiteFloorHelper.GetDisplayName(floor) + " · " + SiteZoneHelper.GetShortName(zone);
    }

    private static bool TryParseSectorKey(string key, out SiteFloor floor, out SiteZone zone)
    {
        floor = SiteFloor.Middle;
        zone = SiteZone.Unassigned;
        // Keys must have exactly two colon-separated parts, a floor name and a zone name. Anything
        // else fails.
        string[] parts = key.Split(':');
        if (parts.Length != 2)
        {
            return false;
        }

        if (!Enum.TryParse(parts[0], out floor))
        {
            return false;
        }
        return Enum.TryParse(parts[1], out zone);
    }

    /// <summary>
    /// Drops every entry, including placeholders and their casualty counts.
    /// </summary>
    public static void Reset(GameWorld world) => world.FallenSectors.Clear();
}
