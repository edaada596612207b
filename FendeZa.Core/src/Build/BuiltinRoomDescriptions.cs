/*
 * Holds a fixed table of built-in description text and answers lookups against it. The keys are
 * string identifiers for corridors, general rooms, power, vertical transport, gates, warhead silos
 * and SCP containment rooms. The table is built once by a static field initializer when the class
 * is first used, and after that it is only read, through TryGet, the class's single public entry
 * point. A caller passes an identifier and gets back either the matching text or a false result,
 * so the caller has to handle any identifier that has no entry here. Nothing in the class changes
 * after initialization, so repeated lookups with the same identifier give the same answer.
 */
namespace FendeZa.Core.Build
{
    /// <summary>
    /// The class is static and holds no state besides the table, so no instance is ever created and
    /// every caller shares one copy of the data. To add a new description, add one entry to the
    /// initializer below; this class has no other registration step. The section comments inside
    /// the initializer only group entries for readers. They have no effect on lookup, and the order
    /// of entries does not affect which key matches.
    /// </summary>
    public static class BuiltinRoomDescriptions
    {
        /// <summary>
        /// Keys use a dotted lowercase form, and the containment entries end in "scp-" followed by
        /// the number, for example "room.containment.scp-173". The ordinal comparer makes matching
        /// exact and case-sensitive, with no culture rules. So "room.gate.a" matches, but
        /// "Room.Gate.A" or the same text with a trailing space does not, and callers must produce
        /// identifiers in exactly this form. Entries are written with indexer syntax, which assigns
        /// rather than calling Add. A repeated key would therefore silently replace the earlier
        /// text instead of throwing during type initialization, so check for an existing key before
        /// adding one. The field is private and nothing writes to it after initialization, so
        /// TryGet is the only path to it from outside.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> All = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            // ── 通用走廊（Corridors）──
            ["corridor.standard"] =
                "标准人员通行走廊，连接站点各功能区的基础通道。造价低、工期短，适合初期快速铺开站点骨架。",

            ["corridor.composite"] =
                "加固复合通道，兼顾人员通行与电力传输；亦可作为 SCP-457 火焰蔓延的阻燃隔断。",

            ["corridor.powerline"] =
                "专用电缆廊道，仅传输电力、人员不可通行。可与主廊并行铺设，穿越检查点向 LCZ/HCZ 续电。服役超过 120 游戏日可能老化短路，须工程师更换。",

            ["corridor.evac.backup"] =
                "冗余疏散廊。主廊被 C.A.S.S.I.E 封锁时，人员寻路优先选用此通道绕行。",

            ["corridor.bio.sealed"] =
                "生物密封走廊。SCP-008/610 等生化收容单元邻近须铺设，否则交叉污染风险显著上升。",

            ["corridor.acoustic.damp"] =
                "声学阻尼走廊。SCP-939/087/066 区域须铺设，降低声波触发突破与感知半径。",

            ["corridor.throttle"] =
                "交叉廊道节流阀。可设为常闭；突破升级阶段 ≥2 时自动落锁阻断蔓延。",

            // ── 通用功能（General Facilities）──
            ["room.construction.shed"] =
                "施工隔离工棚。大型工地与 Euclid 收容单元之间须设缓冲，否则施工噪音提升突破率。",

            ["room.utility.monitoring.well"] =
                "地下水位监测井。SCP-106/682 腐蚀抑制坑邻近须部署，否则渗水可能引发随机地基损伤。",

            ["room.power.relay"] =
                "电力中继节点，延长输电距离，防止长线路衰减导致远端设施断电。宜沿主供电路径间隔布置。",

            ["room.power.vertical.bus"] =
                "输电竖井，跨楼层电力贯通节点。各层须在相同坐标手动建造配对节点，方可贯通三层站点。",

            // ── 旧版收容壳（Legacy shells，兼容读档）──
            ["room.containment.light"] =
                "旧版轻收容室模板，已由 SCP 专属单元取代。读档兼容保留，新建菜单中不可选。",

            ["room.containment.heavy"] =
                "旧版重收容室模板，已由 SCP 专属单元取代。读档兼容保留，新建菜单中不可选。",

            ["room.containment.keter"] =
                "旧版 Keter 收容室模板，已由 SCP 专属单元取代。读档兼容保留，新建菜单中不可选。",

            ["room.containment.memetic"] =
                "模因隔离收容单元。SCP-012/2521/055/035 等模因危害须分配至此，否则触发模因泄露事件链。",

            ["room.containment.temp.lcz"] =
                "轻收容区临时收容间，供押送过渡或专用单元满员时使用。收容后须在 20 分钟内转送专用单元，否则突破风险上升。",

            ["room.containment.temp.hcz"] =
                "重收容区临时收容间，供高威胁 SCP 押送过渡。同样受 20 分钟时限约束，宜尽快转入专属单元。",

