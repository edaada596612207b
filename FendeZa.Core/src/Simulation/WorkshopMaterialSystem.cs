/*
 * Adds building materials each update from powered, finished production rooms, with the stock
 * capped by a base value plus warehouse bonuses. The stock then acts as a build discount: callers
 * read it with GetAvailableBuildDiscount and subtract it with ConsumeBuildDiscount.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 车间自产建筑材料（~40%），仓储为补充形式（站点规格书 §4.4）。
/// </summary>
public static class WorkshopMaterialSystem
{
    private const float MaterialShare = 0.4f;
    private const int BaseMaterialCap = 200;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        float efficiency = StaffQuotaSystem.GetProductionEfficiency(world)
                           * Scp217ClockworkSystem.GetProductionPenalty(world);
        int workshops = world.GetAllRooms().Count(r =>
        {
            var room = r;
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            return room.Powered && !room.IsUnderConstruction &&
                   def != null && def.Tags.HasFlag(RoomTags.Production);
        });
        if (workshops <= 0) return;

        // Example: 10 minutes × 2 workshops × 3 × efficiency 1 × 0.4 × multiplier 1 = 24. The int
        // cast truncates, so small deltas at low efficiency yield 0.
        int produced = (int)(deltaMinutes * workshops * 3 * efficiency * MaterialShare *
                             Scp001ExFactorySystem.GetProductionMultiplier(world));
        if (produced <= 0) return;

        int cap = GetMaterialCap(world);
        // If the stock already exceeds a lower cap, Min also pulls it down to that cap.
        world.Logistics.BuildingMaterials = Math.Min(cap, world.Logistics.BuildingMaterials + produced);
    }

    public static int GetMaterialCap(GameWorld world)
    {
        int bonus = 0;
        foreach (var room in world.GetAllRooms())
        {
            if (room.IsUnderConstruction || room.DefinitionId != "room.storage.warehouse")
                continue;
            // Two finished warehouses at upgrade levels 0 and 1 add 40 + 60, giving a cap of 300.
            bonus += 40 + room.UpgradeLevel * 20;
        }

        return BaseMaterialCap + bonus;
    }

    /// <summary>建造折扣（半成品材料，沿用原 StorageMaterials 平衡值）。</summary>
    public static int GetAvailableBuildDiscount(GameWorld world, int cost)
    {
        if (world.Logistics.BuildingMaterials <= 0) return 0;
        // The discount cap is the larger of 500 and 15% of cost: a cost of 2,000 gives 500, and a
        // cost of 10,000 gives 1,500.
        int cap = (int)Math.Max(500, cost * 0.15m);
        return Math.Min(world.Logistics.BuildingMaterials, cap);
    }

    public static void ConsumeBuildDiscount(GameWorld world, int amount)
    {
        if (amount <= 0) return;
        world.Logistics.BuildingMaterials = Math.Max(0, world.Logistics.BuildingMaterials - amount);
    }
}
