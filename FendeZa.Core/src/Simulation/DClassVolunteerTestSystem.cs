/*
 * Decides whether volunteer staff replace D-class in periodic tests and which staff member
 * volunteers; the schedule system calls these members to pick the method and subject and to
 * estimate the bonus.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 编内自愿玩法：可选承担定期测试，审计评级允许时研究产出更高，但生还概率下降（设计书 15.6）。
/// </summary>
public static class DClassVolunteerTestSystem
{
    /// <summary>自愿测试的伤亡概率（设计书 15.6：编内自愿）。</summary>
    public const float VolunteerCasualtyChance = 0.35f;

    /// <summary>自愿测试研究点倍率。</summary>
    public const float VolunteerResearchMultiplier = 1.6f;

    /// <summary>判断当前玩法策略下是否使用编内自愿测试。</summary>
    public static bool UsesVolunteer(GameWorld world)
    {
        // Needs the setting switched on and a site audit rating of at least 80.
        return world.DClassTest.VolunteerTestingEnabled && world.SiteAuditRating >= 80;
    }

    /// <summary>检查是否有足够的志愿者可进行测试。</summary>
    public static bool CanUseVolunteer(GameWorld world)
    {
        return UsesVolunteer(world) && PickVolunteer(world) != null;
    }

    /// <summary>选择一名最合适的编内人员作为测试志愿者。</summary>
    public static StaffMember? PickVolunteer(GameWorld world)
    {
        // Only scientists and medics who are not on leave and have a mental state of 50 or more
        // qualify; scientists rank first, then higher mental state.
        return world.Personnel
            .Where(p => p.Type is PersonnelType.Scientist or PersonnelType.Medic)
            .Where(p => !p.OnMandatoryLeave)
            .Where(p => p.MentalState >= 50f)
            .OrderByDescending(p => p.Type == PersonnelType.Scientist)
            .ThenByDescending(p => p.MentalState)
            .FirstOrDefault();
    }

    /// <summary>自愿测试的方式标签。</summary>
    public static string GetMethodLabel() => "编内自愿";

    /// <summary>自愿测试的预估研究加成。</summary>
    public static int GetEstimatedResearchBonus()
    {
        // 120 × 1.6 gives 192.
        return (int)(DClassTestScheduleSystem.ResearchBonusOnComplete * VolunteerResearchMultiplier);
    }
}
