/*
 * Handles the player's answer to a pending MC&D catalog mail. TryApplyChoice, called from the
 * mail, and TryAcceptFromFinance both route to TryAccept or TryDecline. These check their
 * preconditions before changing any state, and on success they mark the mail answered and clear
 * the pending catalog in world.MarshallCarter. A purchase deducts the balance, adds hidden debt,
 * applies a timed effect stored as an absolute expiry minute, and may open an ethics case. The
 * multiplier getters and TickMeasureExpiry compare those expiry minutes with world.GameMinute, so
 * TickMeasureExpiry must run repeatedly for the dual-auth measure to be removed.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.MarshallCarter;

public static class McdTradeSystem
{
    public static bool TryApplyChoice(
        GameWorld world,
        MailMessage mail,
        McdCatalogChoice choice,
        McdCatalogGoods? selectedGoods,
        out string reason)
    {
        reason = null;
        if (!mail.IsMcdCatalog)
        {
            reason = "非 MC&D 目录邮件。";
            return false;
        }

        // Each successful path sets McdChoiceTaken, so this check lets a mail be answered only
        // once.
        if (mail.McdChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        switch (choice)
        {
            case McdCatalogChoice.Accept:
                return TryAccept(world, mail, selectedGoods, negotiate: false, out reason);
            case McdCatalogChoice.Negotiate:
                return TryAccept(world, mail, selectedGoods, negotiate: true, out reason);
            case McdCatalogChoice.Decline:
                return TryDecline(world, mail, out reason);
            // An unrecognised choice returns false and leaves reason null.
            default:
                return false;
        }
    }

    public static bool TryAcceptFromFinance(
        GameWorld world,
        McdCatalogGoods goods,
        out string reason)
    {
        reason = null;
        // This path checks the pending-catalog state in MarshallCarter instead of the mail flags
        // that TryApplyChoice checks.
        if (!McdCatalogSystem.IsUnlocked(world))
        {
            reason = "MC&D 联络渠道尚未解锁。";
            return false;
        }

        if (!world.MarshallCarter.CatalogPending)
        {
            reason = "当前无待处理的 MC&D 目录。";
            return false;
        }

        // FirstOrDefault gives null when no mail has the pending id, for example when
        // PendingCatalogMailId is null.
        var mail = world.Mails.FirstOrDefault(
            m => m.Id == world.MarshallCarter.PendingCatalogMailId);
        if (mail is null)
        {
            reason = "目录邮件不可用。";
            return false;
        }

        return TryAccept(world, mail, goods, negotiate: false, out reason);
    }

    private static bool TryAccept(
        GameWorld world,
        MailMessage mail,
        McdCatalogGoods? selectedGoods,
        bool negotiate,
        out string reason)
    {
        reason = null;
        if (selectedGoods is null)
        {
            reason = "须选择目录商品。";
            return false;
        }

        var entry = world.MarshallCarter.PendingEntries
            .FirstOrDefault(e => e.Goods == selectedGoods.Value);
        if (entry is null)
        {
            reason = "所选商品不在当前目录中。";
            return false;
        }

        // Negotiating needs an audit rating of at least 35 and pays 85% of the entry cost; an
        // entry costing 200,000 is bought for 170,000.
        if (negotiate && world.SiteAuditRating < 35)
        {
            reason = $"压价谈判需要审计 ≥{35}。";
            return false;
        }

        var price = negotiate ? entry.Cost * 0.85m : entry.Cost;
        // The balance is checked against the price after any discount.
        if (world.Balance < price)
        {
            reason = $"资金不足（需 ¥{price:N0}）。";
            return false;
        }

        // State changes only after every check has passed, so a failed attempt leaves the world
        // unchanged.
        world.Balance -= price;
        world.MarshallCarter.HiddenMcdDebt += entry.HiddenDebt;
        world.MarshallCarter.TotalPurchases++;

        mail.McdChoiceTaken = true;
        mail.McdChoiceKind = negotiate ? McdCatalogChoice.Negotiate : McdCatalogChoice.Accept;
        mail.McdSelectedGoods = selectedGoods;

        // Clearing the pending catalog closes it for both entry points; a later
        // TryAcceptFromFinance then fails the CatalogPending check.
        world.MarshallCarter.CatalogPending = false;
        world.MarshallCarter.PendingCatalogMailId = null;
        world.MarshallCarter.PendingEntries.Clear();

        // Each negotiated purchase adds another 0.10 to the exposure risk bonus.
        if (negotiate)
            world.MarshallCarter.ExposureRiskBonus += 0.10f;

        // TotalPurchases was raised above, so MaybeOpenEthics sees a count of 1 on the first
        // purchase.
        ApplyGoodsEffect(world, entry.Goods);
        MaybeOpenEthics(world, entry.Goods);

        world.AddEvent(
            "MC&D 交易",
            $"通过 Marshall Carter & Dark 购入 {GetGoodsLabel(entry.Goods)}，花费 ¥{price:N0}。",
            GameEventSeverity.Warning,
            category: GameEventCategory.Unknown);

        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 5);
        return true;
    }

    private static bool TryDecline(GameWorld world, MailMessage mail, out string reason)
    {
        reason = null;
        // Declining has no checks of its own and always succeeds once TryApplyChoice's mail checks
        // pass.
        mail.McdChoiceTaken = true;
        mail.McdChoiceKind = McdCatalogChoice.Decline;

        world.MarshallCarter.CatalogPending = false;
        world.MarshallCarter.PendingCatalogMailId = null;
        world.MarshallCarter.PendingEntries.Clear();
        world.MarshallCarter.DeclineCount++;
        world.MarshallCarter.DeclineCooldownUntilDay =
            world.GameDay + 14;

        AuditSystem.AdjustRating(world, 3, "拒绝 MC&D 目录并上报安保");
        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Ethical, 3);
        return true;
    }

    private static void ApplyGoodsEffect(GameWorld world, McdCatalogGoods goods)
    {
        // Each expiry is now plus days times 1440 minutes; the buffer's 14 days give 20,160
        // minutes. The L suffix makes the arithmetic long.
        var now = world.GameMinute;
        switch (goods)
        {
            case McdCatalogGoods.MemeticBuffer:
                world.MarshallCarter.MemeticBufferUntilMinute = now + 14 * 24 * 60L;
                break;
            case McdCatalogGoods.DualAuthUpgradeKit:
                ApplyDualAuthKit(world, now);
                break;
            case McdCatalogGoods.SisterSiteIntel:
                world.MarshallCarter.SisterSiteIntelUntilMinute = now + 21 * 24 * 60L;
                // Adds 5 to CI pressure, capped at 100.
                world.CiInfiltrationPressure = Math.Min(100f, world.CiInfiltrationPressure + 5f);
                break;
            case McdCatalogGoods.AnomalousSpecimen:
                ApplyResearchBoost(world);
                world.SerpentsHand.McdSpecimenBonusUntilMinute = now + 7 * 24 * 60L;
                break;
        }
    }

    private static void ApplyDualAuthKit(GameWorld world, long now)
    {
        // Picks the first secure room holding an SCP whose ObjectClass equals "Keter" by exact
        // case. If no room matches, the method returns with no effect, after the price has already
        // been paid.
        var room = world.GetAllRooms()
            .Where(r => r.ContainmentStatus == ContainmentStatus.Secure
                        && !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => (Room: r, Scp: world.ScpRegistry.Get(r.AssignedScpId!)))
            .Where(x => x.Scp?.ObjectClass == "Keter")
            .Select(x => x.Room)
            .FirstOrDefault();
        if (room is null) return;

        // The check stops the same measure id from being added twice.
        if (!room.ActiveMeasureIds.Contains("dual-auth-safe"))
            room.ActiveMeasureIds.Add("dual-auth-safe");

        // The room id and expiry are stored so that TickMeasureExpiry can remove the measure after
        // 30 days.
        world.MarshallCarter.DualAuthKitRoomId = room.InstanceId;
        world.MarshallCarter.DualAuthKitUntilMinute = now + 30 * 24 * 60L;
    }

    private static void ApplyResearchBoost(GameWorld world)
    {
        // Adds 8% of the research cost to the active research with the highest cost, capped at
        // that cost; at cost 1000 and progress 950 the bonus is 80, and the result is min(1000,
        // 1030), which is 1000.
        if (world.ActiveResearchProgress.Count == 0) return;

        var techId = world.ActiveResearchProgress.Keys
            .Select(id => (id, def: world.TechRegistry.Get(id)))
            .Where(x => x.def is not null)
            .OrderByDescending(x => x.def!.ResearchCost)
            .Select(x => x.id)
            .FirstOrDefault();
        // Ids with no definition are skipped; if none resolve, techId is null and nothing changes.
        if (techId is null) return;

        var def = world.TechRegistry.Get(techId);
        if (def is null) return;

        // The int cast truncates, so a cost of 1010 gives 80.8, which becomes 80.
        var bonus = (int)(def.ResearchCost * 0.08f);
        world.ActiveResearchProgress[techId] = Math.Min(
            def.ResearchCost,
            world.ActiveResearchProgress[techId] + bonus);
    }

    private static void MaybeOpenEthics(GameWorld world, McdCatalogGoods goods)
    {
        // The count already includes this purchase, so every purchase from the second on opens the
        // ethics case. The first does so only for the specimen, with a 25% chance.
        if (world.MarshallCarter.TotalPurchases >= 2)
        {
            EthicsSystem.OpenMarshallCarterTrade(world);
            return;
        }

        if (goods == McdCatalogGoods.AnomalousSpecimen && Random.Shared.NextDouble() < 0.25)
            EthicsSystem.OpenMarshallCarterTrade(world);
    }

    /// <summary>记忆模因研究时长倍率（缓冲剂有效时 0.85）。</summary>
    public static float GetMemeticResearchMultiplier(GameWorld world)
    {
        // The comparison is strict, so at the exact expiry minute the multiplier is already back
        // to 1.
        if (world.GameMinute < world.MarshallCarter.MemeticBufferUntilMinute)
            return 0.85f;
        return 1f;
    }

    /// <summary>CI 资助倍率（情报包有效时 1.05）。</summary>
    public static float GetSisterSiteGrantMultiplier(GameWorld world)
    {
        if (world.GameMinute < world.MarshallCarter.SisterSiteIntelUntilMinute)
            return 1.05f;
        return 1f;
    }

    public static void TickMeasureExpiry(GameWorld world)
    {
        // This runs only while a room is tracked and its time has passed. If FindStructure returns
        // null, only the tracking is reset, to null and -1.
        if (world.MarshallCarter.DualAuthKitRoomId is { } roomId &&
            world.GameMinute >= world.MarshallCarter.DualAuthKitUntilMinute)
        {
            var room = world.FindStructure(roomId);
            room?.ActiveMeasureIds.Remove("dual-auth-safe");
            world.MarshallCarter.DualAuthKitRoomId = null;
            world.MarshallCarter.DualAuthKitUntilMinute = -1;
        }
    }

    /// <summary>
    /// An enum value not listed here falls back to its enum name.
    /// </summary>
    public static string GetGoodsLabel(McdCatalogGoods goods) => goods switch
    {
        McdCatalogGoods.MemeticBuffer => "模因缓冲剂",
        McdCatalogGoods.DualAuthUpgradeKit => "Keter 门禁升级件",
        McdCatalogGoods.SisterSiteIntel => "姐妹站情报包",
        McdCatalogGoods.AnomalousSpecimen => "实验性异常样本",
        _ => goods.ToString()
    };

    /// <summary>
    /// Unlisted goods cost 0. TryAccept charges the cost of the pending entry, not this table.
    /// </summary>
    public static decimal GetGoodsCost(McdCatalogGoods goods) => goods switch
    {
        McdCatalogGoods.MemeticBuffer => 180_000m,
        McdCatalogGoods.DualAuthUpgradeKit => 220_000m,
        McdCatalogGoods.SisterSiteIntel => 150_000m,
        McdCatalogGoods.AnomalousSpecimen => 280_000m,
        _ => 0m
    };
}
