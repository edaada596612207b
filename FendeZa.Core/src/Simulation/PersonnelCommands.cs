/*
 * Handles hiring, dismissal and movement orders for staff. Hire charges a cost from a fixed
 * per-type table, scaled by the family housing policy. TryHireCandidate instead charges the
 * candidate's own price from the recruitment pool. Both paths build the record in
 * CreateStaffMember and share FinalizeHire, which enrolls the person, hands them to the sleeper
 * system, adds them to world.Personnel, places them and logs an event. Dismiss and the bulk
 * commands look staff up by id and skip any id not found.
 */
using FendeZa.Core.Build;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class PersonnelCommands
{
    private static readonly Dictionary<PersonnelType, int> HireCosts = new()
    {
        [PersonnelType.Scientist] = 15000,
        [PersonnelType.Security] = 12000,
        [PersonnelType.Engineer] = 14000,
        [PersonnelType.Medic] = 13000,
        [PersonnelType.DClass] = 5000
    };

    private static readonly Dictionary<PersonnelType, int> DefaultSalaries = new()
    {
        [PersonnelType.Scientist] = 7500,
        [PersonnelType.Security] = 5500,
        [PersonnelType.Engineer] = 7000,
        [PersonnelType.Medic] = 6500,
        [PersonnelType.DClass] = 0
    };

    /// <summary>
    /// Types missing from the table, such as MtfCandidate and Mtf, cost 10000.
    /// </summary>
    public static int GetBaseHireCost(PersonnelType type) => HireCosts.GetValueOrDefault(type, 10000);

    /// <summary>基础招聘成本乘以住房政策乘数。</summary>
    public static int GetHireCost(GameWorld world, PersonnelType type)
    {
        var baseCost = GetBaseHireCost(type);
        var mult = FamilyHousingPolicySystem.GetHireCostMultiplier(world.HrDeep.FamilyHousingPolicy);
        // The cast truncates toward zero: 13000 at a multiplier of 1.15 gives 14950, and any
        // fractional part is dropped.
        return (int)(baseCost * mult);
    }

    public static bool CanHire(GameWorld world, PersonnelType type)
    {
        // D-class hires must also pass the ethics check.
        if (type == PersonnelType.DClass)
        {
            if (!StaffQuotaSystem.CanHire(world, type))
                return false;
            // When ethics blocks the hire and the count has reached the approved cap, a cap
            // hearing is requested as a side effect. The call still returns false, so CanHire is
            // not free of side effects.
            if (!EthicsSystem.CanAddDClass(world))
            {
                if (EthicsSystem.GetDClassCount(world) >= world.EthicsApprovedDClassCap)
                    EthicsSystem.TryOpenDClassCapHearing(world);
                return false;
            }

            return world.Balance >= GetHireCost(world, type);
        }

        return StaffQuotaSystem.CanHire(world, type) && world.Balance >= GetHireCost(world, type);
    }

    public static bool Hire(GameWorld world, PersonnelType type)
    {
        // CanHire runs first, including its possible ethics hearing, so a refused D-class hire can
        // still open one.
        if (!CanHire(world, type))
            return false;

        world.Balance -= GetHireCost(world, type);
        var person = CreateStaffMember(world, type, PersonnelBioDatabase.GenerateName(type));
        StaffSpecializationSystem.RollOnHire(person, world);
        DClassSpecializationSystem.RollOnHire(person);
        FamilyHousingPolicySystem.ApplyFamilyOnHire(person, world);
        FinalizeHire(world, person);
        return true;
    }

    /// <summary>从候补池签约。</summary>
    public static bool TryHireCandidate(GameWorld world, Guid candidateId)
    {
        var candidate = world.HrDeep.RecruitmentPool.FirstOrDefault(c => c.Id == candidateId);
        if (candidate == null)
            return false;
        // Candidates pass only the quota and balance checks. The D-class ethics check in CanHire
        // is not applied, and the price is the candidate's HireCost rather than GetHireCost.
        if (!StaffQuotaSystem.CanHire(world, candidate.Type))
            return false;
        if (world.Balance < candidate.HireCost)
            return false;

        world.Balance -= candidate.HireCost;
        var person = CreateStaffMember(world, candidate.Type, candidate.Name);
        StaffSpecializationSystem.ApplyFromCandidate(person, candidate, world);
        FamilyHousingPolicySystem.ApplyFamilyOnHire(person, world);
        FinalizeHire(world, person);
        // The candidate leaves the pool only after the hire succeeds; any earlier return keeps it
        // available.
        world.HrDeep.RecruitmentPool.Remove(candidate);
        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 1);
        return true;
    }

    private static StaffMember CreateStaffMember(GameWorld world, PersonnelType type, string name)
    {
        return new StaffMember
        {
            Name = name,
            Type = type,
            Salary = DefaultSalaries.GetValueOrDefault(type, 5000),
            MtfPromotedAtMinute = type == PersonnelType.Security ? world.GameMinute : 0,
            HiredAtMinute = world.GameMinute,
            NativeFloor = SiteFloor.Middle
        };
    }

    /// <summary>入职时交由混沌分裂者潜伏系统处理。</summary>
    public static void TryPlantOnHire(GameWorld world, StaffMember person)
    {
        CiSleeperSystem.TryPlantOnHire(world, person);
    }

    private static void FinalizeHire(GameWorld world, StaffMember person)
    {
        // Ethics enrollment and sleeper planting run before the person joins world.Personnel, and
        // positioning runs after.
        EthicsTrainingSystem.EnrollOnHire(world, person);
        TryPlantOnHire(world, person);
        world.Personnel.Add(person);
        EntityPositionSystem.InitializeSingleStaff(world, person);
        world.AddEvent("人事变动", $"{person.Name}（{TypeLabel(person.Type)}）已入职。", GameEventSeverity.Info);
    }

    public static bool Dismiss(GameWorld world, Guid staffId)
    {
        var person = world.Personnel.FirstOrDefault(p => p.Id == staffId);
        if (person == null)
            return false;

        // No refund or severance is paid, and the route is cleared after removal.
        world.Personnel.Remove(person);
        EntityPositionSystem.ClearStaffRoute(staffId);
        world.AddEvent("人事变动", $"{person.Name} 已解雇。", GameEventSeverity.Info);
        return true;
    }

    public static int DismissMany(GameWorld world, IEnumerable<Guid> staffIds)
    {
        var count = 0;
        // The ids are copied first, so a lazy sequence is read once before any removal. Unknown or
        // repeated ids fail Dismiss and are not counted.
        foreach (var id in staffIds.ToList())
        {
            if (Dismiss(world, id))
                count++;
        }

        return count;
    }

    public static int MoveTo(GameWorld world, IEnumerable<Guid> staffIds, float worldX, float worldY, SiteFloor destFloor)
    {
        // Returns how many move orders failed. Ids not on the roster are skipped and are not
        // counted as failures.
        var ids = staffIds.ToList();
        var failed = 0;
        for (var i = 0; i < ids.Count; i++)
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == ids[i]);
            if (person == null)
                continue;
            // i is the id's position in the input list, counting skipped ids, and is passed as the
            // order index.
            if (!EntityPositionSystem.OrderStaffMove(world, person, worldX, worldY, destFloor, i))
                failed++;
        }

        return failed;
    }

    /// <summary>清结构化值班 + 兼容旧版手动锁。</summary>
    public static void ReleaseManualControl(GameWorld world, IEnumerable<Guid> staffIds)
    {
        foreach (var id in staffIds)
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person == null)
                continue;
            // Clears both the manual-order flag and the observation duty room; unknown ids are
            // ignored.
            person.HasManualOrder = false;
            person.ObservationDutyRoomId = null;
        }
    }

    /// <summary>
    /// Any type not listed falls back to a generic staff label.
    /// </summary>
    private static string TypeLabel(PersonnelType type) => type switch
    {
        PersonnelType.Scientist => "科研",
        PersonnelType.Security => "安保",
        PersonnelType.Engineer => "工程",
        PersonnelType.Medic => "医疗",
        PersonnelType.DClass => "D级",
        PersonnelType.MtfCandidate => "特遣候选",
        PersonnelType.Mtf => "MTF",
        _ => "员工"
    };

}
