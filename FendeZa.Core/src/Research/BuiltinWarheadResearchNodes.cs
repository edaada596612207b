/*
 * Builds the warhead research tree. An intro node unlocks the warhead institute. Each warhead type
 * in ElementNames then gets its own column of four chained nodes: element 1 → element 2 → element
 * 3 → silo structure, and the silo node unlocks that type's silo room. The O5 protocol node
 * depends on every silo node gathered by the loop. The chemical seal node hangs off the intro node
 * alone. Every node here shares the category "核弹", which ResearchDescriptionResolver treats as
 * classified.
 */
using System;
using System.Collections.Generic;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Research;

/// <summary>核弹研究三级树：立项 → 9 核弹井 → 化学终点 + O5。</summary>
public static class BuiltinWarheadResearchNodes
{
    /// <summary>
    /// One row per warhead type, holding the display names of its three research elements. Row
    /// order decides layout column order: the first row goes in column 1, the next in column 2, and
    /// so on.
    /// </summary>
    private static readonly (WarheadType Type, string E1, string E2, string E3)[] ElementNames =
    {
        (WarheadType.Alpha, "裂变核心", "地表屏障接口", "地下毁伤矩阵"),
        (WarheadType.Beta, "分区装药模块", "竖井定向接口", "层级隔离屏障"),
        (WarheadType.Gamma, "扇区辐射弹头", "中子抑制层", "污染回收协议"),
        (WarheadType.Omega, "深层导弹井", "广域中和剂", "O5 授权链路"),
        (WarheadType.Delta, "收容室定向装药", "近距离冲击层", "Keter 中和矩阵"),
        (WarheadType.Zeta, "模因中和器", "网络隔离弹头", "信息危害清除模块"),
        (WarheadType.Lambda, "最小武力装药", "Safe 级中和协议", "局部净化矩阵"),
        (WarheadType.Sigma, "生物中和弹头", "瘟疫遏制剂", "感染区焚化模块"),
        (WarheadType.Omicron, "终极净化核心", "现实锚定装药", "Archon 级中和矩阵")
    };

    public static void RegisterAll(TechRegistry registry)
    {
        registry.Register(new TechDefinition
        {
            Id = "tech.warhead.intro",
            Name = "核弹研究立项",
            Description = "解锁核弹研究所，开启设施核弹研究体系。",
            ResearchCost = 8_000,
            PrerequisiteId = "tech.containment",
            Category = "核弹",
            LayoutColumn = 0,
            LayoutRow = 0,
            UnlockRoomIds = new[] { "room.warhead.institute" },
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.Keter
        });

        // Collects the silo tech ID of every type so the O5 protocol can require all of them at
        // once.
        var siloTechIds = new List<string>();
        // Column 0 is reserved for the intro and chemical seal nodes, so the type columns start at
        // 1.
        int col = 1;
        foreach (var entry in ElementNames)
        {
            string typeKey = BuiltinWarheadDefinitions.TypeToKey(entry.Type);
            string e1 = $"tech.warhead.{typeKey}.e1";
            string e2 = $"tech.warhead.{typeKey}.e2";
            string e3 = $"tech.warhead.{typeKey}.e3";
            string siloTechId = BuiltinWarheadDefinitions.SiloTechId(entry.Type);
            // The enum name in upper case is used as the label, for example Alpha gives "ALPHA ·
            // 裂变核心".
            string label = entry.Type.ToString().ToUpperInvariant();

            registry.Register(new TechDefinition
            {
                Id = e1,
                Name = $"{label} · {entry.E1}",
                Description = $"{label} 弹头第一研究元素。",
                ResearchCost = 18_000,
                PrerequisiteId = "tech.warhead.intro",
                Category = "核弹",
                LayoutColumn = col,
                LayoutRow = 0
            });
            registry.Register(new TechDefinition
            {
                Id = e2,
                Name = $"{label} · {entry.E2}",
                Description = $"{label} 弹头第二研究元素。",
                ResearchCost = 20_000,
                PrerequisiteId = e1,
                Category = "核弹",
                LayoutColumn = col,
                LayoutRow = 1
            });
            registry.Register(new TechDefinition
            {
                Id = e3,
                Name = $"{label} · {entry.E3}",
                Description = $"{label} 弹头第三研究元素。",
                ResearchCost = 22_000,
                PrerequisiteId = e2,
                Category = "核弹",
                LayoutColumn = col,
                LayoutRow = 2
            });
            // One type's chain costs 18,000 + 20,000 + 22,000 + 25,000 = 85,000 points, so the
            // nine rows come to 765,000 before the O5 protocol.
            registry.Register(new TechDefinition
            {
                Id = siloTechId,
                Name = $"{label} 核弹井结构",
                Description = $"解锁 {label} 核弹井建造。",
                ResearchCost = 25_000,
                PrerequisiteId = e3,
                Category = "核弹",
                LayoutColumn = col,
                LayoutRow = 3,
                UnlockRoomIds = new[] { BuiltinWarheadDefinitions.SiloRoomId(entry.Type) }
            });

            siloTechIds.Add(siloTechId);
            col++;
        }

        // After the loop, col is one past the last type column; with nine rows that is column 10.
        // PrerequisiteIds takes the whole silo list, so adding a row to ElementNames automatically
        // adds it as a prerequisite here.
        registry.Register(new TechDefinition
        {
            Id = "tech.warhead.o5_protocol",
            Name = "O5 全面毁灭协议",
            Description = "全部核弹井结构研究完成后解锁。C.A.S.S.I.E 可一键齐射所有已建且通电的核弹井。",
            ResearchCost = 50_000,
            PrerequisiteIds = siloTechIds.ToArray(),
            Category = "核弹",
            LayoutColumn = col,
            LayoutRow = 1,
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.Keter
        });

        // Depends only on the intro node, so it can be researched without any silo chain.
        registry.Register(new TechDefinition
        {
            Id = "tech.warhead.chemical_seal",
            Name = "化学封存协议",
            Description = "解锁化学封存阵列与非核全站化学静滞止损手段。",
            ResearchCost = 35_000,
            PrerequisiteId = "tech.warhead.intro",
            Category = "核弹",
            LayoutColumn = 0,
            LayoutRow = 4,
            UnlockRoomIds = new[] { "room.warhead.chem_array" },
            RequiresEthicsApproval = true,
            ThreatTier = ResearchThreatTier.Keter
        });
    }
}
