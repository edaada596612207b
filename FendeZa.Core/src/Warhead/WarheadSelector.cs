using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Warhead;

/// <summary>
/// Finds usable warhead silos and picks warheads for loose anomalies: light warheads for a local
/// loss of control, the O5 salvo only for a site-level disaster.
/// </summary>
public static class WarheadSelector
{
    /// <summary>
    /// A roaming anomaly counts as out of control from this escalation stage on.
    /// </summary>
    private const int UncontrollableStage = 2;

    /// <summary>
    /// This many anomalies out of control at once make a site-level disaster.
    /// </summary>
    private const int SalvoUncontrollableCount = 2;

    /// <summary>
    /// One anomaly at the last escalation stage (surface or perimeter reached) is a site-level
    /// disaster on its own.
    /// </summary>
    private const int SalvoEscalationStage = 5;

    public static bool HasPoweredInstitute(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.DefinitionId == BuiltinWarheadDefinitions.InstituteRoomId && r.Powered && !r.IsUnderConstruction);

    public static bool IsO5ProtocolUnlocked(GameWorld world) =>
        world.UnlockedTechs.Contains(BuiltinWarheadDefinitions.O5ProtocolTechId);

    /// <summary>
    /// The first finished, powered silo of the type that is ready to launch; a silo deactivated
    /// or in its maintenance window is passed over. Null when the type has none.
    /// </summary>
    public static PlacedStructure? FindPoweredSilo(GameWorld world, WarheadType type)
    {
        var siloRoomId = world.WarheadRegistry.Get(type)?.SiloRoomId ?? BuiltinWarheadDefinitions.SiloRoomId(type);
        return world.GetAllRooms().FirstOrDefault(r =>
            r.DefinitionId == siloRoomId &&
            !r.IsUnderConstruction &&
            r.Powered &&
            WarheadSiloMaintenanceSystem.IsLaunchReady(world, r.InstanceId));
    }

    /// <summary>
    /// True when the type is registered and has a built, powered silo that maintenance has not
    /// taken out of service.
    /// </summary>
    public static bool IsWarheadAvailable(GameWorld world, WarheadType type) =>
        world.WarheadRegistry.Get(type) is not null && FindPoweredSilo(world, type) is not null;

    /// <summary>
    /// Every registered type that could launch now, in registry order.
    /// </summary>
    public static IEnumerable<WarheadType> GetAvailablePoweredSilos(GameWorld world) =>
        world.WarheadRegistry.AllByType.Keys.Where(t => FindPoweredSilo(world, t) is not null);

    /// <summary>
    /// Roaming anomalies that count toward game over (horde minions do not), are not held in
    /// chemical stasis and have escalated to stage 2 or more, with their definitions.
    /// </summary>
    public static IEnumerable<(ScpMapEntity Entity, ScpDefinition Def)> GetUncontrollableScps(GameWorld world)
    {
        foreach (var entity in ScpBreachQuery.GetGameOverLooseEntities(world))
        {
            if (entity.IsChemStasis || entity.EscalationStage < UncontrollableStage)
                continue;
            var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
            if (def is null)
                continue;
            yield return (entity, def);
        }
    }

    /// <summary>
    /// Needs the O5 protocol researched. After a failed single warhead, any anomaly still out of
    /// control escalates; otherwise it takes two anomalies out of control at once, or one at the
    /// last escalation stage.
    /// </summary>
    public static bool ShouldEscalateToO5Salvo(GameWorld world, int failedSingleAttempts = 0)
    {
        if (!IsO5ProtocolUnlocked(world))
            return false;

        var uncontrollable = GetUncontrollableScps(world).ToList();
        if (failedSingleAttempts > 0)
            return uncontrollable.Count > 0;

        return uncontrollable.Count >= SalvoUncontrollableCount
            || uncontrollable.Any(u => u.Entity.EscalationStage >= SalvoEscalationStage);
    }

    /// <summary>
    /// Picks among the types whose target classes and threat range cover the anomaly and whose silo
    /// is built (powered or not): a type whose preferred behaviour flags match comes first, then the
    /// lightest by audit penalty. Null when no type fits.
    /// </summary>
    public static WarheadType? SelectForScp(GameWorld world, ScpMapEntity entity, ScpDefinition def)
    {
        var candidates = world.WarheadRegistry.AllByType.Values
            .Where(w => w.TargetObjectClasses.Contains(def.ObjectClass, StringComparer.OrdinalIgnoreCase))
            .Where(w => def.ThreatLevel >= w.MinThreatLevel && def.ThreatLevel <= w.MaxThreatLevel)
            .Where(w => HasBuiltSilo(world, w))
            .OrderByDescending(w => w.PreferredBehaviorFlags != ScpBehaviorFlags.None
                                    && (def.BehaviorFlags & w.PreferredBehaviorFlags) != 0)
            .ThenBy(w => w.AuditPenalty)
            .ToList();
        return candidates.Count > 0 ? candidates[0].Type : null;
    }

    private static bool HasBuiltSilo(GameWorld world, WarheadDefinition warhead) =>
        world.GetAllRooms().Any(r => r.DefinitionId == warhead.SiloRoomId && !r.IsUnderConstruction);
}
