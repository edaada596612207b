/*
 * Hires short-term contract engineers for a fixed fee and removes them when their contract runs
 * out. TryHire checks CanHire, deducts the fee and adds a salaryless engineer whose contract ends
 * 14 days, or 20,160 minutes, after hiring. Update removes each contractor past that minute, and
 * GetEngineerWeight gives contract engineers a weight of 1.5 against 1 for everyone else.
 */
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>短期编外劳力：契约工程师加速施工，合同到期后离站。</summary>
public static class ContractorLaborSystem
{
    public const int HireCost = 20_000;
    public const int ContractDays = 14;
    private const int MinutesPerDay = 24 * 60;

    public static bool CanHire(GameWorld world) =>
        world.Balance >= HireCost && world.Personnel.Count(p => p.IsContractor) < 3;

    public static bool TryHire(GameWorld world)
    {
        if (!CanHire(world))
            return false;

        world.Balance -= HireCost;
        var staff = new StaffMember
        {
            Name = PersonnelBioDatabase.GenerateName(PersonnelType.Engineer) + "（契约）",
            Type = PersonnelType.Engineer,
            Salary = 0,
            IsContractor = true,
            ContractExpiresMinute = world.GameMinute + ContractDays * MinutesPerDay,
            HiredAtMinute = world.GameMinute,
            NativeFloor = SiteFloor.Middle,
            State = PersonnelState.Working
        };
        world.Personnel.Add(staff);
        EntityPositionSystem.InitializeSingleStaff(world, staff);
        world.AddEvent("编外契约", $"{staff.Name} 已签约 {ContractDays} 日，加速施工。");
        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 2);
        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // ToList copies the matches first, so removing from Personnel inside the loop does not
        // change the sequence being enumerated. An expiry of 0 never counts as expired.
        foreach (var person in world.Personnel
                     .Where(p => p.IsContractor
                         && p.ContractExpiresMinute > 0
                         && world.GameMinute >= p.ContractExpiresMinute)
                     .ToList())
        {
            world.Personnel.Remove(person);
            EntityPositionSystem.ClearStaffRoute(person.Id);
            world.AddEvent("编外契约", $"{person.Name} 合同到期，已离站。");
        }
    }

    public static float GetEngineerWeight(StaffMember person)
    {
        if (!person.IsContractor || person.Type != PersonnelType.Engineer)
            return 1f;
        return 1.5f;
    }
}
