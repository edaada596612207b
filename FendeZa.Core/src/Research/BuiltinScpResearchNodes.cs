/*
 * Builds the research tree from a fixed table of SCP specs, turning each spec into three chained
 * tech nodes in a TechRegistry: project, then materials, then procedure. RegisterAll walks the
 * table in order and keeps two separate chains, one for light containment and one for heavy
 * containment, laying each spec out on its own grid row. It reads threat tiers and ethics flags
 * from the ScpRegistry definition when one exists and uses fixed tiers when it does not. The same
 * table order sets the built-in report order. Separate helpers grant the SCP-999 nodes to new
 * games and to loaded worlds that already have a room holding SCP-999.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

public static class BuiltinScpResearchNodes
{
    /// <summary>
    /// One table row per SCP. HeavyContainment alone decides which chain the SCP joins; Category is
    /// only copied onto all three nodes. In this table the two always agree, but nothing enforces
    /// that. ProjectCost prices the first node, and MaterialsCost prices the second and is the base
    /// for the procedure node's cost.
    /// </summary>
    private sealed record ScpResearchSpec(
        string ScpId,
        string DisplayName,
        string Category,
        bool HeavyContainment,
        int ProjectCost,
        int MaterialsCost,
        string ProjectDescription,
        string MaterialsDescription);

    /// <summary>
    /// Order is significant. Within each containment class, an entry's project node requires the
    /// materials node of the previous entry of the same class. Reordering or inserting entries
    /// therefore rewires prerequisites, shifts layout rows and changes the report order. Light and
    /// heavy entries are mixed later in the list (for example scp-513 after scp-1981), and each
    /// still joins its own chain.
    /// </summary>
    private static readonly ScpResearchSpec[] Specs =
    [
        new("scp-173", "SCP-173", "轻收容", false, 5000, 6500,
            "解析混凝土雕塑的运动机制与视线依赖特性。",
            "钢筋混凝土观察室、钢筋加固墙体、24 小时不间断视线监控协议。"),
        new("scp-008", "SCP-008", "轻收容", false, 4500, 6000,
            "僵尸瘟疫病毒样本的传播途径与潜伏期研究。",
            "四级生化隔离库、正压气闸、全套防护服消毒通道。"),
        new("scp-999", "SCP-999", "轻收容", false, 2500, 3500,
            "橘色凝胶状生物的情绪稳定效应与互动安全边界。",
            "软质地面互动收容室、监督观察窗、互动时长记录终端。"),
        new("scp-131", "SCP-131", "轻收容", false, 2500, 3500,
            "眼球状生物的移动模式与人员依恋行为。",
            "低门槛开放观察区、防滑地面、区域边界感应器。"),
        new("scp-500", "SCP-500", "轻收容", false, 3000, 4000,
            "万能药片化学成分与单次取用药效上限。",
            "双人双锁保险库、湿度控制柜、取用审计日志系统。"),
        new("scp-294", "SCP-294", "轻收容", false, 3500, 4500,
            "饮品供应亭的异常产出机制与危险配方识别。",
            "防渗漏托盘、饮品成分分析仪、配方黑名单数据库。"),
        new("scp-914", "SCP-914", "轻收容", false, 6000, 7500,
            "精炼车间各档位对物质的改造规律与风险分级。",
            "加固车间外壳、产物缓冲隔离区、档位联锁安全阀。"),
        new("scp-012", "SCP-012", "轻收容", false, 5000, 6500,
            "乐谱模因效应的传播载体与认知影响阈值。",
            "铅衬隔音封存室、防阅读光照、模因过滤观察窗。"),
        new("scp-178", "SCP-178", "轻收容", false, 4000, 5500,
            "物品保险柜的异常属性与开启条件。",
            "钢制保险柜间、双人授权开启、异常辐射监测。"),
        new("scp-066", "SCP-066", "轻收容", false, 3800, 5000,
            "声学缓冲室的声波吸收特性与安全音量上限。",
            "吸音复合材料衬层、分贝监测报警、声学缓冲夹层。"),

        new("scp-096", "SCP-096", "重收容", true, 8000, 10000,
            "对人脸图像的感知阈值与追踪行为终止条件。",
            "全隔音钢制收容单元、单向观察玻璃、图像信号物理屏蔽。"),
        new("scp-079", "SCP-079", "重收容", true, 7500, 9500,
            "自主智能计算机的网络渗透能力与记忆结构。",
            "法拉第笼断网机房、气隙供电、独立 UPS 与接口封印。"),
        new("scp-049", "SCP-049", "重收容", true, 7000, 9000,
            "瘟疫医生实体的「治愈」机制与僵尸化产物特性。",
            "武装陪同隔离间、产物焚毁通道、伦理审查联锁门。"),
        new("scp-087", "SCP-087", "重收容", true, 8500, 10500,
            "无限楼梯的空间异常与声学诱发现象。",
            "楼梯间物理封锁、声学抑制衬层、深度传感器阵列。"),
        new("scp-966", "SCP-966", "重收容", true, 7000, 9000,
            "红外可见人形实体的睡眠剥夺攻击模式。",
            "红外监控收容间、全频段照明、睡眠干扰报警。"),
        new("scp-457", "SCP-457", "重收容", true, 7500, 9500,
            "火焰人形实体的燃烧传播与阻燃材料反应。",
            "阻燃复合材料衬层、温控灭火系统、氧气浓度监测。"),
        new("scp-035", "SCP-035", "重收容", true, 9000, 11000,
            "腐蚀面具的心理诱导与液态腐蚀产物特性。",
            "铅玻璃密封展示柜、防腐衬层、面具双人转运协议。"),
        new("scp-055", "SCP-055", "重收容", true, 8500, 10500,
            "模因遗忘效应的触发条件与信息记录方法。",
            "模因屏蔽收容柜、非文字标识系统、定期强制复核流程。"),
        new("scp-2521", "SCP-2521", "重收容", true, 9000, 11000,
            "非文字描述即触发追踪的模因机制。",
            "无文字标识收容间、手势通讯协议、描述禁令广播。"),

        new("scp-076", "SCP-076", "重收容", true, 10000, 12500,
            "石棺内人形实体的复活周期与武器生成能力。",
            "超厚装甲石棺固定架、快速响应武装岗、复活周期监测。"),
        new("scp-939", "SCP-939", "重收容", true, 9500, 12000,
            "声学隔离巢穴内的群体狩猎与回声定位机制。",
            "多层声学隔离墙、白噪声屏障、巢穴分区独立供电。"),
        new("scp-610", "SCP-610", "重收容", true, 9000, 11500,
            "真菌瘟疫的孢子传播与有机体转化速率。",
            "真菌检疫密封区、正压通风、高温灭菌冲洗通道。"),
        new("scp-409", "SCP-409", "重收容", true, 9500, 12000,
            "石英晶体的接触传播与有机体晶体化速率。",
            "花岗岩封存库、双层气密隔离、晶体碎片专用封存容器。"),
        new("scp-106", "SCP-106", "重收容", true, 12000, 15000,
            "腐蚀老人实体的次元口袋与金属腐蚀速率。",
            "酸性抑制复合坑、钛合金衬层、腐蚀速率实时监测。"),
        new("scp-3114", "SCP-3114", "重收容", true, 11000, 13500,
            "身份替换实体的伪装识别与隔离审讯流程。",
            "人员隔离审讯间、生物特征双重核验、身份档案隔离库。"),
        new("scp-3199", "SCP-3199", "重收容", true, 10500, 13000,
            "低温繁殖抑制与卵体孵化环境需求。",
            "低温繁殖抑制室、恒温制冷阵列、孵化预警传感器。"),
        new("scp-682", "SCP-682", "重收容", true, 15000, 18000,
            "不灭 reptilian 实体的适应进化与强酸分泌机制。",
            "超强化钛合金收容坑、强酸中和循环系统、多层物理屏障。"),
        new("scp-1981", "SCP-1981", "重收容", true, 8200, 10200,
            "分裂画面录像的模因传播与生理恶化阈值。",
            "模因隔离单元、模拟播放器、禁止数字拷贝协议。"),
        new("scp-513", "SCP-513", "轻收容", false, 4800, 6200,
            "牛铃声响后的持久焦虑与听觉模因机制。",
            "隔音封存柜、声学阻尼邻廊、mental 监测终端。"),
        new("scp-1048", "SCP-1048", "轻收容", false, 4500, 5800,
            "建造者熊的材料盗用与复制品增殖规律。",
            "材料锁柜、工坊隔离、复制品搜缴协议。"),
        new("scp-745", "SCP-745", "重收容", true, 7800, 9800,
            "头灯实体的夜间诱捕与入口区袭击模式。",
            "入口区收容单元、全谱泛光、夜间巡逻编制。"),
        new("scp-3008", "SCP-3008", "重收容", true, 8600, 10800,
            "无限商场侧室的空间异常与人员迷失机制。",
            "折叠侧室入口封印、误入检测、MTF 搜救规程。"),
        new("scp-015", "SCP-015", "重收容", true, 9200, 11500,
            "管道迷宫的蔓延速率与 chemical seal 维护周期。",
            "管道通道隔离、chemical seal 队列、感染 overlay 监测。"),
        new("scp-1171", "SCP-1171", "轻收容", false, 5200, 6800,
            "外墙窗户「对面观察」事件的模因危害阈值。",
            "外墙电磁屏蔽邻接、遮光百叶、观察事件日志。"),
        new("scp-205", "SCP-205", "重收容", true, 8800, 11000,
            "阴影戏猎杀窗口周期与光隔离失效后果。",
            "光隔离单元、遮光百叶、猎杀窗口预警系统。"),
        new("scp-650", "SCP-650", "重收容", true, 8000, 10000,
            "起步之后雕像的尾随行为与监控缺岗风险。",
            "多路 CCTV 监控墙、观察员轮班、缺岗告警。"),
        new("scp-3001", "SCP-3001", "轻收容", false, 5200, 6800,
            "微观 reality 崩溃与 Hilbert 空间模拟风险阈值。",
            "现实锚定阵列、stabilizer 监测终端、研究隔离协议。"),
        new("scp-152", "SCP-152", "轻收容", false, 3800, 5000,
            "时空年鉴预言条目生成规律与精度边界。",
            "阅读室末页监控、安静区标识、预言日志归档。"),
        new("scp-2700", "SCP-2700", "重收容", true, 12000, 15000,
            "深层 vault 装置倒计时与地热/结构依赖关系。",
            "三层钢门联锁、seismic 隔离、batrachotoxin 协议。"),
        new("scp-1812", "SCP-1812", "轻收容", false, 3600, 4800,
            "异常地形感知倒置与寻路干扰范围。",
            "异常地形标识、通行限制、认知干扰监测。"),
        new("scp-2845", "SCP-2845", "重收容", true, 11000, 13500,
            "STORMA 仪式步骤与缺步骤天灾触发条件。",
            "银器 token 祭坛、科研驻场编制、仪式周期日志。"),
        new("scp-127", "SCP-127", "轻收容", false, 5500, 7000,
            "活体枪械的感知机制与登记借出规程。",
            "武装登记架、双人借出终端、逾期封锁联锁。"),
        new("scp-140", "SCP-140", "重收容", true, 9500, 11800,
            "异端之书阅读进度与模因危害阈值。",
            "禁触玻璃柜、模因隔离书库、逆模因书签协议。"),
        new("scp-1609", "SCP-1609", "重收容", true, 10200, 12800,
            "mulch 覆盖措施与瞬移失窃机制。",
            "永久 mulch 覆盖、移除侦测、失窃复位审计。"),
        new("scp-217", "SCP-217", "重收容", true, 9800, 12200,
            "发条病毒接触传染与机械转化速率。",
            "发条密封柜、生物密封邻廊、工坊隔离禁令。"),
        new("scp-261", "SCP-261", "轻收容", false, 4800, 6200,
            "异次元贩卖机投币频率与不稳定产物阈值。",
            "投币日志终端、H&S 审查队列、Fine 档危险表解锁。"),
        new("scp-207", "SCP-207", "轻收容", false, 5200, 6600,
            "SCP-207-1 可乐的心脏损伤与速度异常机制。",
            "防水金属箱、双签测试瓶、口粮隔离禁令。"),
        new("scp-572", "SCP-572", "轻收容", false, 5500, 7000,
            "血瘾之刃 psychotropic 效应与 stunt 自伤率。",
            "高价值刀库、双人登记、禁止外勤借出。"),
        new("scp-1162", "SCP-1162", "轻收容", false, 5000, 6400,
            "坏镜子取物口伸出物件的类型与危害分级。",
            "object vault 措施、48h 收容时限、伸出物日志。"),
        new("scp-198", "SCP-198", "轻收容", false, 5800, 7400,
            "附加门异空间误入与搜救窗口机制。",
            "门扇封印、宿主门指定、MTF 搜救规程。"),
        new("scp-1875", "SCP-1875", "重收容", true, 8200, 10200,
            "维多利亚象棋机棋局模因与 steam 档位危害。",
            "Faraday 笼、机械锁、November-77 无线禁令。"),
        new("scp-220", "SCP-220", "轻收容", false, 5600, 7200,
            "煤气灯集群泄漏蔓延速率（非活体火）。",
            "gas shutoff valve、工程师 proximity 抑制。"),
        new("scp-221", "SCP-221", "重收容", true, 8800, 11000,
            "互连缝管蔓延与 SCP-015 联合 seal 协议。",
            "seam weld band、联合 seal 工时、管道 overlay 监测。"),
        new("scp-109", "SCP-109", "轻收容", false, 3200, 4200,
            "无限水壶水质与无限取水机制。",
            "直立底座、Controlled Extraction 配额协议。"),
        new("scp-102", "SCP-102", "轻收容", false, 5400, 6800,
            "异界公寓入口异空间与租约超时机制。",
            "正门租约登记、Decay Protocol 102-2 变体。"),
        new("scp-423", "SCP-423", "轻收容", false, 3800, 4800,
            "Fred 文本寄居与书本迁移规律。",
            "423 日志夜间约束、Electronic Notes Mandate、焚化器协议。"),
        new("scp-135", "SCP-135", "轻收容", false, 3400, 4400,
            "音乐之光光频与 zone mood 效应。",
            "光频滤波器、三档轮换 SOP。"),
        new("scp-398", "SCP-398", "轻收容", false, 3000, 4000,
            "皇家茶具自动茶叙与职级匹配规则。",
            "银器柜锁、Protocol of Service 职级校验。"),
        new("scp-053", "SCP-053", "轻收容", false, 4200, 5500,
            "幼童实体接触性敌意场与器械故障半径。",
            "幼童隔离间、无锐器清单、单人访视安全绳。"),
        new("scp-054", "SCP-054", "重收容", true, 7600, 9600,
            "水栖实体水文敏感性与离水形态变化。",
            "水密生态室、喷泉水位监测、净水厂联锁。"),
        new("scp-3002", "SCP-3002", "轻收容", false, 4800, 6200,
            "助行器依附使用者与记忆访谈衰减规律（游戏抽象）。",
            "使用者隔离室、记忆访谈协议、离室违规联锁。"),
        new("scp-1425", "SCP-1425", "重收容", true, 9800, 12200,
            "Star Signals 流通指数与模因传播阈值。",
            "禁触档案库、CMA 媒体监控、Protocol Ophiuchus。"),
        new("scp-001-ex", "SCP-001-EX", "重收容", true, 6800, 8600,
            "工厂档案库封存状态与 Anderson 产线供奉协议（叙事档）。",
            "封存瓦砾覆盖、产线禁令、工厂造物登记终端。"),
        new("scp-4000", "SCP-4000", "重收容", true, 10500, 13200,
            "Eshu 级命名危害与 epithet 轮换规程。",
            "阈限林阈模因单元、Protocol 4000-Eshu、描述轮换日志。"),
    ];

    /// <summary>
    /// Registers three nodes per spec, in table order. Because each project node's prerequisite is
    /// the materials id saved from an earlier iteration, this order must be kept for the chains to
    /// form.
    /// </summary>
    public static void RegisterAll(TechRegistry registry, ScpRegistry scpRegistry)
    {
        // Each of these holds the materials id of the last spec placed in that chain. Null means
        // the chain is still empty, so the first light spec hangs off "tech.research" and the
        // first heavy spec hangs off "tech.containment".
        string? previousLight = null;
        string? previousHeavy = null;
        // Rows are counted per chain, so light and heavy nodes reuse the same row numbers. For
        // example, scp-173 takes light row 0 and scp-096 takes heavy row 0. Each spec fills
        // columns 0 to 2 of its row.
        var lightRow = 0;
        var heavyRow = 0;

        foreach (var spec in Specs)
        {
            // May return null; every use below checks this and falls back to fixed tiers and no
            // ethics requirement.
            var definition = scpRegistry.Get(spec.ScpId);
            // This dedicated room id goes into the materials node's UnlockRoomIds, so finishing
            // materials research is what unlocks the room.
            var roomId = ScpZoneHelper.GetDedicatedRoomId(spec.ScpId);

            var projectId = ResearchNodeIds.Project(spec.ScpId);
            var materialsId = ResearchNodeIds.Materials(spec.ScpId);
            var procedureId = ResearchNodeIds.Procedure(spec.ScpId);

            // Assigned in both branches below. The column values happen to be the same in each;
            // only the prerequisite, the row counter and the chain pointer differ.
            string[] projectPrereqs;
            int col;
            int row;
            int procCol;

            if (spec.HeavyContainment)
            {
                // Example: scp-173, the first light spec, gets ["tech.research"]. scp-008, the
                // next light spec, gets scp-173's materials id. A single prerequisite is set here,
                // so every project node depends on exactly one node.
                projectPrereqs = previousHeavy == null
                    ? ["tech.containment"]
                    : [previousHeavy];
                col = 0;
                row = heavyRow;
                procCol = 2;
                heavyRow++;
                // Updated only after the prerequisite above is chosen, so the next heavy spec
                // links to this spec's materials node and not to itself.
                previousHeavy = materialsId;
            }
            else
            {
                projectPrereqs = previousLight == null
                    ? ["tech.research"]
                    : [previousLight];
                col = 0;
                row = lightRow;
                procCol = 2;
                lightRow++;
                // Same hand-off for the light chain: the next light spec's project node will
                // require this materials node.
                previousLight = materialsId;
            }

            // Project node, in column 0. Its name is the display name plus a fixed suffix, so its
            // label follows DisplayName and its id follows ScpId. With no SCP definition its tier
            // falls back to Standard.
            registry.Register(new TechDefinition
            {
                Id = projectId,
                Name = $"{spec.DisplayName} 异常特性",
                Description = spec.ProjectDescription,
                ResearchCost = spec.ProjectCost,
                PrerequisiteIds = projectPrereqs,
                Category = spec.Category,
                LayoutColumn = col,
                LayoutRow = row,
                ThreatTier = definition != null
                    ? ResearchThreatHelper.GetProjectTier(definition)
                    : ResearchThreatTier.Standard,
            });

            // Materials node, in column 1, which requires this spec's project node. It is the node
            // that unlocks both the dedicated room and the SCP itself, and it is the node the next
            // spec in the same chain waits on.
            registry.Register(new TechDefinition
            {
                Id = materialsId,
                Name = $"{spec.DisplayName} 收容材料",
                Description = spec.MaterialsDescription,
                ResearchCost = spec.MaterialsCost,
                PrerequisiteIds = [projectId],
                Category = spec.Category,
                UnlockRoomIds = [roomId],
                UnlockScpIds = [spec.ScpId],
                LayoutColumn = 1,
                LayoutRow = row,
                ThreatTier = definition != null
                    ? ResearchThreatHelper.GetMaterialsTier(definition)
                    : ResearchThreatTier.Standard,
            });

            // Procedure node, in column 2, which requires materials. Its cost is 70% of
            // MaterialsCost, with the int cast dropping any fraction; for example, materials 3500
            // gives 2450. The description is generated from the display name rather than taken
            // from the table. When no SCP definition exists, the tier defaults to Elevated, not
            // Standard, and no ethics approval is required. The MTF unlock comes from the switch
            // below and is null for any SCP it does not list.
            registry.Register(new TechDefinition
            {
                Id = procedureId,
                Name = $"{spec.DisplayName} 收容规程",
                Description = $"部署 {spec.DisplayName} 专属收容措施的操作规程与验收标准。",
                ResearchCost = (int)(spec.MaterialsCost * 0.7),
                PrerequisiteIds = [materialsId],
                Category = spec.Category,
                LayoutColumn = procCol,
                LayoutRow = row,
                UnlockMtfTaskForceId = GetProcedureMtfUnlock(spec.ScpId),
                RequiresEthicsApproval = definition != null
                    && ResearchThreatHelper.RequiresEthicsForProcedure(definition),
                ThreatTier = definition != null
                    ? ResearchThreatHelper.GetProcedureTier(definition)
                    : ResearchThreatTier.Elevated,
            });
        }
    }

    /// <summary>
    /// 规程树末端 scp_procedure mtf_unlock per-scp。
    /// </summary>
    private static string? GetProcedureMtfUnlock(string scpId) => scpId switch
    {
        "scp-096" => "mtf.eta-10",
        "scp-682" or "scp-076" => "mtf.nu-7",
        "scp-008" or "scp-409" or "scp-610" => "mtf.beta-7",
        "scp-087" => "mtf.zeta-9",
        "scp-745" => "mtf.zeta-9",
        "scp-3008" => "mtf.epsilon-11",
        "scp-1981" => "mtf.eta-10",
        "scp-1425" => "mtf.eta-10",
        "scp-4000" => "mtf.eta-10",
        "scp-066" => "mtf.eta-11",
        "scp-079" => "mtf.mu-4",
        "scp-035" or "scp-3114" => "mtf.xi-3",
        _ => null,
    };

    /// <summary>
    /// Lists SCP ids in table order, so light and heavy entries stay interleaved exactly as
    /// declared. A new list is built on every call.
    /// </summary>
    public static IReadOnlyList<string> GetBuiltInReportOrder()
    {
        return Specs.Select(s => s.ScpId).ToList();
    }

    /// <summary>
    /// Adds the three SCP-999 node ids straight to the caller's collection, with no prerequisite
    /// check, so a new game starts with them already researched. The result of a repeated call
    /// depends on the collection: a set ignores the repeats, a list keeps them.
    /// </summary>
    public static void GrantStarterUnlocks(ICollection<string> unlocked)
    {
        unlocked.Add(ResearchNodeIds.Scp999Project);
        unlocked.Add(ResearchNodeIds.Scp999Materials);
        unlocked.Add(ResearchNodeIds.Scp999Procedure);
    }

    /// <summary>
    /// Brings an older save in line with the starter grant: if any room already holds SCP-999, the
    /// world gets the SCP-999 nodes and that SCP's containment measures.
    /// </summary>
    public static void EnsureLegacySaveCompatibility(GameWorld world)
    {
        // Worlds with no room assigned to SCP-999 are left untouched, including their unlocked
        // tech set.
        if (!world.GetAllRooms().Any(r => r.AssignedScpId == "scp-999"))
            return;

        // Same three ids that GrantStarterUnlocks adds, here written into the loaded world's own
        // unlocked set.
        world.UnlockedTechs.Add(ResearchNodeIds.Scp999Project);
        world.UnlockedTechs.Add(ResearchNodeIds.Scp999Materials);
        world.UnlockedTechs.Add(ResearchNodeIds.Scp999Procedure);
        // Measures are unlocked once for the SCP before any room is synced, so each room below is
        // synced after that unlock has run.
        ContainmentMeasureHelper.UnlockMeasuresFromResearch(world, "scp-999");
        // Every room assigned SCP-999 is synced, not just the first one found by the check above.
        foreach (var room in world.GetAllRooms().Where(r => r.AssignedScpId == "scp-999"))
        {
            ContainmentMeasureHelper.SyncMeasuresOnAssign(world, room, "scp-999");
        }
    }
}
