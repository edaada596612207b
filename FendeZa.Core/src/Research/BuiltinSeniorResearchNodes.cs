/*
 * Registers three senior research nodes in the tech registry. Each requires "tech.research" (the
 * counter node also requires "tech.containment"), needs ethics approval, is flagged classified
 * with a hint shown while redacted, and sits in layout column 5, rows 1 to 3. IsSeniorGated
 * recognises exactly these three IDs by literal match.
 */
namespace FendeZa.Core.Research;

/// <summary>高级研究员路线节点。</summary>
public static class BuiltinSeniorResearchNodes
{
    public static void RegisterAll(TechRegistry registry)
    {
        registry.Register(new TechDefinition
        {
            Id = "tech.senior.memetic",
            Name = "模因防火墙预备",
            Description = "高级研究员牵头：降低模因泄露对编内人员的精神冲击。",
            ResearchCost = 14_000,
            PrerequisiteIds = new[] { "tech.research" },
            Category = "高级",
            LayoutColumn = 5,
            LayoutRow = 1,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.Elevated,
            IsClassified = true,
            ClassifiedHint = "模因类高级课题 — 效果详情已分级封存。"
        });
        registry.Register(new TechDefinition
        {
            Id = "tech.senior.bio",
            Name = "生物异常协同",
            Description = "高级研究员牵头：生物类 SCP 观察研究效率提升。",
            ResearchCost = 14_000,
            PrerequisiteIds = new[] { "tech.research" },
            Category = "高级",
            LayoutColumn = 5,
            LayoutRow = 2,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.Elevated,
            IsClassified = true,
            ClassifiedHint = "生物异常协同协议 — 具体 SCP 列表已编辑。"
        });
        registry.Register(new TechDefinition
        {
            Id = "tech.senior.counter",
            Name = "逆异常规程",
            Description = "高级研究员牵头：解锁逆异常类收容措施优化研究路径。",
            ResearchCost = 16_000,
            PrerequisiteIds = new[] { "tech.research", "tech.containment" },
            Category = "高级",
            LayoutColumn = 5,
            LayoutRow = 3,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.High,
            IsClassified = true,
            ClassifiedHint = "逆异常类收容优化 — 里程碑计入规则已删节。"
        });
    }

    public static bool IsSeniorGated(string techId)
    {
        // The IDs are listed literally rather than matched by the "tech.senior." prefix. A senior
        // node added to RegisterAll is not reported here unless its ID is also added to this
        // pattern.
        return techId is "tech.senior.memetic" or "tech.senior.bio" or "tech.senior.counter";
    }
}
