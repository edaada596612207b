/*
 * Adds seventeen mostly item-like and structural anomalies to the registry it is given, making one
 * Register call per ScpDefinition. RegisterSection28ItemScps is private. RegisterAll in
 * BuiltinScpDefinitions.cs reaches it after both Section 7 groups and before both Section 29
 * groups. Each entry takes one of the three shared milestone arrays declared at the bottom of that
 * file and sets only the flags and room requirements it needs, so every other property keeps
 * ScpDefinition's default. Every entry here sets an explicit EntityKind and the Stationary
 * movement kind, so none sets speed multipliers.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Containment;

public static partial class BuiltinScpDefinitions
{
    /// <summary>
    /// Runs the Register calls in the order written and returns nothing. A null registry throws at
    /// the first call, before any definition is added. Each Id must stay distinct from every other
    /// group's Ids, because all groups feed the same registry.
    /// </summary>
    private static void RegisterSection28ItemScps(ScpRegistry registry)
    {
        // ThreatLevel and RequiredContainmentLevel are set independently. Here a threat of 5 pairs
        // with containment level 2, while SCP-140 below pairs 7 with 3.
        registry.Register(new ScpDefinition
        {
            Id = "scp-127",
            Name = "SCP-127",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "一把活体枪械，具有感知与自主性。须登记借出，遗失将触发全站武装响应。",
            ContainmentProcedures = "存放于武装登记库。仅 L2+ 安保可在双人在场下登记借出，48 小时内须归还。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // MemeticHazard alone does not request a memetic room. This entry also sets
        // RequiresMemeticRoom, unlike SCP-572 further down, which carries the same flag and leaves
        // the room requirement at its default.
        registry.Register(new ScpDefinition
        {
            Id = "scp-140",
            Name = "SCP-140",
            ObjectClass = "Keter",
            ThreatLevel = 7,
            RequiredContainmentLevel = 3,
            ResearchMilestones = KeterMilestones,
            Description = "《未知文明兴衰史》——阅读进度与模因危害正相关，接触者出现极端意识形态转变。",
            ContainmentProcedures = "须存放于模因隔离禁触书库。禁止徒手接触。研究须模拟阅读并监控进度。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresMemeticRoom = true,
        });

        // Keter class with the highest numbers in this group (threat 8, containment 4), yet
        // flagged None. Its hazard lives only in the text fields, not in BehaviorFlags.
        registry.Register(new ScpDefinition
        {
            Id = "scp-1609",
            Name = "SCP-1609",
            ObjectClass = "Keter",
            ThreatLevel = 8,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "一坨覆盖 mulch 的异常物质。移除覆盖物将导致其瞬移至未知位置（失窃）。",
            ContainmentProcedures = "须永久保持 mulch 覆盖措施。禁止移除、翻查或施工误触覆盖层。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Pairs the InfectionRisk flag with RequiresBioSealedAdjacency, the same combination
        // SCP-008 and SCP-610 use in the main file, though it does not also ask for cold chain as
        // they do.
        registry.Register(new ScpDefinition
        {
            Id = "scp-217",
            Name = "SCP-217",
            ObjectClass = "Keter",
            ThreatLevel = 7,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "发条病毒——接触传染，使宿主逐渐机械转化，须生物密封与工坊隔离。",
            ContainmentProcedures = "样本须存放于发条隔离室。邻接须 bio seal，禁止邻接工坊/生产区。",
            BehaviorFlags = ScpBehaviorFlags.InfectionRisk,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresBioSealedAdjacency = true,
        });

        // One of three Apparatus entries in this group, alongside SCP-1875 and SCP-135. The usage
        // limits in ContainmentProcedures are display text only; no property here encodes the
        // daily count.
        registry.Register(new ScpDefinition
        {
            Id = "scp-261",
            Name = "SCP-261",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "异次元贩卖机——投币随机产出零食，频繁使用或大额投币将产生不稳定产物。",
            ContainmentProcedures = "24 小时内限用 10 次。所有产物须经 H&S 审查后方可分配。Fine 档科研解锁危险产物表。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.Stationary,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-207",
            Name = "SCP-207",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "一箱 24 瓶异常可乐（SCP-207-1）。误饮导致短期速度提升与心脏损伤。",
            ContainmentProcedures = "须存放于防水金属箱。仅经双签批准的单瓶测试可开启。禁止与口粮混放。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Sets MemeticHazard without RequiresMemeticRoom, so room placement for this entry falls
        // back to ScpDefinition's default for that property.
        registry.Register(new ScpDefinition
        {
            Id = "scp-572",
            Name = "SCP-572",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "血瘾之刃——持握者产生无敌幻觉并尝试危险 stunt，约 75% 导致自伤。",
            ContainmentProcedures = "存放于高价值物品库。禁止外勤借出。L2+ 安保双人登记方可短时检视。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-1162",
            Name = "SCP-1162",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "坏掉的镜子——取物口会随机伸出未知物件，须在 48 小时内收入 object vault。",
            ContainmentProcedures = "须配备 object vault 措施。伸出物件禁止带出单元。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Structure is the entity kind for the door-bound and building-bound anomalies in this
        // group: SCP-198, SCP-220, SCP-221 and SCP-102.
        registry.Register(new ScpDefinition
        {
            Id = "scp-198",
            Name = "SCP-198",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "附加门——贴附于门扇后开启通向异空间。无封印时人员可能迷失。",
            ContainmentProcedures = "须指定宿主门并部署门扇封印措施。误入须 24 小时内 MTF 搜救。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-1875",
            Name = "SCP-1875",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "维多利亚国际象棋邮件机——棋局邮件 minigame，输局造成 mental 危害。",
            ContainmentProcedures = "须 Faraday 笼 + 机械锁。禁止无线网络。全速运转须伦理批准。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Uses FireHazard, the same flag as SCP-457 in the main file. Here it is attached to a
        // stationary structure rather than a moving entity.
        registry.Register(new ScpDefinition
        {
            Id = "scp-220",
            Name = "SCP-220",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "煤气灯集群——结构绑定，泄漏后沿走廊缓慢蔓延火灾（非活体火）。",
            ContainmentProcedures = "须 gas shutoff valve 措施。断电或施工误触将升高气压。",
            BehaviorFlags = ScpBehaviorFlags.FireHazard,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        // The text couples this entry to SCP-015, which RegisterSection7Medium registers earlier
        // in RegisterAll's sequence. No property links the two definitions, so any coupling must
        // be handled by code that reads both Ids.
        registry.Register(new ScpDefinition
        {
            Id = "scp-221",
            Name = "SCP-221",
            ObjectClass = "Euclid",
            ThreatLevel = 6,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "互连缝管——管道网络蔓延，须与 SCP-015 联合 seal 维护。",
            ContainmentProcedures = "须 seam weld band 措施。工程师定期 seal，015 共存时工时加倍。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Safe-class entries use threat 2 or 3 with containment level 1 and SafeMilestones, as
        // SCP-109, SCP-423, SCP-135 and SCP-398 do here.
        registry.Register(new ScpDefinition
        {
            Id = "scp-109",
            Name = "SCP-109",
            ObjectClass = "Safe",
            ThreatLevel = 2,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "1899 美军标准军用水壶——可无限取水而不改变水位，水质含微量锡与电解质。",
            ContainmentProcedures = "须直立关闭存放于 molded pedestal。绑定给排水后须登记日取水配额，过度取水触发后勤审计。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-102",
            Name = "SCP-102",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "异界公寓入口结构——经正门进入后人员进入抽象异空间，超时未返须搜救。",
            ContainmentProcedures = "须绑定宿主门并部署正门租约登记。单次访问限时 8 小时，24 小时未返启动 MTF 搜救。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        // A Safe-class entry that still carries MemeticHazard. Object class and behavior flags are
        // chosen separately, so code that filters by ObjectClass will not see this flag.
        registry.Register(new ScpDefinition
        {
            Id = "scp-423",
            Name = "SCP-423",
            ObjectClass = "Safe",
            ThreatLevel = 3,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "「住在书里的 Fred」——无形实体寄居叙事文本，总在故事中以「Fred」出现。",
            ContainmentProcedures = "5×5 书库 + 焚化器。夜间须回 423 号日志。书籍外运须双签 escort，离单元即失窃。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // MoraleBoost appears on SCP-135 and SCP-398 in this group, matching the flag used for
        // SCP-999 and SCP-131 in RegisterSafeAndBenign.
        registry.Register(new ScpDefinition
        {
            Id = "scp-135",
            Name = "SCP-135",
            ObjectClass = "Safe",
            ThreatLevel = 2,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "音乐之光——异常光频现象，合规时提升同层士气/效率，失校准则 zone debuff。",
            ContainmentProcedures = "须光频滤波器措施。三档频率须定期轮换，断电 >6h 或 Stimulate 超 7 日须复位。",
            BehaviorFlags = ScpBehaviorFlags.MoraleBoost,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Last entry of the group. Adding entries after it keeps them inside this method, whose
        // place in RegisterAll fixes when they are registered.
        registry.Register(new ScpDefinition
        {
            Id = "scp-398",
            Name = "SCP-398",
            ObjectClass = "Safe",
            ThreatLevel = 2,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "皇家茶具——自动泡茶服务，须匹配职级/区域的茶叙名单，错配引发微模因事件。",
            ContainmentProcedures = "银器柜锁措施。每日 08:00 自动茶叙，D 级须伦理批准方可入席。",
            BehaviorFlags = ScpBehaviorFlags.MoraleBoost,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.Stationary,
        });
    }
}
