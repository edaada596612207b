/*
 * Once per game day, checks for hidden black-market, MCD or GOC intel-leak debt and, after a
 * 45-day cooldown and stress checks, has a 35% chance to start one settlement. The order is intel
 * leak first, then MCD exposure, then black market. A settlement charges 1.5 times the debt when
 * the balance covers it; otherwise it drains any positive balance, starts a Foundation review and
 * opens an ethics case. Either way the debt is cleared and the audit rating drops.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.MarshallCarter;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 突击审计触发与清算。
/// </summary>
public static class SurpriseAuditSystem
{
    /// <summary>
    /// A site audit rating below 40 counts as stressed.
    /// </summary>
    private const int AuditThreshold = 40;
    private const int CooldownDays = 45;
    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 720;

    private const decimal SettlementMultiplier = 1.5m;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0)
            return;
        // Evaluated only at the exact day-boundary minute.
        if (world.GameMinute % MinutesPerGameDay != 0)
            return;

        bool hasBlackMarketDebt = world.Logistics.HiddenBlackMarketDebt > 0m;
        bool hasMcdDebt = world.MarshallCarter.HiddenMcdDebt > 0m;
        bool hasIntelLeagType = world.GocInformationSharing.IntelLeakDebt > 0;

        if (!hasBlackMarketDebt && !hasMcdDebt && !hasIntelLeagType)
            return;
        // A negative last-audit day means no audit has happened yet. With the last audit on day
        // 10, day 54 is blocked (44 days) and day 55 is allowed.
        if (world.Finance.LastSurpriseAuditDay >= 0 && world.GameDay - world.Finance.LastSurpriseAuditDay < CooldownDays)
            return;

        bool auditStressed = world.SiteAuditRating < AuditThreshold;
        // Bulk buying means at least two black-market purchases while the audit cause is
        // BlackMarket.
        bool bulkPurchases = world.Logistics.BlackMarketPurchases >= 2 && world.Logistics.AuditCause == InventoryAuditCause.BlackMarket;
        bool intelLeakStressed = hasIntelLeagType & auditStressed;
        // MCD debt becomes pressing when the rating is low or total purchases reach two.
        bool mcdStressed = hasMcdDebt && (auditStressed || world.MarshallCarter.TotalPurchases >= 2);

        // Intel-leak debt alone does not continue unless the audit rating is low.
        if (!hasBlackMarketDebt && !hasMcdDebt && !intelLeakStressed)
            return;
        if (hasBlackMarketDebt && !auditStressed && !bulkPurchases && !intelLeakStressed && !mcdStressed)
            return;

        // Continues only when the roll is at or below 0.35, roughly 35%.
        if (rng.NextDouble() > 0.35)
            return;

        // Route to correct audit path: intel leak has dedicated audit
        if (hasIntelLeagType & intelLeakStressed)
        {
            TriggerIntelLeakAudit(world);
            return;
        }

        if (mcdStressed)
        {
            McdExposureSystem.TriggerMcdExposure(world);
            return;
        }

        // Fall through to black market audit
        if (hasBlackMarketDebt)
            TriggerSurpriseAudit(world);
    }

    /// <summary>
    /// Sets the audit day first, so the 45-day cooldown starts whether or not the payment succeeds.
    /// </summary>
    public static void TriggerSurpriseAudit(GameWorld world)
    {
        world.Finance.LastSurpriseAuditDay = world.GameDay;
        world.Finance.SurpriseAuditPending = true;

        decimal debt = world.Logistics.HiddenBlackMarketDebt;
        // A debt of 200,000 gives a settlement of 300,000.
        decimal settlement = debt * SettlementMultiplier;
        Announce(world, "FIN-AUD-01", "基金会财政部门启动突击审计。黑市账外负债将被清算。");
        world.AddEvent("突击审计",
            $"财政部门突击审计：隐藏负债 ¥{debt:N0}，清算金额 ¥{settlement:N0}。",
            GameEventSeverity.Critical);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.surprise.audit.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "突击审计 — 黑账清算通知",
            Body = $"财政部门已对站点账外负债启动突击清算。须立即支付 ¥{settlement:N0}（负债 ¥{debt:N0} × 1.5）。" +
                   "余额不足将触发 O5 专项审查与伦理重案。",
            GameMinute = world.GameMinute
        });

        // Payment is all or nothing; a balance short of the full settlement takes the failure
        // path.
        if (world.Balance >= settlement)
        {
            world.Balance -= settlement;
            ClearHiddenDebt(world);
            AuditSystem.AdjustRating(world, -15, "突击审计清算");
            Announce(world, "FIN-AUD-02", "黑账清算完成。审计档案已更新。");
            world.AddEvent("审计清算完成",
                $"已支付 ¥{settlement:N0}，隐藏负债清零。",
                GameEventSeverity.Warning);
        }
        else
        {
            AuditSystem.AdjustRating(world, -15, "突击审计 — 无力偿付");
            AuditSystem.StartFoundationReview(world, 14);
            EthicsSystem.OpenBlackMarketProcurement(world);
            // A positive balance drops to 0 and a negative one stays unchanged.
            world.Balance -= Math.Max(0m, world.Balance);
            // The hidden debt is cleared even though it was not paid.
            ClearHiddenDebt(world);
            Announce(world, "FIN-AUD-02", "清算失败。O5 审查已启动。");
        }

        world.Finance.SurpriseAuditPending = false;
    }

    public static void TriggerIntelLeakAudit(GameWorld world)
    {
        world.Finance.LastSurpriseAuditDay = world.GameDay;
        world.Finance.SurpriseAuditPending = true;

        int leaks = world.GocInformationSharing.IntelLeakDebt;
        // Each leak counts as 50,000, so 3 leaks give 150,000 of debt and a settlement of 225,000.
        decimal debt = leaks * 50_000m;
        decimal settlement = debt * SettlementMultiplier;

        Announce(world, "FIN-AUD-01", "基金会财政部门启动突击审计。GOC 情报外泄负债将被清算。");
        world.AddEvent("突击审计",
            $"GOC 情报外泄突击审计：{leaks} 项外泄记录，清算金额 ¥{settlement:N0}。",
            GameEventSeverity.Critical);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.surprise.audit.intel.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "突击审计 — GOC 情报外泄清算",
            Body = $"财政部门已对 GOC 深度共享协议遗留的外泄记录启动突击清算。" +
                   $"须立即支付 ¥{settlement:N0}（{leaks} 项 × ¥{50_000m:N0} × 1.5）。" +
                   "余额不足将触发 O5 专项审查与伦理重案。",
            GameMinute = world.GameMinute
        });

        if (world.Balance >= settlement)
        {
            world.Balance -= settlement;
            world.GocInformationSharing.IntelLeakDebt = 0;
            AuditSystem.AdjustRating(world, -12, "GOC 情报外泄突击审计");
            Announce(world, "FIN-AUD-02", "GOC intel leak debt settled. Audit records updated.");
            world.AddEvent("审计清算完成",
                $"已支付 ¥{settlement:N0}，GOC 情报外泄负债清零。",
                GameEventSeverity.Warning);
        }
        else
        {
            AuditSystem.AdjustRating(world, -12, "GOC 情报外泄 — 无力偿付");
            AuditSystem.StartFoundationReview(world, 14);
            EthicsSystem.OpenGocIntelSharingReview(world);
            world.Balance -= Math.Max(0m, world.Balance);
            world.GocInformationSharing.IntelLeakDebt = 0;
            Announce(world, "FIN-AUD-02", "Intel leak settlement failed. O5 review initiated.");
        }

        world.Finance.SurpriseAuditPending = false;
    }

    /// <summary>
    /// Reports only black-market debt; intel-leak or MCD debt alone still shows the no-debt label.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Logistics.HiddenBlackMarketDebt <= 0m)
            return "无隐藏负债";
        decimal debt = world.Logistics.HiddenBlackMarketDebt;
        if (world.Finance.SurpriseAuditPending)
            return $"突击审计中 · 负债 ¥{debt:N0}";
        return $"隐藏负债 ¥{debt:N0} · 清算 ¥{debt * SettlementMultiplier:N0}";
    }

    /// <summary>
    /// Also resets the purchase count, so bulk-purchase pressure needs two new purchases.
    /// </summary>
    private static void ClearHiddenDebt(GameWorld world)
    {
        world.Logistics.HiddenBlackMarketDebt = 0m;
        world.Logistics.BlackMarketPurchases = 0;
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // The key is the lowercased code, so the black-market and intel-leak paths share cooldowns
        // for FIN-AUD-01 and FIN-AUD-02.
        string key = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(key, world.GameMinute, CassieCooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown(key, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "警告。",
            Message = message,
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, key, CassieCooldownMinutes);
    }
}
