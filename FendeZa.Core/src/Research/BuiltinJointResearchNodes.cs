/*
 * Registers two classified joint research nodes. Each one needs the procedure nodes of two
 * anomalies as prerequisites. Their ids are public constants, so other code can refer to these
 * nodes without repeating the strings.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

public static class BuiltinJointResearchNodes
{
    /// <summary>
    /// Public so that code outside this class can look the node up by the same id it was registered
    /// under.
    /// </summary>
    public const string Joint035079Id = "research.joint.035-079";
    public const string Joint682106Id = "research.joint.682-106";

    /// <summary>
    /// Both nodes need ethics approval and are High threat tier. Their cost is higher than any node
    /// in the applied and ideology files.
    /// </summary>
    public static void RegisterAll(TechRegistry registry)
    {
        // The prerequisite ids come from ResearchNodeIds.Procedure, one per anomaly, so both
        // procedures are listed as prerequisites.
        registry.Register(new TechDefinition
        {
            Id = Joint035079Id,
            Name = "面具与主脑联合课题",
            Description = "SCP-035 + SCP-079 跨异常协同研究：降低远程门禁异常与宿主精神污染扩散。",
            ResearchCost = 28000,
            PrerequisiteIds = new[]
            {
                ResearchNodeIds.Procedure("scp-035"),
                ResearchNodeIds.Procedure("scp-079")
            },
            Category = "高级",
            LayoutColumn = 6,
            LayoutRow = 0,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.High,
            IsClassified = true,
            ClassifiedHint = "035/079 跨异常协同 — 具体减伤系数已删节。"
        });

        // Sits one row below the 035/079 node in the same column, with a cost of 32000 against
        // 28000.
        registry.Register(new TechDefinition
        {
            Id = Joint682106Id,
            Name = "不灭与腐蚀联合课题",
            Description = "SCP-682 + SCP-106 跨异常协同研究：降低 MTF 适应惩罚并提升腐蚀轨迹预测。",
            ResearchCost = 32000,
            PrerequisiteIds = new[]
            {
                ResearchNodeIds.Procedure("scp-682"),
                ResearchNodeIds.Procedure("scp-106")
            },
            Category = "高级",
            LayoutColumn = 6,
            LayoutRow = 1,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.High,
            IsClassified = true,
            ClassifiedHint = "682/106 跨异常协同 — 战术参数已分级封存。"
        });
    }
}
