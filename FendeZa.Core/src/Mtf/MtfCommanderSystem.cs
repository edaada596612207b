/*
 * Manages a squad's commander, who is picked from its own operatives, and turns the commander's
 * trait into success, staging, coordination and cost modifiers. The commander is found by matching
 * CommanderId against world.Personnel. A null id or an unmatched person yields no trait, so every
 * modifier falls back to its neutral value. Assignment takes the operative with the highest
 * readiness, and cycling steps through operatives in descending readiness. Either path infers and
 * stores a trait the first time a person commands. When the commander is killed, the id is cleared
 * and assignment runs again.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfCommanderSystem
{
    public static bool IsUnlocked(GameWorld world) =>
        world.UnlockedTechs.Contains("tech.mtf.tactics");

    public static MtfCommanderTrait GetTrait(MtfSquad squad, GameWorld world)
    {
        if (squad.CommanderId is not { } cid)
        {
            return MtfCommanderTrait.None;
        }

        return world.Personnel.FirstOrDefault(p => p.Id == cid)?.MtfCommanderTrait ?? MtfCommanderTrait.None;
    }

    public static StaffMember? GetCommander(GameWorld world, MtfSquad squad)
    {
        if (squad.CommanderId is not { } cid)
        {
            return null;
        }

        return world.Personnel.FirstOrDefault(p => p.Id == cid);
    }

    public static void EnsureCommander(GameWorld world, MtfSquad squad)
    {
        if (!IsUnlocked(world))
        {
            return;
        }

        // A commander who is still listed in the squad is kept; otherwise a new one is picked.
        // When the tech is locked, nothing changes, including an existing CommanderId.
        if (squad.CommanderId is { } cid && squad.OperativeIds.Contains(cid))
        {
            return;
        }

        AutoAssignCommander(world, squad);
    }

    public static void AutoAssignCommander(GameWorld world, MtfSquad squad)
    {
        if (squad.OperativeIds.Count == 0)
        {
            squad.CommanderId = null;
            return;
        }

        // Ids with no matching person are dropped. OrderByDescending is a stable sort, so
        // operatives with equal readiness keep their OperativeIds order.
        var candidates = squad.OperativeIds
            .Select(id => world.Personnel.FirstOrDefault(p => p.Id == id))
            .Where(p => p != null)
            .Select(p => p!)
            .OrderByDescending(p => p.MtfReadiness)
            .ToList();

        var pick = candidates.FirstOrDefault();
        // This branch runs when no operative id resolves to a person, and CommanderId is then left
        // as it was.
        if (pick == null)
        {
            return;
        }

        squad.CommanderId = pick.Id;
        // The inferred trait is written to the person, so it persists and is not recomputed on
        // later assignments.
        if (pick.MtfCommanderTrait == MtfCommanderTrait.None)
        {
            pick.MtfCommanderTrait = InferTrait(pick);
        }
    }

    public static bool TryCycleCommander(GameWorld world, MtfSquad squad)
    {
        if (!IsUnlocked(world) || squad.Status != MtfSquadStatus.Idle)
        {
            return false;
        }

        if (squad.OperativeIds.Count == 0)
        {
            return false;
        }

        var candidates = squad.OperativeIds
            .Select(id => world.Personnel.FirstOrDefault(p => p.Id == id))
            .Where(p => p != null)
            .Select(p => p!)
            .OrderByDescending(p => p.MtfReadiness)
            .ToList();

        if (candidates.Count == 0)
        {
            return false;
        }

        // If the current commander is not found, idx is -1 and the cycle starts at the top
        // candidate. An empty candidate list returns false above, before the modulo.
        var idx = candidates.FindIndex(p => p.Id == squad.CommanderId);
        // With 3 candidates and the current commander at index 2, the result is (2 + 1) % 3 = 0,
        // which wraps back to the highest-readiness operative.
        var next = (idx + 1) % candidates.Count;
        var pick = candidates[next];
        squad.CommanderId = pick.Id;
        if (pick.MtfCommanderTrait == MtfCommanderTrait.None)
        {
            pick.MtfCommanderTrait = InferTrait(pick);
        }

        world.AddEvent(
            "MTF 指挥",
            $"{squad.Designation} 指挥官变更为 {pick.Name}（{TraitLabel(pick.MtfCommanderTrait)}）。",
            FendeZa.Core.Events.GameEventSeverity.Info);
        return true;
    }

    public static float GetSuccessBonus(GameWorld world, MtfSquad squad, ScpDefinition scp)
    {
        var trait = GetTrait(squad, world);
        // SteadyHand adds 0.03 against any SCP. Aggressive adds 0.08, but only against SCPs
        // flagged AggressiveEntity, and otherwise adds nothing.
        return trait switch
        {
            MtfCommanderTrait.SteadyHand => 0.03f,
            MtfCommanderTrait.Aggressive when scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.AggressiveEntity) => 0.08f,
            _ => 0f
        };
    }

    /// <summary>
    /// A Tactical commander scales staging by 0.7, so an 18-second staging time would become 12.6
    /// seconds.
    /// </summary>
    public static float GetStagingMultiplier(GameWorld world, MtfSquad squad)
    {
        if (GetTrait(squad, world) != MtfCommanderTrait.Tactical)
        {
            return 1f;
        }

        return 0.7f;
    }

    public static float GetCoordinatedBonus(GameWorld world, MtfSquad squad)
    {
        if (GetTrait(squad, world) != MtfCommanderTrait.Tactical)
        {
            return 0f;
        }

        return 0.03f;
    }

    /// <summary>
    /// A Logistician commander gives a 5% discount. The multiplier is decimal so that it can be
    /// applied to decimal costs.
    /// </summary>
    public static decimal GetDispatchCostMultiplier(GameWorld world, MtfSquad squad)
    {
        if (GetTrait(squad, world) != MtfCommanderTrait.Logistician)
        {
            return 1m;
        }

        return 0.95m;
    }

    public static void OnCommanderKia(GameWorld world, MtfSquad squad, StaffMember kia)
    {
        // The death of any operative other than the current commander leaves command unchanged.
        if (squad.CommanderId != kia.Id)
        {
            return;
        }

        squad.CommanderId = null;
        AutoAssignCommander(world, squad);
    }

    private static MtfCommanderTrait InferTrait(StaffMember person)
    {
        // The order of the checks decides the trait. Readiness of 85 or more gives SteadyHand at
        // any rank, then a rank of at least 1 gives Aggressive, then readiness of 70 or more gives
        // Tactical. For example, readiness 75 at rank 0 gives Tactical, while the same readiness
        // at rank 1 gives Aggressive.
        if (person.MtfReadiness >= 85f)
        {
            return MtfCommanderTrait.SteadyHand;
        }

        if ((int)person.SecurityRank >= 1)
        {
            return MtfCommanderTrait.Aggressive;
        }

        if (person.MtfReadiness >= 70f)
        {
            return MtfCommanderTrait.Tactical;
        }

        return MtfCommanderTrait.Logistician;
    }

    /// <summary>
    /// None and any undefined value map to the default label.
    /// </summary>
    public static string TraitLabel(MtfCommanderTrait trait) => trait switch
    {
        MtfCommanderTrait.SteadyHand => "稳准手",
        MtfCommanderTrait.Aggressive => "强攻型",
        MtfCommanderTrait.Tactical => "战术型",
        MtfCommanderTrait.Logistician => "后勤型",
        _ => "未指定"
    };
}
