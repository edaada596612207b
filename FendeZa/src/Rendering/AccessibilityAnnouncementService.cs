/*
 * Builds one plain-text site status line for screen readers or TTS on each Update call, choosing
 * the most urgent of three cases: a roaming-entity breach emergency, any active breach incidents,
 * or a routine summary of day, threat and audit rating.
 */
namespace FendeZa.Rendering;

/// <summary>无障碍播报：生成站点态势的纯文本播报，供屏幕阅读器/TTS 使用。</summary>
public sealed class AccessibilityAnnouncementService
{
    public string LatestPlainText { get; private set; } = "站点态势正常。";

    public void Update(Core.Simulation.GameWorld world)
    {
        if (Core.Simulation.ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            // Materialised once so that the count and the name list come from the same set of
            // entities.
            var active = Core.Simulation.ScpBreachQuery.GetRoamingEntities(world).ToList();
            var names = string.Join("、", active.Select(e =>
            {
                var def = world.ScpRegistry.Get(e.ScpDefinitionId);
                return Core.Simulation.CognitiveHazardUiSystem.FilterDisplayName(
                    world, e.ScpDefinitionId, def?.Name ?? e.ScpDefinitionId);
            }));
            LatestPlainText = $"收容突破警报。{active.Count} 个游荡异常：{names}。请启动应急协议。";
            return;
        }

        if (world.ActiveBreachIncidents.Count > 0)
        {
            LatestPlainText = $"活跃突破事件 {world.ActiveBreachIncidents.Count} 起。请查看简报面板。";
            return;
        }

        LatestPlainText = $"第 {world.GameDay} 日。威胁 {world.SiteThreatLevel}，审计 {world.SiteAuditRating}。";
    }
}
