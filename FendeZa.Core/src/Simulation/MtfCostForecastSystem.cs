/*
 * Computes projected MTF costs and stores them in world.Finance. The label methods only read and
 * format these stored figures, so Update must run before them. Recall, recon, vehicle surcharge
 * and joint-exercise costs fall to zero when their condition does not hold.
 */
using FendeZa.Core.Mtf;

namespace FendeZa.Core.Simulation;

public static class MtfCostForecastSystem
{
    public static void Update(GameWorld world)
    {
        world.Finance.ProjectedMtfDispatchCost =
            MtfDispatchSystem.GetDispatchCost(world);
        // Recall is priced only while at least one entity is loose; otherwise it is zero, which
        // GetRecallLabel shows as text instead of an amount.
        world.Finance.ProjectedMtfRecallCost =
            world.ScpEntities.Any(e => e.IsLoose)
                ? MtfEmergencyRecallSystem.GetRecallCost(world, null)
                : 0m;
        world.Finance.ProjectedMtfCoordinatedCost =
            MtfMultiSquadCoordinationSystem.GetCoordinatedCostEstimate(world);
        var squad = MtfSquadSystem.GetDefaultDispatchSquad(world);
        // With no default squad there is no squad to price, so recon cost is zero.
        world.Finance.ProjectedMtfReconCost = squad != null
            ? MtfReconSystem.GetReconCost(world, squad)
            : 0m;
        world.Finance.ProjectedMtfAmmoResupplyCost = MtfSupplySystem.GetEmergencyResupplyCost();
        // The comparison is lifted, so an entity whose definition lookup gives null compares false
        // and does not trigger the surcharge.
        world.Finance.ProjectedMtfVehicleSurcharge = world.ScpEntities.Any(e =>
            e.IsLoose && world.ScpRegistry.Get(e.ScpDefinitionId)?.ThreatLevel >= 8)
            ? 12000m
            : 0m;
        world.Finance.ProjectedMtfJointExerciseCost = MtfJointExerciseSystem.CanSchedule(world)
            ? 85000m
            : 0m;
    }

    public static string GetDispatchLabel(GameWorld world)
        => $"外勤单次 ¥{world.Finance.ProjectedMtfDispatchCost:N0}";

    public static string GetRecallLabel(GameWorld world)
    {
        if (world.Finance.ProjectedMtfRecallCost <= 0)
            return "召回单次 —（无失控异常）";
        return $"召回单次 ¥{world.Finance.ProjectedMtfRecallCost:N0}";
    }

    public static string GetCoordinatedLabel(GameWorld world)
    {
        // A stored estimate of zero or less means the coordination condition was not met, and the
        // label shows that condition instead of an amount.
        if (world.Finance.ProjectedMtfCoordinatedCost <= 0)
            return "协同召回 —（未满足双 breach 条件）";
        return $"协同双编队 ¥{world.Finance.ProjectedMtfCoordinatedCost:N0}";
    }

    public static string GetReconLabel(GameWorld world)
        => $"外勤侦察 ¥{world.Finance.ProjectedMtfReconCost:N0}";

    public static string GetAmmoResupplyLabel(GameWorld world)
        => $"弹药紧急补给 ¥{world.Finance.ProjectedMtfAmmoResupplyCost:N0}";
}