            ["room.containment.observation"] =
                "纯科研观察室，须与需视线监控的收容单元邻接。研究员在此轮班可计入有效观察，维持如 SCP-173 等异常的收容条件。",

            // ── 通用宿舍 / 生活（General Housing & Life）──
            ["room.housing.dorm"] =
                "员工宿舍，为研究人员、工程师等非 D 级编制提供休息床位。容量有限，站点扩张后宜增建。",

            ["room.housing.dclass"] =
                "D 级人员宿舍，集中安置实验耗材人员。容量高于员工宿舍，靠近轻收容区可缩短押送路程。",

            ["room.food.canteen"] =
                "站点食堂，满足人员餐饮需求并维持士气。需厨师编制与稳定供电，是后勤评分的重要组成。",

            ["room.medical.clinic"] =
                "医务室，处理工伤、感染与收容事故伤员。可扩建提升容量与编制，解锁医疗科研后可用。",

            ["room.storage.warehouse"] =
                "仓储室：提升三级分账与综合补给存储上限；兼作有害废物临时存储（容量有限）。",

            ["room.storage.hazard"] =
                "有害废物存储间：专用于存放突破后产生的异常废料，须工程师定期处置。",

            // ── 通用电力（General Power）──
            ["room.power.diesel"] =
                "柴油发电站，开局主力电源，出力稳定、维护适中。可扩建增容，适合作为基荷与应急备用。",

            ["room.power.hydro"] =
                "水力发电站，须邻接水处理厂或西侧河道方可建造。出力低于柴油但维护更省，全站最多 2 座。",

            ["room.power.geothermal"] =
                "地热发电站，仅可建于深层楼层，利用地热井持续发电。维护成本适中，全站最多 2 座。",

            ["room.power.nuclear"] =
                "核电站，全站唯一的大型基荷电源，4×4 占地、出力极高但建设与维护费用巨大。需核电科研解锁。",

            ["room.power.micro"] =
                "实验性同位素微堆，1×1 小型电源，出力较低但不受主网断联、应急发电燃料耗尽或地热维护衰减影响。需同位素微堆科研解锁，全站最多 3 座。",

            // ── 通用公用 / 生产 / MTF / 科研 / 行政（General）──
            ["room.utility.water"] =
                "水处理厂，为站点提供净水并支撑水力发电选址。解锁基础设施科研后可用，可扩建提升产能。",

            ["room.production.workshop"] =
                "生产车间，消耗仓储邻接的补给进行制造。需生产科研解锁，编制与耗电较高，宜靠近后勤区布置。",

            ["room.mtf.barracks"] =
                "MTF 营房，提供特遣队员编制上限与任务后恢复。每名队员占用营房编制。",

            ["room.mtf.training"] =
                "训练场，特遣候选在此完成基础课程；通电且指派后训练进度持续增长。",

            ["room.mtf.range"] =
                "靶场，维持 MTF 队员战斗就绪度，提升外勤捕获与紧急召回成功率。",

            ["room.mtf.command"] =
                "特遣队指挥室，组建编队、编番与派遣入口。外勤与召回编队须在 C.A.S.S.I.E 面板选择。",

            ["room.research.center"] =
                "科研中心，全站唯一。通电后解锁研究树可见性；扩建可提升研究速度加成。",

            ["room.research.lab"] =
                "科研实验室，每座通电实验室提供 1 个并行研究槽位。全站最多 2 座，与科研中心合计最多 3 项并行研究。",

            ["room.security.post"] =
                "安保站，部署武装安保编制，支撑巡逻、押送与突破响应。可扩建增加编制与监控能力。",

            ["room.security.checkpoint"] =
                "区域检查点，仅可建于两分区交界处，覆盖 3 格走廊。可手动控制闸门，隔离 LCZ/HCZ 与主廊通行。",

            ["room.management.control"] =
                "控制室，全站唯一。中层站点面积扩建须由此发起；是指挥调度与站点扩张的核心节点。",

            ["room.system.cassie"] =
                "C.A.S.S.I.E 中枢，全站唯一的站点 AI 核心。启用后可自动响应电力危机、封锁与 MTF 调度；关闭后解除自动封锁。",

            ["room.system.cassie.backup"] =
                "C.A.S.S.I.E 冗余节点，主中枢遭 079 渗透或 EMP 破坏时的热备切换目标；备用模式下核弹与协同 MTF 受限。",

            ["room.management.hr"] =
                "人事办公室，处理招聘、编制与人员档案。维持行政运转的基础管理设施，维护成本较低。",

            ["room.admin.ethics"] =
                "伦理审查办公室，全站唯一。驻场伦理观察员可延长审查案答复期限、缓冲训诫升级；书面规程与传唤听证记录存档于此。",

