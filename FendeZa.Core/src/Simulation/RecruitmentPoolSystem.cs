/*
 * Keeps the hiring candidate pool filled and lets the player pay to reroll it. Update is called
 * with the elapsed minutes and, on ticks that land exactly on a day boundary, rebuilds the pool
 * once seven game days have passed. RefreshPool clears the pool and builds two candidates per
 * recruitable type, rolling each one's quality tier from the audit rating minus an ethics penalty.
 * TryManualRefresh charges a fee and rebuilds the pool the same way. A manual refresh also stamps
 * the automatic refresh day, so it restarts the weekly countdown.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>候选池：自动周刷新 + 手动付费刷新。</summary>
public static class RecruitmentPoolSystem
{
    public const int RefreshIntervalDays = 7;
    public const int ManualRefreshCost = 3_000;
    public const int ManualRefreshCooldownDays = 3;

    private static readonly PersonnelType[] RecruitableTypes =
    {
        PersonnelType.Scientist, PersonnelType.Security, PersonnelType.Engineer, PersonnelType.Medic,
    };

    private const int CandidatesPerType = 2;

    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 720;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // The check only passes on ticks where GameMinute is an exact multiple of 1440, so a tick
        // that skips over midnight does not trigger a refresh.
        bool dayRolled = world.GameMinute % MinutesPerGameDay == 0;
        if (!dayRolled)
            return;

        // A negative last-refresh day means the pool was never filled, so the first day boundary
        // builds it. Example: last refresh on day 3 and GameDay 10 gives 7 ≥ 7, so the pool is
        // rebuilt.
        if (world.HrDeep.LastRecruitmentRefreshDay < 0
            || world.GameDay - world.HrDeep.LastRecruitmentRefreshDay >= RefreshIntervalDays)
        {
            RefreshPool(world);
        }
    }

    public static void RefreshPool(GameWorld world)
    {
        // Clearing first means the pool always holds exactly four types × two = eight fresh
        // candidates, and any unhired candidates are discarded.
        world.HrDeep.RecruitmentPool.Clear();
        world.HrDeep.LastRecruitmentRefreshDay = world.GameDay;

        foreach (var type in RecruitableTypes)
        {
            for (int i = 0; i < CandidatesPerType; i++)
                world.HrDeep.RecruitmentPool.Add(GenerateCandidate(world, type));
        }
    }

    public static bool CanManualRefresh(GameWorld world)
    {
        if (world.Balance < ManualRefreshCost)
            return false;
        // The three-day cooldown has its own stamp, separate from the weekly automatic refresh. A
        // negative stamp means no manual refresh has happened yet.
        return world.HrDeep.LastManualRecruitmentRefreshDay < 0
            || world.GameDay - world.HrDeep.LastManualRecruitmentRefreshDay >= ManualRefreshCooldownDays;
    }

    public static bool TryManualRefresh(GameWorld world)
    {
        if (!CanManualRefresh(world))
            return false;

        // Funds and the cooldown stamp are updated before the rebuild. RefreshPool also resets the
        // automatic timer, so the next weekly refresh is counted from today.
        world.Balance -= ManualRefreshCost;
        world.HrDeep.LastManualRecruitmentRefreshDay = world.GameDay;
        RefreshPool(world);
        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 2);

        Announce(world, "HR-REC-01", "招募池已手动刷新。");
        world.AddEvent("招募池", "人事部门刷新了候选人名单。", GameEventSeverity.Info);
        return true;
    }

    public static List<RecruitmentCandidate> GetCandidates(PersonnelType type, GameWorld world)
        => world.HrDeep.RecruitmentPool.Where(c => c.Type == type).ToList();

    public static string QualityLabel(RecruitmentQualityTier tier) => tier switch
    {
        RecruitmentQualityTier.A => "A档",
        RecruitmentQualityTier.B => "B档",
        _ => "C档",
    };

    public static string CandidateSummary(RecruitmentCandidate c)
    {
        // Only scientists and security staff show a preview attribute. For other types the role is
        // empty and the separator is left out.
        string role = c.Type switch
        {
            PersonnelType.Scientist => $"{StaffSpecializationSystem.SpecialtyLabel(c.PreviewSpecialty)}",
            PersonnelType.Security => $"{StaffSpecializationSystem.RankLabel(c.PreviewSecurityRank)}",
            _ => "",
        };
        string prefix = role.Length > 0 ? role + " · " : "";
        return $"{prefix}{QualityLabel(c.QualityTier)} · ¥{c.HireCost:N0}";
    }

    public static string PoolSummary(GameWorld world)
    {
        // The count is clamped at zero, and it shows 0 when no refresh has happened yet. Example:
        // last refresh on day 10 and GameDay 13 gives 7 − 3 = 4 days.
        int daysUntilRefresh = world.HrDeep.LastRecruitmentRefreshDay < 0
            ? 0
            : Math.Max(0, RefreshIntervalDays - (world.GameDay - world.HrDeep.LastRecruitmentRefreshDay));
        return $"候选 {world.HrDeep.RecruitmentPool.Count} 人 · {daysUntilRefresh} 日后自动刷新";
    }

    private static RecruitmentCandidate GenerateCandidate(GameWorld world, PersonnelType type)
    {
        var tier = RollQualityTier(world.SiteAuditRating, world);
        int baseCost = PersonnelCommands.GetBaseHireCost(type);
        float multiplier = FamilyHousingPolicySystem.GetHireCostMultiplier(world.HrDeep.FamilyHousingPolicy);
        var security = SecurityRank.L1;
        // A-tier security starts at L2. The separate 15% roll below can raise it to L3. Other
        // tiers and types stay at L1.
        if (tier == RecruitmentQualityTier.A && type == PersonnelType.Security)
            security = SecurityRank.L2;
        if (tier == RecruitmentQualityTier.A && type == PersonnelType.Security && Random.Shared.NextDouble() < 0.15)
            security = SecurityRank.L3;
        // Only A-tier scientists roll a specialty. Everyone else previews as General.
        var specialty = (tier == RecruitmentQualityTier.A && type == PersonnelType.Scientist)
            ? RollQualitySpecialty()
            : ResearchSpecialty.General;

        return new RecruitmentCandidate
        {
            Type = type,
            Name = PersonnelBioDatabase.GenerateName(type),
            PreviewSecurityRank = security,
            PreviewSpecialty = specialty,
            QualityTier = tier,
            HireCost = (int)(baseCost * multiplier),
        };
    }

    private static RecruitmentQualityTier RollQualityTier(int audit, GameWorld world)
    {
        // The base A chance comes from audit bands: 80 and up, 50 to 79, and below 50.
        double aChance = audit switch
        {
            >= 80 => 0.40,
            >= 50 => 0.25,
            _ => 0.10,
        };
        // The ethics penalty lowers the A chance, but it never drops below 5%. Example: audit 60
        // gives 0.25, and a penalty of 0.10 leaves 0.15.
        aChance = Math.Max(0.05f, aChance - EthicsPublicDisciplineSystem.GetRecruitQualityPenalty(world));
        double roll = Random.Shared.NextDouble();
        if (roll < aChance)
            return RecruitmentQualityTier.A;
        // The B band is always 0.35 wide, directly above the A band. With aChance 0.15, rolls from
        // 0.15 up to 0.50 give B and the rest give C.
        if (roll < aChance + 0.35)
            return RecruitmentQualityTier.B;
        return RecruitmentQualityTier.C;
    }

    private static ResearchSpecialty RollQualitySpecialty()
    {
        double roll = Random.Shared.NextDouble();
        // There are four equal quarter-width bands, so each specialty has a 25% chance.
        if (roll < 0.25) return ResearchSpecialty.Memetic;
        if (roll < 0.5) return ResearchSpecialty.Biological;
        if (roll < 0.75) return ResearchSpecialty.Mechanical;
        return ResearchSpecialty.CounterAnomaly;
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // The lowercased code serves as the queue's cooldown key with a 720-minute window, which
        // limits how often repeated manual refreshes announce.
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "人事通告",
            Message = message,
            Priority = CassiePriority.Routine,
            GameMinute = world.GameMinute,
        }, code.ToLowerInvariant(), CassieCooldownMinutes);
    }
}
