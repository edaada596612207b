/*
 * Rates facility operation from 0 to 100 by combining six sub-scores read from the world: audit,
 * power, containment, connectivity, logistics and active threat. Evaluate computes each sub-score
 * through its own helper or an outside system, then blends them with fixed weights that sum to 1.0
 * and clamps the result. The loose-SCP count is read twice: containment uses it to override the
 * room-power check, and the threat score maps it to a step table. The record keeps every sub-score
 * next to the total so that callers can show the breakdown.
 */
using System.Linq;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

public readonly record struct FacilityOperationScore(
    int TotalScore,
    int AuditScore,
    int PowerScore,
    int ContainmentScore,
    int ConnectivityScore,
    int LogisticsScore,
    int ThreatScore)
{
    public static FacilityOperationScore Evaluate(GameWorld world)
    {
        int auditScore = Math.Clamp(world.SiteAuditRating, 0, 100);
        int powerScore = EvaluatePower(world);
        int containmentScore = EvaluateContainment(world);
        // The connectivity value is treated as a fraction and scaled to a percentage, so 0.734
        // becomes 73; it is not clamped here.
        int connectivityScore = (int)Math.Round(VerticalLinkSystem.GetConnectivityScore(world) * 100);
        int logisticsScore = EvaluateLogistics(world);
        int threatScore = EvaluateActiveThreat(world);

        // Decimal weights are used so the sum is exact before rounding, and Math.Round on a
        // decimal rounds half to even. Example: all sub-scores at 100 except threat at 0 gives 90.
        int total = (int)Math.Round(
            auditScore * 0.25m +
            powerScore * 0.20m +
            containmentScore * 0.25m +
            connectivityScore * 0.15m +
            logisticsScore * 0.15m +
            threatScore * 0.10m);

        // Only the total is clamped, because the connectivity and logistics sub-scores can fall
        // outside 0..100.
        return new FacilityOperationScore(
            Math.Clamp(total, 0, 100),
            auditScore,
            powerScore,
            containmentScore,
            connectivityScore,
            logisticsScore,
            threatScore);
    }

    private static int EvaluatePower(GameWorld world)
    {
        // No consumption counts as full power, which also avoids dividing by zero below.
        if (world.PowerConsumed <= 0)
        {
            return 100;
        }

        if (world.PowerGenerated >= world.PowerConsumed)
        {
            return 100;
        }

        double ratio = (double)world.PowerGenerated / world.PowerConsumed;
        // Any deficit scores at least 20: 30 generated for 100 consumed gives 30, and 10 for 100
        // gives 20.
        return (int)Math.Round(Math.Clamp(ratio, 0.2, 1.0) * 100);
    }

    private static int EvaluateContainment(GameWorld world)
    {
        int loose = world.ScpEntities.Count(e => e.IsLoose);
        // Any loose SCP overrides room power: 1 loose gives 25, 2 give 10, and 3 or more give 0.
        if (loose > 0)
        {
            return Math.Max(0, 40 - loose * 15);
        }

        var scpRooms = world.GetAllRooms().Where(r => !string.IsNullOrEmpty(r.AssignedScpId)).ToList();
        if (scpRooms.Count == 0)
        {
            // A site with no assigned SCP rooms gets a neutral 70.
            return 70;
        }

        int poweredCount = scpRooms.Count(r => r.Powered);
        // The score is the share of SCP rooms that have power; 3 of 4 gives 75.
        return (int)Math.Round((double)poweredCount / scpRooms.Count * 100);
    }

    private static int EvaluateLogistics(GameWorld world)
    {
        int water = ScoreResource(world.CleanWater, warnBelow: 20, critBelow: 10);
        int food = ScoreResource(world.FoodRations, warnBelow: 30, critBelow: 15);
        int meds = ScoreResource(world.Logistics.MedicalSupplies, warnBelow: 25, critBelow: 12);
        // Integer division truncates, so 100 + 60 + 30 = 190 gives 63.
        int score = (water + food + meds) / 3;
        if (InventoryAuditDiscrepancySystem.IsInvestigating(world))
        {
            score = (int)Math.Round((double)(score * InventoryAuditDiscrepancySystem.GetLogisticsScoreMultiplier(world)));
        }

        return score;
    }

    private static int EvaluateActiveThreat(GameWorld world)
    {
        int loose = world.ScpEntities.Count(e => e.IsLoose);
        // Unlike containment, this table ignores room power entirely and looks only at how many
        // SCPs are loose.
        return loose switch
        {
            0 => 100,
            1 => 55,
            2 => 25,
            _ => 0
        };
    }

    private static int ScoreResource(int amount, int warnBelow, int critBelow)
    {
        if (amount >= warnBelow)
        {
            return 100;
        }

        if (amount >= critBelow)
        {
            return 60;
        }

        // Below the critical line, any stock above zero still gives 30, while zero or negative
        // gives 10.
        return amount > 0 ? 30 : 10;
    }
}
