/*
 * Advances supply stocks once per tick. It adds water from powered, finished water rooms, and
 * supplies from production rooms scaled by staff efficiency and the 001 multiplier. It adds
 * medical supplies from clinics that have a medic on their floor. Every gain is capped at the same
 * stock cap, which is 500 plus warehouse bonuses. It then removes food in canteens at the ration
 * multiplier and drains water by staff count. Other systems read the derived values, such as
 * income bonus, treatment efficiency and the research multiplier.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class LogisticsSystem
{
    // Produced per minute per producing room.
    const int WaterPlantOutputPerTick      = 2;  // plant → clean water
    /// <summary>
    /// Supplies are scaled by staff efficiency and the 001 multiplier, then truncated to an int.
    /// </summary>
    const int WorkshopOutputPerTick        = 3;  // workshop → supplies

    // Consumed or produced per minute.
    const int CanteenConsumptionPerTick    = 1;  // canteen → food rations
    const int ClinicMedicalOutputPerTick   = 1;  // clinic → medical supplies
    const int MedicalConsumptionPerTreatmentTick = 1; // per personnel under treatment
    const int PersonnelWaterDrainPerTick   = 1;  // DClass + researchers drink per minute

    /// <summary>
    /// Each finished warehouse adds 80 plus 40 per upgrade level. Example: one warehouse at level 2
    /// gives 500 + 120 = 620.
    /// </summary>
    const int BaseStockCap                 = 500;
    const int WarehouseCapBonus            = 80;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Efficiency scales only the supply gain; water and medical output ignore it.
        float efficiency = StaffQuotaSystem.GetProductionEfficiency(world);
        int stockCap = GetStockCap(world);

        // Water production
        int waterRooms = world.GetAllRooms()
            .Where(r => r.Powered && !r.IsUnderConstruction && r.DefinitionId == "room.utility.water")
            .Count();
        // Example: 2 water rooms over 5 minutes add 20, capped at the stock cap.
        if (waterRooms > 0)
            world.CleanWater = Math.Min(stockCap,
                world.CleanWater + deltaMinutes * waterRooms * WaterPlantOutputPerTick);

        // Supply production
        int workshopRooms = world.GetAllRooms()
            .Where(r => r.Powered && !r.IsUnderConstruction &&
                        (world.RoomRegistry.GetRoom(r.DefinitionId)?.Tags
                            .HasFlag(RoomTags.Production) ?? false))
            .Count();
        // Example: 3 production rooms, 5 minutes, efficiency 0.8 and a multiplier of 1 give
        // (int)36 = 36.
        if (workshopRooms > 0)
            world.Supplies = Math.Min(stockCap,
                world.Supplies + (int)(deltaMinutes * workshopRooms * WorkshopOutputPerTick * efficiency
                    * Scp001ExFactorySystem.GetLogisticsMultiplier(world)));

        ProduceMedicalSupplies(world, deltaMinutes, stockCap);

        // Food consumption
        int canteenRooms = world.GetAllRooms()
            .Where(r => r.Powered && !r.IsUnderConstruction &&
                        (world.RoomRegistry.GetRoom(r.DefinitionId)?.Tags
                            .HasFlag(RoomTags.Food) ?? false))
            .Count();
        // Math.Min keeps the rations from going below zero. Example: 2 canteens over 5 minutes at
        // a multiplier of 1.5 consume 15.
        if (canteenRooms > 0 && world.FoodRations > 0)
        {
            int consumed = Math.Min(world.FoodRations,
                (int)(deltaMinutes * canteenRooms * GetFoodConsumptionMultiplier(world)));
            world.FoodRations -= consumed;
        }

        // Water drain per staff
        DrainWaterForPersonnel(world, deltaMinutes);
    }

    public static float GetFoodConsumptionMultiplier(GameWorld world) =>
        RationLevelSystem.GetFoodConsumptionMultiplier(world.Logistics.RationLevel);

    /// <summary>
    /// Warehouses under construction are skipped; power is not required.
    /// </summary>
    public static int GetStockCap(GameWorld world)
    {
        int warehouseBonus = 0;
        foreach (var room in world.GetAllRooms())
        {
            if (room.IsUnderConstruction || room.DefinitionId != "room.storage.warehouse")
                continue;
            warehouseBonus += WarehouseCapBonus + (room.UpgradeLevel * 40);
        }

        return BaseStockCap + warehouseBonus;
    }

    /// <summary>
    /// Each supply is worth 5 (divided by 20, times 100). Example: 200 supplies give 1000.
    /// </summary>
    public static decimal GetSupplyIncomeBonus(GameWorld world) =>
        Math.Min(world.Supplies / 20m * 100m, 5000m); // up to 5000 extra per day at 1000 supplies

    /// <summary>
    /// Example: with no medical supplies the result is 0.4 times the poison multiplier.
    /// </summary>
    public static float GetMedicalTreatmentEfficiency(GameWorld world) =>
        (world.Logistics.MedicalSupplies > 0 ? 1f : 0.4f)
        * ChaosInsurgency.CiSupplyPoisonSystem.GetMedicalEfficiencyMultiplier(world);

    /// <summary>
    /// All or nothing: if stock is short, it returns false and leaves the stock unchanged.
    /// </summary>
    public static bool TryConsumeMedicalSupplies(GameWorld world, int amount)
    {
        if (world.Logistics.MedicalSupplies < amount)
            return false;
        world.Logistics.MedicalSupplies -= amount;
        return true;
    }

    /// <summary>
    /// An active riot returns 0 before pressure is checked.
    /// </summary>
    public static float GetDClassResearchMultiplier(GameWorld world)
    {
        if (world.Logistics.DClassRiotActive)
            return 0f;

        var p = world.Logistics.DClassUnrestPressure;
        return p >= 40f ? 0.9f : 1f;
    }

    internal static int MedicalConsumptionPerTick => 1;

    static void ProduceMedicalSupplies(GameWorld world, int deltaMinutes, int stockCap)
    {
        var clinics = world.GetAllRooms()
            .Where(r => r.Powered && !r.IsUnderConstruction)
            .Where(r => world.RoomRegistry.GetRoom(r.DefinitionId) is { Tags: var tags }
                       && tags.HasFlag(RoomTags.Medical))
            .ToList();

        if (clinics.Count == 0)
            return;

        // Counts clinics that have at least one medic on their floor, not medics. Two medics
        // sharing one clinic's floor still count as 1.
        int medics = clinics.Count(clinic =>
            world.Personnel.Any(p => p.Type == PersonnelType.Medic &&
                p.Floor == world.GetStructureFloor(clinic.InstanceId)));
        if (medics <= 0)
            return;

        world.Logistics.MedicalSupplies = Math.Min(
            stockCap,
            world.Logistics.MedicalSupplies + deltaMinutes * medics * ClinicMedicalOutputPerTick);
    }

    /// <summary>
    /// Below 10 water nothing drains. Otherwise the drain is delta times max(1, staff/4), capped at
    /// the water on hand. Example: 10 staff over 5 minutes drain 10; 3 staff still drain 5.
    /// </summary>
    static void DrainWaterForPersonnel(GameWorld world, int deltaMinutes)
    {
        if (world.CleanWater < 10)
            return;

        int active = world.Personnel.Count(p => !p.Evacuated);
        if (active == 0) return;

        // Slow drain: 1 water per 4 staff per minute
        int drain = Math.Min(world.CleanWater, deltaMinutes * Math.Max(1, active / 4));
        world.CleanWater -= drain;
    }

    public static void ReplenishMonthly(GameWorld world)
    {
    }
}
