/*
 * Runs each tick to turn SCP observation into research points and per-SCP progress. For each SCP
 * producing output, base points are scaled by the logistics, cold-chain, sponsorship,
 * collaboration and memetic multipliers and added to the tick total. Observed SCPs also add to
 * their own progress and may cross report milestones. Each milestone pays a grant, sends mail and
 * an event, and at levels 3 and 4 adjusts the audit rating. Every active research project adds
 * passive points, and the whole total goes into world.ResearchPoints at the end.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

public static class ScpResearchSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Staffing and ration level scale both observation output and passive project output.
        var logisticsMult = StaffQuotaSystem.GetResearchEfficiency(world) * RationLevelSystem.GetResearchEfficiencyMultiplier(world.Logistics.RationLevel);

        var totalPoints = 0;

        foreach (var (scpId, observingCount, isObserved) in ObservationResearchHelper.EnumerateScpResearchOutput(world))
        {
            var scp = world.ScpRegistry.Get(scpId);
            if (scp == null) continue;
            var chainMult = ColdChainSystem.GetResearchMultiplier(world, scpId);
            // A cold-chain multiplier of zero or less drops the SCP from both the global total and
            // its own progress.
            if (chainMult <= 0f) continue;
            var sponsorMult = ResearchSponsorshipSystem.GetScpObservationMultiplier(world, scpId)
                              * CollaborativeResearchSystem.GetObservationMultiplier(world);

            var pointsPerMinute = ObservationResearchHelper.ComputeScpPoints(
                world, scpId, observingCount, deltaMinutes, logisticsMult);
            // The int cast truncates. For example, 7 points × 0.5 gives 3.5, which becomes 3.
            pointsPerMinute = (int)(pointsPerMinute * chainMult * sponsorMult
                                    * ExpertConsultantSystem.GetMemeticResearchMultiplier(world, scpId));

            // Points reach the global pool whether or not the SCP counts as observed.
            totalPoints += pointsPerMinute;

            if (isObserved)
            {
                int effectivePoints = pointsPerMinute;
                var scpDef = world.ScpRegistry.Get(scpId);
                // The containment milestone multiplier applies only to per-SCP progress, and only
                // for SCPs without the RequiresObservation flag.
                if (scpDef != null && !scpDef.BehaviorFlags.HasFlag(ScpBehaviorFlags.RequiresObservation))
                    effectivePoints = (int)(effectivePoints * AppliedResearchSystem.GetContainmentMilestoneMultiplier(world));

                world.ScpResearchProgress[scp.Id] = world.ScpResearchProgress.GetValueOrDefault(scp.Id) + effectivePoints;
                CheckResearchMilestones(world, scp);
            }
        }

        var ethicsMult = Research.ResearchVisibility.GetEthicsAdjustedMultiplier(world);
        if (ethicsMult > 0f && world.ActiveResearchProgress.Count > 0)
        {
            // Each active research project gives passive research points per minute
            var passiveTotal = (int)(deltaMinutes * 3 * ethicsMult * logisticsMult * world.ActiveResearchProgress.Count);
            totalPoints += passiveTotal;
        }

        world.ResearchPoints += totalPoints;
    }

    private static void CheckResearchMilestones(GameWorld world, ScpDefinition scp)
    {
        var progress = world.ScpResearchProgress.GetValueOrDefault(scp.Id);
        var currentLevel = world.ScpResearchReportLevel.GetValueOrDefault(scp.Id);

        // Stops at the first threshold not yet reached, so levels are awarded in order. A large
        // jump can cross several levels in one call, and each one pays out.
        for (int i = 0; i < scp.ResearchMilestones.Length; i++)
        {
            var level = i + 1;
            if (level <= currentLevel) continue;
            if (progress < scp.ResearchMilestones[i])
                break;

            world.ScpResearchReportLevel[scp.Id] = level;
            var threshold = scp.ResearchMilestones[i];
            // Payout is 10,000 per level: level 1 gives 10,000, level 2 gives 20,000 and level 5
            // gives 50,000. The cases for 3 and 4 give the same figures.
            var payout = level switch
            {
                3 => 30000m,
                4 => 40000m,
                _ => 10000m * level,
            };
            world.Balance += payout;
            if (level == 3)
                AuditSystem.AdjustRating(world, +1, $"{scp.Name} 观察研究阶段 3");
            else if (level == 4)
            {
                AuditSystem.AdjustRating(world, +2, $"{scp.Name} 观察研究终期");
                Cassie.CassieAlertHelper.Broadcast(world, "RSH-MS4-01", Cassie.CassiePriority.Attention, "Anomalous research milestone IV reached for " + scp.Name + ".", "rsh:ms4:" + scp.Id, 10080, 5f);
            }

            var subject = level == 4
                ? $"异常研究终期简报 — {scp.Name}"
                : $"异常研究简报 — {scp.Name} / 阶段 {level}";

            world.Mails.Add(new MailMessage
            {
                Id = $"mail.research.{scp.Id}.stage{level}.{world.GameMinute}",
                Sender = "异常研究部",
                Subject = subject,
                Body = NarrativeCatalog.FormatResearchReportMail(scp.Name, level, threshold),
                GameMinute = world.GameMinute,
            });

            var auditNote = level switch
            {
                3 => "；审计 +1",
                4 => "；审计 +2",
                _ => "",
            };
            world.AddEvent(
                level == 4 ? "异常研究终期简报" : "异常研究简报",
                $"{scp.Name} 观察研究达阶段 {level}，拨款 ¥{payout:N0} 已入账{auditNote}。");
        }
    }

    public static decimal GetResearchIncomeBonus(GameWorld world)
        => IncomeBreakdownSystem.GetBreakdown(world).ProjectedMonthlyTotal;

    public static float GetResearchProgressRatio(GameWorld world, string scpId, ScpDefinition def)
    {
        var progress = world.ScpResearchProgress.GetValueOrDefault(scpId);
        // Measures against the last milestone. With no milestones the divisor is 1, so any
        // positive progress reads as 1.
        var total = def.ResearchMilestones.Length > 0 ? def.ResearchMilestones[^1] : 1;
        return Math.Clamp((float)progress / total, 0f, 1f);
    }

    /// <summary>
    /// Lets other systems re-run the milestone check without adding progress.
    /// </summary>
    internal static void AdvanceMilestonesForScp(GameWorld world, ScpDefinition scp) => CheckResearchMilestones(world, scp);
}
