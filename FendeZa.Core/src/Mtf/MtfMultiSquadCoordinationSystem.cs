/*
 * Lets two ready squads respond together once at least two SCP entities are roaming and one has
 * reached escalation stage 2 or higher. TryBeginCoordinatedRecall checks that gate, the
 * parallel-deployment cap and both squads, then picks the two most threatening roaming targets. It
 * charges both dispatch costs plus a 15% surcharge through the MTF project budget and starts one
 * recall per squad, each with a bonus. If neither recall starts the charge is refunded, but if
 * only one starts the full charge stays. GetCoordinatedCostEstimate applies the same cost formula
 * for display.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>
/// Multi-squad coordinated breach response.
/// </summary>
public static class MtfMultiSquadCoordinationSystem
{
    /// <summary>
    /// Caps both the number of active deployments that blocks coordination and the number of
    /// targets picked.
    /// </summary>
    public const int MaxParallelDeployments = 2;

    public static bool IsCoordinatedRecallUnlocked(GameWorld world)
    {
        // Counting first skips the escalation check when fewer than two entities are loose.
        var roaming = ScpBreachQuery.CountRoamingEntities(world);
        if (roaming < 2)
            return false;

        return ScpBreachQuery.GetRoamingEntities(world).Any(e => e.EscalationStage >= 2);
    }

    public static bool CanCoordinate(GameWorld world, out string? reason)
    {
        reason = null;
        if (!IsCoordinatedRecallUnlocked(world))
        {
            reason = "需要 ≥2 个实体 breach 且升级阶段 ≥2。";
            return false;
        }

        if (world.ActiveMtfDeployments.Count >= MaxParallelDeployments)
        {
            reason = "已达并行 MTF 行动上限。";
            return false;
        }

        // This only confirms that two squads at readiness 50 or more exist. The squads actually
        // chosen are checked separately in TryBeginCoordinatedRecall.
        var ready = MtfHelper.GetReadySquads(world, recall: true, readinessThreshold: 50f).ToList();
        if (ready.Count < 2)
        {
            reason = "至少需要两支就绪编队。";
            return false;
        }

        return true;
    }

    public static bool TryBeginCoordinatedRecall(GameWorld world, MtfSquad squadA, MtfSquad squadB)
    {
        if (!CanCoordinate(world, out _)) return false;
        // Passing the same squad twice is rejected, since it cannot take both targets.
        if (squadA.Id == squadB.Id) return false;
        if (!MtfSquadSystem.IsSquadDeployReady(world, squadA, recall: true)) return false;
        if (!MtfSquadSystem.IsSquadDeployReady(world, squadB, recall: true)) return false;

        var targets = PickPairedTargets(world);
        // If fewer than two targets resolve, the attempt ends before any money moves.
        if (targets.Count < 2) return false;

        var costA = MtfDispatchSystem.GetDispatchCost(world, squadA);
        var costB = MtfDispatchSystem.GetDispatchCost(world, squadB);
        // For example, dispatch costs of 10,000 and 8,000 give 18,000 × 1.15 = 20,700.
        var totalCost = (costA + costB) * 1.15m;
        if (world.Balance < totalCost) return false;

        // Balance falls by whatever DeductSpend returns for the MTF category.
        world.Balance -= ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Mtf, totalCost);
        // Targets are sorted by threat, so squadA always gets the most threatening entity. Each
        // bonus is 0.04 when the squad has a special bonus against its target, and a flat 0.08 for
        // coordination is added, giving 0.08 or 0.12.
        var bonusA = GetCoordinationBonus(squadA, targets[0].scp);
        var bonusB = GetCoordinationBonus(squadB, targets[1].scp);

        var okA = MtfOnSiteDeploymentSystem.TryBeginRecallForTarget(
            world, squadA, targets[0].entity, targets[0].scp, coordinated: true,
            coordinatedBonus: bonusA + 0.08f);

        var okB = MtfOnSiteDeploymentSystem.TryBeginRecallForTarget(
            world, squadB, targets[1].entity, targets[1].scp, coordinated: true,
            coordinatedBonus: bonusB + 0.08f);

        // A refund happens only when both recalls fail, and the negative RecordSpend reverses the
        // budget record.
        if (!okA && !okB)
        {
            world.Balance += totalCost;
            ProjectBudgetSystem.RecordSpend(world, ProjectBudgetCategory.Mtf, -totalCost);
            return false;
        }

        Cassie.CassieAlertHelper.Broadcast(
            world,
            "MTF-MSQD-01",
            Cassie.CassiePriority.Critical,
            "Coordinated MTF recall deployed. Multiple task forces inbound.",
            "mtf:msqd:01",
            720);
        // This timestamp is set only when at least one recall started.
        world.LastMultiBreachCoordMinute = world.GameMinute;
        world.AddEvent(
            "MTF 协同召回",
            $"{squadA.Designation} 与 {squadB.Designation} 协同出动，费用 ¥{totalCost:N0}。",
            GameEventSeverity.Warning);
        return true;
    }

    public static decimal GetCoordinatedCostEstimate(GameWorld world)
    {
        // Uses the first two ready squads, which may differ from the pair actually sent. Returns 0
        // when fewer than two squads are ready.
        var ready = MtfHelper.GetReadySquads(world, recall: true, readinessThreshold: 50f).Take(2).ToList();
        if (ready.Count < 2) return 0m;
        var costA = MtfDispatchSystem.GetDispatchCost(world, ready[0]);
        var costB = MtfDispatchSystem.GetDispatchCost(world, ready[1]);
        return (costA + costB) * 1.15m;
    }

    public static MtfSquad? GetDefaultCoordinatedSquadB(GameWorld world)
    {
        // An explicit selection wins whenever it still resolves to a squad. Otherwise the first
        // Nu-7 squad other than the selected recall squad is used, or null if there is none.
        if (world.SelectedCoordinatedSquadBId is { } selectedB)
        {
            var chosen = MtfHelper.GetSquad(world, selectedB);
            if (chosen != null)
                return chosen;
        }

        return world.MtfSquads.FirstOrDefault(s =>
            s.Id != world.SelectedRecallSquadId
            && s.SpecialTaskForceId == "mtf.nu-7");
    }

    private static System.Collections.Generic.List<(ScpMapEntity entity, ScpDefinition scp)> PickPairedTargets(GameWorld world) =>
        ScpBreachQuery.GetRoamingEntities(world)
            .Select(e => (entity: e, scp: world.ScpRegistry.Get(e.ScpDefinitionId)!))
            .Where(x => x.scp != null)
            .OrderByDescending(x => SiteThreatSystem.GetLooseThreat(x.scp, x.entity))
            .Take(MaxParallelDeployments)
            .ToList();

    private static float GetCoordinationBonus(MtfSquad squad, ScpDefinition? scp)
    {
        if (scp == null) return 0f;
        var specialBonus = MtfHelper.GetSpecialBonus(squad, scp, true);
        // Only whether a special bonus exists matters here, not its size.
        return specialBonus > 0f ? 0.04f : 0f;
    }
}
