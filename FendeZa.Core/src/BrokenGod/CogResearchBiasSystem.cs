/*
 * Supplies research multipliers that differ from 1 only while CogHelper reports the ideology
 * active: 1.12 for mechanical SCPs, 0.85 for six listed biological SCPs, and the ethics approval
 * speed times 1.08, capped at 1.35. The mechanical tech node is shown only on the Embraced path.
 */
using FendeZa.Core.Research;
using FendeZa.Core.BrokenGod;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.BrokenGod;

public static class CogResearchBiasSystem
{
    public const string MechanicalTechId = "tech.senior.mechanical";

    public static float GetMechanicalMultiplier(GameWorld world, string? scpId)
    {
        if (!CogHelper.IsIdeologyActive(world)) return 1f;
        return CogHelper.IsMechanicalScp(scpId) ? 1.12f : 1f;
    }

    public static float GetBioPenaltyMultiplier(GameWorld world, string? scpId)
    {
        if (!CogHelper.IsIdeologyActive(world)) return 1f;
        return new[] { "scp-008", "scp-610", "scp-409", "scp-049", "scp-3199", "scp-457" }.Contains(scpId)
            ? 0.85f
            : 1f;
    }

    public static float GetIdeologyApprovalMultiplier(GameWorld world)
    {
        if (!CogHelper.IsIdeologyActive(world)) return 1f;
        var humanitarian = EthicsCommitteeSchismSystem.GetResearchApprovalSpeedMultiplier(world);
        // For example, 1.3 × 1.08 = 1.404 is capped to 1.35, while 1.0 gives 1.08.
        return MathF.Min(1.35f, humanitarian * 1.08f);
    }

    public static bool IsMechanicalNodeVisible(GameWorld world, TechDefinition node)
    {
        if (node.Id != MechanicalTechId) return true;
        return world.BrokenGod.ResolvedPath == CogResolvedPath.Embraced;
    }
}
