/*
 * Holds the tech definitions of the research tree, keyed by id, and fills them with the built-in
 * sets. Register rejects a repeated id, Get returns null for an unknown one, and UnregisterMod
 * drops every entry tagged with a given ModId. RegisterBuiltin adds the facility nodes first and
 * then hands the same registry to each built-in node set in turn, so ids must be unique across all
 * of those sets. Prerequisites are plain id strings: either PrerequisiteId or PrerequisiteIds
 * holds them. Register does not resolve them, so call order here only matters for duplicate ids.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Localization;

namespace FendeZa.Core.Research;

public sealed class TechRegistry
{
    /// <summary>
    /// The single store behind All, Get and every add or remove. Keys are taken from each
    /// definition's Id when it is registered.
    /// </summary>
    private readonly Dictionary<string, TechDefinition> _techs = new();

    /// <summary>
    /// Exposes the live dictionary through a read-only interface, so later registrations and
    /// removals show up through it.
    /// </summary>
    public IReadOnlyDictionary<string, TechDefinition> All => _techs;

    /// <summary>
    /// Throws InvalidOperationException on a duplicate id. The check runs before the assignment, so
    /// the entry that was already registered stays unchanged.
    /// </summary>
    public void Register(TechDefinition tech)
    {
        if (_techs.ContainsKey(tech.Id))
            throw new InvalidOperationException($"科技 ID 已存在: {tech.Id}");
        _techs[tech.Id] = tech;
    }

    /// <summary>
    /// Returns null rather than throwing when the id is not registered.
    /// </summary>
    public TechDefinition? Get(string id) =>
        _techs.TryGetValue(id, out var t) ? t : null;

    /// <summary>
    /// Removing an id that is not present leaves the dictionary unchanged.
    /// </summary>
    public void Unregister(string id) => _techs.Remove(id);

    /// <summary>
    /// Collects the matching keys into a list first, so the dictionary is not modified while the
    /// query is still enumerating it. Returns how many entries were removed, or 0 when none match.
    /// </summary>
    public int UnregisterMod(string modId)
    {
        var remove = _techs.Where(kv => kv.Value.ModId == modId).Select(kv => kv.Key).ToList();
        foreach (var id in remove) _techs.Remove(id);
        return remove.Count;
    }

    /// <summary>
    /// Any id registered by two of these calls makes Register throw, and the sets after it are then
    /// not registered. The SCP research set also receives the SCP registry.
    /// </summary>
    public static void RegisterBuiltin(TechRegistry registry, ScpRegistry scpRegistry)
    {
        RegisterFacilityNodes(registry);
        BuiltinScpResearchNodes.RegisterAll(registry, scpRegistry);
        BuiltinSeniorResearchNodes.RegisterAll(registry);
        BuiltinMemeticFirewallNodes.RegisterAll(registry);
        BuiltinReverseResearchNodes.RegisterAll(registry);
        BuiltinAppliedResearchNodes.RegisterAll(registry);
        BuiltinIdeologyResearchNodes.RegisterAll(registry);
        BuiltinJointResearchNodes.RegisterAll(registry);
        BuiltinWarheadResearchNodes.RegisterAll(registry);
        FendeZa.Core.Simulation.FailedSampleLibrarySystem.RegisterArchiveProtocolNode(registry);
    }

    /// <summary>
    /// Registers the base facility, logistics, power and MTF nodes. LayoutColumn and LayoutRow give
    /// each node's grid position, with column 0 for the root and higher columns further down the
    /// prerequisite chains. Category is either 主要 or 后勤.
    /// </summary>
    private static void RegisterFacilityNodes(TechRegistry registry)
        {
            // The root node: it has no prerequisite and sits at column 0, row 0. Many of the nodes
            // below depend on it directly or indirectly.
            registry.Register(new TechDefinition
            {
                Id = "tech.infrastructure",
                Name = "基础设施升级",
                Description = "解锁复合通道、水处理厂、冗余疏散廊、施工工棚与交叉廊道节流阀；开启能源研究分支。",
                ResearchCost = 5000,
                Category = "主要",
                UnlockRoomIds = new[] { "corridor.evac.backup", "room.construction.shed", "corridor.throttle" },
                LayoutColumn = 0,
                LayoutRow = 0,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.medical",
                Name = "站点医疗体系",
                Description = "解锁医务室。",
                ResearchCost = 8000,
                PrerequisiteId = "tech.infrastructure",
                Category = "主要",
                LayoutColumn = 1,
                LayoutRow = 0,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.research",
                Name = "异常研究框架",
                Description = "开启轻收容 SCP 项目研究。",
                ResearchCost = 12000,
                PrerequisiteId = "tech.infrastructure",
                Category = "主要",
                LayoutColumn = 1,
                LayoutRow = 1,
            });
            // Containment depends on the root and is the branch point for certification, acoustic,
            // D-class testing, deep foundation, MTF and the Keter UPS nodes.
            registry.Register(new TechDefinition
            {
                Id = "tech.containment",
                Name = "高级收容协议",
                Description = "解锁重收容区 SCP 项目研究与生物密封走廊。",
                ResearchCost = 15000,
                PrerequisiteId = "tech.infrastructure",
                Category = "主要",
                UnlockRoomIds = new[] { "corridor.bio.sealed" },
                LayoutColumn = 1,
                LayoutRow = 2,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.sector.certification",
                Name = "分区合规认证",
                Description = "解锁 LCZ/HCZ 分区扩建认证申请与模因隔离收容单元。",
                ResearchCost = 18000,
                PrerequisiteId = "tech.containment",
                Category = "主要",
                UnlockRoomIds = new[] { "room.containment.memetic" },
                LayoutColumn = 2,
                LayoutRow = 2,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.acoustic.protocol",
                Name = "声学隔离协议",
                Description = "解锁声学阻尼走廊；降低声波触发类 SCP 的突破与感知风险。",
                ResearchCost = 16000,
                PrerequisiteId = "tech.containment",
                Category = "主要",
                UnlockRoomIds = new[] { "corridor.acoustic.damp" },
                LayoutColumn = 3,
                LayoutRow = 2,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.dclass.test.protocol",
                Name = "D 级测试规程",
                Description = "解锁 D 级专用测试间；未在测试间执行测试将污染相邻走廊。",
                ResearchCost = 14000,
                PrerequisiteId = "tech.containment",
                Category = "主要",
                UnlockRoomIds = new[] { "room.test.chamber" },
                LayoutColumn = 4,
                LayoutRow = 2,
            });
            // One of several nodes that list their prerequisites in PrerequisiteIds. It draws on
            // two chains, D-class testing and research.
            registry.Register(new TechDefinition
            {
                Id = "tech.dclass.alternative.testing",
                Name = "远程替身测试协议",
                Description = "解锁机器人/远程替身替代 D 级受试；降低伦理压力但费用更高。",
                ResearchCost = 18000,
                PrerequisiteIds = new[] { "tech.dclass.test.protocol", "tech.research" },
                Category = "主要",
                LayoutColumn = 4,
                LayoutRow = 1,
            });
            // Does not unlock rooms itself. Groundwater monitoring and the third lab extension
            // depend on it.
            registry.Register(new TechDefinition
            {
                Id = "tech.deep.foundation",
                Name = "深层承压评估",
                Description = "解锁深层 HCZ 承重评估流程；跳过评估将引发结构沉降风险。",
                ResearchCost = 20000,
                PrerequisiteId = "tech.containment",
                Category = "主要",
                LayoutColumn = 3,
                LayoutRow = 3,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.groundwater.monitoring",
                Name = "地下水位监测",
                Description = "解锁地下水位监测井；SCP-106/682 区域未部署时将引发渗水与地基损伤。",
                ResearchCost = 16000,
                PrerequisiteId = "tech.deep.foundation",
                Category = "主要",
                UnlockRoomIds = new[] { "room.utility.monitoring.well" },
                LayoutColumn = 4,
                LayoutRow = 3,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.production",
                Name = "军备生产线",
                Description = "解锁生产车间。",
                ResearchCost = 20000,
                PrerequisiteId = "tech.research",
                Category = "后勤",
                LayoutColumn = 2,
                LayoutRow = 1,
            });
            // Heads the C.A.S.S.I.E logistics chain. Scripting and zone policy depend on it,
            // observation auto-fill depends on scripting, and deception depends on zone policy.
            registry.Register(new TechDefinition
            {
                Id = "tech.cassie.redundancy",
                Name = "C.A.S.S.I.E 冗余架构",
                Description = "解锁深层 C.A.S.S.I.E 冗余节点；主节点遭 079/EMP 破坏时可切换热备（功能受限）。",
                ResearchCost = 22000,
                PrerequisiteId = "tech.infrastructure",
                Category = "后勤",
                UnlockRoomIds = new[] { "room.system.cassie.backup" },
                LayoutColumn = 2,
                LayoutRow = 0,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.cassie.scripting",
                Name = "自主协议脚本",
                Description = "解锁 C.A.S.S.I.E 面板 IF-THEN 协议脚本编辑器，自定义封锁/隔离/调度条件链。",
                ResearchCost = 28000,
                PrerequisiteId = "tech.cassie.redundancy",
                Category = "后勤",
                LayoutColumn = 3,
                LayoutRow = 0,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.cassie.observation.auto",
                Name = "自主观察调度协议",
                Description = "解锁 C.A.S.S.I.E 自动填充 173/096/650 等观察空岗（面板可关）。",
                ResearchCost = 24000,
                PrerequisiteId = "tech.cassie.scripting",
                Category = "后勤",
                LayoutColumn = 4,
                LayoutRow = 0,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.cassie.zone.policy",
                Name = "分区响应策略",
                Description = "解锁 C.A.S.S.I.E 分区域全自动/仅建议/手动响应模式切换。",
                ResearchCost = 26000,
                PrerequisiteId = "tech.cassie.redundancy",
                Category = "后勤",
                LayoutColumn = 3,
                LayoutRow = 1,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.cassie.deception",
                Name = "通讯欺骗协议",
                Description = "解锁 C.A.S.S.I.E 对外虚假封锁广播，抑制混沌分裂者渗透压力增长（须审计≥40）。",
                ResearchCost = 30000,
                PrerequisiteId = "tech.cassie.zone.policy",
                Category = "后勤",
                LayoutColumn = 4,
                LayoutRow = 1,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.site.expansion",
                Name = "中层扩建协议",
                Description = "解锁中层站点面积扩建（控制室发起）。",
                ResearchCost = 12000,
                PrerequisiteId = "tech.infrastructure",
                Category = "后勤",
                LayoutColumn = 1,
                LayoutRow = 2,
            });
            // Needs both the first expansion tier and containment. The third lab extension in turn
            // requires this node.
            registry.Register(new TechDefinition
            {
                Id = "tech.site.expansion2",
                Name = "深层翼区扩建",
                Description = "解锁中层站点第二档面积扩建。",
                ResearchCost = 22000,
                PrerequisiteIds = new[] { "tech.site.expansion", "tech.containment" },
                Category = "后勤",
                LayoutColumn = 2,
                LayoutRow = 2,
            });
            // Uses PrerequisiteIds even though it lists only one id.
            registry.Register(new TechDefinition
            {
                Id = "tech.mtf.program",
                Name = "站点特遣队计划",
                Description = "解锁 MTF 营房与训练场；可从安保部队提拔特遣候选。",
                ResearchCost = 18000,
                PrerequisiteIds = new[] { "tech.containment" },
                Category = "主要",
                UnlockRoomIds = new[] { "room.mtf.barracks", "room.mtf.training" },
                LayoutColumn = 2,
                LayoutRow = 3,
            });
            // Among the facility nodes, this is the only one that sets UnlockMtfTaskForceId.
            registry.Register(new TechDefinition
            {
                Id = "tech.mtf.tactics",
                Name = "进阶战术训练",
                Description = "解锁靶场与特遣队指挥室；可组建 MTF Epsilon-11（九尾狐）编队。",
                ResearchCost = 22000,
                PrerequisiteId = "tech.mtf.program",
                Category = "主要",
                UnlockRoomIds = new[] { "room.mtf.range", "room.mtf.command" },
                UnlockMtfTaskForceId = "mtf.epsilon-11",
                LayoutColumn = 3,
                LayoutRow = 3,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.mtf.loadout",
                Name = "特遣队装备编制",
                Description = "解锁编队 breach/contain/memetic 三套装备切换；任务消耗 MTF 弹药库存。",
                ResearchCost = 18000,
                PrerequisiteId = "tech.mtf.tactics",
                Category = "主要",
                LayoutColumn = 4,
                LayoutRow = 3,
            });
            registry.Register(new TechDefinition
            {
                Id = "tech.power.hydro",
                Name = "水力工程",
                Description = "解锁水力发电站，可与水处理厂或西侧河道联动。",
                ResearchCost = 10000,
                PrerequisiteId = "tech.infrastructure",
                Category = "后勤",
                UnlockRoomIds = new[] { "room.power.hydro" },
                LayoutColumn = 3,
                LayoutRow = 1,
            });
            // Joins the power chain to the containment chain by requiring both hydro and
            // containment.
            registry.Register(new TechDefinition
            {
                Id = "tech.power.geothermal",
                Name = "深层地热",
                Description = "解锁深层地热发电站。",
                ResearchCost = 15000,
                PrerequisiteIds = new[] { "tech.power.hydro", "tech.containment" },
                Category = "后勤",
                UnlockRoomIds = new[] { "room.power.geothermal" },
                LayoutColumn = 4,
                LayoutRow = 0,
            });
            // The most expensive facility node, at 35000. It is the only one here that sets
            // RequiresEthicsApproval and a Keter ThreatTier, and it needs both research and
            // geothermal.
            registry.Register(new TechDefinition
            {
                Id = "tech.power.nuclear",
                Name = "核能协议",
                Description = "解锁全站唯一核电站，提供高基荷出力。",
                ResearchCost = 35000,
                PrerequisiteIds = new[] { "tech.research", "tech.power.geothermal" },
                Category = "后勤",
                UnlockRoomIds = new[] { "room.power.nuclear" },
                LayoutColumn = 4,
                LayoutRow = 1,
                RequiresEthicsApproval = true,
                ThreatTier = ResearchThreatTier.Keter,
            });
            // Does not unlock a room. It depends on containment alone.
            registry.Register(new TechDefinition
            {
                Id = "tech.power.keter_ups",
                Name = "Keter 级 UPS 升级",
                Description = "Keter 收容单元 UPS 续航延长至 60 游戏分钟。",
                ResearchCost = 12000,
                PrerequisiteIds = new[] { "tech.containment" },
                Category = "后勤",
                LayoutColumn = 3,
                LayoutRow = 2,
            });
            // Requires research and hydro but not geothermal, so it can be reached without the
            // containment chain.
            registry.Register(new TechDefinition
            {
                Id = "tech.power.micro",
                Name = "同位素微堆",
                Description = "解锁实验性同位素微堆：低产出但不受主网断联、应急发电燃料或地热维护影响。",
                ResearchCost = 18000,
                PrerequisiteIds = new[] { "tech.research", "tech.power.hydro" },
                Category = "后勤",
                UnlockRoomIds = new[] { "room.power.micro" },
                LayoutColumn = 4,
                LayoutRow = 2,
            });
            // The last facility node. It requires the second expansion tier and deep foundation,
            // which places it at row 4 below the other deep nodes.
            registry.Register(new TechDefinition
            {
                Id = "tech.research.lab3",
                Name = "深层科研实验室扩建",
                Description = "解锁第三座科研实验室；须深层翼区扩建完成且站点审计 ≥75。",
                ResearchCost = 24000,
                PrerequisiteIds = new[] { "tech.site.expansion2", "tech.deep.foundation" },
                Category = "主要",
                LayoutColumn = 3,
                LayoutRow = 4,
            });
        }
}
