/*
 * Models orbital reconnaissance of the surface. Satellite attention of 70 or more opens a 48-hour
 * scan window, which passes only if attention is below 60 when it ends. Update runs the daily
 * steps first (disguise decay, then a penalty while attention is 85 or above), then resolves an
 * expired window, then tries to start a new one. Because of this order, the 14-day cooldown set on
 * resolution blocks a restart in the same tick. Disguise reinforcement lowers attention daily for
 * money, and a blackout cuts it at once while halting surface activity for a day.
 */
using System;
using System.Linq;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Goc;

public sealed class SatelliteScanState
{
    public bool Active { get; set; }

    /// <summary>
    /// The game minute at which the open window resolves; -1 before any window has opened.
    /// </summary>
    public long WindowEndsAtMinute { get; set; } = -1;

    public int LastScanDay { get; set; } = -1;

    /// <summary>
    /// Exclusive end minute: the effect holds while GameMinute is below it, as does
    /// SurfaceBlackoutUntilMinute below.
    /// </summary>
    public long DisguiseReinforcementUntilMinute { get; set; } = -1;

    public long SurfaceBlackoutUntilMinute { get; set; } = -1;

    public int CooldownUntilDay { get; set; } = -1;

    /// <summary>
    /// Keeps ResolveScanWindow from running twice for one window; it is reset when a new window
    /// opens.
    /// </summary>
    public bool OutcomeResolved { get; set; }

    public void Reset()
    {
        Active = false;
        WindowEndsAtMinute = -1;
        LastScanDay = -1;
        DisguiseReinforcementUntilMinute = -1;
        SurfaceBlackoutUntilMinute = -1;
        CooldownUntilDay = -1;
        OutcomeResolved = false;
    }
}

public static class GocSatelliteScanSystem
{
    public static bool IsScanActive(GameWorld world) => world.SatelliteScan.Active;

    public static bool IsSurfaceBlackoutActive(GameWorld world) =>
        world.SatelliteScan.SurfaceBlackoutUntilMinute > world.GameMinute;

    public static bool BlocksSurfaceActivity(GameWorld world) => IsSurfaceBlackoutActive(world);

    public static float GetAttentionMultiplier(GameWorld world)
    {
        if (!IsScanActive(world))
            return 1f;
        return 1.5f;
    }

    /// <summary>
    /// Becomes 2 times the weather silence multiplier only when a scan and a blackout are active
    /// together; otherwise it is 1.
    /// </summary>
    public static float GetDecayMultiplier(GameWorld world)
    {
        var mult = 1f;
        if (IsScanActive(world) && IsSurfaceBlackoutActive(world))
            mult *= 2f
                    * SurfaceWeatherCrisisSystem.GetSurfaceSilenceEffectMultiplier(world);
        return mult;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        // Daily steps fire only on ticks that land exactly on a multiple of 1440 minutes.
        if (world.GameMinute % 1440 == 0)
        {
            ApplyDisguiseDecay(world);
            if (IsScanActive(world))
                UpdateScanWindowDaily(world);
        }

        // Checked on every tick, so a window resolves on the first tick at or after its end, not
        // only at a day boundary.
        if (IsScanActive(world) && world.GameMinute >= world.SatelliteScan.WindowEndsAtMinute)
            ResolveScanWindow(world);

        TryStartScan(world);
    }

    /// <summary>
    /// Skips the cooldown but still refuses while a window is open.
    /// </summary>
    public static void ForceStartScan(GameWorld world)
    {
        if (world.SatelliteScan.Active)
            return;
        BeginScanWindow(world, ignoreCooldown: true);
    }

    public static bool TryReinforceDisguise(GameWorld world, out string reason)
    {
        reason = "";
        if (world.Outcome != GameOutcome.Playing)
        {
            reason = "游戏已结束。";
            return false;
        }

        if (world.Balance < 25_000m)
        {
            reason = $"余额不足（需 ¥{25_000m:N0}）。";
            return false;
        }

        // Needs at least one engineer who is neither evacuated nor on mandatory leave; the
        // engineer is not used up.
        if (!world.Personnel.Any(p =>
                p.Type == PersonnelType.Engineer && !p.Evacuated && !p.OnMandatoryLeave))
        {
            reason = "需要至少 1 名在编工程人员。";
            return false;
        }

        world.Balance -= 25_000m;
        // The end is assigned, not extended, so a second reinforcement charges again and restarts
        // the three days from now. Example: started at minute 2000, it ends at 6320, and the daily
        // ticks at 2880, 4320 and 5760 each remove 4 attention, 12 in all.
        world.SatelliteScan.DisguiseReinforcementUntilMinute =
            world.GameMinute + 3 * 1440L;
        world.AddEvent(
            "地表伪装",
            "伪装层加固已启动（3 游戏日），"
            + $"消耗 ¥{25_000m:N0}。",
            GameEventSeverity.Info);
        Announce(world, "SAT-DISG-01", "Surface disguise reinforcement initiated.");
        reason = "伪装层加固已启动。";
        return true;
    }

