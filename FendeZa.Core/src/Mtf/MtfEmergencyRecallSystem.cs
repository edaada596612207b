/*
 * Starts an emergency MTF recall toward a loose entity. TryRecall requires an active entity
 * breach, resolves the given or default recall squad and runs CanRecall. It then returns whatever
 * MtfOnSiteDeploymentSystem.TryBeginRecall reports. CanRecall yields the first failing reason, and
 * GetRecallCost reuses the dispatch price formula with the default recall squad.
 */
using System;
using System.Linq;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>迎击型 MTF：指挥部解封紧急召回后，派往 Entity breach 异常。</summary>
public static class MtfEmergencyRecallSystem
{
    public static bool TryRecall(GameWorld world, Guid? squadId = null)
    {
        // The breach test comes before squad lookup, so no squad is resolved when there is nothing
        // to respond to.
        if (!ScpBreachQuery.HasEntityBreachEmergency(world))
            return false;

        var squad = squadId.HasValue ? MtfHelper.GetSquad(world, squadId.Value) : MtfSquadSystem.GetDefaultRecallSquad(world);
        if (squad == null)
            return false;

        if (!CanRecall(world, squad, out _))
            return false;

        return MtfOnSiteDeploymentSystem.TryBeginRecall(world, squad);
    }

    public static bool CanRecall(GameWorld world) => CanRecall(world, MtfSquadSystem.GetDefaultRecallSquad(world), out _);

    public static bool CanRecall(GameWorld world, out string? reason) =>
        CanRecall(world, MtfSquadSystem.GetDefaultRecallSquad(world), out reason);

    public static bool CanRecall(GameWorld world, MtfSquad? squad, out string? reason)
    {
        reason = null;

        if (!world.Cassie.Enabled)
        {
            reason = "C.A.S.S.I.E 系统离线。";
            return false;
        }

        if (!BreachEscalationSystem.IsEmergencyMtfUnlocked(world))
        {
            reason = "收容升级未达阶段 3，暂不可用紧急 MTF 召回。";
            return false;
        }

        if (!ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            reason = "无失控异常。";
            return false;
        }

        // At most two on-site deployments run at once. This cap is tested before the squad, so
        // with two active it is the reason given even when no squad exists.
        if (world.ActiveMtfDeployments.Count >= 2)
        {
            reason = "已达并行 MTF 行动上限。";
            return false;
        }

        if (squad == null)
        {
            reason = "无可用特遣编队。";
            return false;
        }

        // A squad already listed in an active deployment cannot be recalled a second time.
        if (world.ActiveMtfDeployments.Any(d => d.SquadId == squad.Id))
        {
            reason = $"编队 {squad.Designation} 已在现场行动中。";
            return false;
        }

        // The recall flag lets IsSquadDeployReady apply its lower recall readiness threshold.
        if (!MtfSquadSystem.IsSquadDeployReady(world, squad, recall: true))
        {
            reason = $"编队 {squad.Designation} 未就绪。";
            return false;
        }
        return true;
    }

    public static decimal GetRecallCost(GameWorld world, MtfSquad? squad = null) =>
        MtfDispatchSystem.GetDispatchCost(world, squad ?? MtfSquadSystem.GetDefaultRecallSquad(world));
}
