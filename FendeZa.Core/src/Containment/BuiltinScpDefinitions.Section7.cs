/*
 * Registers fourteen anomalies through two private methods: a low group of five and a medium group
 * of nine. RegisterAll calls RegisterSection7Medium before RegisterSection7Low, so the medium
 * entries enter the registry first despite appearing second here. Most entries are stationary
 * objects, structures or apparatus with an explicit EntityKind. SCP-745 and SCP-650 instead leave
 * EntityKind unset and supply movement kinds and speed multipliers. Milestone arrays come from the
 * static fields in BuiltinScpDefinitions.cs.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Containment;

public static partial class BuiltinScpDefinitions
{
    /// <summary>
    /// Adds five entries in written order. Only SCP-2845 uses the Entity kind, and it is still
    /// marked Stationary, so the kind does not by itself imply movement.
    /// </summary>
    private static void RegisterSection7Low(ScpRegistry registry)
    {
        registry.Register(new ScpDefinition
        {
            Id = "scp-3001",
            Name = "SCP-3001",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "「红 reality」——微观现实崩溃实验残留。研究失败时局部现实结构削弱，人员与设施出现认知/物理异常。",
            ContainmentProcedures = "须在现实锚定阵列保护下进行研究，禁止无 stabilizer 的 Hilbert 空间模拟。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.Stationary,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-152",
            Name = "SCP-152",
            ObjectClass = "Safe",
            ThreatLevel = 2,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "一本不断自我更新的时空年鉴，末页可记录未来事件。阅读室须保持安静，末页须保持翻开。",
            ContainmentProcedures = "阅读室上锁，末页须保持翻开以便观察新增条目。禁止 unauthorized 复制。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Takes KeterMilestones with threat 7 and containment 4, the highest values in the low
        // group. BehaviorFlags is None, so its countdown danger lives only in the text.
        registry.Register(new ScpDefinition
        {
            Id = "scp-2700",
            Name = "SCP-2700",
            ObjectClass = "Euclid",
            ThreatLevel = 7,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "深层混凝土 vault 内的异常装置，与地热/深层结构相关。倒计时归零将引发 YK 级现实事件。",
            ContainmentProcedures = "须部署于深层 HCZ 混凝土 vault，半小时间隔巡检，人员须佩戴 batrachotoxin 协议项圈。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Threat 3 with containment 1 and SafeMilestones, the usual Safe pairing across these
        // files.
        registry.Register(new ScpDefinition
        {
            Id = "scp-1812",
            Name = "SCP-1812",
            ObjectClass = "Safe",
            ThreatLevel = 3,
            RequiredContainmentLevel = 1,
            ResearchMilestones = SafeMilestones,
            Description = "异常「超质量体」认知干扰，使局部地形高度感知倒置，影响人员寻路与空间判断。",
            ContainmentProcedures = "收容单元周围须标注异常地形区，限制非必要人员通行。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Threat 8 and containment level 4 on a Stationary Entity. The ritual cycle described in
        // the text has no matching property in this definition.
        registry.Register(new ScpDefinition
        {
            Id = "scp-2845",
            Name = "SCP-2845",
            ObjectClass = "Keter",
            ThreatLevel = 8,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "「鹿神」STORMA——须周期性执行复杂仪式维持收容，缺步骤将引发区域天灾。",
            ContainmentProcedures = "28 日周期内须完成 STORMA 仪式：银器 token、科研驻场、供电联锁。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Entity,
            MovementKind = ScpMovementKind.Stationary,
        });
    }

    /// <summary>
    /// Adds nine entries. Two of them are mobile: SCP-745 and SCP-650 omit EntityKind and rely on
    /// the definition's default for it.
    /// </summary>
    private static void RegisterSection7Medium(ScpRegistry registry)
    {
        // Requests a memetic room alongside the MemeticHazard flag. SCP-1171 below has the flag
        // without the room requirement.
        registry.Register(new ScpDefinition
        {
            Id = "scp-1981",
            Name = "SCP-1981",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "一盘分裂画面的罗纳德·里根录像带。观看会导致观看者出现不可逆的心理与生理恶化。",
            ContainmentProcedures = "须在模因隔离单元内使用模拟播放器研究，禁止数字拷贝与站外传播。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresMemeticRoom = true,
        });

        // Carries no behavior flag. Its sound hazard is expressed only through
        // RequiresAcousticDampeningAdjacency, the same property used by SCP-087, SCP-939 and
        // SCP-066.
        registry.Register(new ScpDefinition
        {
            Id = "scp-513",
            Name = "SCP-513",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "一个生锈的牛铃。铃响后听者将永久遭受焦虑、失眠与偏执，无法通过「未听到」规避。",
            ContainmentProcedures = "须存放于隔音柜中，邻廊须铺设声学阻尼走廊。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresAcousticDampeningAdjacency = true,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-1048",
            Name = "SCP-1048",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "「建造者熊」——一只小型泰迪熊，会盗用附近材料建造自身复制品。",
            ContainmentProcedures = "须与工坊/建材仓储隔离，启用材料锁柜并定期搜缴复制品。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Entity,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Sets equal contained and loose multipliers of 1.4, so its speed does not change when it
        // escapes. Compare SCP-650 below.
        registry.Register(new ScpDefinition
        {
            Id = "scp-745",
            Name = "SCP-745",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "又称「头灯」。夜间在道路与入口区以假车头灯诱捕并袭击靠近者。",
            ContainmentProcedures = "须收容于入口区专用单元，部署全谱泛光与夜间巡逻。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity,
            MovementKind = ScpMovementKind.PredatorySprint,
            ContainedSpeedMultiplier = 1.4f,
            LooseSpeedMultiplier = 1.4f,
        });

        // Structure kind with the None flag. Its rescue rule exists only in the text.
        registry.Register(new ScpDefinition
        {
            Id = "scp-3008",
            Name = "SCP-3008",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "无限零售空间（IKEA）侧室入口。人员误入后将迷失，须 MTF 搜救。",
            ContainmentProcedures = "折叠侧室入口须永久封印，误入事件须立即派遣 MTF。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Registered before SCP-221 in RegisterAll's order. SCP-221's text refers to this entry.
        registry.Register(new ScpDefinition
        {
            Id = "scp-015",
            Name = "SCP-015",
            ObjectClass = "Euclid",
            ThreatLevel = 6,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "管道/电缆管道网络中蔓延的有机管道迷宫，须定期 seal 维护。",
            ContainmentProcedures = "须沿管道通道隔离，工程师定期 chemical seal。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-1171",
            Name = "SCP-1171",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "建筑外墙窗户异常：可看到「对面窗内」的人影，观察导致心理危害。",
            ContainmentProcedures = "收容单元须邻接外墙屏蔽层，部署遮光百叶。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-205",
            Name = "SCP-205",
            ObjectClass = "Euclid",
            ThreatLevel = 6,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "阴影戏投影装置。周期性猎杀窗口内，阴影可触杀邻区人员。",
            ContainmentProcedures = "须收容于光隔离单元，猎杀窗口前确认遮光措施与供电。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Apparatus,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Uses the same ObservationTeleport movement and RequiresObservation flag as SCP-173, plus
        // RequiresLiveRecovery. Loose speed 0.8 over contained 0.2 gives a 4x increase once it is
        // out.
        registry.Register(new ScpDefinition
        {
            Id = "scp-650",
            Name = "SCP-650",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "「起步之后」——尾随型雕像，出现在目标身后，须持续监控目视。",
            ContainmentProcedures = "须配备多路 CCTV 与专职观察员轮班，缺岗将触发尾随事件。",
            BehaviorFlags = ScpBehaviorFlags.RequiresObservation,
            MovementKind = ScpMovementKind.ObservationTeleport,
            RequiresLiveRecovery = true,
            ContainedSpeedMultiplier = 0.2f,
            LooseSpeedMultiplier = 0.8f,
        });
    }
}
