/*
 * Decides whether two cross-anomaly research nodes are shown, and after completion supplies fixed
 * modifiers that other systems read. A joint node is visible only while both partner SCPs sit in
 * non-breached rooms. Its effects apply once its id is in the world's unlocked techs.
 * ApplyCompletionEffects runs the one-off completion output. UpdateDaily may then add an optional
 * 682/106 mail every thirty days, and only while those two rooms are on the same floor within a
 * grid distance of eight.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>跨异常联合课题：035/079 与 682/106 交互。</summary>
public static class JointResearchSystem
{
    /// <summary>
    /// Returned only after the 035-079 node completes; otherwise the door-event and spread getters
    /// return 1, which leaves those rates unchanged.
    /// </summary>
    private const float RemoteDoorEventMultiplier = 0.70f;
    private const float MentalSpreadMultiplier = 0.85f;
    /// <summary>
    /// Additive rather than a multiplier; it is added on top of the value from
    /// ReverseEngineeringSystem.
    /// </summary>
    private const float Mtf682PenaltyReduction = 0.03f;
    /// <summary>
    /// Returned only after the 682-106 node completes; otherwise the getter returns 0, so it adds
    /// nothing to the trail turns.
    /// </summary>
    private const float TrailPredictionBonus = 1.50f;
    /// <summary>
    /// UpdateDaily passes only when GameDay is an exact multiple of this, so on days 0, 30, 60 and
    /// so on.
    /// </summary>
    private const int NarrativeMailIntervalDays = 30;

    /// <summary>
    /// Exact, case-sensitive match on the two ids; null matches neither and is treated as not
    /// joint.
    /// </summary>
    public static bool IsJointNode(string? techId) =>
        techId is "research.joint.035-079" or "research.joint.682-106";

    /// <summary>
    /// Builds a case-insensitive set of the SCP ids assigned to any room whose status is not
    /// Breach. Both ids must appear in that set. Passing the same id twice returns true when that
    /// one SCP is held.
    /// </summary>
    public static bool AreBothScpsContained(GameWorld world, string scpIdA, string scpIdB)
    {
        var contained = world.GetAllRooms()
            .Where(r => r.ContainmentStatus != ContainmentStatus.Breach && !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => r.AssignedScpId!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return contained.Contains(scpIdA) && contained.Contains(scpIdB);
    }

    /// <summary>
    /// Visibility is recomputed from current room state, so a joint node can be hidden again if one
    /// partner breaches. Every non-joint node is always visible.
    /// </summary>
    public static bool IsJointVisible(GameWorld world, TechDefinition node)
    {
        if (!IsJointNode(node.Id))
            return true;

        return node.Id switch
        {
            "research.joint.035-079" => AreBothScpsContained(world, "scp-035", "scp-079"),
            "research.joint.682-106" => AreBothScpsContained(world, "scp-682", "scp-106"),
            _ => true
        };
    }

    public static bool HasCompletedJoint(GameWorld world, string techId) =>
        world.UnlockedTechs.Contains(techId);

    /// <summary><see cref="Containment.SpecialEvents079"/> 远程门禁概率倍率。</summary>
    public static float Get079RemoteDoorEventMultiplier(GameWorld world) =>
        HasCompletedJoint(world, "research.joint.035-079") ? RemoteDoorEventMultiplier : 1f;

    /// <summary>035 宿主精神污染扩散倍率（小 sector 邻接）。</summary>
    public static float Get035MentalSpreadMultiplier(GameWorld world) =>
        HasCompletedJoint(world, "research.joint.035-079") ? MentalSpreadMultiplier : 1f;

    /// <summary>682 MTF 召回惩罚（叠加 272）。</summary>
    public static float Get682MtfPenaltyReduction(GameWorld world)
    {
        // Example: if the reverse-engineering reduction is 0.05, completing 682-106 raises the
        // result to 0.08.
        var reverse272 = ReverseEngineeringSystem.Get682MtfResistancePenaltyReduction(world);
        return HasCompletedJoint(world, "research.joint.682-106")
            ? reverse272 + Mtf682PenaltyReduction
            : reverse272;
    }

    /// <summary>106 走廊腐蚀巡逻预测扩展（与 Trail I–III 叠加回合数）。</summary>
    public static float Get106TrailPredictionBonus(GameWorld world) =>
        HasCompletedJoint(world, "research.joint.682-106") ? TrailPredictionBonus : 0f;

    /// <summary>
    /// Does nothing for non-joint techs, and it does not check that the tech is unlocked. The mail
    /// id includes both the tech id and the current minute, so each call adds a separate mail.
    /// </summary>
    public static void ApplyCompletionEffects(GameWorld world, TechDefinition tech)
    {
        if (!IsJointNode(tech.Id))
            return;

        world.AddEvent("联合课题", $"{tech.Name} 已完成，站点获得跨异常协同被动优化。");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.joint.complete.{tech.Id}.{world.GameMinute}",
            Sender = "研究部",
            Subject = $"联合课题完成 — {tech.Name}",
            Body = tech.Id switch
            {
                "research.joint.035-079" =>
                    "035 面具与 079 主脑的数据交叉分析已完成。远程门禁异常概率与宿主精神污染扩散均获得永久减伤。",
                "research.joint.682-106" =>
                    "682 与 106 的异常交互模型已建立。MTF 召回适应惩罚降低，106 腐蚀轨迹预测精度提升。",
                _ => "联合课题已完成。"
            },
            GameMinute = world.GameMinute
        });

        // Both joint nodes broadcast under the same code and key.
        Cassie.CassieAlertHelper.Broadcast(
            world,
            "RSH-JNT-01",
            Cassie.CassiePriority.Attention,
            "Cross-SCP joint research protocol complete. Passive containment optimizations active.",
            "rsh:jnt:01",
            10080,
            5f);

        // Only the 682-106 node may send the extra adjacency mail, and only if the rooms are
        // adjacent at the moment of completion.
        if (tech.Id == "research.joint.682-106")
            TryNarrative682106(world);
    }

    /// <summary>
    /// The cheap calendar and unlock checks run before the room scans. The random draw runs last,
    /// so rng is consumed only when every other condition holds.
    /// </summary>
    public static void UpdateDaily(GameWorld world, Random rng)
    {
        if (world.GameMinute % GameCalendar.MinutesPerDay != 0)
            return;
        if (!HasCompletedJoint(world, "research.joint.682-106"))
            return;
        if (world.GameDay % NarrativeMailIntervalDays != 0)
            return;
        if (!AreBothScpsContained(world, "scp-682", "scp-106"))
            return;
        if (!AreAdjacentContainment(world, "scp-682", "scp-106"))
            return;
        // NextDouble returns a value in [0, 1). Only values of 0.12 or less get through, which
        // gives about a 12% chance on each qualifying day.
        if (rng.NextDouble() > 0.12)
            return;

        // The id is keyed by day, so at most one id of this form exists per qualifying day.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.joint.narrative.682-106.{world.GameDay}",
            Sender = "异常研究部",
            Subject = "联合观察日志 — 682/106 邻区",
            Body = "研究部记录：682 与 106 收容单元处于同一 sector 邻接配置。异常交互读数稳定，无强制测试建议。本条为可选叙事记录。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Called only from ApplyCompletionEffects. It adds a single mail when the two SCP rooms are
    /// already adjacent.
    /// </summary>
    private static void TryNarrative682106(GameWorld world)
    {
        if (!AreAdjacentContainment(world, "scp-682", "scp-106"))
            return;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.joint.adjacent.682-106.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = "邻区联合监测已启用",
            Body = "682 与 106 收容单元处于邻接 sector。联合课题完成后将定期生成可选观察日志。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Matches the SCP id with ordinal ==, and it does not skip breached rooms. Every pair of rooms
    /// is checked, and the method returns true on the first pair on the same floor with a Manhattan
    /// distance of 8 or less. Example: (0,0) and (5,3) gives 8, which counts as adjacent; (5,4)
    /// gives 9, which does not. If either SCP has no room, the result is false.
    /// </summary>
    private static bool AreAdjacentContainment(GameWorld world, string scpIdA, string scpIdB)
    {
        var roomsA = world.GetAllRoomsWithFloor()
            .Where(t => t.Room.AssignedScpId == scpIdA)
            .ToList();
        var roomsB = world.GetAllRoomsWithFloor()
            .Where(t => t.Room.AssignedScpId == scpIdB)
            .ToList();

        foreach (var (roomA, floorA) in roomsA)
        foreach (var (roomB, floorB) in roomsB)
        {
            if (floorA != floorB)
                continue;
            if (Math.Abs(roomA.GridX - roomB.GridX) + Math.Abs(roomA.GridY - roomB.GridY) <= 8)
                return true;
        }

        return false;
    }
}
