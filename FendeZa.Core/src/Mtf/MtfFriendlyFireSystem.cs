/*
 * Rolls for MTF friendly fire while a deployment is in its engagement phase.
 * TryCheckDuringEngagement builds a chance from threat level, night combat, loadout and commander
 * trait. It then needs a loose entity of the same SCP and a victim near it. ApplyFriendlyFire then
 * injures or kills that staff member and opens the follow-up cases, morale loss, alert and event.
 */
using System;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>MTF 与收容目标接触时的随机友军误伤（非战斗序列，低概率 RNG）。</summary>
public static class MtfFriendlyFireSystem
{
    public static void TryCheckDuringEngagement(GameWorld world, ActiveMtfDeployment op, MtfSquad squad, ScpDefinition scp, float deltaSeconds, bool afterFailedRoll = false)
    {
        if (op.Phase != MtfDeploymentPhase.Engagement)
            return;

        // Elapsed time accumulates and a roll happens every 4 seconds, carrying the remainder;
        // afterFailedRoll forces an immediate roll without consuming the accumulator.
        op.FriendlyFireCheckAccumulator += deltaSeconds;
        if (!afterFailedRoll && op.FriendlyFireCheckAccumulator < 4f)
            return;
        if (!afterFailedRoll)
            op.FriendlyFireCheckAccumulator -= 4f;

        var rng = new Random((int)(world.GameMinute ^ op.DeploymentId.GetHashCode() ^ scp.Id.GetHashCode()));
        // Example: threat 5 gives 0.06 × 1.5 = 0.09; a Breach loadout raises this to 0.126, and a
        // SteadyHand commander then lowers it to 0.0756.
        var chance = 0.06f * (1f + scp.ThreatLevel / 10f);
        var entity = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == scp.Id);
        if (entity != null)
            chance += MtfNightCombatSystem.GetFriendlyFireBonus(world, entity);
        if (squad.EquippedLoadout == MtfEquipmentLoadout.Breach)
            chance *= 1.4f;
        else if (squad.EquippedLoadout is MtfEquipmentLoadout.Contain or MtfEquipmentLoadout.Memetic)
            chance *= 0.5f;

        var trait = MtfCommanderSystem.GetTrait(squad, world);
        if (trait == MtfCommanderTrait.SteadyHand)
            chance *= 0.6f;
        else if (trait == MtfCommanderTrait.Aggressive)
            chance *= 1.25f;

        // Without a loose entity of this SCP there is no position to search from, so nothing
        // happens even though the 4-second slot was spent.
        if (entity == null || rng.NextDouble() >= chance)
            return;

        var victim = PickVictim(world, entity);
        if (victim == null)
            return;

        ApplyFriendlyFire(world, squad, scp, victim, rng);
    }

    private static StaffMember? PickVictim(GameWorld world, ScpMapEntity entity)
    {
        // Victims are limited to five staff types on the entity's floor who are alive, not
        // evacuated and within 112 units, compared as squared distance. Ordering by fresh Guids
        // makes the pick random outside the seeded Random.
        const float maxRange = 112f;
        var rangeSq = maxRange * maxRange;
        return world.Personnel
                    .Where(p => p.Type is PersonnelType.Medic or PersonnelType.Scientist or PersonnelType.DClass or PersonnelType.Security or PersonnelType.Engineer)
                    .Where(p => p.Floor == entity.Floor && !p.Evacuated && p.Health > 0f)
                    .Where(p =>
                    {
                        var dx = p.PosX - entity.PosX;
                        var dy = p.PosY - entity.PosY;
                        return dx * dx + dy * dy <= rangeSq;
                    })
                    .OrderBy(_ => Guid.NewGuid())
                    .FirstOrDefault();
    }

    private static void ApplyFriendlyFire(GameWorld world, MtfSquad squad, ScpDefinition scp, StaffMember victim, Random rng)
    {
        // 4% of incidents are fatal. Otherwise damage is 15 to 39, since Next excludes its upper
        // bound, and 30 or more counts as serious; only non-fatal cases also open a work-injury
        // case.
        var lethal = rng.NextDouble() < 0.04;
        if (lethal)
        {
            PersonnelVitalsSystem.ApplyStaffDeath(world, victim, $"MTF 友军误伤 — {scp.Name} 接敌区 ({squad.Designation})");
            EthicsSystem.OpenFriendlyFireCase(world, victim, scp, squad, fatal: true);
        }
        else
        {
            var injury = rng.Next(15, 40);
            var level = injury >= 30 ? InjuryLevel.Serious : InjuryLevel.Minor;
            PersonnelVitalsSystem.ApplyDamage(world, victim, injury, level, $"MTF 友军误伤 — {scp.Name}");
            WorkInjuryDeterminationSystem.OpenCase(world, victim, isDeath: false);
            EthicsSystem.OpenFriendlyFireCase(world, victim, scp, squad, fatal: false);
        }

        SiteMoraleSystem.Adjust(world, -3f, "MTF 友军误伤");
        CassieAlertHelper.Broadcast(world, "MTF-FF-01", CassiePriority.Critical,
            "Friendly fire incident reported during MTF engagement. Ethics review required.",
            "mtf:ff:01", 720);
        world.AddEvent("MTF 友军误伤", $"{squad.Designation} 在 {scp.Name} 接敌区造成编内误伤：{victim.Name}。", GameEventSeverity.Critical);
    }
}
