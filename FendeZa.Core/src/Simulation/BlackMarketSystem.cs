/*
 * Lets the site buy contraband supplies for a fixed 50,000 when the audit rating is below 45, the
 * balance is at least 80,000, and the 7-day cooldown has passed. CanPurchase and
 * GetUnavailableReason test the same conditions in the same order, so the reason names the first
 * one that fails. TryPurchase charges the balance, adds the same amount to hidden debt and tops up
 * one stock up to its cap. From the second purchase onward, every purchase calls the ethics
 * system's black-market procurement opener.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 黑市采购（布局·物流）：审计低时可购违禁医疗/建材；挪用记账。
/// </summary>
public static class BlackMarketSystem
{
    private const int AuditThreshold = 45;
    private static readonly decimal MinBalance = 80_000m;
    private static readonly decimal PurchaseCost = 50_000m;
    private const long PurchaseCooldownMinutes = 10080; // 7 天

    public static bool CanPurchase(GameWorld world)
    {
        if (world.SiteAuditRating >= AuditThreshold)
            return false;
        if (world.Balance < MinBalance)
            return false;
        // A negative LastBlackMarketMinute means no purchase has been made yet. After a purchase
        // at minute 20,000, the next one is allowed from minute 30,080.
        if (world.Logistics.LastBlackMarketMinute >= 0 &&
            world.GameMinute - world.Logistics.LastBlackMarketMinute < PurchaseCooldownMinutes)
            return false;
        return true;
    }

    public static string GetUnavailableReason(GameWorld world)
    {
        if (world.SiteAuditRating >= AuditThreshold)
            return "审计评级过高，黑市通道不可用。";
        if (world.Balance < MinBalance)
            return "资金不足（需 ¥80,000）。";
        if (world.Logistics.LastBlackMarketMinute >= 0 &&
            world.GameMinute - world.Logistics.LastBlackMarketMinute < PurchaseCooldownMinutes)
            return "黑市联络人冷却中。";
        return "";
    }

    public static bool TryPurchase(GameWorld world, BlackMarketGoods goods)
    {
        if (!CanPurchase(world))
            return false;
        if (world.Balance < PurchaseCost)
            return false;

        world.Balance -= PurchaseCost;
        world.Logistics.LastBlackMarketMinute = world.GameMinute;
        world.Logistics.BlackMarketPurchases++;
        // The spent amount is also accumulated as hidden debt, separately from the balance
        // deduction.
        world.Logistics.HiddenBlackMarketDebt += PurchaseCost;

        // Medical and general supplies are capped by the logistics stock cap, building materials
        // by the workshop cap. For example, with 90 medical supplies and a cap of 100, the result
        // is 100 rather than 110.
        var cap = LogisticsSystem.GetStockCap(world);
        switch (goods)
        {
            case BlackMarketGoods.Medical:
                world.Logistics.MedicalSupplies = Math.Min(cap, world.Logistics.MedicalSupplies + 20);
                break;
            case BlackMarketGoods.BuildingMaterials:
                world.Logistics.BuildingMaterials = Math.Min(WorkshopMaterialSystem.GetMaterialCap(world), world.Logistics.BuildingMaterials + 15);
                break;
            // Any value other than Medical or BuildingMaterials adds 40 general supplies.
            default:
                world.Supplies = Math.Min(cap, world.Supplies + 40);
                break;
        }

        world.AddEvent(
            "黑市采购",
            $"通过秘密渠道采购违禁收容材料（{GetGoodsLabel(goods)}），花费 ¥{PurchaseCost:N0}。",
            Events.GameEventSeverity.Warning);

        // 累计两次采购后开启黑市采购事项
        if (world.Logistics.BlackMarketPurchases >= 2)
            EthicsSystem.OpenBlackMarketProcurement(world);

        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 4);
        return true;
    }

    public static string GetGoodsLabel(BlackMarketGoods goods) => goods switch
    {
        BlackMarketGoods.Medical => "医疗耗材",
        BlackMarketGoods.BuildingMaterials => "建材",
        _ => "综合补给"
    };
}
