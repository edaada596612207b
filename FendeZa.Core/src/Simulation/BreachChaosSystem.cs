using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Short window right after a breach: loose SCPs move faster, are harder to suppress, and guard dispatch is capped unless a drill left the site ready.
/// </summary>
public static class BreachChaosSystem
{
    /// <summary>
    /// A breach's chaos lasts one in-game hour from its start; 20 of those minutes cap dispatch.
    /// </summary>
    public const int ChaosWindowMinutes = 60;
    public const int PartialDispatchMinutes = 20;

    private const float ChaosSpeedMultiplier = 1.22f;
    private const float DrillMitigatedSpeedMultiplier = 1.06f;
    private const float ChaosSuppressionMultiplier = 0.72f;
    private const float DrillSuppressionMultiplier = 1.12f;
    private const float PartialDispatchRatio = 0.55f;

    public static void BeginEntityChaos(GameWorld world, ScpMapEntity entity)
    {
        // Overwrites any earlier window, so a repeat breach restarts the full 60 minutes.
        entity.BreachChaosUntilMinute = world.GameMinute + ChaosWindowMinutes;
    }

    /// <summary>
    /// A recontained entity is never in chaos, even if its window has not run out.
    /// </summary>
    public static bool IsInChaos(GameWorld world, ScpMapEntity entity) =>
        entity.IsLoose && world.GameMinute < entity.BreachChaosUntilMinute;

    public static bool AnyEntityInChaos(GameWorld world) =>
        world.ScpEntities.Any(e => e.IsLoose && IsInChaos(world, e));

    public static float GetSpeedMultiplier(GameWorld world, ScpMapEntity entity)
    {
        if (!IsInChaos(world, entity)) return 1f;
        // A drill still lifts speed to 1.06x instead of 1.22x; it softens chaos rather than
        // cancelling it.
        return world.BreachDrill.HasReadiness(world.GameMinute)
            ? DrillMitigatedSpeedMultiplier
            : ChaosSpeedMultiplier;
    }

    public static float GetSuppressionMultiplier(GameWorld world, ScpMapEntity entity)
    {
        if (!IsInChaos(world, entity)) return 1f;
        // Below 1 means harder to suppress: 0.72x under chaos, 1.12x with drill readiness.
        return world.BreachDrill.HasReadiness(world.GameMinute)
            ? DrillSuppressionMultiplier
            : ChaosSuppressionMultiplier;
    }

    /// <summary>Max guards that can stage this tick; leftover staffed slots stay available but undeployed during early chaos.</summary>
    public static int GetDispatchCap(GameWorld world, int totalSecurity)
    {
        if (totalSecurity <= 0) return 0;
        if (world.BreachDrill.HasReadiness(world.GameMinute)) return totalSecurity;
        if (!AnyEntityInChaos(world)) return totalSecurity;

        // Max picks the latest LooseSinceMinute; entities with a non-positive start are skipped,
        // and if none remain the current minute is used, so the cap holds.
        long mostRecentLooseMinute = world.ScpEntities
            .Where(e => e.IsLoose && e.LooseSinceMinute > 0)
            .Select(e => e.LooseSinceMinute)
            .DefaultIfEmpty(world.GameMinute)
            .Max();

        if (world.GameMinute - mostRecentLooseMinute >= PartialDispatchMinutes)
            return totalSecurity;

        // Rounds up with a floor of one guard: 7 guards gives ceil(3.85) = 4, 1 guard gives 1.
        return Math.Max(1, (int)MathF.Ceiling(totalSecurity * PartialDispatchRatio));
    }

    public static int GetReadinessDaysRemaining(GameWorld world)
    {
        if (!world.BreachDrill.HasReadiness(world.GameMinute)) return 0;
        // Partial days round up: 1441 minutes left reads as 2 days, 1 minute left as 1.
        return (int)Math.Ceiling((world.BreachDrill.ReadinessUntilMinute - world.GameMinute) / 1440f);
    }
}
