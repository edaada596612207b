/*
 * Prices one step onto a grid cell for corridor path searches and checks conditions in a fixed
 * order. A terrain anomaly cell takes the anomaly cost. Next, a reality-weakened multiplier above
 * 1 scales the standard cost. Last, a backup evacuation cell costs less only when backup routes
 * are preferred and a lockdown or a sealed corridor is active.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

public static class CorridorRoutingPolicy
{
    public const int StandardCost = 10;
    public const int BackupPreferredCost = 4;

    public static bool HasActiveCorridorDisruption(GameWorld world)
        => world.Cassie.IsLockdownActive || world.Cassie.ResponseState.SealedCorridorCells.Count > 0;

    public static int GetCellCost(GameWorld world, SiteFloor floor, int x, int y, RoomRegistry registry,
        bool preferBackupRoutes)
    {
        var anomalyCost = Scp1812TerrainAnomalySystem.GetTerrainAnomalyCost(world, floor, x, y, registry, preferBackupRoutes);
        if (Scp1812TerrainAnomalySystem.IsTerrainAnomalyCell(world, floor, x, y))
            return anomalyCost;

        // A multiplier of 3 gives 30, and a multiplier of 1 or less falls through to the checks
        // below.
        var realityCostMultiplier = Scp3001RealitySystem.GetRealityWeakenedCostMultiplier(world, floor, x, y);
        if (realityCostMultiplier > 1)
            return StandardCost * realityCostMultiplier;

        var map = world.Site.GetMap(floor);
        if (TopologyHelper.IsEvacuationBackupAt(map, registry, x, y)
            && preferBackupRoutes
            && HasActiveCorridorDisruption(world))
        {
            return BackupPreferredCost;
        }

        return StandardCost;
    }
}
