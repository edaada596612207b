/*
 * Holds the built-in anomaly catalogue. RegisterAll feeds one ScpRegistry through ten private
 * group methods spread over four partial files, and each group builds ScpDefinition objects with
 * object initializers. The three static milestone arrays at the bottom are shared by every group,
 * which picks one per entry. The ten groups register sixty-six definitions in total, and their Ids
 * are all distinct. RegisterAll must be given a non-null registry; nothing here reads the registry
 * back or returns a value.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Containment;

/// <summary>
/// 内置档案：SCP-173 为核心 Euclid；其余为 Foundation Wiki 机制抽象，科研解锁渐进。
/// </summary>
public static partial class BuiltinScpDefinitions
{
    /// <summary>
    /// Calls the ten groups in a fixed order, so registration order is the order written, not file
    /// order. Section 7 and Section 29 run their medium groups before their low groups. A null
    /// registry throws at the first Register call inside RegisterCoreEuclid. A registry that
    /// rejects or replaces repeated Ids would behave differently on a second call to RegisterAll,
    /// so that behavior is governed by ScpRegistry.
    /// </summary>
    public static void RegisterAll(ScpRegistry registry)
    {
        RegisterCoreEuclid(registry);
        RegisterSafeAndBenign(registry);
        RegisterHighThreatKeter(registry);
        RegisterMemeticAndAnomalous(registry);
        RegisterPredatorsAndBiohazards(registry);
        RegisterSection7Medium(registry);
        RegisterSection7Low(registry);
        RegisterSection28ItemScps(registry);
        RegisterSection29Medium(registry);
        RegisterSection29Low(registry);
    }

    /// <summary>
    /// Registers six entries. Several of them exercise the less common ScpDefinition properties:
    /// periodic D-class tests, preferred test backgrounds, calm and enraged speeds, and cold chain.
    /// </summary>
    private static void RegisterCoreEuclid(ScpRegistry registry)
    {
        // The only entry that sets all of RequiresLiveRecovery, RequiresPeriodicDClassTest (every
        // 14 days) and a PreferredTestBackground. No speed multiplier is set, so both contained
        // and loose speeds keep their defaults.
        registry.Register(new ScpDefinition
        {
            Id = "scp-173",
            Name = "SCP-173",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "由混凝土与钢筋构成的雕塑。在直接视线中断时会以极高速度移动并攻击附近人员，疑似通过未知方式清理视野障碍（包括扭断颈椎）。",
            ContainmentProcedures = "须维持至少两名观察人员轮班，保持不间断直接视线。观察室内禁止眨眼同步行为。任何视线中断须立即上报安保部并启动 CNT-03 响应。",
            BehaviorFlags = ScpBehaviorFlags.RequiresObservation,
            MovementKind = ScpMovementKind.ObservationTeleport,
            RequiresLiveRecovery = true,
            RequiresPeriodicDClassTest = true,
            DClassTestIntervalDays = 14,
            PreferredTestBackground = DClassBackground.Mechanical,
        });

        // Uses the Calm and Enraged multipliers instead of the Contained and Loose pair, which
        // stay at their defaults. Enraged 3.5 over calm 0.15 is about 23 times faster, and
        // BreaksDoorsWhenEnraged applies only to that state.
        registry.Register(new ScpDefinition
        {
            Id = "scp-096",
            Name = "SCP-096",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "对人脸极度敏感的人形实体。任何人员目睹其面部特征（含图像、录像、低分辨率影像）后将触发不可逆的追踪行为，直至目标被消灭。",
            ContainmentProcedures = "收容单元内严禁传入任何人脸图像、录像或生物特征数据。观察须通过单向玻璃或间接监控。泄露事件将触发全站封锁协议与 MTF 紧急响应。",
            BehaviorFlags = ScpBehaviorFlags.FaceSensitive,
            MovementKind = ScpMovementKind.CalmEnrageBreaker,
            RequiresLiveRecovery = true,
            CalmSpeedMultiplier = 0.15f,
            EnragedSpeedMultiplier = 3.5f,
            BreaksDoorsWhenEnraged = true,
        });

        // Sets both the NetworkIsolated flag and RequiresNetworkIsolatedRoom, because the flag
        // alone does not request the room, and is the only NetworkBound mover. Its Apparatus kind
        // is set explicitly even though it has 0.6 speeds.
        registry.Register(new ScpDefinition
        {
            Id = "scp-079",
            Name = "SCP-079",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "一台约 1978 年生产的 Exidy Sorcerer 微型计算机，已发展出自主智能与长期记忆。可入侵站点网络、操控门禁与监控，并表现出对「逃离」的执着。",
            ContainmentProcedures = "须物理断网收容，禁止接入站点主干网络。工程组须每日巡检隔离接口与备用电源。任何网络渗透迹象须立即切断外部链路并上报 O5。",
            BehaviorFlags = ScpBehaviorFlags.NetworkIsolated,
            RequiresNetworkIsolatedRoom = true,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.NetworkBound,
            ContainedSpeedMultiplier = 0.6f,
            LooseSpeedMultiplier = 0.6f,
        });

        // Registered just before SCP-049. Containment level 0 and HordeMinion set it apart from
        // ordinary entries, and its 0.5 speed is the slowest of the Standard movers here.
        registry.Register(new ScpDefinition
        {
            Id = "scp-049-2",
            Name = "SCP-049-2",
            ObjectClass = "Euclid",
            ThreatLevel = 2,
            RequiredContainmentLevel = 0,
            ResearchMilestones = EuclidMilestones,
            Description = "SCP-049「治愈」产物——活性极低、攻击性的僵尸化个体。不可单独分配收容单元。",
            ContainmentProcedures = "须立即焚毁并记录伦理审查编号。突破后由 MTF 清除，不计入主 loose 计数。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity | ScpBehaviorFlags.HordeMinion,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.5f,
            LooseSpeedMultiplier = 0.5f,
        });

        // Combines PlagueDoctor with a 28-day D-class test interval, the longest in these files,
        // and a Medical test background.
        registry.Register(new ScpDefinition
        {
            Id = "scp-049",
            Name = "SCP-049",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "身着 17 世纪欧洲瘟疫医生装束的人形实体，自称能治愈「瘟疫」。其「手术」将使受害者转化为活性极低、攻击性的僵尸化个体。",
            ContainmentProcedures = "禁止与编外人员或 D 级人员同区活动。所有交互须由武装安保陪同。「治愈」产物须立即焚毁并记录伦理审查编号。",
            BehaviorFlags = ScpBehaviorFlags.PlagueDoctor,
            RequiresLiveRecovery = true,
            RequiresPeriodicDClassTest = true,
            DClassTestIntervalDays = 28,
            PreferredTestBackground = DClassBackground.Medical,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.9f,
            LooseSpeedMultiplier = 0.9f,
        });

        // The only main-file entry needing both bio-sealed adjacency and cold chain besides
        // SCP-610.
        registry.Register(new ScpDefinition
        {
            Id = "scp-008",
            Name = "SCP-008",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "僵尸瘟疫（Zombie Plague）病毒样本，具有极高传染性与致死率，可通过空气与体液传播，潜伏期后导致宿主攻击性增强与器官衰竭。",
            ContainmentProcedures = "须在四级生化隔离条件下储存与操作。所有接触人员须穿戴全套防护装备并接受医护监督。突破后须立即启动感染控制协议与站点检疫封锁。",
            BehaviorFlags = ScpBehaviorFlags.InfectionRisk,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresBioSealedAdjacency = true,
            RequiresColdChain = true,
        });
    }

    /// <summary>
    /// Registers five low-threat entries. Three of them are Stationary objects, and two are Rolling
    /// movers.
    /// </summary>
    private static void RegisterSafeAndBenign(ScpRegistry registry)
    {
        // Sets only LooseSpeedMultiplier (1.2), so the contained multiplier keeps ScpDefinition's
        // default.
        registry.Register(new ScpDefinition
        {
            Id = "scp-999",
            Name = "SCP-999",
            ObjectClass = "Safe",
            ThreatLevel = 1,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "橘色凝胶状生物，表现出孩童般的友善行为。接触后可显著缓解人员心理压力与创伤反应。",
            ContainmentProcedures = "经伦理委员会批准，可在监督下与编内人员有限互动。须记录每次互动时长与参与人员。禁止单独留驻收容单元。",
            BehaviorFlags = ScpBehaviorFlags.MoraleBoost,
            MovementKind = ScpMovementKind.Rolling,
            LooseSpeedMultiplier = 1.2f,
        });

        // Same pattern as SCP-999 with a faster loose multiplier of 1.4 and no contained value.
        registry.Register(new ScpDefinition
        {
            Id = "scp-131",
            Name = "SCP-131",
            ObjectClass = "Safe",
            ThreatLevel = 1,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "一对眼球状生物（A 型与 B 型），以滚动方式移动，对人员表现出好奇与依恋。",
            ContainmentProcedures = "可在监督下于走廊自由活动，但不得离开重收容区外围。须防止其进入未授权区域。",
            BehaviorFlags = ScpBehaviorFlags.MoraleBoost,
            MovementKind = ScpMovementKind.Rolling,
            LooseSpeedMultiplier = 1.4f,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-500",
            Name = "SCP-500",
            ObjectClass = "Safe",
            ThreatLevel = 1,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "一个小型塑料罐，内含 47 片红色药片。单片即可治愈几乎所有已知疾病与感染。",
            ContainmentProcedures = "药片取用须双人在场登记，每次使用须 O5 级批准。剩余数量每月盘点归档。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Carries Euclid in ObjectClass but takes SafeMilestones. Milestone choice and object
        // class are separate fields, so code should read whichever one it needs.
        registry.Register(new ScpDefinition
        {
            Id = "scp-294",
            Name = "SCP-294",
            ObjectClass = "Euclid",
            ThreatLevel = 2,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "一台标准咖啡机，可按使用者口述倒出几乎任何液体（含概念性物质）。部分产物具有危险或模因性质。",
            ContainmentProcedures = "置于轻收容区监控下。禁止测试已知危险液体配方。所有订单须记录并经研究主管批准。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Safe in ObjectClass with EuclidMilestones, the reverse of SCP-294's pairing.
        registry.Register(new ScpDefinition
        {
            Id = "scp-914",
            Name = "SCP-914",
            ObjectClass = "Safe",
            ThreatLevel = 2,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "一台大型发条驱动装置，具有五档精细度设置，可对放入物品进行「精炼」或「粗化」转化。",
            ContainmentProcedures = "操作须双人复核，Fine/Very Fine 档测试须 O5 批准。严禁人员进入传送室。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });
    }

    /// <summary>
    /// Registers five high-threat entries, with threat levels from 7 to 10.
    /// </summary>
    private static void RegisterHighThreatKeter(ScpRegistry registry)
    {
        // PhasePredator movement with PhasesThroughClosedDoors is set only here, together with
        // RequiresGroundwaterMonitoring, which SCP-682 also sets.
        registry.Register(new ScpDefinition
        {
            Id = "scp-106",
            Name = "SCP-106",
            ObjectClass = "Keter",
            ThreatLevel = 9,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "人形实体，又称「老人」。可腐蚀有机与无机物并进入腐蚀空间进行维度移动，偏好将受害者拖入口袋次元缓慢消化。",
            ContainmentProcedures = "须收容于 Keter 级强化收容单元，内壁须定期更换腐蚀抗性材料。禁止最低限度收容——结构余量不足将加速腐蚀突破。突破后按站点级紧急协议处置。",
            BehaviorFlags = ScpBehaviorFlags.CorrosiveHazard,
            MovementKind = ScpMovementKind.PhasePredator,
            PhasesThroughClosedDoors = true,
            ContainedSpeedMultiplier = 0.7f,
            LooseSpeedMultiplier = 0.7f,
            RequiresGroundwaterMonitoring = true,
        });

        // IdentityTheftRisk with Standard movement and no speed multipliers, so both speeds keep
        // their defaults.
        registry.Register(new ScpDefinition
        {
            Id = "scp-3114",
            Name = "SCP-3114",
            ObjectClass = "Keter",
            ThreatLevel = 8,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "可通过接触将自身骨骼结构植入他人体内并「穿戴」其外貌的人形实体，又称「雕塑家」。受害者骨骼被排出后通常仍存活但极度痛苦。",
            ContainmentProcedures = "须严格隔离，禁止非安保编内人员进入收容区 200 米范围。所有进入人员须双人核验身份。怀疑替换事件须立即全站封锁。",
            BehaviorFlags = ScpBehaviorFlags.IdentityTheftRisk,
            MovementKind = ScpMovementKind.Standard,
        });

        // Threat 10 is the highest in the catalogue. CanSurviveWarhead is set on no other entry.
        registry.Register(new ScpDefinition
        {
            Id = "scp-682",
            Name = "SCP-682",
            ObjectClass = "Keter",
            ThreatLevel = 10,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "大型爬行类生物，表现出极强攻击性与对基金会人员的敌意。具有惊人的再生与适应能力，迄今所有消灭尝试均告失败。",
            ContainmentProcedures = "须收容于 Keter 级或超重型强化单元，禁止任何非必要物理接触测试。维护须通过远程机械臂执行。须维持足额武装安保轮班。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity,
            CanSurviveWarhead = true,
            MovementKind = ScpMovementKind.PredatorySprint,
            ContainedSpeedMultiplier = 0.8f,
            LooseSpeedMultiplier = 0.8f,
            RequiresGroundwaterMonitoring = true,
        });

        // The Id is scp-076 while the Name is SCP-076-2, so lookups by Id must use the shorter
        // form. At 1.6 it is the fastest contained and loose multiplier in the catalogue.
        registry.Register(new ScpDefinition
        {
            Id = "scp-076",
            Name = "SCP-076-2",
            ObjectClass = "Keter",
            ThreatLevel = 9,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "「Able」——一名古代战士，在 SCP-076-1 石棺开启时显现。精通多种冷兵器战斗，具有超常体能与杀戮本能。",
            ContainmentProcedures = "076-1 石棺须固定于 Keter 收容单元。一旦 076-2 显现，须立即启动武装压制协议。禁止单人进入收容区。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity,
            MovementKind = ScpMovementKind.PredatorySprint,
            ContainedSpeedMultiplier = 1.6f,
            LooseSpeedMultiplier = 1.6f,
        });

        // An Entity with MemeticHazard, a memetic room and 0.85 speeds, the same shape SCP-055 and
        // SCP-2521 use below.
        registry.Register(new ScpDefinition
        {
            Id = "scp-035",
            Name = "SCP-035",
            ObjectClass = "Keter",
            ThreatLevel = 7,
            RequiredContainmentLevel = 3,
            ResearchMilestones = KeterMilestones,
            Description = "具有高度智能的白色陶瓷戏剧面具，可持续分泌腐蚀性黏液。对佩戴者与对话者施加强烈心理操控。",
            ContainmentProcedures = "须存放在密封收容柜，禁止人员直接对视或长时间聆听其言语。研究人员轮班不得超过 30 分钟。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Entity,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.85f,
            LooseSpeedMultiplier = 0.85f,
            RequiresMemeticRoom = true,
        });
    }

    /// <summary>
    /// Registers four entries. Three need memetic rooms, and SCP-087 needs acoustic dampening
    /// instead.
    /// </summary>
    private static void RegisterMemeticAndAnomalous(ScpRegistry registry)
    {
        registry.Register(new ScpDefinition
        {
            Id = "scp-055",
            Name = "SCP-055",
            ObjectClass = "Keter",
            ThreatLevel = 6,
            RequiredContainmentLevel = 3,
            ResearchMilestones = KeterMilestones,
            Description = "某种你无法记住其性质的异常个体或物体。已知信息会在观测结束后迅速遗忘。",
            ContainmentProcedures = "你记得我们收容了它。你记得我们建了收容室。你记得我们派了人员。你只记得这些。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Entity,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.85f,
            LooseSpeedMultiplier = 0.85f,
            RequiresMemeticRoom = true,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-2521",
            Name = "SCP-2521",
            ObjectClass = "Keter",
            ThreatLevel = 8,
            RequiredContainmentLevel = 3,
            ResearchMilestones = KeterMilestones,
            Description = "黑色人形实体，对关于其的文字、图像与手势信息表现敏感并会立即现身带走信息载体。",
            ContainmentProcedures = "所有文档须以非文字形式存储。禁止在站点网络中传输其描述信息。研究人员须使用约定暗号。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Entity,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.85f,
            LooseSpeedMultiplier = 0.85f,
            RequiresMemeticRoom = true,
        });

        // A stationary Object that still requests a memetic room, showing that the room
        // requirement does not depend on movement or kind.
        registry.Register(new ScpDefinition
        {
            Id = "scp-012",
            Name = "SCP-012",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "「坏掉的」乐谱手稿，对阅读者施加强迫性自残冲动，使其试图按谱用自身血液完成创作。",
            ContainmentProcedures = "须存放于不透明容器。接触须佩戴视觉屏蔽。出现自残冲动的研究人员须立即撤离并接受心理评估。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresMemeticRoom = true,
        });

        // AggressiveEntity with PredatorySprint at 1.3, plus acoustic dampening adjacency. It
        // leaves EntityKind unset.
        registry.Register(new ScpDefinition
        {
            Id = "scp-087",
            Name = "SCP-087",
            ObjectClass = "Euclid",
            ThreatLevel = 6,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "一处看似无尽的阴暗楼梯间，深处存在未知实体（SCP-087-1）的声响。向下探索将导致空间异常延伸。",
            ContainmentProcedures = "入口须永久封锁并设三重门禁。禁止单独探索。探索任务须配备武装安保与应急绳索。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity,
            MovementKind = ScpMovementKind.PredatorySprint,
            ContainedSpeedMultiplier = 1.3f,
            LooseSpeedMultiplier = 1.3f,
            RequiresAcousticDampeningAdjacency = true,
        });
    }

    /// <summary>
    /// Registers eight entries covering predators, infections, crystallization and two test
    /// subjects with 21-day intervals.
    /// </summary>
    private static void RegisterPredatorsAndBiohazards(ScpRegistry registry)
    {
        // Uses the Lurk and Hunt multipliers with the SoundLure movement kind. Hunt 2.2 over lurk
        // 0.5 is a 4.4x burst, and the Contained and Loose pair stays at its defaults.
        registry.Register(new ScpDefinition
        {
            Id = "scp-939",
            Name = "SCP-939",
            ObjectClass = "Keter",
            ThreatLevel = 7,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "群居掠食生物，又称「千喉之兽」。可模仿人类语言诱捕猎物，唾液具有健忘与麻醉效果。",
            ContainmentProcedures = "须群居收容于 Keter 单元，维持声学隔离。禁止回应收容区内的不明人声。须配备足额武装安保。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity,
            MovementKind = ScpMovementKind.SoundLure,
            RequiresLiveRecovery = true,
            LurkSpeedMultiplier = 0.5f,
            HuntSpeedMultiplier = 2.2f,
            RequiresAcousticDampeningAdjacency = true,
        });

        // Two flags are combined with bitwise OR, so code checking either flag alone still matches
        // this entry.
        registry.Register(new ScpDefinition
        {
            Id = "scp-966",
            Name = "SCP-966",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "肉眼不可见的人形掠食者，可抑制猎物进入 REM 睡眠，长期导致精神崩溃与死亡。",
            ContainmentProcedures = "收容区须配备红外监控。工作人员轮班不得超过 8 小时，并强制安排睡眠检查。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity | ScpBehaviorFlags.OpticallyInvisible,
            MovementKind = ScpMovementKind.PredatorySprint,
            ContainedSpeedMultiplier = 1.5f,
            LooseSpeedMultiplier = 1.5f,
        });

        // Adult form of the entry registered as scp-3199-juvenile in RegisterSection29Medium, with
        // 1.4 speed against the juvenile's 1.2.
        registry.Register(new ScpDefinition
        {
            Id = "scp-3199",
            Name = "SCP-3199",
            ObjectClass = "Keter",
            ThreatLevel = 8,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "由人类卵子与某种异常物质杂交产生的人形生物，繁殖速度极快，具有强烈攻击性。",
            ContainmentProcedures = "须收容于 Keter 单元，温度须恒定于 10°C 以下以抑制繁殖。突破后按群体收容失效协议处置。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity,
            MovementKind = ScpMovementKind.PredatorySprint,
            ContainedSpeedMultiplier = 1.4f,
            LooseSpeedMultiplier = 1.4f,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-457",
            Name = "SCP-457",
            ObjectClass = "Euclid",
            ThreatLevel = 6,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "由火焰构成的人形实体，持续消耗氧气并点燃可燃物。体型随燃料供给增大。",
            ContainmentProcedures = "收容单元须为阻燃材料并配备独立通风与温控。站点电力紧张时须优先保障其收容系统供电。",
            BehaviorFlags = ScpBehaviorFlags.FireHazard,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 1.1f,
            LooseSpeedMultiplier = 1.1f,
        });

        // Sets InfectionRisk with bio-sealed adjacency and cold chain, but unlike SCP-008 it is a
        // Standard mover at 0.6 speed.
        registry.Register(new ScpDefinition
        {
            Id = "scp-610",
            Name = "SCP-610",
            ObjectClass = "Keter",
            ThreatLevel = 7,
            RequiredContainmentLevel = 3,
            ResearchMilestones = KeterMilestones,
            Description = "传染性真菌感染，使宿主肉体增生、融合并形成具有攻击性的肉团结构。",
            ContainmentProcedures = "须在生化隔离区操作，禁止活体样本离开隔离单元。突破后须焚毁感染区并启动全站检疫。",
            BehaviorFlags = ScpBehaviorFlags.InfectionRisk,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.6f,
            LooseSpeedMultiplier = 0.6f,
            RequiresBioSealedAdjacency = true,
            RequiresColdChain = true,
        });

        // CrystallizationRisk reuses RequiresBioSealedAdjacency, so that property is not limited
        // to InfectionRisk entries.
        registry.Register(new ScpDefinition
        {
            Id = "scp-409",
            Name = "SCP-409",
            ObjectClass = "Keter",
            ThreatLevel = 8,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "一块约 1.5m 高的石英晶体。任何非花岗岩材质与之接触将在数小时内晶体化，有机体转化完成后会碎裂，碎片继续传播效应。",
            ContainmentProcedures = "禁止与 SCP-409 发生物理接触。须永久存放于花岗岩封存柜中。运输须使用密封花岗岩容器。残留须与工具一并封存于花岗岩容器。",
            BehaviorFlags = ScpBehaviorFlags.CrystallizationRisk,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresBioSealedAdjacency = true,
        });

        // A 21-day test interval with a Medical background on a Stationary object.
        registry.Register(new ScpDefinition
        {
            Id = "scp-178",
            Name = "SCP-178",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "一副 3D 眼镜，佩戴者可感知到正常情况下不可见的危险或敌对实体。",
            ContainmentProcedures = "须存放于上锁储物柜。取用须登记并限制佩戴时长，防止感知过载导致精神损伤。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresPeriodicDClassTest = true,
            DClassTestIntervalDays = 21,
            PreferredTestBackground = DClassBackground.Medical,
        });

        // The only Object-kind entry with non-Stationary (Erratic) movement. It also sets acoustic
        // dampening and a 21-day Mechanical test.
        registry.Register(new ScpDefinition
        {
            Id = "scp-066",
            Name = "SCP-066",
            ObjectClass = "Euclid",
            ThreatLevel = 3,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "「Eric 的玩具」——一团毛线球状物体，可发出音乐并移动。对 Eric 以外的人员可能表现出不可预测行为。",
            ContainmentProcedures = "置于轻收容区，避免突然刺激。播放音乐时须通知周边人员撤离非必要区域。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Erratic,
            ContainedSpeedMultiplier = 0.8f,
            LooseSpeedMultiplier = 0.8f,
            RequiresAcousticDampeningAdjacency = true,
            RequiresPeriodicDClassTest = true,
            DClassTestIntervalDays = 21,
            PreferredTestBackground = DClassBackground.Mechanical,
        });
    }

    /// <summary>
    /// Each tier holds four ascending values, and every value rises from Safe to Euclid to Keter:
    /// 150, 200 and 300 first, then 2500, 3500 and 4500 last. Static initializers run before
    /// RegisterAll's body, so every group sees these arrays already filled.
    /// </summary>
    private static readonly int[] SafeMilestones = [150, 400, 1000, 2500];
    /// <summary>
    /// Euclid steps: 200 to 600 is 3x, 600 to 1500 is 2.5x, and 1500 to 3500 is about 2.3x.
    /// </summary>
    private static readonly int[] EuclidMilestones = [200, 600, 1500, 3500];
    /// <summary>
    /// Keter steps: 300 to 900 is 3x, 900 to 2000 is about 2.2x, and 2000 to 4500 is 2.25x.
    /// </summary>
    private static readonly int[] KeterMilestones = [300, 900, 2000, 4500];
}
