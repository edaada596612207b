/*
 * When two or more SCPs roam, gives each a hunt target so that no two SCPs share a person. The
 * highest-threat SCP is handled first, and the others are pulled toward people near its target.
 * With fewer than two roaming SCPs, the assignments are cleared. It also applies a world-wide 1.15
 * speed bonus when any two roaming SCPs share a sector. Both values are rebuilt from scratch on
 * every Update.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>Spreads hunt targets across several roaming SCPs and speeds them up when two or more share a sector.</summary>
public static class BreachHuntCoordinationSystem
{
    public static void Update(GameWorld world)
    {
        var roaming = ScpBreachQuery.GetRoamingEntities(world).ToList();
        // Resetting before the early return stops an old bonus from lingering.
        world.HuntCoordinationSpeedBonus = 1f;

        if (roaming.Count < 2)
        {
            world.BreachHuntAssignments.Clear();
            return;
        }

        AssignTargets(world, roaming);
        ApplySectorSpeedBonus(world, roaming);
    }

    private static void AssignTargets(GameWorld world, List<ScpMapEntity> roaming)
    {
        world.BreachHuntAssignments.Clear();
        var assigned = new HashSet<Guid>();

        // SCPs are sorted by loose threat, highest first, and entities with no registry definition
        // are dropped.
        var ordered = roaming
            .Select(e => (entity: e, scp: world.ScpRegistry.Get(e.ScpDefinitionId)))
            .Where(x => x.scp != null)
            .OrderByDescending(x => SiteThreatSystem.GetLooseThreat(x.scp!, x.entity))
            .ToList();

        // The highest-threat entity becomes the primary; if the list is empty, the default tuple
        // makes this null.
        var primary = ordered.FirstOrDefault().entity;

        foreach (var (entity, scp) in ordered)
        {
            if (scp == null) continue;

            // An enraged scp-096 is pinned to its witness in the dictionary, and that person is
            // reserved from the others. Its HuntTargetPersonId is not changed here.
            if (scp.Id == "scp-096" && entity.MovementPhase == ScpMovementPhase.Enraged
                && entity.PrimaryWitnessId is { } witnessId)
            {
                world.BreachHuntAssignments[entity.ScpDefinitionId] = witnessId;
                assigned.Add(witnessId);
                continue;
            }

            Guid? target = null;
            // The primary is processed first, so this reads the target it was just given, or the
            // value it already held if none was found.
            if (entity != primary && primary?.HuntTargetPersonId is { } primaryTarget)
                target = PickNearPrimaryTarget(world, entity, scp, primaryTarget, assigned);

            // If nobody is near the primary's target, this falls back to the nearest unclaimed
            // person anywhere within hunt range.
            target ??= PickDistinctTarget(world, entity, scp, assigned);

            // With no target, the entity keeps its previous HuntTargetPersonId and gets no
            // dictionary entry.
            if (target != null)
            {
                entity.HuntTargetPersonId = target;
                world.BreachHuntAssignments[entity.ScpDefinitionId] = target.Value;
                assigned.Add(target.Value);
            }
        }
    }

    private static Guid? PickNearPrimaryTarget(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        Guid primaryTargetId,
        HashSet<Guid> assigned)
    {
        if (!ScpMovementSystem.ShouldHunt(scp, entity)) return null;
        // UniquePattern and RouteCorridorObserver movers hunt only within 320 units, while other
        // kinds are effectively unlimited.
        float huntRange = (scp.MovementKind is ScpMovementKind.UniquePattern or ScpMovementKind.RouteCorridorObserver) ? 320f : 99999f;

        var primary = world.Personnel.FirstOrDefault(p => p.Id == primaryTargetId);
        if (primary == null) return null;

        // A candidate must be on the same floor, not a Medic, unclaimed, alive and not evacuated.
        // They must also be within 200 units of the primary's target and within hunt range. The
        // one nearest the SCP wins.
        return world.Personnel
            .Where(p => p.Floor == entity.Floor && p.Type != PersonnelType.Medic && !assigned.Contains(p.Id)
                        && p.Health > 0 && !p.Evacuated
                        && SectorHelper.Distance(primary.PosX, primary.PosY, p.PosX, p.PosY) <= 200f
                        && SectorHelper.Distance(entity.PosX, entity.PosY, p.PosX, p.PosY) <= huntRange)
            .OrderBy(p => SectorHelper.Distance(entity.PosX, entity.PosY, p.PosX, p.PosY))
            .Select(p => (Guid?)p.Id)
            .FirstOrDefault();
    }

    private static Guid? PickDistinctTarget(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        HashSet<Guid> assigned)
    {
        if (!ScpMovementSystem.ShouldHunt(scp, entity)) return null;

        bool hasCrossLoyaltyHunt = scp.MovementKind is
            ScpMovementKind.UniquePattern or ScpMovementKind.RouteCorridorObserver;
        float huntRange = hasCrossLoyaltyHunt ? 320f : 99999f;

        // Applies the same filters as the near-primary pick except the distance to the primary's
        // target.
        return world.Personnel
            .Where(p => p.Floor == entity.Floor && p.Type != PersonnelType.Medic && !assigned.Contains(p.Id)
                        && p.Health > 0 && !p.Evacuated
                        && SectorHelper.Distance(entity.PosX, entity.PosY, p.PosX, p.PosY) <= huntRange)
            .OrderBy(p => SectorHelper.Distance(entity.PosX, entity.PosY, p.PosX, p.PosY))
            .Select(p => (Guid?)p.Id)
            .FirstOrDefault();
    }

    private static void ApplySectorSpeedBonus(GameWorld world, List<ScpMapEntity> roaming)
    {
        // Any sector key appearing twice means two SCPs share a sector. The resulting bonus
        // applies to the whole world, not per sector.
        var sectorGroups = roaming
            .Select(e => SectorHelper.BuildSectorKey(world, e.Floor, e.PosX, e.PosY))
            .GroupBy(k => k)
            .Where(g => g.Count() >= 2)
            .Select(g => g.Key)
            .ToHashSet();

        if (sectorGroups.Count == 0) return;

        world.HuntCoordinationSpeedBonus = 1.15f;
    }

    /// <summary>
    /// This is true only while several SCPs roam and this definition id holds an entry from the
    /// last assignment pass.
    /// </summary>
    public static bool ShouldPreserveAssignment(GameWorld world, ScpMapEntity entity)
    {
        if (ScpBreachQuery.CountRoamingEntities(world) < 2) return false;
        return world.BreachHuntAssignments.ContainsKey(entity.ScpDefinitionId);
    }
}
