/*
 * Scores each research node by adding fixed bonuses and penalties read from the world: the target
 * of an ongoing research mission or its direct prerequisites, recovered breach samples for reverse
 * nodes, sponsorship and ideology focus, visible joint nodes, a recent warhead budget mail, and an
 * active ethics denial. GetPriorityScore is the only scorer. The suggestion, ordering and
 * active-research helpers all call it per node, so changing one weight shifts all of them
 * together. Completed nodes score int.MinValue, which sinks them to the bottom of any ordering.
 */
using FendeZa.Core.BrokenGod;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>研究优先级为 O5 任务上浮到队列顶部。</summary>
public static class ResearchPrioritySystem
{
    /// <summary>
    /// Also the HasO5Suggestion threshold, which other bonuses can reach without a mission: 80 for
    /// a reverse sample plus 50 for sponsorship gives 130.
    /// </summary>
    private const int MissionTargetScore = 120;
    private const int PrerequisiteChainScore = 40;
    private const int ReverseSampleScore = 80;
    private const int SponsorshipFocusScore = 50;
    private const int JointVisibleScore = 30;
    private const int WarheadWarningPenalty = -40;
    private const int EthicsDeniedPenalty = -20;

    /// <summary>
    /// Lookback for warhead budget mails: 14 × 1440 = 20160 game minutes.
    /// </summary>
    private const int WarheadWarningWindowDays = 14;
    private const int MinutesPerGameDay = 1440;

    /// <summary>
    /// Matched case-insensitively against SCP ids parsed from node ids.
    /// </summary>
    private static readonly string[] BioScpIds = ["scp-008", "scp-610", "scp-409"];

    /// <summary>高分优先；已完成返回 int.MinValue。</summary>
    public static int GetPriorityScore(GameWorld world, string techId)
    {
        TechDefinition? tech = world.TechRegistry.Get(techId);
        // An unknown id scores 0 rather than int.MinValue, so it ranks among unscored nodes
        // instead of sinking.
        if (tech is null)
            return 0;

        if (world.UnlockedTechs.Contains(techId))
            return int.MinValue;

        int score = 0;
        ActiveMission? mission = world.ActiveMission;
        // Only an unfinished, unfailed ResearchTech mission with a target counts. The target gets
        // 120 and a direct prerequisite gets 40, never both.
        if (mission is { IsComplete: false, IsFailed: false, Type: MissionType.ResearchTech }
            && !string.IsNullOrEmpty(mission.TargetTechId))
        {
            if (string.Equals(mission.TargetTechId, techId, StringComparison.Ordinal))
                score += MissionTargetScore;
            else if (IsDirectPrerequisite(world, techId, mission.TargetTechId))
                score += PrerequisiteChainScore;
        }

        // A reverse node earns 80 only once its SCP's breach sample has been recovered.
        if (ResearchNodeIds.IsScpReverse(techId)
            && ResearchNodeIds.TryParseScpId(techId, out string? reverseScpId)
            && world.RecoveredBreachSamples.Contains(reverseScpId))
        {
            score += ReverseSampleScore;
        }

        score += GetSponsorshipFocusScore(world, tech);
        score += GetIdeologyFocusScore(world, tech);

        if (JointResearchSystem.IsJointNode(techId)
            && JointResearchSystem.IsJointVisible(world, tech)
            && !world.UnlockedTechs.Contains(techId))
        {
            score += JointVisibleScore;
        }

        // While any warhead budget mail is inside the window, every non-warhead project loses 40.
        if (HasRecentWarheadBudgetWarning(world) && !ProjectBudgetSystem.IsWarheadResearchProject(world, techId))
            score += WarheadWarningPenalty;

        // The penalty lapses once GameMinute reaches deniedUntil.
        if (world.ResearchEthicsDeniedUntil.TryGetValue(techId, out long deniedUntil)
            && world.GameMinute < deniedUntil)
        {
            score += EthicsDeniedPenalty;
        }

        return score;
    }

    public static bool HasO5Suggestion(GameWorld world, string techId) =>
        GetPriorityScore(world, techId) >= MissionTargetScore;