            ["room.admin.shelter"] =
                "行政避难所（标准深度），可建于中层办公区。可抵御扇区级/层级弹头；全地下级（ALPHA）须改用深层避难所或地表撤离。",

            ["room.admin.shelter.deep"] =
                "深层避难所，须建于深层 HCZ/行政区。可抵御全地下级弹头；Apollyon 级仍无法保证全员幸存。",

            // ── 跨层垂直交通（Vertical Transport）──
            ["room.vertical.elevator"] =
                "电梯井，连接各楼层的垂直通道。相邻层同坐标可自动同步立项贯通，供人员与 SCP 跨层移动。",

            ["room.vertical.stairwell"] =
                "楼梯间，造价低于电梯的垂直通道。同样支持跨层自动贯通，停电时仍可步行通行。",

            // ── GATE 主入口（GATE Entrance）──
            ["room.gate.a"] =
                "GATE A 主防护闸，设施与地表的主出入口。兼作撤离集结点，突破或核武协议时常为最后防线。",

            ["room.gate.b"] =
                "GATE B 副防护闸，陆路副入口。分担主闸客流，可在主廊封锁时维持有限通行。",

            ["room.gate.c"] =
                "GATE C 应急防护闸，全站封锁期间仍可授权通行，供应急出入与 MTF 快速进出。",

            ["room.gate.d"] =
                "GATE D 深层防爆闸，连接地表与深层的非常规竖向通道。缩短深层事故响应路程，建造与维护成本较高。",

            ["room.surface.helipad"] =
                "停机坪，仅可建于地表层。供 MTF 空降增援与高级别撤离，需稳定供电与开阔地表空间。",

            ["room.surface.evacuation"] =
                "地表撤离点，人员突破或危机升级时的集结区。与 GATE 配合完成地表疏散流程。",

            // ── 核弹系统（Warhead System）──
            ["room.warhead.institute"] =
                "核弹研究所，重收容区内的弹头科研设施。解锁各型弹头发射井与元素合成研究，全站唯一。",

            ["room.warhead.silo.alpha"] =
                "ALPHA 弹头发射井，全地下设施毁灭级弹头。启动后所有人员须进入避难所，执行全站净化。",

            ["room.warhead.silo.beta"] =
                "BETA 弹头发射井，分区毁灭级弹头。影响指定楼层，适用于局部失控但需保留其他区域的情况。",

            ["room.warhead.silo.gamma"] =
                "GAMMA 弹头发射井，扇区净化级弹头。小范围辐射净化，附带持续污染 debuff。",

            ["room.warhead.silo.omega"] =
                "OMEGA 弹头发射井，广域中和级弹头。针对全站失控 SCP 的极端清除手段，倒计时较长。",

            ["room.warhead.silo.delta"] =
                "DELTA 弹头发射井，收容室邻接毁灭弹头。精确清除单个高危收容单元及周边区域。",

            ["room.warhead.silo.zeta"] =
                "ZETA 弹头发射井，信息危害中和弹头。针对模因、网络型异常的专用清除手段。",

            ["room.warhead.silo.lambda"] =
                "LAMBDA 弹头发射井，最小武力弹头。单目标精确打击，适用于 Safe 级或孤立威胁。",

            ["room.warhead.silo.sigma"] =
                "SIGMA 弹头发射井，生物危害净化弹头。针对真菌、瘟疫类异常的广域生物中和。",

            ["room.warhead.silo.omicron"] =
                "OMICRON 弹头发射井，深层定向弹头。针对深层异常或竖向蔓延威胁的专用手段。",

            // ── 参考站 SCP 收容单元 ──
            ["room.containment.scp-173"] =
                "173 观察收容单元：单向观察窗与四分位监控回路，须维持持续视线；建议邻接观察室安排研究员轮班。",

            ["room.containment.scp-096"] =
                "096 隔音收容间：全封闭结构，禁设观察窗与影像采集；门禁须常闭，防止意外触发。",

            ["room.containment.scp-079"] =
                "079 断网机房：物理隔离于站点主干网络之外，独立供电与封闭线路，禁止任何网络接入。",

            ["room.containment.scp-049"] =
                "049 瘟疫医生隔离间：负压检疫结构，配备消毒与遗体处置通道，限制非授权人员进入。",

            ["room.containment.scp-008"] =
                "008 生化隔离库：双层气密门与独立排风，样品封存于低温 vault，出入须全套防护。",

            ["room.containment.scp-999"] =
                "999 互动收容室：低安保软质内衬与温和照明，允许研究人员近距离互动以缓解站点压力。",

            ["room.containment.scp-131"] =
                "131 眼球伙伴区：开放式低门槛活动区，便于日常照料与清洁，适合 Safe 级互动异常。",

            ["room.containment.scp-500"] =
                "500 药片保险库：恒温恒湿小型 vault，限授权人员开启，宜远离主廊与公众区域。",

