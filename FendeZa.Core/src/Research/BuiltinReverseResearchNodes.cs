/*
 * Adds reverse-engineering research nodes, each derived from a procedure node already in the
 * registry. RegisterAll must run after those procedure nodes are registered, because any missing
 * one is skipped.
 */
using System;

namespace FendeZa.Core.Research;

/// <summary>失控回收 reverse-engineering research nodes.</summary>
public static class BuiltinReverseResearchNodes
{
    /// <summary>
    /// Each procedure id yields both the prerequisite's id and the new node's id.
    /// </summary>
    private static readonly (string Procedure, string Name, string Desc)[] Specs =
    {
        ("scp-096", "SCP-096 目击链抑制", "基于失控样本：缩短 sector 链式目击传播步数，降低蒙眼令触发压力。"),
        ("scp-682", "SCP-682 战术适应破解", "基于失控样本：MTF 召回对 682 的编队适应惩罚 −0.05。"),
        ("scp-173", "SCP-173 观察宽容协议", "基于失控样本：观察岗空窗宽容 +12 游戏小时。"),
        ("scp-106", "SCP-106 腐蚀轨迹解析", "基于失控样本：腐蚀轨迹预测精度提升。"),
        ("scp-049", "SCP-049 瘟疫逆向", "基于失控样本：该异常突破率 ×0.92。"),
        ("scp-939", "SCP-939 声学逆向", "基于失控样本：该异常突破率 ×0.92。"),
        ("scp-3199", "SCP-3199 卵体逆向", "基于失控样本：该异常突破率 ×0.92。"),
        ("scp-457", "SCP-457 火焰逆向", "基于失控样本：zone 蔓延 −10%。"),
        ("scp-610", "SCP-610 真菌逆向", "基于失控样本：zone 蔓延 −10%。"),
        ("scp-008", "SCP-008 样本逆向", "基于失控样本：该异常突破率 ×0.92。"),
    };

    public static void RegisterAll(TechRegistry registry)
    {
        foreach (var (procId, name, desc) in Specs)
        {
            var proc = registry.Get(ResearchNodeIds.Procedure(procId));
            // Skipping here means no reverse node is ever registered without its prerequisite.
            if (proc == null) continue;
            // Cost is 60% of the procedure's cost, floored at 3000: 10000 gives 6000, while 4000
            // gives 2400 and so becomes 3000. The node sits one column right of its procedure, in
            // the same row.
            registry.Register(new TechDefinition
            {
                Id = ResearchNodeIds.Reverse(procId),
                Name = name,
                Description = desc,
                ResearchCost = Math.Max(3000, (int)(proc.ResearchCost * 0.6)),
                PrerequisiteIds = (new[] { ResearchNodeIds.Procedure(procId) })!,
                Category = proc.Category,
                LayoutColumn = proc.LayoutColumn + 1,
                LayoutRow = proc.LayoutRow,
                RequiresEthicsApproval = true,
                ThreatTier = ResearchThreatTier.High,
                IsReverseEngineering = true,
                IsClassified = true,
                ClassifiedHint = "基于失控回收样本的逆向工程 — 具体优化参数已删节。"
            });
        }
    }
}
