/*
 * Derives a sound-cue state from the first loose SCP-096 entity: how much to mute ambient sound
 * and whether to play a heartbeat. GetPhase maps the entity's movement phase to a silence phase,
 * and GetAmbientVolumeMultiplier turns that phase into a volume factor. ShouldPlayHeartbeat limits
 * the heartbeat to a fixed window measured against the entity's distress end minute.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-096 静默引擎：查询环境音静默阶段与心跳提示。
/// </summary>
public static class Scp096SilenceCueQuery
{
    private const int HeartbeatWindowGameMinutes = 30;

    public static Scp096SilencePhase GetPhase(GameWorld world)
    {
        // Only the first loose SCP-096 in list order is considered, and contained instances give
        // Normal.
        var entity = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == "scp-096" && e.IsLoose);
        if (entity is null)
        {
            return Scp096SilencePhase.Normal;
        }

        return entity.MovementPhase switch
        {
            ScpMovementPhase.Enraged => Scp096SilencePhase.Silent,
            ScpMovementPhase.Distress => Scp096SilencePhase.DistressFade,
            _ => Scp096SilencePhase.Normal,
        };
    }

    public static float GetAmbientVolumeMultiplier(Scp096SilencePhase phase) => phase switch
    {
        Scp096SilencePhase.Silent => 0f,
        Scp096SilencePhase.DistressFade => 0.15f,
        Scp096SilencePhase.Recovering => 0.5f,
        _ => 1f,
    };

    /// <summary>
    /// 仅在 SCP-096 处于 Distress 阶段的时间窗口内播放心跳提示。
    /// </summary>
    public static bool ShouldPlayHeartbeat(GameWorld world)
    {
        var phase = GetPhase(world);
        if (phase != Scp096SilencePhase.DistressFade)
        {
            return false;
        }

        // Looks the entity up again to read its DistressUntilMinute, which the phase value alone
        // does not carry.
        var distress = world.ScpEntities.FirstOrDefault(e =>
            e.ScpDefinitionId == "scp-096" &&
            e.IsLoose &&
            e.MovementPhase == ScpMovementPhase.Distress);
        if (distress is null)
        {
            return false;
        }

        // Elapsed is measured from two minutes before DistressUntilMinute. With an end at 100,
        // minutes 98 to 128 play the heartbeat, and 97 does not.
        var elapsed = world.GameMinute - (distress.DistressUntilMinute - 2);
        return elapsed >= 0 && elapsed <= HeartbeatWindowGameMinutes;
    }
}
