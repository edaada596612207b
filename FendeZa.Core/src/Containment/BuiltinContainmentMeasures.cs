/*
 * Defines the built-in containment measure catalogue and the lookup from an SCP id to its measure
 * ids. RegisterAll sends every entry through the private Register helper, which builds each
 * definition's Id as measure.{scpId}.{suffix} and passes it to the registry. GetMeasureIdsForScp
 * rebuilds ids with the same pattern, so a suffix changed in one place must also change in the
 * other for the lookup to keep naming a registered measure. Several SCPs get two entries, and
 * GetMeasureIdsForScp returns both of those ids in the order they are registered.
 */
namespace FendeZa.Core.Containment;

public static class BuiltinContainmentMeasures
{
    /// <summary>
    /// Entries are registered in the order of the calls below. When an SCP has two measures, they
    /// use distinct suffixes so that their Ids differ.
    /// </summary>
    public static void RegisterAll(ContainmentMeasureRegistry registry)
    {
        // scp-173 passes no multiplier, so its definition stores Register's default
        // BreachRiskMultiplier of 0.35.
        Register(registry, "scp-173", "observation-cage", "强化观察笼", "钢筋混凝土观察笼与不间断视线监控。", ScpBehaviorFlags.RequiresObservation);
        Register(registry, "scp-096", "face-hood", "面部屏蔽头套", "物理隔绝一切面部图像与生物特征感知。", ScpBehaviorFlags.FaceSensitive);
        Register(registry, "scp-079", "faraday-cage", "法拉第断网笼", "气隙供电与接口封印的断网机房。", ScpBehaviorFlags.NetworkIsolated);
        Register(registry, "scp-049", "armed-escort", "武装陪同隔离", "武装安保陪同与产物焚毁通道。", ScpBehaviorFlags.PlagueDoctor);
        Register(registry, "scp-008", "bio-isolation", "四级生化隔离", "正压气闸与全套防护服消毒通道。", ScpBehaviorFlags.InfectionRisk);
        // At 0.2, this is the lowest multiplier in the table; the value is stored unchanged on the
        // definition as BreachRiskMultiplier.
        Register(registry, "scp-999", "soft-interaction", "软质互动室", "监督观察窗与互动时长记录终端。", ScpBehaviorFlags.MoraleBoost, 0.2f);
        Register(registry, "scp-106", "acid-pit", "酸性抑制复合坑", "钛合金衬层与腐蚀速率监测。", ScpBehaviorFlags.CorrosiveHazard);
        Register(registry, "scp-682", "reinforced-pit", "超强化钛合金坑", "多层物理屏障与强酸中和循环。", ScpBehaviorFlags.AggressiveEntity, 0.25f);
        Register(registry, "scp-131", "boundary-sensors", "边界感应器", "区域边界感应与防滑地面。", ScpBehaviorFlags.MoraleBoost, 0.3f);
        // The vault-style entries from here to scp-914 satisfy no behaviour flag
        // (ScpBehaviorFlags.None) and use 0.4, the highest multiplier in the table.
        Register(registry, "scp-500", "dual-lock-vault", "双人双锁保险库", "湿度控制与取用审计。", ScpBehaviorFlags.None, 0.4f);
        Register(registry, "scp-294", "formula-blacklist", "配方黑名单终端", "成分分析仪与防渗漏托盘。", ScpBehaviorFlags.None, 0.4f);
        Register(registry, "scp-914", "interlock-valve", "档位联锁安全阀", "加固外壳与产物缓冲隔离。", ScpBehaviorFlags.None, 0.4f);
        Register(registry, "scp-3114", "identity-vault", "身份档案隔离库", "生物特征双重核验。", ScpBehaviorFlags.IdentityTheftRisk);
        // From here on, most entries pass an explicit multiplier. Changing Register's default
        // therefore affects only the entries that omit it: scp-173, scp-096, scp-079, scp-049,
        // scp-008, scp-106, scp-3114 and scp-457.
        Register(registry, "scp-076", "sarcophagus-rack", "石棺固定架", "快速响应武装岗与复活监测。", ScpBehaviorFlags.AggressiveEntity, 0.3f);
        Register(registry, "scp-035", "sealed-display", "铅玻璃密封柜", "防腐衬层与双人转运协议。", ScpBehaviorFlags.MemeticHazard, 0.3f);
        Register(registry, "scp-055", "memetic-shield", "模因屏蔽柜", "非文字标识与定期复核。", ScpBehaviorFlags.MemeticHazard, 0.3f);
        Register(registry, "scp-2521", "no-text-room", "无文字标识间", "手势通讯与描述禁令广播。", ScpBehaviorFlags.MemeticHazard, 0.3f);
        Register(registry, "scp-012", "memetic-filter", "模因过滤观察窗", "铅衬隔音与防阅读光照。", ScpBehaviorFlags.MemeticHazard, 0.3f);
        Register(registry, "scp-087", "acoustic-baffle", "声学抑制衬层", "楼梯物理封锁与深度传感器。", ScpBehaviorFlags.AggressiveEntity, 0.35f);
        Register(registry, "scp-939", "acoustic-barrier", "白噪声屏障", "多层声学隔离与巢穴分区供电。", ScpBehaviorFlags.AggressiveEntity, 0.35f);
        Register(registry, "scp-966", "full-spectrum-light", "全频段照明", "红外监控与睡眠干扰报警。", ScpBehaviorFlags.AggressiveEntity, 0.35f);
        Register(registry, "scp-3199", "cryo-suppression", "低温繁殖抑制", "恒温制冷与孵化预警。", ScpBehaviorFlags.AggressiveEntity, 0.35f);
        Register(registry, "scp-457", "oxygen-monitor", "氧气浓度监测", "阻燃衬层与温控灭火。", ScpBehaviorFlags.FireHazard);
        Register(registry, "scp-610", "fungal-seal", "真菌检疫密封", "正压通风与高温灭菌通道。", ScpBehaviorFlags.InfectionRisk, 0.35f);
        Register(registry, "scp-409", "granite-vault", "花岗岩封存柜", "全花岗岩内衬封存柜，禁止裸手接触。", ScpBehaviorFlags.CrystallizationRisk, 0.35f);
        Register(registry, "scp-178", "dual-auth-safe", "双人授权保险柜", "异常辐射监测。", ScpBehaviorFlags.None, 0.4f);
        Register(registry, "scp-066", "acoustic-buffer", "声学缓冲夹层", "分贝监测与吸音复合材料。", ScpBehaviorFlags.None, 0.4f);
        Register(registry, "scp-1981", "analog-player", "模拟播放器", "模因隔离单元内模拟播放，禁止数字拷贝。", ScpBehaviorFlags.MemeticHazard, 0.35f);
        Register(registry, "scp-513", "soundproof-vault", "隔音封存柜", "双层隔音柜与 mental 监测。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-1048", "material-lock", "材料锁柜", "建材隔离与复制品搜缴。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-745", "perimeter-floodlight", "全谱泛光抑制", "入口区泛光与夜间巡逻。", ScpBehaviorFlags.AggressiveEntity, 0.35f);
        Register(registry, "scp-3008", "entrance-seal", "入口折叠封印", "侧室入口折叠封印与误入检测。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-015", "chemical-seal", "化学 seal 协议", "管道 chemical seal 维护队列。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-1171", "opaque-shutter", "遮光百叶", "外墙屏蔽邻接与遮光百叶。", ScpBehaviorFlags.MemeticHazard, 0.35f);
        Register(registry, "scp-205", "blackout-shutter", "遮光百叶", "光隔离单元遮光与供电联锁。", ScpBehaviorFlags.None, 0.35f);
        // Apart from scp-173, scp-650 is the only entry carrying RequiresObservation.
        Register(registry, "scp-650", "multi-cctv", "多路 CCTV", "监控墙与观察员轮班。", ScpBehaviorFlags.RequiresObservation, 0.35f);
        Register(registry, "scp-3001", "reality-stabilizer", "现实锚定阵列", "Hilbert 空间研究 stabilizer 与 reality 监测。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-152", "chronicle-last-page", "末页翻开协议", "年鉴须保持末页翻开以便观察更新。", ScpBehaviorFlags.None, 0.4f);
        // This is the first of two scp-2700 measures. The next line shares the SCP id but not the
        // suffix, giving measure.scp-2700.deep-vault-seal and
        // measure.scp-2700.batrachotoxin-collar, the pair GetMeasureIdsForScp returns for this
        // SCP.
        Register(registry, "scp-2700", "deep-vault-seal", "三层钢门联锁", "深层 vault 三层钢门与 seismic 隔离。", ScpBehaviorFlags.None, 0.3f);
        Register(registry, "scp-2700", "batrachotoxin-collar", "人员协议项圈", "进入 vault 人员 batrachotoxin 协议登记。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-1812", "terrain-marker", "异常地形标识", "单元周围异常地形区标识与通行限制。", ScpBehaviorFlags.None, 0.4f);
        Register(registry, "scp-2845", "silver-token", "银器 token", "STORMA 仪式用银器 token 与祭坛联锁。", ScpBehaviorFlags.None, 0.3f);
        Register(registry, "scp-127", "custody-rack", "武装登记架", "双人登记借出与归还审计终端。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-140", "no-touch-vitrine", "禁触玻璃柜", "非接触展示与阅读进度监测。", ScpBehaviorFlags.MemeticHazard, 0.35f);
        Register(registry, "scp-1609", "mulch-cover", "mulch 覆盖层", "永久覆盖措施，移除即瞬移失窃。", ScpBehaviorFlags.None, 0.3f);
        Register(registry, "scp-217", "clockwork-seal", "发条密封柜", "生物密封样本柜与机械污染监测。", ScpBehaviorFlags.InfectionRisk, 0.35f);
        Register(registry, "scp-261", "coin-log", "投币日志终端", "投币记录与 H&S 产物审查队列。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-207", "waterproof-lockbox", "防水金属箱", "防水锁箱与取用双签联锁。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-572", "blade-deposit-box", "刀库保险柜", "高价值刀库与双人登记终端。", ScpBehaviorFlags.MemeticHazard, 0.35f);
        Register(registry, "scp-1162", "object-vault", "object vault", "取物口伸出物件专用 vault。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-198", "door-panel-seal", "门扇封印", "宿主门扇物理封印与误入检测。", ScpBehaviorFlags.None, 0.35f);
        // scp-079 above also uses the suffix faraday-cage. The Ids stay distinct because each Id
        // includes the SCP id: measure.scp-079.faraday-cage versus measure.scp-1875.faraday-cage.
        Register(registry, "scp-1875", "faraday-cage", "Faraday 笼", "机械锁 Faraday 笼，禁止无线接入。", ScpBehaviorFlags.MemeticHazard, 0.35f);
        Register(registry, "scp-220", "gas-shutoff-valve", "煤气切断阀", "结构煤气灯集群 shutoff valve。", ScpBehaviorFlags.FireHazard, 0.35f);
        Register(registry, "scp-221", "seam-weld-band", "缝管焊带", "互连缝管 weld band 与 015 联合 seal。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-109", "pedestal-upright", "直立底座", "molded pedestal 直立联锁与取水登记。", ScpBehaviorFlags.None, 0.3f);
        Register(registry, "scp-102", "front-door-lease", "正门租约登记", "宿主门正门租约登记与访问计时。", ScpBehaviorFlags.None, 0.35f);
        // The two scp-423 measures carry different multipliers, 0.35 here and 0.3 on the next
        // line, and each definition keeps its own value.
        Register(registry, "scp-423", "journal-423", "423 号日志", "夜间 Fred 须回 423 号日志约束。", ScpBehaviorFlags.MemeticHazard, 0.35f);
        Register(registry, "scp-423", "paper-incinerator", "纸质焚化器", "出入纸质品检查与焚毁通道。", ScpBehaviorFlags.MemeticHazard, 0.3f);
        Register(registry, "scp-135", "frequency-filter", "光频滤波器", "三档光频滤波与 zone 输出控制。", ScpBehaviorFlags.MoraleBoost, 0.3f);
        Register(registry, "scp-398", "silver-service-lock", "银器柜锁", "皇家茶具银器柜物理锁。", ScpBehaviorFlags.MoraleBoost, 0.3f);
        // Both scp-053 measures carry AdultHostility, and they are the only entries in the table
        // with that flag.
        Register(registry, "scp-053", "no-sharp-tools", "无锐器清单", "收容间禁止锐器与枪械。", ScpBehaviorFlags.AdultHostility, 0.35f);
        Register(registry, "scp-053", "single-visitor-tether", "单人访视绳", "单人 tether 访视，10 分钟上限。", ScpBehaviorFlags.AdultHostility, 0.35f);
        Register(registry, "scp-054", "fountain-hydrology", "喷泉水文监测", "喷泉水位/化学监测与净水联锁。", ScpBehaviorFlags.AggressiveEntity, 0.35f);
        Register(registry, "scp-3002", "user-isolation-cell", "使用者隔离", "受试者不得离开隔离室。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-1425", "double-lock-archive", "双锁档案柜", "非接触双锁档案存储。", ScpBehaviorFlags.MemeticHazard, 0.35f);
        Register(registry, "scp-1425", "cma-media-watch", "CMA 媒体监控", "全国广播关键词监控与副本回收。", ScpBehaviorFlags.MemeticHazard, 0.3f);
        // scp-001-ex and scp-4000 appear only in these paired registrations and are absent from
        // the suffix switch in GetMeasureIdsForScp. Their ids come from the explicit branches
        // there instead.
        Register(registry, "scp-001-ex", "sealed-rubble", "封存瓦砾覆盖", "工厂遗址瓦砾封存，禁止开挖产线。", ScpBehaviorFlags.None, 0.4f);
        Register(registry, "scp-001-ex", "no-feeding-line", "产线禁令", "禁止恢复 Anderson 产线与供奉协议。", ScpBehaviorFlags.None, 0.35f);
        Register(registry, "scp-4000", "protocol-4000-eshu", "Protocol 4000-Eshu", "描述轮换日志与命名危害监测。", ScpBehaviorFlags.MemeticHazard, 0.3f);
        Register(registry, "scp-4000", "no-consistent-epithet", "禁止重复指称", "epithet 轮换终端，7 日内不得重复描述。", ScpBehaviorFlags.MemeticHazard, 0.35f);
    }

