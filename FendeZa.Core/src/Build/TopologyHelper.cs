/*
 * Classifies special room and corridor kinds for build rules. Each IsX predicate accepts a
 * definition when it carries the matching RoomTags flag or has the fixed id constant, so either
 * route is enough. The At variants fetch the structure at a cell, require it to be a room or a
 * corridor as appropriate, and resolve its definition through the registry. Also builds string
 * keys for sectors and pollution cells and supplies default evacuation grades.
 */
namespace FendeZa.Core.Build;

public static class TopologyHelper
{
    public const string MemeticRoomId = "room.containment.memetic";
    public const string NetworkIsolatedRoomId = "room.containment.scp-079";
    public const string BioSealedCorridorId = "corridor.bio.sealed";
    public const string EvacBackupCorridorId = "corridor.evac.backup";
    public const string AcousticDampCorridorId = "corridor.acoustic.damp";
    public const string ThrottleCorridorId = "corridor.throttle";
    public const string ConstructionShedRoomId = "room.construction.shed";
    public const string MonitoringWellRoomId = "room.utility.monitoring.well";

    public const string SectorCertTechId = "tech.sector.certification";
    public const string DeepFoundationTechId = "tech.deep.foundation";
    public const string GroundwaterMonitoringTechId = "tech.groundwater.monitoring";

    /// <summary>
    /// A null definition yields false. The null-conditional turns the flag test into null, which is
    /// not equal to true, and a null Id does not match the constant.
    /// </summary>
    public static bool IsMemeticContainment(RoomDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.MemeticContainment) == true || def?.Id == MemeticRoomId;

    public static bool IsNetworkIsolatedContainment(RoomDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.NetworkIsolatedContainment) == true || def?.Id == NetworkIsolatedRoomId;

    public static bool IsBioSealedCorridor(CorridorDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.BioSealedCorridor) == true || def?.Id == BioSealedCorridorId;

    public static bool IsEvacuationBackupCorridor(CorridorDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.EvacuationBackup) == true || def?.Id == EvacBackupCorridorId;

    public static bool IsAcousticDampeningCorridor(CorridorDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.AcousticDampening) == true || def?.Id == AcousticDampCorridorId;

    public static bool IsThrottleCorridor(CorridorDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.ThrottleValve) == true || def?.Id == ThrottleCorridorId;

    public static bool IsConstructionShed(RoomDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.ConstructionShed) == true || def?.Id == ConstructionShedRoomId;

    public static bool IsMonitoringWell(RoomDefinition? def) =>
        def?.Tags.HasFlag(RoomTags.GroundwaterMonitoring) == true || def?.Id == MonitoringWellRoomId;

    public static bool IsMonitoringWellAt(SiteMap map, RoomRegistry registry, int x, int y)
    {
        var s = map.GetStructureAt(x, y);
        // Rooms resolve through GetRoom and corridors through GetCorridor. An empty cell, or a
        // structure of the wrong kind, returns false before any registry lookup.
        return s is { IsCorridor: false } && IsMonitoringWell(registry.GetRoom(s.DefinitionId));
    }

    public static bool IsBioSealedCorridorAt(SiteMap map, RoomRegistry registry, int x, int y)
    {
        var s = map.GetStructureAt(x, y);
        return s is { IsCorridor: true } && IsBioSealedCorridor(registry.GetCorridor(s.DefinitionId));
    }

    public static bool IsEvacuationBackupAt(SiteMap map, RoomRegistry registry, int x, int y)
    {
        var s = map.GetStructureAt(x, y);
        return s is { IsCorridor: true } && IsEvacuationBackupCorridor(registry.GetCorridor(s.DefinitionId));
    }

    public static bool IsAcousticDampeningAt(SiteMap map, RoomRegistry registry, int x, int y)
    {
        var s = map.GetStructureAt(x, y);
        return s is { IsCorridor: true } && IsAcousticDampeningCorridor(registry.GetCorridor(s.DefinitionId));
    }

    public static bool IsThrottleCorridorAt(SiteMap map, RoomRegistry registry, int x, int y)
    {
        var s = map.GetStructureAt(x, y);
        return s is { IsCorridor: true } && IsThrottleCorridor(registry.GetCorridor(s.DefinitionId));
    }

    public static bool IsConstructionShedAt(SiteMap map, RoomRegistry registry, int x, int y)
    {
        var s = map.GetStructureAt(x, y);
        return s is { IsCorridor: false } && IsConstructionShed(registry.GetRoom(s.DefinitionId));
    }

    /// <summary>
    /// Sector and deep structural keys share one format, so the same floor and zone produce equal
    /// strings. For example, Deep and HeavyContainment give "Deep:HeavyContainment". Pollution keys
    /// use the floor's numeric value rather than its name.
    /// </summary>
    public static string BuildSectorKey(SiteFloor floor, SiteZone zone) => $"{floor}:{zone}";
    public static string BuildDeepStructuralKey(SiteFloor floor, SiteZone zone) => $"{floor}:{zone}";
    public static string BuildPollutionCellKey(SiteFloor floor, int x, int y) => $"{(int)floor}:{x}:{y}";

    /// <summary>
    /// Only the light and heavy containment zones require certification.
    /// </summary>
    public static bool RequiresSectorCertification(SiteZone zone) =>
        zone is SiteZone.LightContainment or SiteZone.HeavyContainment;

    /// <summary>
    /// Stairwells count as primary exits and elevators as secondary. Every other definition id gets
    /// None.
    /// </summary>
    public static EvacuationGrade GetDefaultEvacGrade(string definitionId) => definitionId switch
    {
        "room.vertical.stairwell" => EvacuationGrade.Primary,
        "room.vertical.elevator" => EvacuationGrade.Secondary,
        _ => EvacuationGrade.None
    };
}
