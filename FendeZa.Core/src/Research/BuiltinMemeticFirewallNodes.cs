/*
 * Registers one classified node that lists two prerequisite ids, "tech.senior.memetic" and
 * "tech.containment".
 */
namespace FendeZa.Core.Research;

public static class BuiltinMemeticFirewallNodes
{
    public static void RegisterAll(TechRegistry registry)
    {
        registry.Register(new TechDefinition
        {
            Id = "tech.memetic.firewall",
            Name = "模因防火墙部署",
            Description = "全站模因危害过滤层：显著降低 012/2521/1981/055 相关 mental 与 UI 危害。",
            ResearchCost = 22000,
            PrerequisiteIds = new[] { "tech.senior.memetic", "tech.containment" },
            Category = "高级",
            LayoutColumn = 6,
            LayoutRow = 1,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.High,
            IsClassified = true,
            ClassifiedHint = "全站模因过滤层 — 减伤系数与覆盖范围已删节。"
        });
    }
}
