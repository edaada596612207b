/*
 * Resolves which floor-and-zone sector a warhead targets and applies its destruction: structures
 * there are removed without refund, the sector is marked with nuclear fallout, and a build block
 * is recorded in world.NuclearDamagedSectors. A sector key is a string whose two colon-separated
 * parts parse as a SiteFloor and a SiteZone. A target comes from an explicit key on the warhead
 * entry, or else from the current position of a targeted SCP entity. ApplyDestructionForScope
 * sends Floor scope to whole-floor removal and Sector scope to single-sector removal, and
 * BlocksNuclearSectorBuild later reads the recorded states to refuse building until each block
 * expires.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Simulation;

public static class WarheadSectorSystem
{
    /// <summary>
    /// Fallout length used by the default sector overload; the private minute constant below equals
    /// 30 × 24 × 60 = 43200 and is what whole-floor destruction uses.
    /// </summary>
    public const long NuclearFalloutDays = 30;
    const long NuclearFalloutMinutes = 43200L;
    const int NuclearFalloutIntensity = 3;

    /// <summary>
    /// CellAdjacent and Sector scopes both need a sector to aim at, but only Sector scope limits
    /// survival and personnel effects to that sector.
    /// </summary>
    public static bool RequiresSectorTarget(WarheadDetonationScope scope)
        => scope is WarheadDetonationScope.CellAdjacent or WarheadDetonationScope.Sector;

    public static bool UsesLocalizedSurvival(WarheadDetonationScope scope)
        => scope is WarheadDetonationScope.Sector;

    public static bool UsesLocalizedPersonnel(WarheadDetonationScope scope)
        => scope is WarheadDetonationScope.Sector;

    /// <summary>
    /// Splits at the first colon only, so "Middle:Unassigned" yields SiteFloor.Middle and
    /// SiteZone.Unassigned, while a key with no colon fails; the out values carry no meaning when
    /// this returns false.
    /// </summary>
    public static bool TryParseSectorKey(string sectorKey, out SiteFloor floor, out SiteZone zone)
    {
        floor = SiteFloor.Middle;
        zone = SiteZone.Unassigned;
        var parts = sectorKey.Split(':', 2);
        if (parts.Length != 2)
            return false;
        if (!Enum.TryParse(parts[0], out floor))
            return false;
        if (!Enum.TryParse(parts[1], out zone))
            return false;
        return true;
    }

    public static bool IsInTargetSector(GameWorld world, SiteFloor floor, float posX, float posY, string sectorKey)
    {
        if (!TryParseSectorKey(sectorKey, out var targetFloor, out var targetZone))
            return false;
        if (floor != targetFloor)
            return false;
        var zone = SectorHelper.GetZoneAt(world, floor, posX, posY);
        return zone == targetZone;
    }

    /// <summary>
    /// The person and entity checks resolve the key again on each call, so an SCP-targeted warhead
    /// follows the SCP's current position, and an unparseable key counts as outside.
    /// </summary>
    public static bool IsPersonInTargetSector(GameWorld world, StaffMember person, ActiveWarheadEntry entry)
    {
        var sectorKey = ResolveSectorKey(world, entry);
        if (sectorKey == null)
            return false;
        return IsInTargetSector(world, person.Floor, person.PosX, person.PosY, sectorKey);
    }

    public static bool IsEntityInTargetSector(GameWorld world, ScpMapEntity entity, ActiveWarheadEntry entry)
    {
        var sectorKey = ResolveSectorKey(world, entry);
        if (sectorKey == null)
            return false;
        return IsInTargetSector(world, entity.Floor, entity.PosX, entity.PosY, sectorKey);
    }

    /// <summary>
    /// A non-empty explicit key wins; otherwise the first SCP entity with the targeted definition
    /// id supplies the sector it stands in now. Null means neither source gave a sector, which
    /// callers treat as no target.
    /// </summary>
    public static string? ResolveSectorKey(GameWorld world, ActiveWarheadEntry entry)
    {
        if (!string.IsNullOrEmpty(entry.TargetSectorKey))
            return entry.TargetSectorKey;
        if (entry.TargetScpId != null)
        {
            var scp = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == entry.TargetScpId);
            if (scp != null)
                return SectorHelper.BuildSectorKey(world, scp.Floor, scp.PosX, scp.PosY);
        }
        return null;
    }

    public static string BuildSectorKeyFromGrid(GameWorld world, SiteFloor floor, int gridX, int gridY)
    {
        var zone = world.Site.GetZoneMap(floor).GetZone(gridX, gridY);
        return TopologyHelper.BuildSectorKey(floor, zone);
    }

    /// <summary>
    /// Corridors are matched by the zone of their grid cell and rooms by GetRoomZone; a bad key
    /// yields an empty list rather than an error.
    /// </summary>
    public static List<(PlacedStructure Structure, SiteFloor Floor)> GetStructuresInSector(GameWorld world, string sectorKey)
    {
        var results = new List<(PlacedStructure, SiteFloor)>();
        if (!TryParseSectorKey(sectorKey, out var floor, out var zone))
            return results;

        var zoneMap = world.Site.GetZoneMap(floor);
        foreach (var s in world.Site.GetMap(floor).Structures)
        {
            var structureZone = s.IsCorridor
                ? zoneMap.GetZone(s.GridX, s.GridY)
                : zoneMap.GetRoomZone(s);
            if (structureZone == zone)
                results.Add((s, floor));
        }
        return results;
    }

    public static List<(PlacedStructure Structure, SiteFloor Floor)> GetStructuresOnFloor(GameWorld world, SiteFloor floor)
        => world.Site.GetMap(floor).Structures
            .Select(s => (s, floor))
            .ToList();

    /// <summary>
    /// CellAdjacent scope and any other scope fall through with no destruction here.
    /// </summary>
    public static void ApplyDestructionForScope(GameWorld world, ActiveWarheadEntry entry, WarheadDefinition def)
    {
        // Floor scope always finds some floor, since GetTargetFloor falls back to Middle; Sector
        // scope does nothing when no key resolves.
        switch (def.DetonationScope)
        {
            case WarheadDetonationScope.Floor:
            {
                var floor = GetTargetFloor(world, entry);
                ApplyFloorDestruction(world, floor, def.Type);
                break;
            }
            case WarheadDetonationScope.Sector:
            {
                var sectorKey = ResolveSectorKey(world, entry);
                if (sectorKey != null)
                    ApplySectorDestruction(world, sectorKey, def.Type);
                break;
            }
        }
    }

    public static void ApplySectorDestruction(GameWorld world, string sectorKey, WarheadType warheadType)
        => ApplySectorDestruction(world, sectorKey, warheadType, NuclearFalloutDays);

    /// <summary>
    /// Example: the default 30 days gives 30 × 60 × 24 = 43200 fallout minutes, so a detonation at
    /// minute 10000 blocks building until 53200. The dictionary indexer replaces any earlier state
    /// for the key, which restarts the block window.
    /// </summary>
    public static void ApplySectorDestruction(GameWorld world, string sectorKey, WarheadType warheadType, long falloutDays)
    {
        var falloutMinutes = falloutDays * 60L * 24L;
        foreach (var (structure, floor) in GetStructuresInSector(world, sectorKey).ToList())
            RemoveStructureWithoutRefund(world, structure, floor);

        SitePollutionSystem.MarkSectorNuclearFallout(world, sectorKey, falloutMinutes);

        world.NuclearDamagedSectors[sectorKey] = new NuclearSectorState
        {
            SectorKey = sectorKey,
            DetonatedAtMinute = world.GameMinute,
            BuildBlockedUntilMinute = world.GameMinute + falloutMinutes,
            WarheadType = warheadType
        };
        var sectorLabel = SectorFallenSystem.FormatSectorKey(sectorKey);
        world.AddEvent("局部核净化", $"{sectorLabel} 已被局部弹头摧毁并标记为辐射禁区（{falloutDays} 游戏日禁建 · 人员 vitals 受影响）。站点其余区域继续运营。",
            GameEventSeverity.Critical);
        NarrativeCatalog.SendNuclearContinuityMail(world, sectorLabel);
        NarrativeCatalog.SendNuclearFalloutHealthMail(world, sectorLabel, falloutDays);
    }

    static void ApplyFloorDestruction(GameWorld world, SiteFloor floor, WarheadType warheadType)
    {
        var affectedSectors = new HashSet<string>(StringComparer.Ordinal);
        // ToList snapshots the structures because each removal changes this same map mid-loop.
        // Each key is computed before its structure is removed, and the ordinal set keeps one
        // entry per sector, so each sector is marked and recorded once.
        foreach (var structure in world.Site.GetMap(floor).Structures.ToList())
        {
            var sectorKey = SectorHelper.BuildSectorKeyForStructure(world, structure, floor);
            affectedSectors.Add(sectorKey);
            RemoveStructureWithoutRefund(world, structure, floor);
        }

        foreach (var sectorKey in affectedSectors)
        {
            SitePollutionSystem.MarkSectorNuclearFallout(world, sectorKey, NuclearFalloutMinutes);

            world.NuclearDamagedSectors[sectorKey] = new NuclearSectorState
            {
                SectorKey = sectorKey,
                DetonatedAtMinute = world.GameMinute,
                BuildBlockedUntilMinute = world.GameMinute + NuclearFalloutMinutes,
                WarheadType = warheadType
            };
        }

        world.AddEvent("分区核净化", $"{SiteFloorHelper.GetDisplayName(floor)} 全层设施已销毁。站点其余层级继续运营。",
            GameEventSeverity.Critical);
    }

    /// <summary>
    /// Only non-loose SCP entities with the room's assigned definition id are deleted, so a loose
    /// copy of that SCP stays in the world.
    /// </summary>
    static void RemoveStructureWithoutRefund(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        if (!structure.IsCorridor && structure.AssignedScpId != null)
        {
            var scpId = structure.AssignedScpId;
            structure.AssignedScpId = null;
            structure.ContainmentStatus = ContainmentStatus.Empty;
            world.ScpEntities.RemoveAll(e => e.ScpDefinitionId == scpId && !e.IsLoose);
        }
        // Gate and checkpoint status are read before removal, so the door systems can be resynced
        // afterwards against a map that no longer has this structure.
        var wasGate = !structure.IsCorridor && structure.DefinitionId.StartsWith("room.gate.", StringComparison.Ordinal);
        var wasCheckpoint = CheckpointPlacementHelper.IsCheckpoint(structure);
        world.Site.GetMap(floor).Remove(structure.InstanceId);
        // Structure-driven gate doors: nuking gate tiles forces a door
        // resync so closures don't outlive their structures.
        if (wasGate) GateDoorSystem.SyncFromWorld(world);
        if (wasCheckpoint) CheckpointDoorSystem.SyncFromWorld(world);
    }

    /// <summary>
    /// Same order of sources as ResolveSectorKey, but an unparseable key falls through to the SCP
    /// lookup instead of ending the search; with neither source, Middle is used.
    /// </summary>
    static SiteFloor GetTargetFloor(GameWorld world, ActiveWarheadEntry entry)
    {
        if (!string.IsNullOrEmpty(entry.TargetSectorKey) &&
            TryParseSectorKey(entry.TargetSectorKey, out var floor, out _))
            return floor;
        if (entry.TargetScpId != null)
        {
            var scp = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == entry.TargetScpId);
            if (scp != null)
                return scp.Floor;
        }
        return SiteFloor.Middle;
    }

    /// <summary>
    /// Scans every cell of the width-by-height footprint and returns true at the first cell whose
    /// sector is still blocked; a zero width or height checks nothing. Example: with
    /// BuildBlockedUntilMinute 53200, minute 53199 is blocked and minute 53200 is free.
    /// </summary>
    public static bool BlocksNuclearSectorBuild(GameWorld world, SiteFloor floor, int x, int y, int width, int height)
    {
        var zoneMap = world.Site.GetZoneMap(floor);
        for (var dy = 0; dy < height; dy++)
        for (var dx = 0; dx < width; dx++)
        {
            var zone = zoneMap.GetZone(x + dx, y + dy);
            var sectorKey = TopologyHelper.BuildSectorKey(floor, zone);
            if (world.NuclearDamagedSectors.TryGetValue(sectorKey, out var state) &&
                world.GameMinute < state.BuildBlockedUntilMinute)
                return true;
        }
        return false;
    }
}
