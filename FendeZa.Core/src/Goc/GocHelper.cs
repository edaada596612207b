/*
 * Read-only queries about roaming breached SCPs and the GOC observer's deployment, plus display
 * labels; nothing here changes world state.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Goc;

/// <summary>GOC 观察者相关状态与展示辅助。</summary>
public static class GocHelper
{
    /// <summary>当前场上是否存在高威胁且已进入第 4 阶段以上的突破异常。</summary>
    public static bool HasHighThreatEscalation(GameWorld world) =>
        ScpBreachQuery.GetRoamingEntities(world).Any(e =>
        {
            // Entities whose definition is missing from the registry never count.
            var scp = world.ScpRegistry.Get(e.ScpDefinitionId);
            return scp != null && scp.ThreatLevel >= 5 && e.EscalationStage >= 4;
        });

    public static bool HasEscalationAtOrAbove(GameWorld world, int minStage) =>
        ScpBreachQuery.GetRoamingEntities(world).Any(e => e.EscalationStage >= minStage);

    /// <summary>
    /// Maps deploy reasons to display text, with a fallback label for any other value.
    /// </summary>
    public static string GetDeployReasonLabel(GocObserverDeployReason reason) => reason switch
    {
        GocObserverDeployReason.HighThreatEscalation => "高威胁突破升级",
        GocObserverDeployReason.GocAttention => "GOC 协同观察",
        GocObserverDeployReason.GocLock => "GOC 锁定 SCP",
        GocObserverDeployReason.SiteThreat => "站点威胁等级",
        _ => "未知"
    };

    /// <summary>已值守天数（自部署日整算）。</summary>
    public static int GetDaysDeployed(GameWorld world)
    {
        // An inactive observer or an unset deploy minute reads as zero days.
        if (!world.GocObserver.Active || world.GocObserver.DeployedMinute < 0)
            return 0;

        // Counts whole days by integer division: 2,000 minutes after deployment is 1 day.
        return (int)((world.GameMinute - world.GocObserver.DeployedMinute) / 1440);
    }

    /// <summary>距最短撤离期剩余天数；已达标为 0。</summary>
    public static int GetMinStayDaysRemaining(GameWorld world)
    {
        var elapsed = GetDaysDeployed(world);
        return Math.Max(0, GetEffectiveMinStayDays(world) - elapsed);
    }

    /// <summary>生效中的最短驻留天数（信息共享期间缩短）。</summary>
    public static int GetEffectiveMinStayDays(GameWorld world)
    {
        // Seven days normally, five while an information-sharing agreement is active; the floor of
        // 1 keeps the result positive.
        var minDays = 7;
        if (GocInformationSharingSystem.IsActive(world))
            minDays = Math.Max(1, minDays - 2);
        return minDays;
    }
}
