/*
 * Maps C.A.S.S.I.E priorities to volume multipliers and hold times used when mixing alerts and
 * ambient sound. Every comparison relies on enum ordering, with larger values treated as more
 * urgent, and MergeHighest uses the same ordering to track the highest active priority.
 */
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 全局警报优先级：高优先级抑制低优先级环境音；低优先级抑制更低优先级环境音。
/// C.A.S.S.I.E 语音在播放时自动降低非当前环路环境强度。
/// </summary>
public static class AlertPriorityMixPolicy
{
    public static float GetDuckMultiplier(CassiePriority activeHighest, CassiePriority listenerPriority)
    {
        // A listener at or above the active priority is left at full volume.
        if (listenerPriority >= activeHighest)
            return 1f;

        // With Critical active and a Warning listener, Warning <= Emergency matches and gives
        // 0.25; with Attention active and a Routine listener the result is 0.55.
        return activeHighest switch
        {
            CassiePriority.Critical when listenerPriority <= CassiePriority.Emergency => 0.25f,
            CassiePriority.Emergency when listenerPriority <= CassiePriority.Warning => 0.35f,
            CassiePriority.Warning when listenerPriority <= CassiePriority.Attention => 0.45f,
            CassiePriority.Attention when listenerPriority <= CassiePriority.Routine => 0.55f,
            _ => 1f
        };
    }

    /// <summary>环境音整体压低，让更高优先级环路突显。</summary>
    public static float GetAmbientDuckMultiplier(CassiePriority? activeHighest)
    {
        if (activeHighest is null)
            return 1f;

        return activeHighest.Value switch
        {
            CassiePriority.Critical => 0.4f,
            CassiePriority.Emergency => 0.4f,
            CassiePriority.Warning => 0.65f,
            _ => 1f
        };
    }

    /// <summary>
    /// Any priority not listed here, including Routine, holds for 1 second.
    /// </summary>
    public static float GetAlertHoldSeconds(CassiePriority priority) => priority switch
    {
        CassiePriority.Critical => 2.8f,
        CassiePriority.Emergency => 2.2f,
        CassiePriority.Warning => 1.8f,
        CassiePriority.Attention => 1.4f,
        _ => 1f
    };

    public static CassiePriority? MergeHighest(CassiePriority? current, CassiePriority incoming)
    {
        // A null current means no alert is active yet; equal priorities keep the current value.
        if (current is null || incoming > current.Value)
            return incoming;
        return current;
    }
}
