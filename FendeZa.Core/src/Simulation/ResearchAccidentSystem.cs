/*
 * Rolls, once per game hour, a chance of an accident for each active research project. The chance
 * starts from the project's threat tier and is scaled by parallel Keter-level work, ethics status,
 * failed samples, memetic training, the memetic firewall, senior staff and vetoes. Update
 * throttles on a static last-check minute, then draws once against the combined rate for each
 * project that is not on cooldown. A hit sets a seven-day cooldown, and a second draw picks a
 * catastrophic, severe, moderate or minor outcome; each outcome edits world state and posts an
 * event and a C.A.S.S.I.E broadcast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>随机研究事故（J）：高强度研究的概率性失败。</summary>
public static class ResearchAccidentSystem
{
    /// <summary>
    /// Minimum game minutes between two accident checks. Update returns early until this much time
    /// has passed since the last check.
    /// </summary>
    private const int TickIntervalMinutes = 60;
    /// <summary>
    /// Set per tech on any accident, whatever its severity. Update and IsOnCooldown skip the tech
    /// until GameMinute reaches the stored end.
    /// </summary>
    private const long CooldownMinutes = 10080; // 7 天
    /// <summary>
    /// Static and shared across worlds; -1 means unset. A world whose clock is behind the last
    /// check (a new game or an earlier save) checks at once instead of waiting on the old clock.
    /// </summary>
    private static long _lastCheckGameMinute = -1;

    /// <summary>
    /// Deducted from the research budget on each moderate accident.
    /// </summary>
    private const decimal ModerateBudgetFine = 2000m;

    /// <summary>
    /// Per-check accident chance for each effective tier, before modifiers. A tier missing from the
    /// table falls back to the Standard rate.
    /// </summary>
    private static readonly Dictionary<ResearchThreatTier, float> BaseRates = new()
    {
        [ResearchThreatTier.None] = 0.0005f,
        [ResearchThreatTier.Standard] = 0.001f,
        [ResearchThreatTier.Elevated] = 0.0025f,
        [ResearchThreatTier.High] = 0.0045f,
        [ResearchThreatTier.Keter] = 0.007f,
    };

    /// <summary>
    /// After a reset, the next Update with active research stores its own minute and returns, so
    /// the 60-minute wait restarts from that call.
    /// </summary>
    public static void Reset() => _lastCheckGameMinute = -1;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // With no research running, the throttle is left untouched.
        if (world.ActiveResearchProgress.Count == 0)
            return;

        // On first use the interval counts from now, so the first roll comes one full interval
        // later.
        if (_lastCheckGameMinute < 0)
            _lastCheckGameMinute = world.GameMinute;

        // Skips while fewer than 60 minutes have passed. If the clock is behind the stored minute,
        // the first condition fails and the check runs at once.
        if (world.GameMinute >= _lastCheckGameMinute && world.GameMinute - _lastCheckGameMinute < TickIntervalMinutes)
            return;
        _lastCheckGameMinute = world.GameMinute;

        // Counts active projects whose effective tier is Keter or above. Every project's rate
        // grows 20% per such project, including the Keter projects themselves; two Keter projects
        // give ×1.4.
        var parallel = world.ActiveResearchProgress.Keys.Count(id =>
            ResearchThreatHelper.ResolveEffectiveTier(world.TechRegistry.Get(id), world) >= ResearchThreatTier.Keter);

        // Snapshot of the keys, because accidents rewrite or remove entries in
        // ActiveResearchProgress, which would break enumeration of the live key collection.
        var techIds = world.ActiveResearchProgress.Keys.ToList();
        foreach (var techId in techIds)
        {
            var tech = world.TechRegistry.Get(techId);
            if (tech is null) continue;
            if (world.ResearchAccidentCooldownUntil.TryGetValue(techId, out var until) &&
                world.GameMinute < until)
                continue;

            var tier = ResearchThreatHelper.ResolveEffectiveTier(tech, world);
            // Worked example: an Elevated project with one Keter project running starts at 0.0025
            // × 1.2 = 0.003. An open investigation makes it 0.0045, and an average memetic
            // reduction of 0.2 then gives 0.0036 before the remaining factors.
            float rate = BaseRates.TryGetValue(tier, out var r) ? r : BaseRates[ResearchThreatTier.Standard];
            rate *= 1f + 0.2f * parallel;

            if (EthicsSystem.IsUnderInvestigation(world))
                rate *= 1.5f;

            rate *= FailedSampleLibrarySystem.GetAccidentRiskMultiplier(world, techId, tier);

            var avgMemetic = GetAverageMemeticTraining(world);
            // The average casualty reduction of active scientists cuts the rate linearly. With no
            // active scientists the factor is 1.
            rate *= 1f - avgMemetic;

            if (world.UnlockedTechs.Contains("tech.memetic.firewall"))
                rate *= 0.85f;

            // Counts senior scientists whether or not they are evacuated.
            int seniorCount = world.Personnel.Count(p => p.Type == PersonnelType.Scientist && p.ScientistRank == ScientistRank.Senior);
            if (seniorCount >= 2)
                rate *= 0.9f;

            if (EthicsSystem.IsResearchApproved(world, techId))
                rate *= 0.95f;

            rate *= EthicsResearchVetoSystem.GetAccidentRiskMultiplier(world, techId);

            // One uniform draw per project per check; the accident happens when the draw lands
            // below the final rate.
            if (rng.NextDouble() >= rate)
                continue;

            TriggerAccident(world, tech, tier, rng);
        }
    }

    public static string GetRiskLabel(GameWorld world, TechDefinition tech)
    {
        var tier = ResearchThreatHelper.ResolveEffectiveTier(tech, world);
        float multiplier = 1f;
        if (EthicsSystem.IsUnderInvestigation(world))
            multiplier *= 1.5f;
        if (world.UnlockedTechs.Contains("tech.memetic.firewall"))
            multiplier *= 0.85f;
        // Uses only the raw tier number, the investigation factor and the firewall factor, none of
        // Update's other factors. For a tier whose numeric value is 3, an investigation gives 4.5
        // and the label 高; the firewall alone gives 2.55 and the label 中.
        float riskScore = (int)tier * multiplier;
        return riskScore >= 3.5f ? "高" : riskScore >= 2f ? "中" : "低";
    }

    public static bool IsOnCooldown(GameWorld world, string techId) =>
        world.ResearchAccidentCooldownUntil.TryGetValue(techId, out var until) && world.GameMinute < until;

    private static float GetAverageMemeticTraining(GameWorld world)
    {
        var active = world.Personnel.Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated).ToList();
        if (active.Count == 0)
            return 0f;
        return active.Average(p => MemeticTrainingSystem.GetCasualtyReduction(p));
    }

    private static void TriggerAccident(
        GameWorld world, TechDefinition tech, ResearchThreatTier tier, Random rng)
    {
        // The cooldown is set before the outcome is chosen, so even a catastrophic accident that
        // ends the project leaves a cooldown entry.
        world.ResearchAccidentCooldownUntil[tech.Id] = world.GameMinute + CooldownMinutes;

        // One draw picks the band. For Standard: below 0.02 is catastrophic, 0.02–0.08 severe,
        // 0.08–0.45 moderate, and the rest minor. High widens severe to 0.15; Keter also widens
        // catastrophic to 0.05, leaving severe at 0.05–0.15.
        double roll = rng.NextDouble();
        double severeThreshold = tier >= ResearchThreatTier.High ? 0.15 : 0.08;
        double catastrophicThreshold = tier >= ResearchThreatTier.Keter ? 0.05 : 0.02;

        if (roll < catastrophicThreshold)
        {
            ApplyCatastrophic(world, tech, tier);
            return;
        }

        if (roll < severeThreshold)
        {
            ApplySevere(world, tech, tier, rng);
            return;
        }

        if (roll < 0.45)
        {
            ApplyModerate(world, tech);
            return;
        }

        ApplyMinor(world, tech);
    }

    private static void ApplyMinor(GameWorld world, TechDefinition tech)
    {
        if (world.ActiveResearchProgress.TryGetValue(tech.Id, out var progress))
        {
            // Loses 8% of progress, at least 1 point and never below zero. Progress 50 becomes 46,
            // while 5 becomes 4 because 8% rounds down to 0.
            int reset = Math.Max(1, (int)(progress * 0.08));
            world.ActiveResearchProgress[tech.Id] = Math.Max(0, progress - reset);
        }

        world.AddEvent("研究事故", $"{tech.Name} 出现实验偏差，部分数据作废。",
            GameEventSeverity.Warning, GameEventCategory.Research);
        CassieAlertHelper.Broadcast(world, "RSH-ACC-01", CassiePriority.Attention,
            "Minor research deviation logged. Review active protocols.", $"rsh:acc:01:{tech.Id}", 720);
    }

    private static void ApplyModerate(GameWorld world, TechDefinition tech)
    {
        if (world.ActiveResearchProgress.TryGetValue(tech.Id, out var progress))
        {
            int reset = Math.Max(1, (int)(progress * 0.12));
            world.ActiveResearchProgress[tech.Id] = Math.Max(0, progress - reset);
        }

        // The scientist is chosen with Random.Shared, not the rng argument, so a seeded rng does
        // not fix who is affected. With no scientist, only the progress loss and the fine apply.
        var candidate = world.Personnel
            .Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated)
            .OrderBy(_ => Random.Shared.Next())
            .FirstOrDefault();
        if (candidate is not null)
        {
            // Mental state drops by 20 and is floored at 0.
            candidate.MentalState = Math.Max(0f, candidate.MentalState - 20f);
        }

        Simulation.ProjectBudgetSystem.DeductSpend(world, Simulation.ProjectBudgetCategory.Research, ModerateBudgetFine);

        world.AddEvent("研究事故", $"{tech.Name} 实验事故：一名科研人员精神受创，研究进度回退。",
            GameEventSeverity.Warning, GameEventCategory.Research);
        CassieAlertHelper.Broadcast(world, "RSH-ACC-02", CassiePriority.Warning,
            "Research incident. Medical and oversight teams notified.", $"rsh:acc:02:{tech.Id}", 720);
    }

    private static void ApplySevere(
        GameWorld world, TechDefinition tech, ResearchThreatTier tier, Random rng)
    {
        // If the SCP on this research node is Keter class and sits in a secure room, that room is
        // breached instead of anyone being injured, and the method returns before the generic
        // event.
        if (ResearchNodeIds.TryParseScpId(tech.Id, out var scpId))
        {
            var room = world.GetAllRooms().FirstOrDefault(r =>
                r.AssignedScpId == scpId && r.ContainmentStatus == Build.ContainmentStatus.Secure);
            if (room is not null && world.ScpRegistry.Get(scpId) is { ObjectClass: "Keter" })
            {
                ScpBreachRouter.TriggerBreach(world, room, scpId, "研究事故引发收容单元局部失效。");
                CassieAlertHelper.Broadcast(world, "RSH-ACC-03", CassiePriority.Critical,
                    "Research breach incident. Containment teams respond.", $"rsh:acc:03:{tech.Id}", 1440);
                return;
            }
        }

        var victim = world.Personnel
            .Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated)
            .OrderBy(_ => Random.Shared.Next())
            .FirstOrDefault();
        if (victim is not null)
        {
            Simulation.PersonnelVitalsSystem.ApplyDamage(
                world, victim, 25f, InjuryLevel.Serious, tech.Name);
        }

        world.AddEvent("研究事故", $"{tech.Name} 严重实验事故：编内人员受伤。",
            GameEventSeverity.Critical, GameEventCategory.Research);
        CassieAlertHelper.Broadcast(world, "RSH-ACC-03", CassiePriority.Critical,
            "Severe research incident. Medical teams respond.", $"rsh:acc:03:{tech.Id}", 1440);
    }

    private static void ApplyCatastrophic(GameWorld world, TechDefinition tech, ResearchThreatTier tier)
    {
        var victim = world.Personnel
            .Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated)
            .OrderBy(_ => Random.Shared.Next())
            .FirstOrDefault();

        // Label for the casualty case: the SCP's name, its raw id when the registry has no entry,
        // or the tech name for non-SCP research.
        var scpLabel = ResearchNodeIds.TryParseScpId(tech.Id, out var sid)
            ? world.ScpRegistry.Get(sid)?.Name ?? sid
            : tech.Name;

        if (victim is not null)
        {
            Simulation.PersonnelVitalsSystem.ApplyDamage(
                world, victim, 100f, InjuryLevel.Critical, tech.Name);
            // The case opens only if the 100 damage leaves the victim at zero health; the event
            // below is posted either way.
            if (victim.Health <= 0f)
            {
                EthicsSystem.OpenVolunteerCasualtyCase(world, victim.Name, scpLabel);
            }
        }

        // Counts failed samples per tech, starting from 0 for a first failure.
        world.FailedSampleLibrary[tech.Id] = world.FailedSampleLibrary.GetValueOrDefault(tech.Id) + 1;
        FailedSampleLibrarySystem.OnSampleAdded(world, tech);

        // Removing the entry ends the project, so it gets no further checks.
        if (world.ActiveResearchProgress.ContainsKey(tech.Id))
            world.ActiveResearchProgress.Remove(tech.Id);

        world.AddEvent("研究灾难", $"{tech.Name} 灾难性实验事故：研究人员阵亡，课题强制中止。",
            GameEventSeverity.Critical, GameEventCategory.Research);
        CassieAlertHelper.Broadcast(world, "RSH-ACC-03", CassiePriority.Critical,
            "Catastrophic research fatality. Ethics review mandatory.",
            $"rsh:acc:fatality:{tech.Id}", 1440);
    }
}
