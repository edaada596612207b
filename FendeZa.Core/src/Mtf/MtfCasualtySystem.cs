/*
 * Applies the losses from a recall action to a squad. Each operative has a 35% chance of being
 * hit. A hit operative is then either killed, with a raised KIA chance against SCP-682, or wounded
 * for 20 to 49 damage. A kill removes the operative from the squad, hands over command if needed,
 * opens a replacement slot and records a death. After the loop, pending replacement slots are
 * raised to cover any shortfall below the squad minimum, and the casualty is registered with the
 * breach tracker.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfCasualtySystem
{
    public static void ApplyRecallCasualties(GameWorld world, MtfSquad squad, ScpDefinition scp, float resistance682)
    {
        // The seed XORs the game minute with the hash codes of the SCP id and the squad id, then
        // truncates to int. Within one process the same three inputs give the same rolls, but .NET
        // string hash codes vary between runs.
        var rng = new Random((int)(world.GameMinute ^ scp.Id.GetHashCode() ^ squad.Id.GetHashCode()));
        var kiaChance = MtfBalance.BaseKiaChance;
        if (scp.Id == "scp-682")
        {
            kiaChance = Scp682MtfAdaptivitySystem.ApplyCasualtyBonus(kiaChance, resistance682);
        }

        // ProcessKia removes ids from OperativeIds during the loop, so the loop walks a copy;
        // enumerating the live list would throw.
        foreach (var id in squad.OperativeIds.ToList())
        {
            // Any roll above 0.35 leaves the operative untouched, so roughly 35% of operatives are
            // hit at all.
            if (rng.NextDouble() > 0.35)
            {
                continue;
            }

            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person == null)
            {
                continue;
            }

            // A hit operative dies with probability kiaChance (0.18 unless raised for SCP-682).
            // Otherwise the operative takes a wound.
            if (rng.NextDouble() < kiaChance)
            {
                ProcessKia(world, squad, person, scp);
            }
            else
            {
                ApplyWound(world, person, scp, rng);
            }
        }

        SyncUnderstrength(world, squad);
        BreachIncidentTracker.RegisterCasualty(world, scp.Id);
    }

    public static void ProcessKia(GameWorld world, MtfSquad squad, StaffMember person, ScpDefinition scp)
    {
        MtfCommanderSystem.OnCommanderKia(world, squad, person);
        squad.OperativeIds.Remove(person.Id);
        person.MtfSquadId = null;
        squad.PendingReplacementSlots++;

        world.AddEvent(
            "MTF 伤亡",
            $"{person.Name}（{squad.Designation}）在 {scp.Name} 召回行动中阵亡。",
            FendeZa.Core.Events.GameEventSeverity.Critical);

        PersonnelVitalsSystem.ApplyStaffDeath(world, person, $"MTF 召回 — {scp.Name}");
    }

    private static void ApplyWound(GameWorld world, StaffMember person, ScpDefinition scp, Random rng)
    {
        // Next(20, 50) yields 20 through 49. Values 35 to 49 count as Serious, which is half of
        // the 30 possible values.
        var damage = rng.Next(20, 50);
        var injury = damage >= 35 ? InjuryLevel.Serious : InjuryLevel.Minor;
        PersonnelVitalsSystem.ApplyDamage(world, person, damage, injury, $"MTF 召回 — {scp.Name}");
    }

    public static void SyncUnderstrength(GameWorld world, MtfSquad squad)
    {
        var min = MtfSquadSystem.GetMinOperatives(squad);
        if (squad.OperativeIds.Count >= min)
        {
            return;
        }

        var shortfall = min - squad.OperativeIds.Count;
        // Max keeps the larger of the existing slots and the shortfall. For example, 1 pending
        // slot and a minimum of 4 with 1 operative left gives 3 slots.
        squad.PendingReplacementSlots = Math.Max(squad.PendingReplacementSlots, shortfall);

        if (squad.OperativeIds.Count == 0 && squad.Status == MtfSquadStatus.Idle)
        {
            world.AddEvent(
                "MTF 编队",
                $"{squad.Designation} 已无作战队员，须申请替补再训练。",
                FendeZa.Core.Events.GameEventSeverity.Warning);
        }
    }
}
