/*
 * Registers seven anomalies in two private groups: RegisterSection29Low with two and
 * RegisterSection29Medium with five. RegisterAll calls the medium group first and the low group
 * last of all ten groups. Entries either set an explicit EntityKind with Stationary movement or
 * leave EntityKind unset and give speed multipliers.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Containment;

public static partial class BuiltinScpDefinitions
{
    /// <summary>
    /// Adds two entries in written order. Both are stationary, one a Structure and one an Entity.
    /// </summary>
    private static void RegisterSection29Low(ScpRegistry registry)
    {
        // Safe class with SafeMilestones, but containment level 2 rather than the level 1 most
        // Safe entries use.
        registry.Register(new ScpDefinition
        {
            Id = "scp-001-ex",
            Name = "SCP-001-EX",
            ObjectClass = "Safe",
            ThreatLevel = 2,
            RequiredContainmentLevel = 2,
            ResearchMilestones = SafeMilestones,
            Description = "已解明之异常档案「工厂」——1835 年 Anderson 工业综合体，曾量产异常造物。现以封存瓦砾档案库形式驻站，叙事档非活跃猎人。",
            ContainmentProcedures = "维持封存瓦砾覆盖，禁止恢复产线。O5 须对任何「供奉/产线」提案进行多数表决。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Structure,
            MovementKind = ScpMovementKind.Stationary,
        });

        // Pairs MemeticHazard with RequiresMemeticRoom at threat 8 and containment 4.
        registry.Register(new ScpDefinition
        {
            Id = "scp-4000",
            Name = "SCP-4000",
            ObjectClass = "Keter",
            ThreatLevel = 8,
            RequiredContainmentLevel = 4,
            ResearchMilestones = KeterMilestones,
            Description = "Eshu 级命名危害阈限林阈。禁止对林间实体使用固定名称、头衔或编号；每次指称须轮换花式描述。",
            ContainmentProcedures = "须模因隔离单元。执行 Protocol 4000-Eshu：描述轮换日志、禁止重复 epithet、违规立即再收容。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Entity,
            MovementKind = ScpMovementKind.Stationary,
            RequiresMemeticRoom = true,
        });
    }

    /// <summary>
    /// Adds five entries. The first two are mobile and leave EntityKind at ScpDefinition's default.
    /// </summary>
    private static void RegisterSection29Medium(ScpRegistry registry)
    {
        // Uses AdultHostility, a flag no other entry in these files sets, with equal 0.6 speeds
        // contained or loose.
        registry.Register(new ScpDefinition
        {
            Id = "scp-053",
            Name = "SCP-053",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "外表约三岁女童。成人长时间接近将出现器械故障与偏执敌意，对女童本体攻击会反噬致死。",
            ContainmentProcedures = "须幼童隔离间收容，禁止锐器与目光长时间接触。单人访视须安全绳 tether，单次不超过 10 分钟。",
            BehaviorFlags = ScpBehaviorFlags.AdultHostility,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.6f,
            LooseSpeedMultiplier = 0.6f,
        });

        // Loose speed 1.2 over contained 0.8 means it moves 1.5 times faster after escaping.
        registry.Register(new ScpDefinition
        {
            Id = "scp-054",
            Name = "SCP-054",
            ObjectClass = "Euclid",
            ThreatLevel = 5,
            RequiredContainmentLevel = 3,
            ResearchMilestones = EuclidMilestones,
            Description = "水栖人形实体，离水后呈几何或人形。对水文条件极度敏感，断水可诱发逃逸。",
            ContainmentProcedures = "须水密生态室与喷泉循环系统，绑定站点净水厂运行。维护人员宜由科研岗轮值。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity,
            MovementKind = ScpMovementKind.Standard,
            ContainedSpeedMultiplier = 0.8f,
            LooseSpeedMultiplier = 1.2f,
        });

        // Requests a D-class test every 14 days but sets no PreferredTestBackground, so that
        // property keeps its default, unlike SCP-173, which names Mechanical.
        registry.Register(new ScpDefinition
        {
            Id = "scp-3002",
            Name = "SCP-3002",
            ObjectClass = "Euclid",
            ThreatLevel = 4,
            RequiredContainmentLevel = 2,
            ResearchMilestones = EuclidMilestones,
            Description = "异常助行器，依附指定使用者行动。使用者须全程隔离于专用单元（游戏抽象，与 Wiki 记忆现象不同）。",
            ContainmentProcedures = "助行器与受试者绑定，使用者不得离开隔离室。记忆访谈须在审批测试窗口内进行。",
            BehaviorFlags = ScpBehaviorFlags.None,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresPeriodicDClassTest = true,
            DClassTestIntervalDays = 14,
        });

        registry.Register(new ScpDefinition
        {
            Id = "scp-1425",
            Name = "SCP-1425",
            ObjectClass = "Keter",
            ThreatLevel = 7,
            RequiredContainmentLevel = 3,
            ResearchMilestones = KeterMilestones,
            Description = "模因出版物《Star Signals》，流通指数上升将引发全站认知危害与伦理重案。",
            ContainmentProcedures = "须禁触档案库与模因隔离单元。procedure 解锁 CMA 媒体监控与 Protocol Ophiuchus 响应。",
            BehaviorFlags = ScpBehaviorFlags.MemeticHazard,
            EntityKind = ScpEntityKind.Object,
            MovementKind = ScpMovementKind.Stationary,
            RequiresMemeticRoom = true,
        });

        // Containment level 0 plus the HordeMinion flag, combined by bitwise OR with
        // AggressiveEntity, matches SCP-049-2. Its 1.2 speed sits below the adult SCP-3199's 1.4.
        registry.Register(new ScpDefinition
        {
            Id = "scp-3199-juvenile",
            Name = "SCP-3199 幼体",
            ObjectClass = "Keter",
            ThreatLevel = 4,
            RequiredContainmentLevel = 0,
            ResearchMilestones = KeterMilestones,
            Description = "SCP-3199 孵化幼体，攻击性高但限源 sector 活动，不计入主 loose 计数。",
            ContainmentProcedures = "须立即焚毁或 MTF 清除，不计入 Game Over loose 阈值。",
            BehaviorFlags = ScpBehaviorFlags.AggressiveEntity | ScpBehaviorFlags.HordeMinion,
            MovementKind = ScpMovementKind.PredatorySprint,
            ContainedSpeedMultiplier = 1.2f,
            LooseSpeedMultiplier = 1.2f,
        });
    }
}
