/*
 * Decides whether an SCP's containment protocol is unlocked and derives room effects from that.
 * IsProtocolUnlocked gates the rest: the full-fit, flag and risk queries return their locked
 * value, and SyncMeasuresOnAssign leaves the room's measure set empty, until research or ten
 * manual recontainments unlock it. GetRequiredMeasures supplies the measure list that each query
 * compares against the room's ActiveMeasureIds.
 */
using FendeZa.Core.Simulation;
using FendeZa.Core.Build;
using FendeZa.Core.Research;

namespace FendeZa.Core.Containment;

/// <summary>
/// 收容规程相关工具：判断某 SCP 的收容措施是否已解锁、匹配指派房间的 ActiveMeasureIds
/// 是否覆盖规程、并汇总满装效果。
/// </summary>
public static class ContainmentMeasureHelper
{
    /// <summary>
    /// 收容规程解锁：
    /// <list type="number">
    /// <item>玩家已完成对应科研（<see cref="ResearchNodeIds.Procedure(string)"/>）</item>
    /// <item>或累计手动收容成功满 10 次（保底通道）</item>
    /// </list>
    /// </summary>
    public static bool IsProtocolUnlocked(GameWorld world, string scpId)
    {
        if (world.UnlockedTechs.Contains(ResearchNodeIds.Procedure(scpId)))
            return true;

        // TryGetValue leaves n at 0 for an SCP with no recorded count, so that SCP stays locked.
        world.ScpManualRecontainCount.TryGetValue(scpId, out var n);
        return n >= 10;
    }

    public static IEnumerable<ContainmentMeasureDefinition> GetRequiredMeasures(GameWorld world, string scpId)
    {
        var def = world.ScpRegistry.Get(scpId);
        var ids = def?.ContainmentMeasureIds;
        // Ids listed on the SCP definition take precedence, and ids missing from the measure
        // registry are skipped. The yield break stops the fallback from also adding measures
        // registered by ScpId.
        if (ids is { Length: > 0 })
        {
            foreach (var mid in ids)
            {
                var m = world.ContainmentMeasures.Get(mid);
                if (m is not null)
                    yield return m;
            }

            yield break;
        }

        // Reached when the SCP is unknown or its definition lists no measure ids.
        foreach (var m in world.ContainmentMeasures.GetForScp(scpId))
            yield return m;
    }

    /// <summary>
    /// 房间是否已按规程装齐所有规定措施。
    /// 规程未解锁时恒返回 <c>false</c>。
    /// </summary>
    public static bool AreAllMeasuresActive(GameWorld world, PlacedStructure room, string scpId)
    {
        if (!IsProtocolUnlocked(world, scpId))
            return false;

        foreach (var m in GetRequiredMeasures(world, scpId))
        {
            if (!room.ActiveMeasureIds.Contains(m.Id))
                return false;
        }

        // Reached only when no measure is missing. An empty list returns false, so a room with no
        // required measures never counts as fully fitted.
        return GetRequiredMeasures(world, scpId).Any();
    }

    /// <summary>汇总指派房间已激活措施带来的 flags（未解锁时返回 None，避免绕过研究）。</summary>
    public static ScpBehaviorFlags GetSatisfiedFlags(GameWorld world, PlacedStructure room, string scpId)
    {
        if (!IsProtocolUnlocked(world, scpId))
            return ScpBehaviorFlags.None;

        var flags = ScpBehaviorFlags.None;
        foreach (var m in GetRequiredMeasures(world, scpId))
        {
            if (room.ActiveMeasureIds.Contains(m.Id))
                flags |= m.SatisfiesFlags;
        }

        return flags;
    }

    /// <summary>
    /// 返回当前房间措施装修满度对越狱风险的乘数。<br/>
    /// 未解锁返回 <c>2.5</c>；无规定措施返回 <c>1.0</c>；全部装齐返回 <c>0.35</c>；有缺装返回 <c>1.4</c>。
    /// </summary>
    public static double GetProtocolRiskMultiplier(GameWorld world, PlacedStructure room, string scpId)
    {
        if (!IsProtocolUnlocked(world, scpId))
            return 2.5;

        // Worked case: unlocked, with three required measures. A room holding two of them gives
        // 1.4, and a room holding all three gives 0.35.
        var req = GetRequiredMeasures(world, scpId).ToList();
        if (req.Count == 0) return 1.0;

        if (req.All(m => room.ActiveMeasureIds.Contains(m.Id)))
            return 0.35;
        return 1.4;
    }

    /// <summary>
    /// 指派房间后同步 <see cref="PlacedStructure.ActiveMeasureIds"/>。
    /// 未解锁时清空，防止玩家在手动阶段走捷径装修而跳过研究。
    /// </summary>
    public static void SyncMeasuresOnAssign(GameWorld world, PlacedStructure room, string scpId)
    {
        // Clearing first means that reassigning a room drops the measures left from its previous
        // SCP.
        room.ActiveMeasureIds.Clear();
        if (!IsProtocolUnlocked(world, scpId))
            return;

        foreach (var m in GetRequiredMeasures(world, scpId))
            room.ActiveMeasureIds.Add(m.Id);
    }

    /// <summary>研究落地时把新措施解锁写入 <see cref="GameWorld.UnlockedContainmentMeasures"/>。</summary>
    public static void UnlockMeasuresFromResearch(GameWorld world, string scpId)
    {
        // Does not check IsProtocolUnlocked; it adds every required measure id to the world-wide
        // set.
        foreach (var m in GetRequiredMeasures(world, scpId))
            world.UnlockedContainmentMeasures.Add(m.Id);
    }

    /// <summary>返回手动收容进度（供 UI 提示）。</summary>
    public static int GetManualRecontainProgress(GameWorld world, string scpId)
    {
        return world.ScpManualRecontainCount.GetValueOrDefault(scpId, 0);
    }

    /// <summary>收容规程状态文案（供收容室 UI 使用）。</summary>
    public static string FormatUnlockStatus(GameWorld world, string scpId)
    {
        if (IsProtocolUnlocked(world, scpId))
            return "收容规程已解锁";
        var progress = GetManualRecontainProgress(world, scpId);
        ResearchNodeIds.Procedure(scpId);
        // The hint depends on whether the materials research is done; progress reads, for example,
        // 3/10 manual recontainments.
        if (world.UnlockedTechs.Contains(ResearchNodeIds.Materials(scpId)))
            return $"临时收容经验 {progress}/{10} · 或完成「收容规程」科研";
        return $"临时收容经验 {progress}/{10} · 需先完成收容材料研究";
    }
}
