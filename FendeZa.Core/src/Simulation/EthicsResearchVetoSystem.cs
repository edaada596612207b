/*
 * Opens ethics veto cases against active high-risk research and can halt research with a timed
 * ban. Update acts only on calls where the game minute is exactly on a day boundary. It skips
 * while any research-veto case is pending and opens at most one case per call. A tech is high risk
 * if its effective tier is Keter, or High with ethics approval required, or its id has a warhead
 * or nuclear prefix. TryRequestVeto opens the same kind of case on demand for the first high-risk
 * tech found. Opening a case also queues a CASSIE warning keyed to that tech.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Ethics committee veto on active high-risk research.
/// </summary>
public static class EthicsResearchVetoSystem
{
    public const int DenyCooldownDays = 30;
    public const int PauseDays = 7;
    private const int MinutesPerDay = 1440;
    private const int CassieCooldownMinutes = 720;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // Ticks that end off a multiple of 1440 minutes do nothing, so the scan runs only when a
        // tick lands exactly on a day start.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.ResearchVeto))
            return;

        // The keys are copied first so the dictionary can change while the loop runs.
        foreach (var techId in world.ActiveResearchProgress.Keys.ToList())
        {
            if (!IsHighRiskTech(world, techId))
                continue;

            var bonus = EthicsCommitteeSchismSystem.GetPassiveVetoChanceBonus(world);
            // Under the passive conditions every eligible tech is vetoed; otherwise a schism bonus
            // still vetoes with that chance, and with no bonus none is.
            if (!ShouldPassiveVeto(world) && Random.Shared.NextDouble() >= bonus)
                continue;

            if (EthicsSystem.HasPendingResearchVeto(world, techId))
                continue;

            OpenVetoCase(world, techId);
            // Returning here caps each daily scan at one new case.
            return;
        }
    }

    /// <summary>
    /// Only the first active high-risk tech is checked. If it already has a pending veto, this
    /// returns false even when other high-risk techs are free.
    /// </summary>
    public static bool TryRequestVeto(GameWorld world)
    {
        var techId = FindActiveHighRiskTech(world);
        if (techId is null)
            return false;

        if (EthicsSystem.HasPendingResearchVeto(world, techId))
            return false;

        OpenVetoCase(world, techId);
        return true;
    }

    public static string? FindActiveHighRiskTech(GameWorld world) =>
        world.ActiveResearchProgress.Keys.FirstOrDefault(id => IsHighRiskTech(world, id));

    public static bool IsHighRiskTech(GameWorld world, string techId)
    {
        var tech = world.TechRegistry.Get(techId);
        if (tech is null)
            return false;

        var tier = ResearchThreatHelper.ResolveEffectiveTier(tech, world);
        if (tier >= ResearchThreatTier.Keter)
            return true;
        if (tech.RequiresEthicsApproval && tier >= ResearchThreatTier.High)
            return true;
        return tech.Id.StartsWith("tech.warhead", StringComparison.OrdinalIgnoreCase) ||
               tech.Id.StartsWith("tech.nuclear", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A stored hash of 0 means no tech is under supervision. Otherwise only the tech whose id hash
    /// matches gets the 1.2 accident factor.
    /// </summary>
    public static float GetAccidentRiskMultiplier(GameWorld world, string techId)
    {
        if (world.EthicsResearchSupervisionTechHash == 0)
            return 1f;
        return world.EthicsResearchSupervisionTechHash == techId.GetHashCode()
            ? 1.2f
            : 1f;
    }

    /// <summary>
    /// The ban is an absolute game minute. For example, minute 10000 with a 30-day cooldown bans
    /// the tech until minute 53200.
    /// </summary>
    public static void HaltResearch(GameWorld world, string techId, int cooldownDays)
    {
        world.ActiveResearchProgress.Remove(techId);
        world.ResearchEthicsDeniedUntil[techId] = world.GameMinute + cooldownDays * MinutesPerDay;
    }

    private static bool ShouldPassiveVeto(GameWorld world)
    {
        if (world.EthicsCensureLevel >= 1)
            return true;
        if (world.SiteAuditRating < 45)
            return true;
        // Any accident cooldown that has not yet expired, on any tech, is enough to trigger this.
        return world.ResearchAccidentCooldownUntil.Values.Any(until => until > world.GameMinute);
    }

    private static void OpenVetoCase(GameWorld world, string techId)
    {
        EthicsSystem.OpenResearchVetoCase(world, techId);
        var tech = world.TechRegistry.Get(techId);
        // A tech missing from the registry is named by its id. The announcement is queued under a
        // per-tech key with a 720-minute cooldown.
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code   = "ETH-13",
            Headline = "伦理审查",
            Message  = $"伦理委员会对进行中研究「{tech?.Name ?? techId}」启动一票否决审查。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
        }, $"eth.veto.{techId}", CassieCooldownMinutes);
    }
}
