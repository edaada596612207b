/*
 * Gives an O5 salvo a one-time chance to be cancelled as it starts. TryRollOnSalvoStart filters
 * and rolls. ApplyVeto then cancels the active warheads, resets protocol state, lifts the lockdown
 * and ends the evacuation, and applies the audit, threat, cooldown, review, mail and announcement
 * effects. world.O57SalvoVetoUsed limits both paths to one veto per world.
 */
using System;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// PR9.5：O5-7 齐射否决权。
/// 触发时点：齐射启动时。
/// 否决成功后：所有 silo 装药取消，协议取消，站点继续运营。
/// </summary>
public static class WarheadO57VetoSystem
{
    /// <summary>齐射启动时触发否决概率。</summary>
    public const float VetoChance = 0.04f;

    private const int ManualCooldownExtensionDays = 7;

    private const int AuditPenalty = 8;
    private const int CassieCooldownMinutes = 24 * 60;

    /// <summary>在齐射启动时尝试触发 O5-7 否决。</summary>
    public static void TryRollOnSalvoStart(GameWorld world)
    {
        if (world.O57SalvoVetoUsed) return;
        if (world.WarheadProtocol.Mode != WarheadProtocolMode.O5Salvo) return;
        // The roll needs at least one person who is not D-class; with none, the salvo is never
        // vetoed.
        var hasAuthority = world.Personnel.Any(p => p.Type != PersonnelType.DClass);
        if (!hasAuthority) return;

        // The seed mixes minute and audit rating, so calls in the same minute at the same rating
        // within one process give the same roll. The veto fires when the draw is below 0.04.
        var rng = new Random(HashCode.Combine(world.GameMinute, world.SiteAuditRating, 57));
        if (rng.NextDouble() >= VetoChance) return;

        ApplyVeto(world);
    }

    /// <summary>执行 O5-7 否决（齐射前中止）。</summary>
    public static void ApplyVeto(GameWorld world)
    {
        if (world.O57SalvoVetoUsed) return;

        foreach (var w in world.WarheadProtocol.ActiveWarheads)
            w.Cancelled = true;
        world.O57SalvoVetoUsed = true;

        // Reset sets ManualCooldownUntil to 0, so the Max below yields the current minute plus
        // 10,080 unless something raised it in between.
        world.WarheadProtocol.Reset();
        world.Cassie.IsLockdownActive = false;
        world.Cassie.IsManualLockdown = false;
        EvacuationSystem.End(world);

        AuditSystem.AdjustRating(world, -AuditPenalty, "O5-7 否决齐射预备");
        world.SiteThreatBonus += 1;
        world.WarheadProtocol.ManualCooldownUntil = Math.Max(
            world.WarheadProtocol.ManualCooldownUntil, world.GameMinute + 10_080);

        EthicsSystem.OpenO5SalvoVetoReview(world);
        NarrativeCatalog.SendO57SalvoVetoMail(world);

        world.Cassie.Enqueue(
            new CassieAnnouncement
            {
                Code = "RNW-VETO-01",
                Headline = "紧急通报。",
                Message = "O5-7 否决指令已生效。全面毁灭协议中止。所有 silo 装药已安全锁定。",
                Priority = CassiePriority.Critical,
                GameMinute = world.GameMinute,
                HoldSeconds = 14f,
                AutonomousAction = "O5-7 否决齐射",
            },
            "rnw:veto:01",
            CassieCooldownMinutes);

        world.AddEvent(
            "核弹协议",
            "O5-7 否决齐射 — 站点继续运营，须以常规手段重控局势。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);
    }
}
