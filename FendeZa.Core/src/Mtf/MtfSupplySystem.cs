/*
 * Tracks the MTF ammunition stock in world logistics, which operations draw down and convoys,
 * SCP-914 output and a paid emergency purchase refill. Each refill caps the stock at 200 and does
 * nothing until MtfEquipmentSystem reports the loadout research as unlocked. Engagement draws are
 * paced by a per-deployment accumulator, and a shortfall is reported to the caller as a penalty
 * instead of letting the stock go negative. The emergency purchase is split in two:
 * CanEmergencyResupply explains any refusal, and TryEmergencyResupply re-checks before charging.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>MTF 专用弹药、外勤耗弹与紧急补给。</summary>
public static class MtfSupplySystem
{
    public static void OnRecallStarted(GameWorld world, MtfSquad squad)
    {
        // Each recall start costs 3 general supplies, plus 1 medical supply while medical priority
        // is active; both are clamped at 0.
        world.Supplies = Math.Max(0, world.Supplies - 3);
        if (world.Logistics.MedicalPriorityActive)
            world.Logistics.MedicalSupplies = Math.Max(0, world.Logistics.MedicalSupplies - 1);
    }

    public static void TickSustainedConsumption(
        GameWorld world,
        ActiveMtfDeployment op,
        MtfSquad squad,
        float deltaSeconds,
        out float shortagePenalty)
    {
        shortagePenalty = 0f;
        // Outside the Engagement phase nothing is spent and the penalty stays 0.
        if (op.Phase != MtfDeploymentPhase.Engagement)
            return;

        // Seconds accumulate and one charge is taken per 4 seconds, with the remainder carried
        // over: 3 + 2.5 = 5.5 charges once and leaves 1.5. A single call takes at most one charge,
        // however large deltaSeconds is.
        op.SustainedAmmoAccumulator += deltaSeconds;
        if (op.SustainedAmmoAccumulator < 4f)
            return;
        op.SustainedAmmoAccumulator -= 4f;

        // Before loadouts are unlocked, cost is always figured for the Breach loadout.
        var cost = MtfBalance.GetSustainedAmmunitionCost(
            MtfEquipmentSystem.IsLoadoutUnlocked(world) ? squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach : MtfEquipmentLoadout.Breach);
        // The Logistician cut truncates but never drops below 1: cost 5 becomes 4, and cost 1
        // becomes 0 before being raised back to 1.
        if (MtfCommanderSystem.GetTrait(squad, world) == MtfCommanderTrait.Logistician)
            cost = Math.Max(1, (int)(cost * 0.8f));

        // Stock is reduced only when it covers the full cost; otherwise nothing is deducted.
        if (world.Logistics.MtfAmmunitionStock >= cost)
        {
            world.Logistics.MtfAmmunitionStock -= cost;
            return;
        }

        // Any shortfall gives a 0.04 penalty for this charge, but the alert fires only once the
        // stock has reached 0 or below.
        shortagePenalty = 0.04f;
        if (world.Logistics.MtfAmmunitionStock <= 0)
            CassieAlertHelper.Broadcast(world, "LOG-MTF-01", CassiePriority.Attention,
                "MTF ammunition stock critically low. Field effectiveness reduced.",
                "log:mtf:01", 1440);
    }

    /// <summary>船期补充 MTF 专用弹药（上限 200）。</summary>
    public static void OnConvoyArrival(GameWorld world)
    {
        if (!MtfEquipmentSystem.IsLoadoutUnlocked(world))
            return;

        // The event reports the real gain after capping: 195 becomes 200 and logs +5, while a
        // stock already at 200 logs nothing.
        var before = world.Logistics.MtfAmmunitionStock;
        world.Logistics.MtfAmmunitionStock = Math.Min(200, world.Logistics.MtfAmmunitionStock + 15);
        if (world.Logistics.MtfAmmunitionStock > before)
            world.AddEvent("MTF 补给", $"船期抵达 MTF 专用弹药 +{world.Logistics.MtfAmmunitionStock - before}。");
    }

    public static void OnScp914MtfOutput(GameWorld world)
    {
        if (!MtfEquipmentSystem.IsLoadoutUnlocked(world))
            return;
        // Adds 12 under the same 200 cap, without logging an event.
        world.Logistics.MtfAmmunitionStock = Math.Min(200,
            world.Logistics.MtfAmmunitionStock + 12);
    }

    public static bool CanEmergencyResupply(GameWorld world, out string? reason)
    {
        // Checks run in order: unlock, cooldown, funds, full stock. The first one that fails sets
        // reason.
        reason = null;
        if (!MtfEquipmentSystem.IsLoadoutUnlocked(world))
        {
            reason = "须完成特遣队装备编制研究。";
            return false;
        }

        // A negative last-resupply minute means no resupply has happened yet; otherwise 10080
        // minutes must pass since the last one.
        if (world.Logistics.LastMtfAmmoResupplyMinute >= 0
            && world.GameMinute - world.Logistics.LastMtfAmmoResupplyMinute < 10080)
        {
            // The remaining cooldown is shown in days of 1440 minutes, and never as less than 1.
            var days = (10080
                        - (world.GameMinute - world.Logistics.LastMtfAmmoResupplyMinute)) / 1440;
            reason = $"紧急补给冷却中（约 {Math.Max(1, days)} 日）。";
            return false;
        }

        if (world.Balance < 8000m)
        {
            reason = $"资金不足（需 ¥{8000m:N0}）。";
            return false;
        }

        if (world.Logistics.MtfAmmunitionStock >= 200)
        {
            reason = "弹药库存已满。";
            return false;
        }

        return true;
    }

    public static bool TryEmergencyResupply(GameWorld world)
    {
        if (!CanEmergencyResupply(world, out _))
            return false;

        // Balance drops by whatever ProjectBudgetSystem.DeductSpend returns for the 8000 charge to
        // the Mtf budget category.
        world.Balance -= ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Mtf,
            8000m);
        world.Logistics.MtfAmmunitionStock = Math.Min(200,
            world.Logistics.MtfAmmunitionStock + 30);
        // Recording this minute starts the cooldown that CanEmergencyResupply checks.
        world.Logistics.LastMtfAmmoResupplyMinute = world.GameMinute;
        world.AddEvent("MTF 补给", $"紧急弹药补给 +30（库存 {world.Logistics.MtfAmmunitionStock}）。");
        CassieAlertHelper.Broadcast(world, "MTF-SUP-01", CassiePriority.Attention,
            "MTF emergency ammunition resupply received.", "mtf:sup:01", 1440);
        return true;
    }

    /// <summary>
    /// Must match the 8000 literals in CanEmergencyResupply and TryEmergencyResupply.
    /// </summary>
    public static decimal GetEmergencyResupplyCost() => 8000m;
}
