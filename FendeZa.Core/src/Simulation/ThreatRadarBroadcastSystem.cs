/*
 * Provides one hook for the radar's daily toggle; its empty body does nothing.
 */
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 雷达每日首次开关时不向全站广播，方法保留为空操作。
/// </summary>
public static class ThreatRadarBroadcastSystem
{
    public static void TryBroadcastOnFirstDailyToggle(GameWorld world)
    {
    }
}
