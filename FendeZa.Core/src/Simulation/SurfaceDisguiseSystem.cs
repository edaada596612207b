/*
 * Tracks a satellite attention level from 0 to 100 that rises with surface activity and falls once
 * per game day. GOC scan and surface weather multipliers scale each gain. Rising past 60 sends one
 * O5 warning mail, and each daily check at or above 85 cuts the audit rating and logs an event.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

public static class SurfaceDisguiseSystem
{
    private const float DecayPerDay = 2f;
    private const float WarningThreshold = 60f;
    private const float CriticalThreshold = 85f;
    private const long MinutesPerDay = 1440;

    /// <summary>
    /// Zero or negative amounts are ignored, and nothing is added while a GOC scan blocks surface
    /// activity. Both multipliers apply before the sum is clamped to 0–100.
    /// </summary>
    public static void AddAttention(GameWorld world, float amount, string reason)
    {
        if (amount <= 0f)
            return;
        if (GocSatelliteScanSystem.BlocksSurfaceActivity(world))
            return;
        amount *= GocSatelliteScanSystem.GetAttentionMultiplier(world);
        amount *= SurfaceWeatherCrisisSystem.GetSurfaceAttentionMultiplier(world);
        float previous = world.SatelliteAttention;
        world.SatelliteAttention = Math.Clamp(world.SatelliteAttention + amount, 0f, 100f);

        // The mail is sent only on the call that crosses 60 from below, and its reason names that
        // call's activity. Staying above 60 sends no more mail.
        if (previous < WarningThreshold && world.SatelliteAttention >= WarningThreshold)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.satellite.warning.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "地表活动预警 — 卫星关注度上升",
                Body = $"近期地表活动（{reason}）已引起轨道侦察异常。请控制停机坪/GATE 活动频率，避免民间传闻与审查升级。当前关注度：{(int)world.SatelliteAttention}%。",
                GameMinute = world.GameMinute
            });
        }
    }

    public static void UpdateDaily(GameWorld world)
    {
        // Runs only when the current minute is exactly on a day boundary; a tick that skips that
        // minute does nothing.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        long lastDecay = world.GameMinute - MinutesPerDay;
        // Recording the last decay minute stops a second decay if this is called twice in the same
        // minute.
        if (world.LastSatelliteDecayMinute <= lastDecay)
        {
            float decay = DecayPerDay * GocSatelliteScanSystem.GetDecayMultiplier(world);
            world.SatelliteAttention = Math.Max(0f, world.SatelliteAttention - decay);
            world.LastSatelliteDecayMinute = world.GameMinute;
        }

        // Checked after decay, so the penalty repeats on every day-boundary call while attention
        // stays at or above 85.
        if (world.SatelliteAttention >= CriticalThreshold)
        {
            AuditSystem.AdjustRating(world, -3, "地表活动引发卫星审查与民间传闻");
            world.AddEvent("地表伪装", "卫星关注度极高，审查机构收到民间传闻线索。",
                GameEventSeverity.Warning);
        }
    }

    public static void OnGateActivity(GameWorld world) => AddAttention(world, 3f, "GATE 活动");

    public static void OnHelipadActivity(GameWorld world) => AddAttention(world, 5f, "停机坪起降");

    public static void OnSurfaceLooseScp(GameWorld world) => AddAttention(world, 8f, "地表突破");

    public static void OnEvacuationActivity(GameWorld world) => AddAttention(world, 4f, "地表撤离");
}