            ["room.containment.scp-294"] =
                "294 饮品供应亭：嵌入式加固结构，配备溢出槽与产物监控，须记录异常饮品输出。",

            ["room.containment.scp-914"] =
                "914 精炼车间：大型分段传送与远程观察室，加工过程须全程监控，禁止人员进入核心区。",

            ["room.containment.scp-106"] =
                "106 腐蚀抑制坑：多层复合材料衬里与酸性中和喷淋，深坑结构限制维度逃逸路径。",

            ["room.containment.scp-3114"] =
                "3114 人员隔离间：无镜面铺装与骨骼扫描门，防止伪装混入人流与办公区。",

            ["room.containment.scp-682"] =
                "682 超强化收容坑：钢混复合结构与周期性加固接口，预留应急销毁与武力响应通道。",

            ["room.containment.scp-076"] =
                "076 石棺收容室：Ancient 武库隔离于主廊之外，石棺开启时须预设武装响应与封锁。",

            ["room.containment.scp-035"] =
                "035 密封面具柜：负压展示柜与心理干预预留，禁止非专业人员接近或长时间对视。",

            ["room.containment.scp-055"] =
                "055 模因收容柜：非文字标识与记忆抑制程序，进入前须完成模因防护 briefing。",

            ["room.containment.scp-2521"] =
                "2521 非文字收容间：站内禁止以文字、图像记录其存在；仅口头暗号与约定符号交接。",

            ["room.containment.scp-012"] =
                "012 乐谱封存室：单向隔音与内容隔离，研究人员不得直接阅读或抄录原件。",

            ["room.containment.scp-087"] =
                "087 楼梯间封锁区：向下延伸的异常空间入口，多层闸门与声学监测，限制向下探索。",

            ["room.containment.scp-939"] =
                "939 声学隔离巢穴：厚隔音层与红外监控，通道须保持单向视线以防声学诱捕。",

            ["room.containment.scp-966"] =
                "966 红外监控间：全天候热成像覆盖，弥补肉眼无法直接观测的睡眠掠食盲区。",

            ["room.containment.scp-3199"] =
                "3199 低温繁殖抑制室：恒低温环境与化学抑剂喷淋，阻断异常快速增殖与扩散。",

            ["room.containment.scp-457"] =
                "457 阻燃温控间：惰性气体灭火与热壁监测，抑制自燃型异常蔓延。",

            ["room.containment.scp-610"] =
                "610 真菌检疫区：正压门禁与孢子过滤，出入须全套生物防护并消毒。",

            ["room.containment.scp-409"] =
                "409 花岗岩晶体封存库：全花岗岩内衬与气密隔离，禁止裸手接触与影像采集。",

            ["room.containment.scp-178"] =
                "178 物品保险柜间：小体积加固 vault，配备异常感应告警，限双人授权。",

            ["room.containment.scp-066"] =
                "066 声学缓冲室：吸音内衬与振幅监测，限制非 Eric 指派人员进入与长时间停留。",

            ["room.containment.scp-127"] =
                "127 武装登记库：双人登记借出终端与武装响应联锁，限 L2+ 安保取用。",

            ["room.containment.scp-140"] =
                "140 禁触书库：模因隔离单元内非接触展示，阅读进度须远程监测。",

            ["room.containment.scp-1609"] =
                "1609 覆盖收容坑：永久 mulch 覆盖层，任何移除行为将导致瞬移失窃。",

            ["room.containment.scp-217"] =
                "217 发条隔离室：生物密封样本柜，禁止邻接工坊与生产走廊。",

            ["room.containment.scp-053"] =
                "053 幼童隔离间：无锐器环境，单人 tether 访视，禁止编内成人长时间驻留。",

            ["room.containment.scp-054"] =
                "054 水密生态室：中央喷泉与气候控制，须绑定净水厂运行状态。",

            ["room.containment.scp-3002"] =
                "3002 使用者隔离室：助行器与受试者绑定，使用者不得离开单元。",

            ["room.containment.scp-1425"] =
                "1425 禁触档案库：Star Signals 双锁非接触存储，须模因隔离单元。",
        };

        /// <summary>
        /// Passes the call straight to Dictionary.TryGetValue, with no trimming, case folding or
        /// fallback text applied to id. For example, TryGet("room.power.diesel", out d) returns
        /// true, and d holds the diesel generator description. TryGet("room.power.Diesel", out d)
        /// returns false and leaves d as null, the default for string, so callers should check the
        /// return value before using description. A null id makes TryGetValue throw
        /// ArgumentNullException rather than return false, so callers must pass a non-null
        /// identifier. The table is never modified after construction, so concurrent calls only
        /// read it, which Dictionary supports without extra locking.
        /// </summary>
        public static bool TryGet(string id, out string description) => All.TryGetValue(id, out description);
    }
}
