/*
 * Registers three classified "applied" research nodes in the tech registry passed in, each as a
 * TechDefinition built inline. Every node hangs off one earlier tech through PrerequisiteIds and
 * carries a ClassifiedHint alongside its full Description.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

public static class BuiltinAppliedResearchNodes
{
    /// <summary>
    /// Calls Register once per node in a fixed order, so a caller gets all three nodes from one
    /// call.
    /// </summary>
    public static void RegisterAll(TechRegistry registry)
    {
        // PrerequisiteIds holds plain id strings rather than object references.
        registry.Register(new TechDefinition
        {
            Id = "tech.applied.ups.advanced",
            Name = "Keter UPS 深化",
            Description = "应用型产出：Keter 收容单元 UPS 续航延长至 90 游戏分钟。",
            ResearchCost = 14000,
            PrerequisiteIds = new[] { "tech.power.keter_ups" },
            Category = "后勤",
            LayoutColumn = 4,
            LayoutRow = 2,
            IsClassified = true,
            ClassifiedHint = "Keter UPS 应用型深化 — 续航参数已删节。"
        });
        // Uses the same LayoutColumn and LayoutRow values as the UPS node above.
        registry.Register(new TechDefinition
        {
            Id = "tech.applied.acoustic.enhanced",
            Name = "声学阻尼深化",
            Description = "应用型产出：声学阻尼覆盖区对声波触发类 SCP 的感知半径额外 ×0.85。",
            ResearchCost = 16000,
            PrerequisiteIds = new[] { "tech.acoustic.protocol" },
            Category = "主要",
            LayoutColumn = 4,
            LayoutRow = 2,
            IsClassified = true,
            ClassifiedHint = "声学阻尼应用型深化 — 感知倍率已删节。"
        });
        // This is the only node in this method that sets RequiresEthicsApproval and a ThreatTier.
        registry.Register(new TechDefinition
        {
            Id = "tech.applied.reality.anchor",
            Name = "现实锚定协议",
            Description = "应用型产出：科研封补局部 reality 裂缝，恢复廊道寻路规则。",
            ResearchCost = 8000,
            PrerequisiteIds = new[] { "tech.research" },
            Category = "高级",
            LayoutColumn = 4,
            LayoutRow = 4,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.High,
            IsClassified = true,
            ClassifiedHint = "现实锚定 applied 节点 — 封补参数已删节。"
        });
    }
}
