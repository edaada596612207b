/*
 * Gives guards a security rank and scientists a research specialty when they are hired, adjusts
 * their salary, and assigns a work shift. Other systems then read these traits as multipliers for
 * containment suppression, observation and construction speed, and as short display tags. Both
 * hire paths set traits first and assign the shift last through ShiftScheduleSystem. Random hires
 * draw from Random.Shared, so their results do not depend on world state.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class StaffSpecializationSystem
{
    /// <summary>
    /// Scales the salary already stored on the person, so the base salary must be set before this
    /// call. Calling it twice would apply the bonus twice.
    /// </summary>
    public static void RollOnHire(StaffMember person, GameWorld world)
    {
        if (person.Type == PersonnelType.Security)
        {
            person.SecurityRank = RollSecurityRank();
            // Uses the truncating rank bonus; for example, an L2 guard on 1000 goes to 1080.
            person.Salary = ApplyRankSalaryBonus(person.Salary, person.SecurityRank);
        }
        else if (person.Type == PersonnelType.Scientist)
        {
            person.Specialty = RollResearchSpecialty();
            // A non-General specialty adds 5% and truncates, so 1000 becomes 1050 and 999 becomes
            // 1048.
            if (person.Specialty != ResearchSpecialty.General)
                person.Salary = (int)(person.Salary * 1.05f);
        }

        // Every personnel type gets a shift here, including types with no rank or specialty.
        person.AssignedShift = ShiftScheduleSystem.AssignShiftOnHire(world, person.Type);
    }

    /// <summary>
    /// Uses the rank or specialty previewed on the candidate, except that a tier C candidate is
    /// forced to L1 or General whatever the preview showed.
    /// </summary>
    public static void ApplyFromCandidate(StaffMember person, RecruitmentCandidate candidate, GameWorld world)
    {
        if (person.Type == PersonnelType.Security)
        {
            person.SecurityRank = candidate.QualityTier == RecruitmentQualityTier.C
                ? SecurityRank.L1
                : candidate.PreviewSecurityRank;
            person.Salary = ApplyRankSalaryBonus(person.Salary, person.SecurityRank);
        }
        else if (person.Type == PersonnelType.Scientist)
        {
            person.Specialty = candidate.QualityTier == RecruitmentQualityTier.C
                ? ResearchSpecialty.General
                : candidate.PreviewSpecialty;
            if (person.Specialty != ResearchSpecialty.General)
                person.Salary = (int)(person.Salary * 1.05f);
        }

        person.AssignedShift = ShiftScheduleSystem.AssignShiftOnHire(world, person.Type);
    }

    /// <summary>
    /// Overwrites every trait whatever the person's type and leaves salary untouched. NativeFloor
    /// is copied from the current Floor.
    /// </summary>
    public static void ApplyDefaultsForLegacyStaff(StaffMember person)
    {
        person.SecurityRank = SecurityRank.L1;
        person.Specialty = ResearchSpecialty.General;
        person.AssignedShift = WorkShift.Morning;
        person.ScientistRank = ScientistRank.Junior;
        person.MemeticResistanceTier = MemeticResistanceTier.None;
        person.NativeFloor = person.Floor;
    }

    /// <summary>
    /// MTF counts the same as Security. L1 and any unlisted rank weigh 0.85, L2 weighs 1.0 and L3
    /// weighs 1.15, and all other personnel types weigh 0.
    /// </summary>
    public static float GetSecuritySuppressionWeight(StaffMember guard)
    {
        if (guard.Type is not (PersonnelType.Security or PersonnelType.Mtf))
            return 0f;

        return guard.SecurityRank switch
        {
            SecurityRank.L2 => 1.0f,
            SecurityRank.L3 => 1.15f,
            _ => 0.85f
        };
    }

    /// <summary>
    /// Adds up weights for guards on the entity's floor who are not evacuated, not on leave, on
    /// duty, and no more than 72 units away. One L3 and two L1 guards give 1.15 + 0.85 + 0.85 =
    /// 2.85, and no qualifying guards give 0.
    /// </summary>
    public static float GetSecuritySuppressionTotal(GameWorld world, ScpMapEntity entity)
    {
        float total = 0f;
        foreach (StaffMember guard in world.Personnel)
        {
            if (guard.Type is not (PersonnelType.Security or PersonnelType.Mtf))
                continue;
            if (guard.Floor != entity.Floor || guard.Evacuated || guard.OnMandatoryLeave)
                continue;
            if (!ShiftScheduleSystem.IsOnDuty(guard, world))
                continue;

            float dist = Distance(entity.PosX, entity.PosY, guard.PosX, guard.PosY);
            if (dist > 72f)
                continue;

            total += GetSecuritySuppressionWeight(guard);
        }

        return total;
    }

    public static float GetScpSpecialtyMultiplier(StaffMember scientist, ScpDefinition? scp)
    {
        // A General scientist, any non-scientist or a missing definition is neutral at 1.
        // Otherwise a matching specialty gives 1.2 and a mismatch gives 0.9.
        if (scientist.Type != PersonnelType.Scientist || scp is null)
            return 1f;
        if (scientist.Specialty == ResearchSpecialty.General)
            return 1f;

        bool match = MatchesSpecialty(scientist.Specialty, scp);
        return match ? 1.2f : 0.9f;
    }

    /// <summary>
    /// Averages TraumaChainSystem.GetEfficiencyMultiplier over scientists not on mandatory leave,
    /// and specialty plays no part in it. An empty list returns 1 instead of dividing by zero.
    /// </summary>
    public static float GetAverageScientistSpecialtyMultiplier(GameWorld world)
    {
        var scientists = world.Personnel
            .Where(p => p.Type == PersonnelType.Scientist && !p.OnMandatoryLeave)
            .ToList();
        if (scientists.Count == 0)
            return 1f;

        float sum = 0f;
        foreach (StaffMember sci in scientists)
            sum += TraumaChainSystem.GetEfficiencyMultiplier(sci);
        return sum / scientists.Count;
    }

    public static float GetObservationSpecialtyMultiplier(StaffMember scientist, string? scpId, GameWorld world)
    {
        if (scientist.Type != PersonnelType.Scientist)
            return 1f;

        // A null id gives a null definition, which makes GetScpSpecialtyMultiplier return 1, so
        // the result here is 1.
        ScpDefinition? scp = scpId is null ? null : world.ScpRegistry.Get(scpId);
        // Only a match (1.2) passes. A mismatch (0.9) also returns 1, so observation gets the 1.15
        // bonus or nothing and never a penalty.
        if (GetScpSpecialtyMultiplier(scientist, scp) < 1.2f)
            return 1f;

        return 1.15f;
    }

    public static float GetConstructionBonusAtSite(GameWorld world, PlacedStructure structure)
    {
        SiteFloor floor = world.GetStructureFloor(structure.InstanceId);
        SiteMap map = world.Site.GetMap(floor);
        Vector2F center = MapEntityHelper.RoomCenter(map, structure);

        // One Working, non-evacuated Mechanical scientist on the same floor, strictly less than
        // 200 units from the room center, is enough for the 10% bonus. More engineers do not
        // stack.
        bool hasEngineer = world.Personnel.Any(p =>
            p.Type == PersonnelType.Scientist
            && p.Specialty == ResearchSpecialty.Mechanical
            && p.State == PersonnelState.Working
            && !p.Evacuated
            && p.Floor == floor
            && Distance(p.PosX, p.PosY, center.X, center.Y) < 200f);

        return hasEngineer ? 1.10f : 1.0f;
    }

    public static string RankLabel(SecurityRank rank)
    {
        return rank switch
        {
            SecurityRank.L2 => "L2",
            SecurityRank.L3 => "L3",
            _ => "L1"
        };
    }

    /// <summary>
    /// Any value not listed falls back to the General label.
    /// </summary>
    public static string SpecialtyLabel(ResearchSpecialty specialty)
    {
        return specialty switch
        {
            ResearchSpecialty.Memetic => "模因",
            ResearchSpecialty.Biological => "生物",
            ResearchSpecialty.Mechanical => "机械",
            ResearchSpecialty.CounterAnomaly => "逆异常",
            _ => "通用"
        };
    }

    /// <summary>
    /// Types other than Security, Scientist and DClass, such as MTF, get an empty tag.
    /// </summary>
    public static string StaffTagLabel(StaffMember person)
    {
        if (person.Type == PersonnelType.Security)
            return RankLabel(person.SecurityRank);
        if (person.Type == PersonnelType.Scientist)
            return SpecialtyLabel(person.Specialty);
        if (person.Type == PersonnelType.DClass)
            return DClassSpecializationSystem.BackgroundLabel(person.Background);
        return string.Empty;
    }

    /// <summary>
    /// Thresholds are cumulative: below 0.05 gives L3 (5%), 0.05 up to 0.30 gives L2 (25%), and the
    /// remaining 70% gives L1.
    /// </summary>
    private static SecurityRank RollSecurityRank()
    {
        double roll = Random.Shared.NextDouble();
        if (roll < 0.05) return SecurityRank.L3;
        if (roll < 0.30) return SecurityRank.L2;
        return SecurityRank.L1;
    }

    private static ResearchSpecialty RollResearchSpecialty()
    {
        // General 40%, others 15% each
        double roll = Random.Shared.NextDouble();
        if (roll < 0.40) return ResearchSpecialty.General;
        if (roll < 0.55) return ResearchSpecialty.Memetic;
        if (roll < 0.70) return ResearchSpecialty.Biological;
        if (roll < 0.85) return ResearchSpecialty.Mechanical;
        // CounterAnomaly takes the band from 0.85 up to 1.0.
        return ResearchSpecialty.CounterAnomaly;
    }

    /// <summary>
    /// Multiplies and then truncates toward zero; L1 and any unlisted rank keep the base salary.
    /// </summary>
    private static int ApplyRankSalaryBonus(int baseSalary, SecurityRank rank)
    {
        return rank switch
        {
            SecurityRank.L2 => (int)(baseSalary * 1.08f),
            SecurityRank.L3 => (int)(baseSalary * 1.15f),
            _ => baseSalary
        };
    }

    /// <summary>
    /// CounterAnomaly matches any SCP without the four listed flags. An SCP flagged only
    /// PlagueDoctor, or only needing a memetic room, therefore matches CounterAnomaly as well as
    /// Biological or Memetic.
    /// </summary>
    private static bool MatchesSpecialty(ResearchSpecialty specialty, ScpDefinition scp)
    {
        return specialty switch
        {
            ResearchSpecialty.Memetic =>
                scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard) || scp.RequiresMemeticRoom,
            ResearchSpecialty.Biological =>
                scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.InfectionRisk)
                || scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.CrystallizationRisk)
                || scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.PlagueDoctor),
            ResearchSpecialty.Mechanical =>
                scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.NetworkIsolated),
            ResearchSpecialty.CounterAnomaly =>
                !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
                && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.InfectionRisk)
                && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.CrystallizationRisk)
                && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.NetworkIsolated),
            _ => true
        };
    }

    /// <summary>
    /// Straight-line Euclidean distance in map units, computed in single precision.
    /// </summary>
    private static float Distance(float ax, float ay, float bx, float by)
    {
        float dx = ax - bx;
        float dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
