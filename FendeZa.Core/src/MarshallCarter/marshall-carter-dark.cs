/*
 * Runs a supplier catalog and the hidden debt its purchases can build up. McdCatalogSystem.Update
 * works once per game day boundary and sends an intro catalog first, then one every 28 to 35 days,
 * while the site is unlocked and no catalog is pending. SendCatalog fills
 * MarshallCarterState.PendingEntries, sets the pending flag and mail id, and adds a mail, an event
 * and an announcement. McdExposureSystem.Update also runs at each day boundary: it ticks measure
 * expiry, then, if hidden debt is positive and the surprise-audit cooldown has passed, rolls for
 * exposure. Exposure either pays the debt at 1.5 times its value or empties the balance and opens
 * a review.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.MarshallCarter;

/// <summary>Marshall Carter &amp; Dark 供应链 · 平衡参数</summary>
public static class McdBalance
{
    /// <summary>
    /// Both Update methods return unless GameMinute is an exact multiple of this value (1440), so a
    /// tick whose minute lands off that boundary does nothing.
    /// </summary>
    public const int MinutesPerGameDay = 24 * 60;
    /// <summary>
    /// IsUnlocked returns false before this game day, whatever the audit rating or style score.
    /// </summary>
    public const int MinGameDay = 30;
    /// <summary>
    /// An audit rating strictly below this unlocks the catalog without checking director style.
    /// </summary>
    public const int AuditUnlockThreshold = 50;
    public const int PragmaticStyleThreshold = 40;

    /// <summary>
    /// Random.Next treats its upper bound as exclusive, so callers pass Max + 1 to get 28 to 35
    /// days inclusive.
    /// </summary>
    public const int CatalogMinIntervalDays = 28;
    public const int CatalogMaxIntervalDays = 35;
    public const int DeclineCooldownDays = 14;

    public const int EthicsTriggerPurchases = 2;
    public const float SpecimenEthicsChance = 0.25f;

    public const float NegotiateDiscount = 0.15f;
    public const float NegotiateExposureBonus = 0.10f;
    public const int NegotiateMinAudit = 35;
    public const int DeclineAuditBonus = 3;

    public const int SpecimenShBonusDays = 7;
    /// <summary>
    /// 7 days × 1440 gives 10,080 minutes.
    /// </summary>
    public const int SpecimenShBonusMinutes = SpecimenShBonusDays * MinutesPerGameDay;
    public const float SurpriseAuditExposureBonus = 0.08f;
    public const int MemeticBufferDays = 14;
    public const int DualAuthKitDays = 30;
    public const int SisterSiteIntelDays = 21;
    public const float SisterSiteGrantMultiplier = 1.05f;
    public const float ResearchProgressBoost = 0.08f;
    public const float MemeticResearchReduction = 0.15f;
    public const float CiPressureOnIntel = 5f;

    /// <summary>
    /// A hidden debt of 180,000 settles at 270,000.
    /// </summary>
    public const decimal SettlementMultiplier = 1.5m;

    /// <summary>
    /// BuildRandomCatalog uses each of these costs as both the entry's Cost and its HiddenDebt.
    /// </summary>
    public const decimal MemeticBufferCost = 180_000m;
    public const decimal DualAuthKitCost = 220_000m;
    public const decimal SisterSiteIntelCost = 150_000m;
    public const decimal AnomalousSpecimenCost = 280_000m;
}

/// <summary>MC&amp;D 目录生成与发送</summary>
public static class McdCatalogSystem
{
    /// <summary>
    /// The checks run in order: a positive delta and a game still in progress, a day boundary,
    /// unlock, the decline cooldown, and no catalog already pending. The intro catalog skips the
    /// due-day check; later catalogs wait for NextCatalogDueDay.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.GameMinute % McdBalance.MinutesPerGameDay != 0)
            return;

        if (!IsUnlocked(world))
            return;

        if (world.GameDay < world.MarshallCarter.DeclineCooldownUntilDay)
            return;

        // While CatalogPending is set, no new catalog is built, so PendingEntries is not
        // overwritten until that flag is cleared.
        if (world.MarshallCarter.CatalogPending)
            return;

        if (!world.MarshallCarter.IntroMailSent)
        {
            SendCatalog(world, isIntro: true);
            return;
        }

        // -1 is the default and the Reset value. When it is found, this picks a day 28 to 35 days
        // ahead; on day 40 that gives day 68 through 75.
        if (world.MarshallCarter.NextCatalogDueDay < 0)
            world.MarshallCarter.NextCatalogDueDay = world.GameDay + Random.Shared.Next(
                McdBalance.CatalogMinIntervalDays,
                McdBalance.CatalogMaxIntervalDays + 1);

        if (world.GameDay < world.MarshallCarter.NextCatalogDueDay)
            return;

        SendCatalog(world, isIntro: false);
    }

    public static bool IsUnlocked(GameWorld world)
    {
        if (world.GameDay < McdBalance.MinGameDay)
            return false;

        // A low audit rating is enough on its own: 49 returns true here, while 50 or more falls
        // through to the style check.
        if (world.SiteAuditRating < McdBalance.AuditUnlockThreshold)
            return true;

        var pragmaticScore = world.HrDeep.DirectorStyleScores.GetValueOrDefault(DirectorStyleAxis.Pragmatic);
        return pragmaticScore >= McdBalance.PragmaticStyleThreshold;
    }

    /// <summary>
    /// The new offer, the pending flag and the next due day are all stored before the mail is
    /// added, so on the next day boundary Update's pending and due-day checks see the new catalog.
    /// </summary>
    public static void SendCatalog(GameWorld world, bool isIntro)
    {
        var entries = BuildRandomCatalog();
        // PendingEntries is get-only, so it is cleared and refilled in place rather than replaced.
        world.MarshallCarter.PendingEntries.Clear();
        world.MarshallCarter.PendingEntries.AddRange(entries);
        world.MarshallCarter.CatalogPending = true;
        world.MarshallCarter.LastCatalogMinute = world.GameMinute;
        world.MarshallCarter.NextCatalogDueDay = world.GameDay + Random.Shared.Next(
            McdBalance.CatalogMinIntervalDays,
            McdBalance.CatalogMaxIntervalDays + 1);

        // The id includes GameMinute and is stored so the pending catalog can be matched to its
        // mail.
        var mailId = $"mail.mcd.catalog.{world.GameMinute}";
        world.MarshallCarter.PendingCatalogMailId = mailId;

        if (isIntro)
            world.MarshallCarter.IntroMailSent = true;

        // Besides the formatted body, the mail lists the offered goods as enum names in
        // McdCatalogEntries.
        world.Mails.Add(new MailMessage
        {
            Id = mailId,
            Sender = "MC&D Liaison",
            Subject = isIntro
                ? "Marshall Carter & Dark — 贵宾目录"
                : "MC&D 季度目录更新",
            Body = NarrativeCatalog.FormatMcdCatalogMail(entries),
            GameMinute = world.GameMinute,
            IsMcdCatalog = true,
            McdCatalogEntries = entries.Select(e => e.Goods.ToString()).ToList()
        });

        world.AddEvent("MC&D 目录", "Marshall Carter & Dark 联络处发来异常违禁品目录。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        Broadcast(world, "MCD-CATALOG-01", "Marshall Carter and Dark catalog received. Review via secure mail channel.");
    }

    /// <summary>每季度 2–3 条，从四种异物中随机，本条目内同一物品不会重复。</summary>
    public static List<McdCatalogEntry> BuildRandomCatalog()
    {
        var pool = new[]
        {
            new McdCatalogEntry
            {
                Goods = McdCatalogGoods.MemeticBuffer,
                Cost = McdBalance.MemeticBufferCost,
                HiddenDebt = McdBalance.MemeticBufferCost
            },
            new McdCatalogEntry
            {
                Goods = McdCatalogGoods.DualAuthUpgradeKit,
                Cost = McdBalance.DualAuthKitCost,
                HiddenDebt = McdBalance.DualAuthKitCost
            },
            new McdCatalogEntry
            {
                Goods = McdCatalogGoods.SisterSiteIntel,
                Cost = McdBalance.SisterSiteIntelCost,
                HiddenDebt = McdBalance.SisterSiteIntelCost
            },
            new McdCatalogEntry
            {
                Goods = McdCatalogGoods.AnomalousSpecimen,
                Cost = McdBalance.AnomalousSpecimenCost,
                HiddenDebt = McdBalance.AnomalousSpecimenCost
            }
        };

        // Next(2, 4) yields 2 or 3. Ordering the four-item pool by a fresh random key shuffles it,
        // so Take returns distinct goods.
        var count = Random.Shared.Next(2, 4);
        return pool.OrderBy(_ => Random.Shared.Next()).Take(count).ToList();
    }

    /// <summary>
    /// Enqueues with the lowercased code as key and passes 720 through. Unlike
    /// McdExposureSystem.Announce, it does not check or mark a response cooldown itself.
    /// </summary>
    private static void Broadcast(GameWorld world, string code, string message)
    {
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "注意。",
            Message = message,
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, code.ToLowerInvariant(), 720);
    }
}

/// <summary>MC&amp;D 后续审计袭击</summary>
public static class McdExposureSystem
{
    /// <summary>
    /// An audit rating below this adds 0.10 to the exposure chance. It is separate from the catalog
    /// unlock threshold of 50.
    /// </summary>
    private const int AuditThreshold = 40;
    /// <summary>
    /// The minimum number of days between surprise audits, measured from
    /// Finance.LastSurpriseAuditDay.
    /// </summary>
    private const int CooldownDays = 45;
    private const int CassieCooldownMinutes = 720;

    /// <summary>
    /// Measure expiry is ticked before the debt check, so timed effects still expire when there is
    /// no hidden debt.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.GameMinute % McdBalance.MinutesPerGameDay != 0)
            return;

        McdTradeSystem.TickMeasureExpiry(world);

        if (world.MarshallCarter.HiddenMcdDebt <= 0)
            return;

        // A value of -1 means no audit has happened yet. Otherwise an audit on day 60 blocks
        // exposure through day 104.
        if (world.Finance.LastSurpriseAuditDay >= 0 &&
            world.GameDay - world.Finance.LastSurpriseAuditDay < CooldownDays)
            return;

        var lowAudit = world.SiteAuditRating < AuditThreshold;
        // When the audit rating is 40 or higher, only a positive ExposureRiskBonus allows a roll.
        if (!lowAudit && world.MarshallCarter.ExposureRiskBonus <= 0f)
            return;

        // The chance is 0.25 plus the bonus, plus 0.10 when audit is low; a bonus of 0.08 with a
        // low rating gives 0.43, and exposure fires when NextDouble is below it.
        var riskRoll = 0.25 + world.MarshallCarter.ExposureRiskBonus;
        if (lowAudit)
            riskRoll += 0.10;

        if (Random.Shared.NextDouble() >= riskRoll)
            return;

        TriggerMcdExposure(world);
    }

    public static void TriggerMcdExposure(GameWorld world)
    {
        // The audit day is recorded first, so the 45-day cooldown applies whether or not the
        // settlement is paid.
        world.Finance.LastSurpriseAuditDay = world.GameDay;

        var hidden = world.MarshallCarter.HiddenMcdDebt;
        var settlement = hidden * McdBalance.SettlementMultiplier;

        Announce(world, "MCD-EXPOSURE-01",
            "Marshall Carter and Dark transactions exposed. Hidden debt subject to audit settlement.");

        world.AddEvent("MC&D 暴露",
            $"MC&D 账外交易遭突击审计：隐藏负债 ¥{hidden:N0}，清算 ¥{settlement:N0}。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mcd.exposure.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "突击审计 — MC&D 账外交易清算",
            Body = $"财政部门发现 Marshall Carter & Dark 账外交易记录。须立即支付 ¥{settlement:N0}（负债 ¥{hidden:N0} × 1.5）。" +
                   "余额不足将触发 O5 专项审查与伦理重案。",
            GameMinute = world.GameMinute
        });

        // When the balance covers the settlement, it is paid in full, the debt and risk bonus are
        // cleared, and the audit rating drops by 12.
        if (world.Balance >= settlement)
        {
            world.Balance -= settlement;
            ClearMcdDebt(world);
            AuditSystem.AdjustRating(world, -12, "MC&D 账外交易清算");
            Announce(world, "MCD-EXPOSURE-02", "MC&D hidden debt settled. Audit records updated.");
            return;
        }

        // When the balance cannot cover it, the same 12-point drop applies, along with a review
        // started with 14 and an ethics case.
        AuditSystem.AdjustRating(world, -12, "MC&D 账外 — 无力偿付");
        AuditSystem.StartFoundationReview(world, 14);
        EthicsSystem.OpenMarshallCarterTrade(world);
        // Subtracts the balance only when it is positive: 100,000 becomes 0, while -5,000 stays
        // -5,000.
        world.Balance -= Math.Max(0m, world.Balance);
        // The debt and risk bonus are cleared on both paths, so one exposure ends the current
        // debt.
        ClearMcdDebt(world);
        Announce(world, "MCD-EXPOSURE-02", "MC&D settlement failed. O5 review initiated.");
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.MarshallCarter.HiddenMcdDebt <= 0)
            return "无 MC&D 负债";
        var debt = world.MarshallCarter.HiddenMcdDebt;
        return $"MC&D 负债 ¥{debt:N0} · 清算 ¥{debt * McdBalance.SettlementMultiplier:N0}";
    }

    private static void ClearMcdDebt(GameWorld world)
    {
        world.MarshallCarter.HiddenMcdDebt = 0;
        world.MarshallCarter.ExposureRiskBonus = 0f;
    }

    /// <summary>
    /// Skips the announcement while this key is within its 720-minute response cooldown; otherwise
    /// marks it and enqueues. The paid and unpaid outcomes share the MCD-EXPOSURE-02 key.
    /// </summary>
    private static void Announce(GameWorld world, string code, string message)
    {
        var key = code.ToLowerInvariant();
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

public sealed class McdCatalogEntry
{
    public McdCatalogGoods Goods { get; init; }
    public decimal Cost { get; init; }
    public decimal HiddenDebt { get; init; }
}

/// <summary>
/// Per-world state read and written by the catalog and exposure systems above; -1 marks days and
/// minutes that are not set.
/// </summary>
public sealed class MarshallCarterState
{
    public decimal HiddenMcdDebt { get; set; }
    public long LastCatalogMinute { get; set; } = -1;
    public int NextCatalogDueDay { get; set; } = -1;
    public int TotalPurchases { get; set; }
    public int DeclineCount { get; set; }
    public int DeclineCooldownUntilDay { get; set; } = -1;
    public bool IntroMailSent { get; set; }
    public bool CatalogPending { get; set; }
    public string? PendingCatalogMailId { get; set; }
    public List<McdCatalogEntry> PendingEntries { get; } = [];

    /// <summary>记忆简报：研究 15% 提速生效至</summary>
    public long MemeticBufferUntilMinute { get; set; } = -1;

    /// <summary>姐妹站情报：资金 +5% 生效至</summary>
    public long SisterSiteIntelUntilMinute { get; set; } = -1;

    /// <summary>双权限升级：绑定设施</summary>
    public Guid? DualAuthKitRoomId { get; set; }

    public long DualAuthKitUntilMinute { get; set; } = -1;

    /// <summary>异常样本：突击审计概率增量</summary>
    public float ExposureRiskBonus { get; set; }

    /// <summary>
    /// Restores every property to its initial value, including the -1 markers, and empties
    /// PendingEntries in place.
    /// </summary>
    public void Reset()
    {
        HiddenMcdDebt = 0;
        LastCatalogMinute = -1;
        NextCatalogDueDay = -1;
        TotalPurchases = 0;
        DeclineCount = 0;
        DeclineCooldownUntilDay = -1;
        IntroMailSent = false;
        CatalogPending = false;
        PendingCatalogMailId = null;
        PendingEntries.Clear();
        MemeticBufferUntilMinute = -1;
        SisterSiteIntelUntilMinute = -1;
        DualAuthKitRoomId = null;
        DualAuthKitUntilMinute = -1;
        ExposureRiskBonus = 0f;
    }
}
