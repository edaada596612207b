/*
 * Decides which research nodes count as classified and what the UI shows for them. A node is
 * redacted only while it is classified and not yet unlocked. During that time the name and
 * description helpers substitute masked text; once the node is unlocked, the real name and
 * description come back.
 */
using System;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

/// <summary>科研树严格内容分级（未完成研究视为「机密」）。</summary>
public static class ResearchDescriptionResolver
{
    /// <summary>
    /// 判定节点是否属于高级 / 异常类严格信息控制集合。
    /// JSON 标 IsClassified 时以 JSON 为准（SCP MOD 以 RE- 编号发研究卡但仍标机密）。
    /// </summary>
    public static bool IsClassified(TechDefinition node)
    {
        // The explicit flag is checked first, so a node flagged classified is treated as
        // classified even when none of the rules below would match it.
        if (node.IsClassified)
            return true;

        if (ResearchNodeIds.IsScpReverse(node.Id))
            return true;
        if (node.Id.StartsWith("tech.senior.", StringComparison.Ordinal))
            return true;
        if (JointResearchSystem.IsJointNode(node.Id))
            return true;
        if (string.Equals(node.Category, "核弹", StringComparison.Ordinal))
            return true;
        if (node.Id.StartsWith("tech.applied.", StringComparison.Ordinal))
            return true;
        if (node.Id == "tech.memetic.firewall")
            return true;
        // Example: "tech.senior.counter" (ethics approval, High tier) would be classified by this
        // rule alone. "tech.senior.memetic" is only Elevated and relies on its prefix instead.
        if (node.RequiresEthicsApproval && node.ThreatTier >= ResearchThreatTier.High)
            return true;

        return false;
    }

    /// <summary>未完成研究的高级 / 异常课题对界面呈现脱敏内容。</summary>
    public static bool ShouldRedact(GameWorld world, TechDefinition node)
    {
        if (!IsClassified(node))
            return false;
        // Unlocking a classified node lifts the redaction for name, description and prerequisite
        // status alike.
        return !world.UnlockedTechs.Contains(node.Id);
    }

    public static string GetDisplayName(GameWorld world, TechDefinition node)
    {
        if (!ShouldRedact(world, node))
            return node.Name;

        // Only reverse-engineering nodes, "tech.o5." nodes and warhead-category nodes have their
        // names masked. Other redacted nodes keep their real name and only their description is
        // replaced.
        if (ResearchNodeIds.IsScpReverse(node.Id)
            || node.Id.StartsWith("tech.o5.", StringComparison.Ordinal)
            || string.Equals(node.Category, "核弹", StringComparison.Ordinal))
        {
            return "课题 ████-█";
        }

        return node.Name;
    }

    public static string GetDisplayDescription(GameWorld world, TechDefinition node)
    {
        if (!ShouldRedact(world, node))
            return node.Description;

        // A per-node hint, such as the ones on the senior nodes, is kept visible above a
        // deleted-data line. Without a hint the generic clearance text is used.
        if (!string.IsNullOrWhiteSpace(node.ClassifiedHint))
            return node.ClassifiedHint! + "\n[数据删除] ████████████████████";

        return "[需要 Level-4 clearance]\n课题效果 ████ — 完成研究后方可查阅完整档案。";
    }

    public static string GetClassifiedStatusSuffix(TechDefinition node, int researchCost)
    {
        // Only the cost appears in the suffix; the node argument is not read.
        return $"机密 · {researchCost} 点";
    }
}
