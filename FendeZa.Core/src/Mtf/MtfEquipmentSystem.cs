/*
 * Turns a squad's loadout into capture-chance modifiers and ammunition use, all gated on the
 * tech.mtf.loadout unlock. Until the tech is unlocked, every squad is treated as Breach,
 * ammunition is never drawn and loadouts cannot be changed. Once it is unlocked,
 * TryConsumeAmmunition draws stock per loadout and reports a shortage flag that GetShortagePenalty
 * turns into −0.12 capture chance.
 */
using System;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>MTF 专项装备配置（与弹药消耗挂钩）。</summary>
public static class MtfEquipmentSystem
{
    public const string LoadoutTechId = "tech.mtf.loadout";

    public static bool IsLoadoutUnlocked(GameWorld world) =>
        world.UnlockedTechs.Contains(LoadoutTechId);

    public static float GetLoadoutModifier(GameWorld world, MtfSquad squad, ScpDefinition scp, bool recall)
    {
        var loadout = IsLoadoutUnlocked(world) ? squad.EquippedLoadout : MtfEquipmentLoadout.Breach;
        // Unrecognised loadout values contribute 0.
        return loadout switch
        {
            MtfEquipmentLoadout.Breach => GetBreachModifier(scp, recall),
            MtfEquipmentLoadout.Contain => GetContainModifier(scp, recall),
            MtfEquipmentLoadout.Memetic => GetMemeticModifier(scp, recall),
            _ => 0f
        };
    }

    public static bool TryConsumeAmmunition(GameWorld world, MtfEquipmentLoadout loadout, out bool shortagePenalty)
    {
        shortagePenalty = false;
        if (!IsLoadoutUnlocked(world))
            return true;

        var cost = MtfBalance.GetAmmunitionCost(loadout);
        // On a shortage the stock is left untouched, the flag is set, an alert is broadcast and
        // false is returned; nothing is partly drawn.
        if (world.Logistics.MtfAmmunitionStock >= cost)
        {
            world.Logistics.MtfAmmunitionStock -= cost;
            return true;
        }

        shortagePenalty = true;
        CassieAlertHelper.Broadcast(world, "LOG-MTF-01", CassiePriority.Attention,
            "MTF ammunition stock critically low. Field effectiveness reduced.",
            "log:mtf:01", 1440);

        return false;
    }

    public static float GetShortagePenalty(bool shortagePenalty) => shortagePenalty ? -0.12f : 0f;

    public static string GetLoadoutLabel(MtfEquipmentLoadout loadout) => loadout switch
    {
        MtfEquipmentLoadout.Contain => "Contain（活捉/束缚）",
        MtfEquipmentLoadout.Memetic => "Memetic（模因屏蔽）",
        _ => "Breach（破门/压制）"
    };

    public static bool TrySetLoadout(GameWorld world, MtfSquad squad, MtfEquipmentLoadout loadout)
    {
        if (!IsLoadoutUnlocked(world))
            return false;
        // Only idle squads can switch, so a squad in the field keeps the loadout it left with.
        if (squad.Status != MtfSquadStatus.Idle)
            return false;

        squad.EquippedLoadout = loadout;
        world.AddEvent("MTF 装备", $"{squad.Designation} 已切换为 {GetLoadoutLabel(loadout)}。", GameEventSeverity.Info);
        return true;
    }

    private static float GetBreachModifier(ScpDefinition scp, bool recall)
    {
        // Live-recovery targets override everything else: Breach is always −0.22 against them.
        // Otherwise recall raises the aggressive or threat ≥ 7 bonus from 0.08 to 0.12, and
        // memetic or face-sensitive traits take 0.08 off. A non-recall aggressive memetic target
        // therefore nets 0.
        if (scp.RequiresLiveRecovery)
            return -0.22f;

        var bonus = 0f;
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.AggressiveEntity) || scp.ThreatLevel >= 7)
            bonus += recall ? 0.12f : 0.08f;
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
            || scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive))
            bonus -= 0.08f;
        return bonus;
    }

    private static float GetContainModifier(ScpDefinition scp, bool recall)
    {
        if (scp.RequiresLiveRecovery)
            return 0.18f;

        // Starts at 0.06 and reaches 0.14 when a target both needs observation and is a memetic
        // hazard; live recovery instead gives a flat 0.18.
        var bonus = 0.06f;
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation))
            bonus += 0.04f;
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard))
            bonus += 0.04f;
        return bonus;
    }

    private static float GetMemeticModifier(ScpDefinition scp, bool recall)
    {
        var bonus = 0f;
        // Branches are exclusive and tested in order, so a memetic target that also needs live
        // recovery gets 0.15, not 0.23.
        if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
            || scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive))
            bonus += 0.15f;
        else if (scp.RequiresLiveRecovery)
            bonus += 0.08f;
        else if (scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.AggressiveEntity))
            bonus -= 0.05f;
        else
            bonus += 0.02f;
        return bonus;
    }
}
