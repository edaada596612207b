/*
 * Lets food and medical stock spoil over time while storage is overstocked or has no powered
 * warehouse. Update adds to one accumulator per resource each minute at a rate from
 * GetSpoilageMultiplier, and applies a loss once an accumulator reaches 100. When a resource is
 * not spoiling, its accumulator instead drains at 0.5 per minute, never below zero. Each loss
 * lowers the audit rating, logs an event and may queue a CASSIE warning; food losses can also make
 * staff ill.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class MaterialSpoilageSystem
{
    private const float OverstockRatio = 0.85f;
    private const float SpoilageThreshold = 100f;
    private const int CooldownMinutes = 720;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var cap = LogisticsSystem.GetStockCap(world);
        // A cap of zero or less skips everything, and the accumulators are left unchanged.
        if (cap <= 0) return;

        var foodMult = GetSpoilageMultiplier(world, world.FoodRations, cap);
        if (foodMult > 0f)
        {
            // For example, a multiplier of 0.2 means the accumulator reaches 100 after 500
            // minutes.
            world.Logistics.FoodSpoilageAccumulator += deltaMinutes * foodMult;
            if (world.Logistics.FoodSpoilageAccumulator >= SpoilageThreshold)
                ApplyFoodSpoilage(world);
        }
        else
        {
            world.Logistics.FoodSpoilageAccumulator =
                Math.Max(0f, world.Logistics.FoodSpoilageAccumulator - deltaMinutes * 0.5f);
        }

        var medMult = GetSpoilageMultiplier(world, world.Logistics.MedicalSupplies, cap);
        if (medMult > 0f)
        {
            world.Logistics.MedicalSpoilageAccumulator += deltaMinutes * medMult;
            if (world.Logistics.MedicalSpoilageAccumulator >= SpoilageThreshold)
                ApplyMedicalSpoilage(world);
        }
        else
        {
            world.Logistics.MedicalSpoilageAccumulator =
                Math.Max(0f, world.Logistics.MedicalSpoilageAccumulator - deltaMinutes * 0.5f);
        }
    }

    private static float GetSpoilageMultiplier(GameWorld world, int stock, int cap)
    {
        float mult = 0f;
        // Overstock, meaning more than 85% of the cap, adds 0.08. Having no powered warehouse
        // anywhere adds 0.12 and affects food and medical alike. With both and a ration multiplier
        // of 1, the result is 0.2; with neither, it is 0 and stock does not spoil.
        if (stock > cap * OverstockRatio)
            mult += 0.08f;

        var powered = HasPoweredWarehouse(world);
        if (!powered)
            mult += 0.12f;

        mult *= RationLevelSystem.GetSpoilageRateMultiplier(world.Logistics.RationLevel);
        return mult;
    }

    private static bool HasPoweredWarehouse(GameWorld world)
    {
        return world.GetAllRooms().Any(r =>
            !r.IsUnderConstruction &&
            r.DefinitionId == "room.storage.warehouse" &&
            r.Powered);
    }

    private static void ApplyFoodSpoilage(GameWorld world)
    {
        // Loses a tenth of the rations, but at least 3. For example, 50 rations lose 5 and 20 lose
        // 3; the result never drops below 0.
        var loss = Math.Max(3, world.FoodRations / 10);
        world.FoodRations = Math.Max(0, world.FoodRations - loss);
        world.Logistics.FoodSpoilageAccumulator = 0f;
        AuditSystem.AdjustRating(world, -2, "口粮腐败");
        world.Logistics.LastSpoilageEventDay = world.GameDay;
        world.AddEvent("物资腐败", $"仓储超载或断电导致口粮腐败，损失 {loss} 单位。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        TrySpreadFoodborneIllness(world);

        // Food and medical spoilage share the "log:spl" cooldown key, so at most one spoilage
        // announcement is made per 720 game minutes.
        if (world.Cassie.IsOnResponseCooldown("log:spl", world.GameMinute, CooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown("log:spl", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "LOG-SPL-01",
            Headline = "警告。",
            Message = "口粮腐败事件。请检查仓储供电与库存容量。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, "log:spl", CooldownMinutes);
    }

    private static void ApplyMedicalSpoilage(GameWorld world)
    {
        // Loses a twelfth of the medical supplies, but at least 2. For example, 60 supplies lose
        // 5. Unlike food spoilage, this does not spread illness.
        var loss = Math.Max(2, world.Logistics.MedicalSupplies / 12);
        world.Logistics.MedicalSupplies = Math.Max(0, world.Logistics.MedicalSupplies - loss);
        world.Logistics.MedicalSpoilageAccumulator = 0f;
        AuditSystem.AdjustRating(world, -2, "医疗耗材腐败");
        world.Logistics.LastSpoilageEventDay = world.GameDay;
        world.AddEvent("物资腐败", $"医疗耗材腐败，损失 {loss} 单位。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);

        if (world.Cassie.IsOnResponseCooldown("log:spl", world.GameMinute, CooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown("log:spl", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "LOG-SPL-01",
            Headline = "警告。",
            Message = "医疗耗材腐败。请恢复仓储供电并降低库存压力。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, "log:spl", CooldownMinutes);
    }

    private static void TrySpreadFoodborneIllness(GameWorld world)
    {
        foreach (var person in world.Personnel.Where(p => p.Type != PersonnelType.DClass))
        {
            // Only non-D-Class staff with no injury and hunger of 40 or less are affected.
            if (person.Injury != InjuryLevel.None || person.Hunger > 40f)
                continue;

            person.Injury = InjuryLevel.Minor;
            // Health becomes the larger of 20 and health minus 8; for example, 50 becomes 42.
            person.Health = Math.Max(20f, person.Health - 8f);
        }
    }
}