    /// <summary>
    /// Returns the ids of the measures registered for an SCP. The six SCPs that have two measures
    /// are answered by explicit branches that return both ids. Every other id gets a single id from
    /// the suffix switch. An id the switch does not list yields measure.{scpId}.standard; for
    /// example, scp-9999 gives measure.scp-9999.standard.
    /// </summary>
    public static string[] GetMeasureIdsForScp(string scpId)
    {
        // The switch also lists scp-2700, scp-423, scp-053 and scp-1425, but for these four the
        // two-id branches below decide the output, and the switch result is not used.
        var suffix = scpId switch
        {
            "scp-173" => "observation-cage",
            "scp-096" => "face-hood",
            "scp-079" => "faraday-cage",
            "scp-049" => "armed-escort",
            "scp-008" => "bio-isolation",
            "scp-999" => "soft-interaction",
            "scp-106" => "acid-pit",
            "scp-682" => "reinforced-pit",
            "scp-131" => "boundary-sensors",
            "scp-500" => "dual-lock-vault",
            "scp-294" => "formula-blacklist",
            "scp-914" => "interlock-valve",
            "scp-3114" => "identity-vault",
            "scp-076" => "sarcophagus-rack",
            "scp-035" => "sealed-display",
            "scp-055" => "memetic-shield",
            "scp-2521" => "no-text-room",
            "scp-012" => "memetic-filter",
            "scp-087" => "acoustic-baffle",
            "scp-939" => "acoustic-barrier",
            "scp-966" => "full-spectrum-light",
            "scp-3199" => "cryo-suppression",
            "scp-457" => "oxygen-monitor",
            "scp-610" => "fungal-seal",
            "scp-409" => "granite-vault",
            "scp-178" => "dual-auth-safe",
            "scp-066" => "acoustic-buffer",
            "scp-1981" => "analog-player",
            "scp-513" => "soundproof-vault",
            "scp-1048" => "material-lock",
            "scp-745" => "perimeter-floodlight",
            "scp-3008" => "entrance-seal",
            "scp-015" => "chemical-seal",
            "scp-1171" => "opaque-shutter",
            "scp-205" => "blackout-shutter",
            "scp-650" => "multi-cctv",
            "scp-3001" => "reality-stabilizer",
            "scp-152" => "chronicle-last-page",
            "scp-2700" => "deep-vault-seal",
            "scp-1812" => "terrain-marker",
            "scp-2845" => "silver-token",
            "scp-127" => "custody-rack",
            "scp-140" => "no-touch-vitrine",
            "scp-1609" => "mulch-cover",
            "scp-217" => "clockwork-seal",
            "scp-261" => "coin-log",
            "scp-207" => "waterproof-lockbox",
            "scp-572" => "blade-deposit-box",
            "scp-1162" => "object-vault",
            "scp-198" => "door-panel-seal",
            "scp-1875" => "faraday-cage",
            "scp-220" => "gas-shutoff-valve",
            "scp-221" => "seam-weld-band",
            "scp-109" => "pedestal-upright",
            "scp-102" => "front-door-lease",
            "scp-423" => "journal-423",
            "scp-135" => "frequency-filter",
            "scp-398" => "silver-service-lock",
            "scp-053" => "no-sharp-tools",
            "scp-054" => "fountain-hydrology",
            "scp-3002" => "user-isolation-cell",
            "scp-1425" => "double-lock-archive",
            _ => "standard"
        };
        // These branches are checked after the switch and return fixed two-element arrays, in the
        // same order as the pair's registration in RegisterAll.
        if (scpId == "scp-053")
            return new[] { "measure.scp-053.no-sharp-tools", "measure.scp-053.single-visitor-tether" };
        if (scpId == "scp-1425")
            return new[] { "measure.scp-1425.double-lock-archive", "measure.scp-1425.cma-media-watch" };
        if (scpId == "scp-001-ex")
            return new[] { "measure.scp-001-ex.sealed-rubble", "measure.scp-001-ex.no-feeding-line" };
        if (scpId == "scp-4000")
            return new[] { "measure.scp-4000.protocol-4000-eshu", "measure.scp-4000.no-consistent-epithet" };
        if (scpId == "scp-423")
            return new[] { "measure.scp-423.journal-423", "measure.scp-423.paper-incinerator" };
        if (scpId == "scp-2700")
            return new[] { "measure.scp-2700.deep-vault-seal", "measure.scp-2700.batrachotoxin-collar" };
        // Each call builds a new array, so a caller can modify the result without affecting later
        // calls.
        return new[] { $"measure.{scpId}.{suffix}" };
    }

    /// <summary>
    /// Builds one ContainmentMeasureDefinition per call and hands it to the registry. The Id is
    /// composed here, so every built-in Id starts with "measure." followed by the SCP id.
    /// </summary>
    static void Register(
        ContainmentMeasureRegistry registry,
        string scpId,
        string suffix,
        string name,
        string description,
        ScpBehaviorFlags flags,
        float breachMult = 0.35f)
    {
        // SatisfiesFlags receives the flags unchanged, so entries registered with
        // ScpBehaviorFlags.None satisfy no behaviour flag.
        registry.Register(new ContainmentMeasureDefinition
        {
            Id = $"measure.{scpId}.{suffix}",
            ScpId = scpId,
            Name = name,
            Description = description,
            SatisfiesFlags = flags,
            BreachRiskMultiplier = breachMult,
        });
    }
}
