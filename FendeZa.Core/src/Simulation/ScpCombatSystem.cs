/*
 * Runs contact attacks between loose anomalies and staff each tick. Update skips entities already
 * handled by a recontainment or MTF deployment and refreshes each hunt target through
 * UpdateHuntTarget. It strikes when the target shares the floor and is within 56 units, gated by a
 * per-pair cooldown. ApplyAttack picks damage by movement kind and flags, scaled down by security
 * suppression, and RegisterCasualtyIfDead passes deaths on. Cooldowns live in a static dictionary,
 * so they persist between calls and are shared by every world passed in.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class ScpCombatSystem
{
    /// <summary>
    /// Keyed by definition id and person id, so one anomaly cools down separately for each victim.
    /// </summary>
    private static readonly Dictionary<string, float> _attackCooldown = new();

    public static void Update(GameWorld world, int deltaMinutes)
    {
        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose))
        {
            if (world.ActiveRecontainment?.ScpDefinitionId == entity.ScpDefinitionId)
                continue;
            if (world.ActiveMtfDeployments.Any(d => d.ScpDefinitionId == entity.ScpDefinitionId))
                continue;
            var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
            if (def is null)
                continue;

            UpdateHuntTarget(world, entity, def);

            var target = entity.HuntTargetPersonId is { } tid
                ? world.Personnel.FirstOrDefault(p => p.Id == tid)
                : null;
            // Clears a stale id when the person no longer exists or no target qualified.
            if (target is null)
            {
                entity.HuntTargetPersonId = null;
                continue;
            }

            // UpdateHuntTarget can keep a target on another floor, such as a witness of an enraged
            // entity, but that target is only chased, not struck.
            if (target.Floor != entity.Floor)
                continue;
            if (entity.MovementPhase == ScpMovementPhase.Frozen
                && def.MovementKind == ScpMovementKind.ObservationTeleport)
                continue;

            var dist = Distance(entity.PosX, entity.PosY, target.PosX, target.PosY);
            if (dist > 56f)
                continue;

            var key = $"{entity.ScpDefinitionId}:{target.Id}";
            // A cooling pair loses 3 per minute here and another 2 in DecayCooldowns. Trace with
            // deltaMinutes 1: an attack with guards sets 8, and decay leaves 6. The next tick
            // gives 3, then 1. The tick after gives 0 and the key is removed, and the following
            // tick attacks again. With no guards, 3 drops to 1 and is then removed, so attacks
            // come every other tick.
            if (_attackCooldown.TryGetValue(key, out var cd) && cd > 0f)
            {
                _attackCooldown[key] = Math.Max(0f, cd - deltaMinutes * 3f);
                continue;
            }

            // This is a float suppression weight, not a head count. The chaos multiplier scales it
            // before it sets both the damage multiplier and the cooldown.
            var nearbyGuards = StaffSpecializationSystem.GetSecuritySuppressionTotal(world, entity);
            nearbyGuards *= BreachChaosSystem.GetSuppressionMultiplier(world, entity);
            ApplyAttack(world, entity, def, target, nearbyGuards);
            _attackCooldown[key] = nearbyGuards > 0f ? 8f : 3f;
        }

        DecayCooldowns(deltaMinutes);
    }

    /// <summary>
    /// Target priority is a coordinated assignment that is alive and not evacuated, on any floor.
    /// Next, for an enraged CalmEnrageBreaker, come its primary and then secondary witness. Then
    /// the current target if still valid, and last the nearest eligible person on the same floor.
    /// </summary>
    private static void UpdateHuntTarget(GameWorld world, ScpMapEntity entity, ScpDefinition scp)
    {
        if (!ScpMovementSystem.ShouldHunt(scp, entity))
        {
            // Other movement kinds keep their old target while not hunting; only a calm
            // CalmEnrageBreaker drops it.
            if (scp.MovementKind == ScpMovementKind.CalmEnrageBreaker
                && entity.MovementPhase != ScpMovementPhase.Enraged)
                entity.HuntTargetPersonId = null;
            return;
        }

        if (BreachHuntCoordinationSystem.ShouldPreserveAssignment(world, entity))
        {
            if (entity.HuntTargetPersonId is { } assignedId
                && world.Personnel.Any(p => p.Id == assignedId && p.Health > 0f && !p.Evacuated))
                return;
        }

        if (scp.MovementKind == ScpMovementKind.CalmEnrageBreaker
            && entity.MovementPhase == ScpMovementPhase.Enraged)
        {
            if (entity.PrimaryWitnessId is { } primaryId)
            {
                var primary = world.Personnel.FirstOrDefault(p => p.Id == primaryId && p.Health > 0f && !p.Evacuated);
                if (primary is not null)
                {
                    entity.HuntTargetPersonId = primary.Id;
                    return;
                }
            }

            if (entity.SecondaryWitnessId is { } secondaryId)
            {
                var secondary = world.Personnel.FirstOrDefault(p => p.Id == secondaryId && p.Health > 0f && !p.Evacuated);
                if (secondary is not null)
                {
                    entity.HuntTargetPersonId = secondary.Id;
                    return;
                }
            }
        }

        // For scp-096 the current target stays valid on any floor; for all others it must be on
        // the entity's floor.
        if (entity.HuntTargetPersonId is { } id
            && world.Personnel.Any(p => p.Id == id && p.Health > 0f && !p.Evacuated
                                        && (scp.Id == "scp-096" || p.Floor == entity.Floor)))
            return;

        var huntRange = GetHuntPerceptionRange(scp);
        // Medics are never newly picked here, though a kept target or witness may still be one.
        var target = world.Personnel
            .Where(p => p.Floor == entity.Floor && p.Type != PersonnelType.Medic && p.Health > 0f && !p.Evacuated)
            .Where(p => Distance(entity.PosX, entity.PosY, p.PosX, p.PosY) <= huntRange)
            .Where(p => !IsHiddenByAcousticDampening(world, scp, entity.Floor, p))
            .OrderBy(p => Distance(entity.PosX, entity.PosY, p.PosX, p.PosY))
            .FirstOrDefault();
        entity.HuntTargetPersonId = target?.Id;
    }

    /// <summary>
    /// 320 units for the two calm hunter kinds; every other kind effectively sees the whole floor.
    /// </summary>
    private static float GetHuntPerceptionRange(ScpDefinition scp)
        => scp.MovementKind is ScpMovementKind.AwakenableCalmHunter or ScpMovementKind.CalmEnrageBreaker
            ? 320f
            : 99999f;

    private static bool IsHiddenByAcousticDampening(
        GameWorld world,
        ScpDefinition scp,
        Build.SiteFloor floor,
        StaffMember person)
    {
        // Dampened corridors hide people only from definitions that require acoustic dampening
        // adjacency.
        if (!scp.RequiresAcousticDampeningAdjacency)
            return false;

        return AcousticDampeningSystem.IsPersonInDampedCorridor(world, floor, person.PosX, person.PosY);
    }

    private static void ApplyAttack(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        StaffMember victim,
        float guardsNearby)
    {
        // Guards reduce damage to 55–95% of full, and more guards means less damage. For example,
        // 1 guard gives 0.85, and 4 or more gives 0.55. With no guards the multiplier is 1.
        var damageMultiplier = guardsNearby > 0f ? Math.Clamp(0.95f - guardsNearby * 0.1f, 0.55f, 0.95f) : 1f;

        // Checked first, so observation-teleport anomalies never reach the face-sensitive or
        // corrosive branches. Unobserved, the hit is a fixed 100 damage that ignores guards;
        // watched, it drops to 12 scaled by guards, with no casualty check.
        if (scp.MovementKind == ScpMovementKind.ObservationTeleport)
        {
            if (entity.MovementPhase == ScpMovementPhase.Frozen)
                return;

            var observers = ScpMovementSystem.CountObserversNear(world, entity);
            if (observers < 1)
            {
                PersonnelVitalsSystem.ApplyDamage(world, victim, 100f, InjuryLevel.Critical, scp.Name);
                world.AddEvent("致命接触", $"{victim.Name} 遭 {scp.Name} 扭断颈椎。", GameEventSeverity.Critical);
                if (victim.Health <= 0f)
                {
                    RegisterCasualtyIfDead(world, victim, scp.Id);
                    ScpMovementSystem.OnVictimKilled(world, entity, scp);
                }
            }
            else
            {
                PersonnelVitalsSystem.ApplyDamage(world, victim, 12f * damageMultiplier, InjuryLevel.Minor, scp.Name);
            }

            return;
        }

        // With one guard at 0.85, this branch deals 38.25 damage.
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive))
        {
            PersonnelVitalsSystem.ApplyDamage(world, victim, 45f * damageMultiplier, InjuryLevel.Serious, scp.Name);
            TraumaChainSystem.ApplyTrauma(world, victim, scp.Id, TraumaSeverity.Acute);
            world.AddEvent("异常追击", $"{scp.Name} 正在追击 {victim.Name}。", GameEventSeverity.Critical);
            if (victim.Health <= 0f)
            {
                RegisterCasualtyIfDead(world, victim, scp.Id);
                ScpMovementSystem.OnVictimKilled(world, entity, scp);
            }

            return;
        }

        // For example, threat 5 with no guards gives 50 damage at Critical, the highest level.
        var damage = (scp.ThreatLevel * 8f + 10f) * damageMultiplier;
        var injury = scp.ThreatLevel >= 4 ? InjuryLevel.Critical : InjuryLevel.Serious;
        // Corrosive contact uses a fixed Serious injury and registers a casualty if the victim
        // dies.
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.CorrosiveHazard))
        {
            var corrosiveDamage = (scp.ThreatLevel * 8f + 10f) * damageMultiplier;
            PersonnelVitalsSystem.ApplyDamage(world, victim, corrosiveDamage, InjuryLevel.Serious, scp.Name);
            TraumaChainSystem.ApplyTrauma(world, victim, scp.Id, TraumaSeverity.Acute);
            world.AddEvent("异常接触", $"{victim.Name} 遭 {scp.Name} 腐蚀接触。", GameEventSeverity.Warning);
            RegisterCasualtyIfDead(world, victim, scp.Id);
            return;
        }

        // Unlike the two branches above, this path does not call OnVictimKilled. The scp-966 hook
        // runs on every hit by that id, not only on a death.
        PersonnelVitalsSystem.ApplyDamage(world, victim, damage, injury, scp.Name);
        world.AddEvent("异常接触", $"{victim.Name} 遭 {scp.Name} 攻击。", GameEventSeverity.Warning);
        if (scp.Id == "scp-966")
            Scp966SleepDeprivationSystem.OnCasualtyNear966(world);
        RegisterCasualtyIfDead(world, victim, scp.Id);
    }

    /// <summary>
    /// Does nothing while the victim still has health, so callers can invoke it after any hit. A
    /// death always goes to SectorFallenSystem; the incident tracker is told only when an id was
    /// passed.
    /// </summary>
    private static void RegisterCasualtyIfDead(GameWorld world, StaffMember victim, string? scpId = null)
    {
        if (victim.Health <= 0f)
        {
            if (scpId == "scp-939" && world.Scp939Pack.PackId != Guid.Empty)
                Scp939PackSystem.MarkScentAtPerson(world, victim, world.Scp939Pack.PackId);
            SectorFallenSystem.RegisterCasualty(world, victim);
            if (!string.IsNullOrEmpty(scpId))
                BreachIncidentTracker.RegisterCasualty(world, scpId);
        }
    }

    /// <summary>
    /// Keys are copied first because entries are changed and removed inside the loop; removing at
    /// zero stops finished pairs from piling up.
    /// </summary>
    private static void DecayCooldowns(int deltaMinutes)
    {
        foreach (var key in _attackCooldown.Keys.ToList())
        {
            _attackCooldown[key] = Math.Max(0f, _attackCooldown[key] - deltaMinutes * 2f);
            if (_attackCooldown[key] <= 0f)
                _attackCooldown.Remove(key);
        }
    }

    /// <summary>
    /// Euclidean distance; for example, (0,0) to (30,40) is 50, inside the 56-unit strike range.
    /// </summary>
    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
