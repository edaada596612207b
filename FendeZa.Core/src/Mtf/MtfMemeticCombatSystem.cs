/*
 * Runs a paid, seven-game-day memetic combat course for MTF staff. CanStartTraining gates
 * eligibility, TryStartTraining charges the fee and stamps a completion minute, and Update grants
 * certification for all listed SCP ids once that minute is reached. The completion minute also
 * serves as state: zero means idle and a future value means in training. Certification then feeds
 * combat math through a flat penalty for uncertified Memetic squads and a multiplier for the
 * Eta-10 task force.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.Mtf;

/// <summary>
/// Specialized memetic combat training at Range.
/// </summary>
public static class MtfMemeticCombatSystem
{
    /// <summary>
    /// A graduate receives this whole set at once, and IsFullyCertified requires every id in it.
    /// Adding an id here therefore makes existing graduates incomplete and lets them train again.
    /// </summary>
    public static readonly string[] CertificationScpIds = ["scp-096", "scp-012", "scp-173", "scp-2521"];

    public static bool IsUnlocked(GameWorld world) =>
        MtfEquipmentSystem.IsLoadoutUnlocked(world)
        || MtfTaskForceRegistry.IsUnlocked(world, "mtf.eta-10");

    public static bool CanStartTraining(GameWorld world, StaffMember person, out string reason)
    {
        // reason only carries a message when false is returned; on success it stays null despite
        // the non-null type.
        reason = null!;
        if (person.Type != PersonnelType.Mtf)
        {
            reason = "仅 MTF 队员可参加模因战训。";
            return false;
        }

        if (!IsUnlocked(world))
        {
            reason = "须完成装备编制或解锁 Eta-10。";
            return false;
        }

        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfRange).Any())
        {
            reason = "需要通电靶场。";
            return false;
        }

        if (!EthicsSystem.HasEthicsOffice(world))
        {
            reason = "伦理审查办公室须通电。";
            return false;
        }

        // A future completion minute means the course is still running. A past or zero value lets
        // the checks continue.
        if (person.MtfMemeticCombatCompleteAtMinute > world.GameMinute)
        {
            reason = "该队员正在模因战训中。";
            return false;
        }

        if (IsFullyCertified(person))
        {
            reason = "已完成模因战训认证。";
            return false;
        }

        // This fee check uses the same amount TryStartTraining deducts, so the two constants must
        // change together.
        if (world.Balance < 12_000m)
        {
            reason = $"预算不足（需 ¥{12_000m:N0}）。";
            return false;
        }

        return true;
    }

    public static bool TryStartTraining(GameWorld world, StaffMember person)
    {
        if (!CanStartTraining(world, person, out _)) return false;

        world.Balance -= 12_000m;
        // 7 × 24 × 60 = 10,080 minutes, so a course started at minute 5,000 completes at 15,080.
        person.MtfMemeticCombatCompleteAtMinute = world.GameMinute + 7 * 24 * 60;
        world.AddEvent("MTF 模因战训", $"{person.Name} 已参加模因作战认证（7 游戏日）。", GameEventSeverity.Info);
        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        foreach (var person in world.Personnel.Where(p => p.Type == PersonnelType.Mtf))
        {
            // Zero marks no course, and a completion minute still in the future is skipped.
            // deltaMinutes is ignored and absolute minutes are compared instead, so a course
            // finishes on the first call at or after its completion minute.
            if (person.MtfMemeticCombatCompleteAtMinute <= 0 || world.GameMinute < person.MtfMemeticCombatCompleteAtMinute)
                continue;

            // Resetting to zero before granting keeps later calls from granting and announcing the
            // certification again.
            person.MtfMemeticCombatCompleteAtMinute = 0;
            foreach (var id in CertificationScpIds)
                person.MtfMemeticCertifiedScpIds.Add(id);

            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "HR-MTF-MEM-01",
                Headline = "人事通告",
                Message = person.Name + " MTF memetic combat certification complete.",
                Priority = CassiePriority.Routine,
                GameMinute = world.GameMinute
            }, $"hr.mtf.mem.{person.Id}", 720);
            world.AddEvent("MTF 模因战训", person.Name + " 完成模因作战认证（096/012/173/2521）。", GameEventSeverity.Info);
        }
    }

    public static bool IsFullyCertified(StaffMember person)
    {
        foreach (var id in CertificationScpIds)
        {
            if (!person.MtfMemeticCertifiedScpIds.Contains(id))
                return false;
        }

        return true;
    }

    public static bool IsCertifiedFor(StaffMember person, string scpId) =>
        person.MtfMemeticCertifiedScpIds.Contains(scpId);

    /// <summary>Combat score penalty when deploying Memetic loadout without certification on memetic SCPs.</summary>
    public static float GetMemeticModifierPenalty(GameWorld world, MtfSquad squad, ScpDefinition scp)
    {
        // The penalty applies only when a Memetic loadout faces an SCP flagged MemeticHazard or
        // FaceSensitive.
        if ((!scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
             && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive))
            || squad.EquippedLoadout != MtfEquipmentLoadout.Memetic)
            return 0f;

        // Operative ids that no longer match anyone in the personnel list count as uncertified.
        var certifiedCount = squad.OperativeIds.Count(id =>
        {
            var p = world.Personnel.FirstOrDefault(x => x.Id == id);
            return p != null && IsCertifiedFor(p, scp.Id);
        });

        // One certified operative is enough to remove the whole −0.12 penalty. A squad with no
        // operatives always takes it.
        return certifiedCount == 0 ? -0.12f : 0f;
    }

    public static float GetEta10SpecialtyMultiplier(GameWorld world, MtfSquad squad, ScpDefinition scp)
    {
        if (squad.SpecialTaskForceId != "mtf.eta-10") return 1f;
        // Besides SCPs with either flag, SCPs listed as Eta-10 specialties also qualify.
        if (!scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
            && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive)
            && !MtfTaskForceRegistry.Get("mtf.eta-10").SpecialtyScpIds.Contains(scp.Id))
            return 1f;

        // An empty squad gets the reduced multiplier, which also avoids dividing by zero below.
        if (squad.OperativeIds.Count == 0) return 0.5f;
        var certified = squad.OperativeIds.Count(id =>
        {
            var p = world.Personnel.FirstOrDefault(x => x.Id == id);
            return p != null && IsCertifiedFor(p, scp.Id);
        });

        // Having half or more of the squad certified gives full strength. For example, 2 of 4 is
        // 0.5 and yields 1, while 1 of 3 is about 0.33 and yields 0.5.
        return certified / (float)squad.OperativeIds.Count >= 0.5f ? 1f : 0.5f;
    }

    public static bool IsInTraining(StaffMember person, GameWorld world) =>
        person.MtfMemeticCombatCompleteAtMinute > world.GameMinute;
}