    /// <summary>
    /// Ties keep the first visible node because the comparison is strict. A best score of 0 or less
    /// returns null, so all-zero scores or an empty list give no suggestion.
    /// </summary>
    public static TechDefinition? GetTopSuggestion(GameWorld world, string? category = null)
    {
        TechDefinition? best = null;
        int bestScore = int.MinValue;
        foreach (TechDefinition n in ResearchVisibility.GetVisibleNodes(world, category))
        {
            if (world.UnlockedTechs.Contains(n.Id))
                continue;
            int s = GetPriorityScore(world, n.Id);
            if (s > bestScore)
            {
                bestScore = s;
                best = n;
            }
        }

        return bestScore <= 0 ? null : best;
    }

    /// <summary>
    /// Equal scores fall back to layout column, then row.
    /// </summary>
    public static IEnumerable<TechDefinition> OrderByPriority(GameWorld world, IEnumerable<TechDefinition> nodes) =>
        nodes
            .OrderByDescending(n => GetPriorityScore(world, n.Id))
            .ThenBy(n => n.LayoutColumn)
            .ThenBy(n => n.LayoutRow);

    public static IEnumerable<KeyValuePair<string, int>> GetOrderedActiveResearch(GameWorld world) =>
        world.ActiveResearchProgress.OrderByDescending(kv => GetPriorityScore(world, kv.Key))
            .ThenByDescending(kv => kv.Value);

    /// <summary>
    /// Checks one level only: a prerequisite of a prerequisite gets no chain bonus. A candidate
    /// that is already unlocked returns false.
    /// </summary>
    private static bool IsDirectPrerequisite(GameWorld world, string candidateId, string? targetId)
    {
        TechDefinition? target = world.TechRegistry.Get(targetId);
        if (target is null || world.UnlockedTechs.Contains(candidateId))
            return false;

        return target.GetPrerequisiteIds().Contains(candidateId, StringComparer.Ordinal);
    }

    private static int GetSponsorshipFocusScore(GameWorld world, TechDefinition tech)
    {
        if (world.Finance.ActiveSponsorship is null)
            return 0;

        switch (world.Finance.ActiveSponsorship.Value)
        {
            case ResearchSponsorshipDepartment.BioResearch:
                // Bio sponsorship boosts only SCP project nodes whose parsed id is in BioScpIds.
                if (ResearchNodeIds.IsScpProject(tech.Id)
                    && ResearchNodeIds.TryParseScpId(tech.Id, out var scpId)
                    && BioScpIds.Contains(scpId, StringComparer.OrdinalIgnoreCase))
                    return SponsorshipFocusScore;
                break;
            case ResearchSponsorshipDepartment.AppliedPhysics:
                // Applied physics boosts every node whose category is not exactly "核弹".
                if (!string.Equals(tech.Category, "核弹", StringComparison.Ordinal))
                    return SponsorshipFocusScore;
                break;
            case ResearchSponsorshipDepartment.AnomalousMaterials:
                // Anomalous materials boosts any node whose id yields an SCP id.
                if (ResearchNodeIds.TryParseScpId(tech.Id, out _))
                    return SponsorshipFocusScore;
                break;
        }

        return 0;
    }

    private static int GetIdeologyFocusScore(GameWorld world, TechDefinition tech)
    {
        // While the ideology is active, the one named node and nodes of mechanical SCPs get 40,
        // reusing the chain-bonus value.
        if (!CogHelper.IsIdeologyActive(world))
            return 0;
        if (tech.Id == "tech.senior.mechanical")
            return PrerequisiteChainScore;
        if (ResearchNodeIds.TryParseScpId(tech.Id, out string? scpId) && CogHelper.IsMechanicalScp(scpId))
            return PrerequisiteChainScore;
        return 0;
    }

    private static bool HasRecentWarheadBudgetWarning(GameWorld world)
    {
        // For example, at GameMinute 30000 the cutoff is 9840, and mails stamped at or after it
        // count.
        long cutoff = world.GameMinute - WarheadWarningWindowDays * MinutesPerGameDay;
        return world.Mails.Any(m =>
            m.Id.StartsWith("mail.warhead.budget.", StringComparison.Ordinal)
            && m.GameMinute >= cutoff);
    }
}
