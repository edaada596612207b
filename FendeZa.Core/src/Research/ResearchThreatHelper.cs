/*
 * Maps an SCP's numeric threat level to research threat tiers for each chain stage, and says when
 * a procedure needs ethics approval. ResolveEffectiveTier uses a node's explicit tier when one is
 * set. Otherwise it parses the SCP ID from the node ID, looks the SCP up in the world's registry,
 * and applies the stage rule. Anything unparseable or unknown falls back to Standard.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

/// <summary>SCP 威胁等级到科研控制点的映射 helper。</summary>
public static class ResearchThreatHelper
{
    public static ResearchThreatTier GetProjectTier(ScpDefinition scp)
    {
        // Example: threat level 7 gives Elevated for the project stage but Standard for materials,
        // whose cut-off is 8.
        return scp.ThreatLevel < 7 ? ResearchThreatTier.Standard : ResearchThreatTier.Elevated;
    }

    public static ResearchThreatTier GetMaterialsTier(ScpDefinition scp)
    {
        return scp.ThreatLevel < 8 ? ResearchThreatTier.Standard : ResearchThreatTier.Elevated;
    }

    /// <summary>
    /// Example: level 8 or 9 gives High; level 10 and above gives Keter. Below 8 the procedure is
    /// still at least Elevated.
    /// </summary>
    public static ResearchThreatTier GetProcedureTier(ScpDefinition scp)
    {
        if (scp.ThreatLevel >= 10)
            return ResearchThreatTier.Keter;
        if (scp.ThreatLevel >= 8)
            return ResearchThreatTier.High;
        return ResearchThreatTier.Elevated;
    }

    public static bool RequiresEthicsForProcedure(ScpDefinition scp)
    {
        return scp.ThreatLevel >= 8;
    }

    /// <summary>
    /// 解析 SCP 节点的有效 threatTier。
    /// 显式设置的节点优先使用，NONE 的节点按层级启发式回退。
    /// </summary>
    public static ResearchThreatTier ResolveEffectiveTier(TechDefinition tech, GameWorld world)
    {
        // None is the only value that triggers the fallback, so any explicitly set tier overrides
        // the stage rules.
        if (tech.ThreatTier != ResearchThreatTier.None)
            return tech.ThreatTier;

        if (!ResearchNodeIds.TryParseScpId(tech.Id, out string scpId))
            return ResearchThreatTier.Standard;

        // An ID that parses but names an SCP missing from the registry gets Standard, even for a
        // reverse stage.
        var scp = world.ScpRegistry.Get(scpId);
        if (scp is null)
            return ResearchThreatTier.Standard;

        // The reverse stage is High for every registered SCP, whatever its threat level.
        if (ResearchNodeIds.IsScpReverse(tech.Id))
            return ResearchThreatTier.High;
        if (ResearchNodeIds.IsScpProcedure(tech.Id))
            return GetProcedureTier(scp);
        if (ResearchNodeIds.IsScpMaterials(tech.Id))
            return GetMaterialsTier(scp);
        if (ResearchNodeIds.IsScpProject(tech.Id))
            return GetProjectTier(scp);

        return ResearchThreatTier.Standard;
    }
}
