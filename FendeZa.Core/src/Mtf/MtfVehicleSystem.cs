/*
 * Decides whether an MTF squad may travel by vehicle and applies that choice. Infrastructure needs
 * the helipad check to pass and at least one powered helipad or Gate B room. Eligibility then adds
 * threat 8 or more, or escalation stage 2 or more. Applying a deployment shortens its entry delay,
 * charges budget and balance, raises surface attention once, broadcasts a deduped alert and logs
 * an event. Engagements add one-time surface attention and a critical alert, and squad members of
 * a vehicle deployment in transit move faster. GetUnavailableReason runs the same checks in the
 * same order to produce text.
 */
using System;
using System.Linq;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfVehicleSystem
{
    public static bool HasVehicleInfrastructure(GameWorld world)
    {
        // The helipad state is checked first, so an inoperable helipad fails the check before any
        // room scan.
        if (!FendeZa.Core.RandomCrises.SurfaceWeatherCrisisSystem.IsHelipadOperational(world)) return false;
        return world.GetAllRoomsWithFloor().Any(p =>
            p.Room.Powered &&
            (p.Room.DefinitionId is "room.surface.helipad" or "room.gate.b"));
    }

    public static bool IsEligibleForVehicle(GameWorld world, ScpDefinition scp, ScpMapEntity? entity)
    {
        if (!HasVehicleInfrastructure(world)) return false;
        // Threat 8 or more qualifies on its own. A null entity counts as stage 0, so it needs the
        // threat rule.
        if (scp.ThreatLevel >= 8) return true;
        return (entity?.EscalationStage ?? 0) >= 2;
    }

    public static bool ShouldUseVehicle(GameWorld world, MtfSquad squad, ScpDefinition scp, ScpMapEntity? entity) =>
        squad.UseVehicleByDefault && IsEligibleForVehicle(world, scp, entity);

    public static bool TryApplyVehicleDeployment(
        GameWorld world,
        MtfSquad squad,
        ActiveMtfDeployment deployment,
        ScpDefinition scp,
        ScpMapEntity? entity)
    {
        // Nothing is charged or applied unless UseVehicle is already set on the deployment.
        if (!deployment.UseVehicle) return false;

        // Each call scales the remaining delay, so 20 s becomes 11 s, and a second call compounds
        // it to about 6.05 s.
        deployment.EntryDelayRemainingSeconds *= 0.55f;
        var spend = ProjectBudgetSystem.DeductSpend(
            world,
            ProjectBudgetCategory.Mtf,
            12000m);
        // Balance drops by the amount DeductSpend returns, which may differ from the requested
        // 12000.
        world.Balance -= spend;

        // The flag limits attention to once per deployment, while the delay cut, the cost and the
        // event repeat on every call.
        if (!deployment.VehicleAttentionApplied)
        {
            SurfaceDisguiseSystem.AddAttention(
                world,
                6f,
                "MTF 装甲车机动");
            deployment.VehicleAttentionApplied = true;
        }

        // The fixed dedupe key means repeat broadcasts within 360 minutes are suppressed across
        // all deployments, not per squad.
        FendeZa.Core.Cassie.CassieAlertHelper.Broadcast(
            world,
            "MTF-VEH-01",
            FendeZa.Core.Cassie.CassiePriority.Attention,
            $"Armored transport deploying for {scp.Name}. Surface activity elevated.",
            cooldownKey: $"mtf:veh:01",
            cooldownMinutes: 360,
            holdSeconds: 5f);

        world.AddEvent(
            "MTF 载具",
            $"{squad.Designation} 启用基金会 APC-III 抽象载具加速入场（+¥{12000m:N0} · 卫星噪音）。",
            GameEventSeverity.Info);
        return true;
    }

    public static void OnEngagementStarted(GameWorld world, ActiveMtfDeployment deployment, ScpMapEntity entity)
    {
        if (!deployment.UseVehicle) return;

        var floor = entity.Floor;
        // Surface attention applies only on the surface floor and only once per deployment,
        // guarded by its own flag.
        if (floor is FendeZa.Core.Build.SiteFloor.Surface &&
            !deployment.VehicleSurfaceAttentionApplied)
        {
            SurfaceDisguiseSystem.AddAttention(
                world,
                3f,
                "MTF 装甲车地表接敌");
            deployment.VehicleSurfaceAttentionApplied = true;
        }

        // The critical alert is sent on every engagement of a vehicle deployment; only the
        // 720-minute dedupe window limits repeats.
        FendeZa.Core.Cassie.CassieAlertHelper.Broadcast(
            world,
            "MTF-VEH-02",
            FendeZa.Core.Cassie.CassiePriority.Critical,
            "MTF armored element on station. Engaging hostile.",
            cooldownKey: $"mtf:veh:02",
            cooldownMinutes: 720,
            holdSeconds: 5f);
    }

    /// <summary>Faster effective travel after vehicle deposit (applied by caller).</summary>
    public static float GetStaffSpeedMultiplier(GameWorld world, Guid personId)
    {
        foreach (var d in world.ActiveMtfDeployments)
        {
            // The first vehicle deployment in Transit whose squad lists the person gives 1.65;
            // anyone else moves at 1.
            if (d.Phase != MtfDeploymentPhase.Transit || !d.UseVehicle) continue;
            var squad = MtfHelper.GetSquad(world, d.SquadId);
            if (squad?.OperativeIds.Contains(personId) == true)
                return 1.65f;
        }

        return 1f;
    }

    public static string GetUnavailableReason(GameWorld world, ScpDefinition? scp, ScpMapEntity? entity)
    {
        // The checks run in order, so a missing helipad or gate message wins over the target
        // messages. An empty string means a vehicle is available.
        if (!HasVehicleInfrastructure(world))
            return "需要通电停机坪或 GATE B。";
        if (scp is null)
            return "无有效目标。";
        if (!IsEligibleForVehicle(world, scp, entity))
            return "须威胁 ≥8 或升级 ≥ 阶段2。";
        return "";
    }
}
