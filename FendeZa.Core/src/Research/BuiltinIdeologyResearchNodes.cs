/*
 * Registers three classified research nodes tied to ideology paths, each needing ethics approval
 * and carrying a threat tier. Two branch from "tech.research" and one from "tech.senior.bio". The
 * Description strings state the observation and contamination multipliers, and ClassifiedHint
 * holds the redacted text.
 */
namespace FendeZa.Core.Research;

public static class BuiltinIdeologyResearchNodes
{
    /// <summary>
    /// Each Register call passes a fresh TechDefinition, and nothing is returned to the caller.
    /// </summary>
    public static void RegisterAll(TechRegistry registry)
    {
        // Uses the Elevated tier, while the flesh-synthesis node below uses High.
        registry.Register(new TechDefinition
        {
            Id = "tech.senior.mechanical",
            Name = "机械异常协同",
            Description = "破碎之神意识形态路径：network/mechanical SCP 观察 ×1.12；生物 SCP ×0.85。",
            ResearchCost = 15000,
            PrerequisiteIds = new[] { "tech.research" },
            Category = "高级",
            LayoutColumn = 5,
            LayoutRow = 4,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.Elevated,
            IsClassified = true,
            ClassifiedHint = "意识形态科研路径 — 详情已分级封存。"
        });
        // Its prerequisite is "tech.senior.bio", unlike the other two nodes here.
        registry.Register(new TechDefinition
        {
            Id = "tech.applied.flesh.synthesis",
            Name = "血肉合成协议",
            Description = "欲肉收敛路径：生物 SCP 观察 ×1.20；交叉污染 ×1.15。",
            ResearchCost = 12000,
            PrerequisiteIds = new[] { "tech.senior.bio" },
            Category = "高级",
            LayoutColumn = 5,
            LayoutRow = 5,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.High,
            IsClassified = true,
            ClassifiedHint = "血肉合成 applied 节点 — 参数已删节。"
        });
        // Its layout column and row differ from both of the other nodes in this file.
        registry.Register(new TechDefinition
        {
            Id = "tech.applied.awcy.memetic",
            Name = "AWCY 模因样本",
            Description = "异常艺术家装置封存：模因类研究小幅加成。",
            ResearchCost = 8000,
            PrerequisiteIds = new[] { "tech.research" },
            Category = "主要",
            LayoutColumn = 3,
            LayoutRow = 5,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.Elevated,
            IsClassified = true,
            ClassifiedHint = "anart 样本研究 — 详情已删节。"
        });
    }
}
