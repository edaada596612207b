/*
 * Applies the live-recovery rule to SCPs flagged RequiresLiveRecovery, based on the squad's
 * equipped loadout. With Breach, a successful roll is turned into suppression and there is a
 * chance of terminal neutralization; with Contain, the squad earns an audit point. Callers supply
 * their own success roll and Random. Each method checks the flag first and returns a neutral
 * result for SCPs without it.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>
/// Live-recovery enforcement: Breach loadouts risk terminal neutralization.
/// </summary>
public static class MtfLiveRecoverySystem
{
    public static bool ShouldDowngradeToSuppression(MtfSquad squad, Containment.ScpDefinition scp, bool successRoll)
    {
        // A failed roll is never downgraded, so this returns true only for a success against a
        // live-recovery SCP with Breach. Contain, Memetic and any other loadout keep the success.
        if (!successRoll || !scp.RequiresLiveRecovery) return false;
        return squad.EquippedLoadout == MtfEquipmentLoadout.Breach;
    }

    public static bool TryTerminalNeutralization(GameWorld world, MtfSquad squad, Containment.ScpDefinition scp, Random rng)
    {
        if (!scp.RequiresLiveRecovery || squad.EquippedLoadout != MtfEquipmentLoadout.Breach) return false;
        // NextDouble returns a value in [0,1), so this is roughly a 15% chance. A draw of 0.10
        // proceeds, while 0.15 or above returns false with no side effects.
        if (rng.NextDouble() >= 0.15f) return false;

        // On neutralization, four things happen in order before true is returned: the failure is
        // recorded, a casualty report is opened, a critical CASSIE alert is broadcast and a
        // critical event is logged.
        ScpRecontainFailureSystem.OnLiveRecoveryViolated(
            world,
            scp.Id,
            squad.Designation + " 对 " + scp.Name + " 使用 lethal breach 装备导致终端中和。");
        EthicsSystem.OpenCasualtyReport(world, scp.Name + "（异常终端中和）");
        Cassie.CassieAlertHelper.Broadcast(
            world,
            "MTF-LIVE-01",
            Cassie.CassiePriority.Critical,
            "Live recovery protocol violated. Target neutralized — ethics review required.",
            "mtf:live:01:" + scp.Id,
            1440);
        world.AddEvent(
            "MTF 活捉失败",
            squad.Designation + " 对 " + scp.Name + " 的错误战术导致目标无法回收，已触发伦理审查。",
            GameEventSeverity.Critical);
        return true;
    }

    public static void OnCompliantLiveRecovery(GameWorld world, Containment.ScpDefinition scp, MtfSquad squad)
    {
        // Only Contain qualifies. Breach and every other loadout leave the audit rating unchanged.
        if (!scp.RequiresLiveRecovery || squad.EquippedLoadout != MtfEquipmentLoadout.Contain) return;
        AuditSystem.AdjustRating(world, 1, scp.Name + " 合规活捉回收");
    }

    public static string GetLiveRecoveryWarning(Containment.ScpDefinition scp, MtfEquipmentLoadout loadout)
    {
        if (!scp.RequiresLiveRecovery) return "";
        return loadout switch
        {
            MtfEquipmentLoadout.Breach => "⚠ 须活捉回收 — Breach 装备可能导致压制失败或终端中和。",
            MtfEquipmentLoadout.Contain => "✓ 须活捉回收 — Contain 装备合规。",
            _ => "须活捉回收 — 建议 Contain 或 Memetic 装备。"
        };
    }
}
