/*
 * Turns unlocked technologies into numeric modifiers for other systems. Each getter checks
 * GameWorld.UnlockedTechs for one tech id and returns a multiplier. When the tech is missing, the
 * value falls back to a baseline.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

public static class AppliedResearchSystem
{
    public const string AdvancedUpsTechId = "tech.applied.ups.advanced";
    public const string EnhancedAcousticTechId = "tech.applied.acoustic.enhanced";
    public const string SeniorBioTechId = "tech.senior.bio";
    public const string SeniorCounterTechId = "tech.senior.counter";

    private static readonly HashSet<string> BioScpIds =
    [
        "scp-008", "scp-610", "scp-409", "scp-049", "scp-3199", "scp-457"
    ];

    public static float GetUpsMinutesMultiplier(GameWorld world)
        => world.UnlockedTechs.Contains(AdvancedUpsTechId) ? 1.5f : 1f;

    /// <summary>
    /// The enhanced acoustic tech lowers the multiplier to 0.85, so perception scaled by it drops
    /// by 15%.
    /// </summary>
    public static float GetAcousticPerceptionMultiplier(GameWorld world)
        => world.UnlockedTechs.Contains(EnhancedAcousticTechId) ? 0.85f : 1f;

    /// <summary>
    /// Factors stack by multiplication. For example, for scp-008 with the senior bio tech and flesh
    /// synthesis both unlocked, the value is 1.15 × 1.2 = 1.38 before the two external factors are
    /// applied. Ids outside BioScpIds skip both local boosts but still get the external factors.
    /// </summary>
    public static float GetBioResearchMultiplier(GameWorld world, string scpId)
    {
        float mult = 1f;
        if (world.UnlockedTechs.Contains(SeniorBioTechId) && BioScpIds.Contains(scpId))
            mult *= 1.15f;
        if (world.FleshCult.FleshSynthesisUnlocked && BioScpIds.Contains(scpId))
            mult *= 1.2f;
        mult *= BrokenGod.CogResearchBiasSystem.GetBioPenaltyMultiplier(world, scpId);
        mult *= FleshCult.FleshCultSystem.Get610ObservationMultiplier(world);
        return mult;
    }

    /// <summary>
    /// Without the senior counter tech a qualifying containment counts half toward a milestone.
    /// With the tech it counts three quarters.
    /// </summary>
    public static float GetContainmentMilestoneMultiplier(GameWorld world)
        => world.UnlockedTechs.Contains(SeniorCounterTechId) ? 0.75f : 0.5f;

    /// <summary>
    /// A containment counts only when the report level is at least 2, the SCP is found in the
    /// registry, and the SCP is not flagged RequiresObservation. Unknown ids count as false.
    /// </summary>
    public static bool CountsContainmentTowardMilestone(GameWorld world, string scpId, int currentReportLevel)
    {
        if (currentReportLevel < 2)
            return false;
        var scp = world.ScpRegistry.Get(scpId);
        if (scp == null)
            return false;
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation))
            return false;
        return true;
    }
}
