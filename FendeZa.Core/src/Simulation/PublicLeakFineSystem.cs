/*
 * Charges one-time public-leak fines when an SCP stays uncontained past a tier. Each fine is
 * deducted from the balance and reported through an event, a mail and a rate-limited CASSIE
 * announcement. TryApplyOverdueFine computes and records the fine, and Announce suppresses
 * repeated announcements per code.
 */
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

public static class PublicLeakFineSystem
{
    private const int CassieCooldownMinutes = 720;

    /// <summary>阶段4=民间骚动一次性；阶段5=超期损坏收容；阶段1=异常目击（低威胁）。</summary>
    public static void TryApplyOverdueFine(GameWorld world, string scpId, int tier, int threatLevel)
    {
        // The scpId:tier key means each tier is fined at most once per SCP, for as long as
        // LeakFinesApplied keeps the entry. Tiers other than 1, 4 and 5 give zero and return
        // without marking the key.
        string key = $"{scpId}:{tier}";
        if (world.Finance.LeakFinesApplied.ContainsKey(key))
            return;

        decimal baseFine = tier switch
        {
            1 => Tier1Fine,
            4 => Tier4BaseFine + threatLevel * Tier4ThreatMultiplier,
            5 => Tier5Fine,
            _ => 0m
        };
        if (baseFine <= 0)
            return;

        // For example, tier 4 with threat 3 gives 35000 + 15000 = 50000, which becomes 62500 at
        // satellite attention 72. The balance is reduced with no floor.
        decimal multiplied = ApplySatelliteMultiplier(world, baseFine);
        world.Balance -= multiplied;
        world.Finance.LastLeakFineTotal += multiplied;
        world.Finance.LeakFinesApplied[key] = true;

        string name = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
        if (tier == 4)
        {
            AuditSystem.AdjustRating(world, -2, $"{name} 媒体关注");
        }
        world.AddEvent("泄密罚款", $"{name} 超期引发民间关注，公关与法律支出 ¥{multiplied:N0}。", Events.GameEventSeverity.Warning);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.leak.fine.{scpId}.t{tier}.{world.GameMinute}",
            Sender = "内部安保部",
            Subject = tier >= 4 ? $"媒体泄密处置 — {name}" : $"民间传闻公关 — {name}",
            Body = tier switch
            {
                1 => $"内部安全部已处理 {name} 相关的民间目击传闻，产生公关与信息管控费用 ¥{multiplied:N0}。请加快收容进度。",
                4 => $"{name} 引发区域媒体关注，基金会法务与公关部门已启动危机处置，本次支出 ¥{multiplied:N0}。",
                _ => $"{name} 长期未收容，基金会已预留法律诉讼与声誉修复资金 ¥{multiplied:N0}。"
            },
            GameMinute = world.GameMinute
        });
        string? code = tier >= 4 ? "FIN-LEAK-02" : "FIN-LEAK-01";
        CassiePriority prio = tier >= 4 ? CassiePriority.Warning : CassiePriority.Attention;
        Announce(world, code, tier >= 4
            ? $"财政告警。异常 {name} 引发媒体关注，已扣除泄密处置费。"
            : $"财政通知。异常 {name} 民间传闻升级，已扣除公关处置费。", prio);
    }

    private static decimal ApplySatelliteMultiplier(GameWorld world, decimal baseFine)
    {
        // Thresholds are checked from the highest down: 85 or more gives 1.5x, and 70 up to 85
        // gives 1.25x.
        if (world.SatelliteAttention >= 85f)
            return baseFine * 1.5m;
        if (world.SatelliteAttention >= 70f)
            return baseFine * 1.25m;
        return baseFine;
    }

    private static void Announce(GameWorld world, string code, string message, CassiePriority priority)
    {
        // The cooldown applies per code, not per SCP. Within 720 game minutes, a second fine of
        // the same kind is still charged and mailed but not announced.
        string key = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(key, world.GameMinute, CassieCooldownMinutes))
            return;
        world.Cassie.MarkResponseCooldown(key, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = priority >= CassiePriority.Warning ? "警告。" : "通知。",
            Message = message,
            Priority = priority,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, key, CassieCooldownMinutes);
    }

    private static readonly decimal Tier1Fine = 12_000m;
    private static readonly decimal Tier4BaseFine = 35_000m;
    private static readonly decimal Tier4ThreatMultiplier = 5_000m;
    private static readonly decimal Tier5Fine = 25_000m;
}