    public static bool TrySurfaceBlackout(GameWorld world, out string reason)
    {
        reason = "";
        if (world.Outcome != GameOutcome.Playing)
        {
            reason = "游戏已结束。";
            return false;
        }

        if (IsSurfaceBlackoutActive(world))
        {
            reason = "地表静默协议已生效。";
            return false;
        }

        // Free of charge: attention drops at once by 6 times the weather silence multiplier,
        // clamped at zero, and a new blackout is refused until the 24 hours pass.
        world.SatelliteScan.SurfaceBlackoutUntilMinute =
            world.GameMinute + 24 * 60L;
        world.SatelliteAttention = Math.Max(
            0f,
            world.SatelliteAttention - 6f
            * SurfaceWeatherCrisisSystem.GetSurfaceSilenceEffectMultiplier(world));
        world.AddEvent(
            "地表伪装",
            "地表静默协议生效 24 游戏小时，"
            + "GATE/停机坪/装甲车地表活动暂停。",
            GameEventSeverity.Info);
        Announce(world, "SAT-BLK-01", "Surface activity blackout protocol active.");
        reason = "地表静默协议已启动。";
        return true;
    }

    private static void TryStartScan(GameWorld world)
    {
        var scan = world.SatelliteScan;
        if (scan.Active)
            return;
        if (world.GameDay < scan.CooldownUntilDay)
            return;
        // The start mark of 70 lies above the pass mark of 60, so a window can pass only after
        // attention has fallen.
        if (world.SatelliteAttention < 70f)
            return;

        BeginScanWindow(world, ignoreCooldown: false);
    }

    private static void BeginScanWindow(GameWorld world, bool ignoreCooldown)
    {
        var scan = world.SatelliteScan;
        if (!ignoreCooldown && world.GameDay < scan.CooldownUntilDay)
            return;

        scan.Active = true;
        scan.OutcomeResolved = false;
        // Example: a window opened at minute 10000 resolves on the first tick at or after 12880.
        scan.WindowEndsAtMinute = world.GameMinute + 48 * 60L;
        scan.LastScanDay = world.GameDay;

        world.AddEvent(
            "卫星扫描",
            "轨道侦察窗口已开启（48 游戏小时）。"
            + "请降低地表活动或启动伪装层应对。",
            GameEventSeverity.Warning);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.satellite.scan.{world.GameMinute}",
            Sender = "内部安保部",
            Subject = "轨道侦察窗口 — 地表伪装告警",
            Body = NarrativeCatalog.FormatSatelliteScanStartMail(world.SatelliteAttention),
            GameMinute = world.GameMinute
        });
        Announce(world, "SAT-SCAN-01", "Orbital reconnaissance window active. Reduce surface signature.");
    }

    /// <summary>
    /// Each daily tick of an open window costs 2 audit while attention is 85 or more; below 85
    /// nothing happens.
    /// </summary>
    private static void UpdateScanWindowDaily(GameWorld world)
    {
        if (world.SatelliteAttention < 85f)
            return;

        AuditSystem.AdjustRating(world, -2, "轨道侦察确认地表异常");
        world.AddEvent(
            "卫星扫描",
            "轨道侦察确认地表异常特征，审查机构收到民间传闻线索。",
            GameEventSeverity.Warning);
    }

    private static void ApplyDisguiseDecay(GameWorld world)
    {
        // Decay applies only while the reinforcement end lies strictly after the current minute.
        if (world.SatelliteScan.DisguiseReinforcementUntilMinute <= world.GameMinute)
            return;
        world.SatelliteAttention = Math.Max(0f, world.SatelliteAttention - 4f);
    }

    private static void ResolveScanWindow(GameWorld world)
    {
        var scan = world.SatelliteScan;
        if (scan.OutcomeResolved)
            return;

        scan.OutcomeResolved = true;
        scan.Active = false;
        // The 14-day cooldown is set whether the window passed or failed.
        scan.CooldownUntilDay = world.GameDay + 14;

        // A pass lowers GOC attention by 3, not below 0; a fail raises it by 5, capped at 100, and
        // costs 3 audit.
        if (world.SatelliteAttention < 60f)
        {
            world.GocAttentionLevel = Math.Max(0f, world.GocAttentionLevel - 3f);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.satellite.scan.ok.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "轨道侦察窗口 — 伪装层通过评估",
                Body = NarrativeCatalog.FormatSatelliteScanSuccessMail(world.SatelliteAttention),
                GameMinute = world.GameMinute
            });
            Announce(world, "SAT-SCAN-OK", "Surface signature below reconnaissance threshold.");
            return;
        }

        world.GocAttentionLevel = Math.Min(
            100f,
            world.GocAttentionLevel + 5f);
        AuditSystem.AdjustRating(world, -3, "卫星扫描窗口失败");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.satellite.scan.fail.{world.GameMinute}",
            Sender = "内部安保部",
            Subject = "轨道侦察窗口 — 伪装层未通过",
            Body = NarrativeCatalog.FormatSatelliteScanFailMail(world.SatelliteAttention),
            GameMinute = world.GameMinute
        });
        Announce(world, "SAT-SCAN-FAIL", "Surface anomaly confirmed by orbital reconnaissance.");
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        var dedupeKey = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(dedupeKey, world.GameMinute, 720))
            return;

        world.Cassie.MarkResponseCooldown(dedupeKey, world.GameMinute);
        // Codes starting with SAT-SCAN get the disguise headline and all other codes the protocol
        // headline; each lowercased code announces at most once per 12 hours.
        world.Cassie.Enqueue(new Cassie.CassieAnnouncement
        {
            Code = code,
            Headline = code.StartsWith("SAT-SCAN", StringComparison.Ordinal) ? "地表伪装。" : "地表协议。",
            Message = message,
            Priority = Cassie.CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, dedupeKey, 720);
    }
}
