/*
 * Derives a water crisis level from whether a built, powered water plant room exists and from the
 * clean water stock. Update publishes it as a flag on world.Logistics, and it also maps to a
 * mental stress multiplier.
 */
namespace FendeZa.Core.Simulation;

public static class WaterCirculationSystem
{
    const int LowStockThreshold = 10;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var level = GetWaterCrisisLevel(world);
        world.Logistics.WaterCrisisActive = level != WaterCrisisLevel.None;
    }

    public static bool IsWaterPlantOperational(GameWorld world)
        => world.GetAllRooms().Any(r =>
            r.DefinitionId == "room.utility.water" && !r.IsUnderConstruction && r.Powered);

    /// <summary>
    /// A downed plant outranks low stock; while the plant runs, 9 units of clean water is LowStock
    /// and 10 is None.
    /// </summary>
    public static WaterCrisisLevel GetWaterCrisisLevel(GameWorld world)
    {
        if (!IsWaterPlantOperational(world))
            return WaterCrisisLevel.PlantDown;
        if (world.CleanWater < LowStockThreshold)
            return WaterCrisisLevel.LowStock;
        return WaterCrisisLevel.None;
    }

    public static float GetMentalStressMultiplier(GameWorld world)
        => GetWaterCrisisLevel(world) switch
        {
            WaterCrisisLevel.LowStock => 1.35f,
            WaterCrisisLevel.PlantDown => 1.8f,
            _ => 1f
        };
}
