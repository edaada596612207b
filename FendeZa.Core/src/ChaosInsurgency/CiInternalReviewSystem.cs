/*
 * Runs internal security reviews against CI infiltration. The three entry points each pass
 * CanStartReview first. Background checks and communications monitoring record a completion minute
 * that Update polls, then CompleteReview applies pressure relief, records the depth and raises
 * suspicion. Interrogation hands off to an ethics case and stays pending until TryAccuse clears
 * it, because Update ignores that mode. The recorded depth later sets the false-kill rate used
 * when an accusation is resolved and shown in the risk hint.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

public static class CiInternalReviewSystem
{
    /// <summary>
    /// Checks run in order, and the message of the first failed check goes out through reason. For
    /// a cooldown example, a start at minute 0 seen at minute 20000 gives 13 days, which reports 1
    /// day remaining.
    /// </summary>
    public static bool CanStartReview(GameWorld world, out string? reason)
    {
        reason = null;
        if (world.Outcome != GameOutcome.Playing)
        {
            reason = "游戏已结束。";
            return false;
        }

        if (world.SiteAuditRating < 25)
        {
            reason = "审计须 ≥25。";
            return false;
        }

        if (CiHelper.CountSecurity(world) < 2)
        {
            reason = "至少需要 2 名安保。";
            return false;
        }

        if (world.CiInsurgency.ActiveReview != CiReviewMode.None)
        {
            reason = "已有进行中的内部审查。";
            return false;
        }

        if (world.CiInsurgency.LastReviewStartedMinute >= 0)
        {
            // Integer division truncates, so the 14-day cooldown needs 20160 full minutes.
            long daysSince = (world.GameMinute - world.CiInsurgency.LastReviewStartedMinute) / 1440;
            if (daysSince < 14)
            {
                reason = $"审查冷却中（剩余 {14 - daysSince} 游戏日）。";
                return false;
            }
        }

        return true;
    }

    public static bool TryStartBackgroundCheck(GameWorld world)
    {
        if (!CanStartReview(world, out _))
        {
            return false;
        }

        world.CiInsurgency.ActiveReview = CiReviewMode.BackgroundCheck;
        world.CiInsurgency.LastReviewStartedMinute = world.GameMinute;
        // 2 days is 2880 minutes. Update completes the review on the first tick at or past this
        // minute.
        world.CiInsurgency.ReviewCompleteMinute = world.GameMinute + 1440 * 2;
        world.CiInsurgency.ReviewLockedPersonId = null;

        world.AddEvent("内部审查", "安保部已启动编内人员背景复核（预计 2 游戏日）。", GameEventSeverity.Warning);
        CiHelper.Broadcast(world, "CI-REV-01", CassiePriority.Attention,
            "Internal security review initiated. Personnel records under audit.");
        return true;
    }

    public static bool TryStartCommMonitoring(GameWorld world)
    {
        if (!CanStartReview(world, out _))
        {
            return false;
        }

        // Beyond the shared gate, this also needs at least one engineer who has not been
        // evacuated.
        if (CiHelper.CountSecurity(world) < 1
            || world.Personnel.Count(p => p.Type == PersonnelType.Engineer && !p.Evacuated) < 1)
        {
            return false;
        }

        world.CiInsurgency.ActiveReview = CiReviewMode.CommMonitoring;
        world.CiInsurgency.LastReviewStartedMinute = world.GameMinute;
        world.CiInsurgency.ReviewCompleteMinute = world.GameMinute + 1440 * 4;
        world.CiInsurgency.ReviewLockedPersonId = null;

        world.AddEvent("内部审查", "通讯监控已部署，编内人员通讯流量处于审计状态（预计 4 游戏日）。", GameEventSeverity.Warning);
        CiHelper.Broadcast(world, "CI-REV-02", CassiePriority.Attention,
            "Communications monitoring active under internal security review.");
        return true;
    }

    public static bool TryOpenInterrogation(GameWorld world)
    {
        if (!CanStartReview(world, out _))
        {
            return false;
        }

        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.CiInfiltrationReview))
        {
            return false;
        }

        // No completion minute is set here, and Update skips InterrogationPending. The mode
        // persists until TryAccuse resets it, and it also blocks new reviews through
        // CanStartReview.
        world.CiInsurgency.ActiveReview = CiReviewMode.InterrogationPending;
        world.CiInsurgency.LastReviewStartedMinute = world.GameMinute;
        EthicsSystem.OpenCiInfiltrationReview(world);
        return true;
    }

    /// <summary>
    /// Ticks with zero or negative delta do nothing. Otherwise a timed review completes on the
    /// first tick whose GameMinute is at or past ReviewCompleteMinute, even if that tick
    /// overshoots.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
        {
            return;
        }

        CiInsurgencyState ci = world.CiInsurgency;
        if (ci.ActiveReview is CiReviewMode.None or CiReviewMode.InterrogationPending)
        {
            return;
        }

        if (world.GameMinute < ci.ReviewCompleteMinute)
        {
            return;
        }

        CompleteReview(world);
    }

    private static void CompleteReview(GameWorld world)
    {
        CiInsurgencyState ci = world.CiInsurgency;
        // The mode is read before ActiveReview is cleared, because the switch below still needs to
        // know which review finished.
        CiReviewMode mode = ci.ActiveReview;
        ci.ActiveReview = CiReviewMode.None;
        ci.ReviewCompleteMinute = -1;

        // InterrogationPending and None map to depth None. Update never reaches this method in
        // those modes.
        CiReviewDepth depth = mode switch
        {
            CiReviewMode.BackgroundCheck => CiReviewDepth.BackgroundCheck,
            CiReviewMode.CommMonitoring => CiReviewDepth.CommMonitoring,
            _ => CiReviewDepth.None
        };
        ci.LastCompletedReviewDepth = depth;
        ApplyReviewRelief(world);

        switch (mode)
        {
            case CiReviewMode.BackgroundCheck:
                List<StaffMember> eligible = CiHelper.EligibleStaff(world).ToList();
                if (eligible.Count > 0)
                {
                    // One random eligible person gains 25 suspicion. The lock is set only if that
                    // person is a sleeper or defector, so a clean pick leaves the lock null.
                    StaffMember flagged = eligible[Random.Shared.Next(eligible.Count)];
                    CiSleeperSystem.RaiseSuspicion(flagged, 25);
                    if (flagged.IsCiSleeper || flagged.IsCiDefector)
                    {
                        ci.ReviewLockedPersonId = flagged.Id;
                    }
                }

                CiDefectionSystem.OnBackgroundCheckComplete(world);
                world.AddEvent("内部审查", "背景复核完成，发现个别人员档案存在待核实项。", GameEventSeverity.Info);
                break;

            case CiReviewMode.CommMonitoring:
                foreach (StaffMember person in CiHelper.EligibleStaff(world))
                {
                    CiSleeperSystem.RaiseSuspicion(person, 15);
                }

                CiDefectionSystem.OnCommMonitoringComplete(world);

                // Only the first sleeper in Personnel order is considered. A 30% roll pushes it to
                // full suspicion and locks it; otherwise only a generic event is logged.
                StaffMember? sleeper = world.Personnel.FirstOrDefault(p => p.IsCiSleeper);
                if (sleeper is not null && Random.Shared.NextDouble() < 0.30)
                {
                    sleeper.SleeperSuspicionLevel = 100;
                    ci.ReviewLockedPersonId = sleeper.Id;
                    world.AddEvent("内部审查", $"通讯监控锁定可疑人员：{sleeper.Name}，建议隔离审讯。", GameEventSeverity.Warning);
                }
                else
                {
                    world.AddEvent("内部审查", "通讯监控周期结束，部分人员嫌疑等级上升。", GameEventSeverity.Info);
                }

                break;
        }

        CiHelper.Broadcast(world, "CI-REV-03", CassiePriority.Routine,
            "Internal security review phase complete.");
    }

    private static void ApplyReviewRelief(GameWorld world)
    {
        // Clamped at zero, so a pressure of 2 becomes 0, not -1.
        world.CiInfiltrationPressure = Math.Max(0, world.CiInfiltrationPressure - 3f);
        CiInfiltrationPressureSystem.UpdatePeak(world);
    }

    /// <summary>
    /// Only checks that the person exists. It records the target and ends any active review mode,
    /// but the verdict comes later through ResolveAccusation.
    /// </summary>
    public static bool TryAccuse(GameWorld world, Guid personId)
    {
        if (world.Personnel.FirstOrDefault(p => p.Id == personId) is null)
        {
            return false;
        }

        world.CiInsurgency.PendingAccusationPersonId = personId;
        world.CiInsurgency.ActiveReview = CiReviewMode.None;
        return true;
    }

    public static void ResolveAccusation(GameWorld world, Guid personId, bool confirmed)
    {
        CiReviewDepth reviewDepth = world.CiInsurgency.LastCompletedReviewDepth;
        // With no completed review but a pending infiltration ethics case, the accusation is
        // treated as having interrogation depth.
        if (reviewDepth == CiReviewDepth.None
            && EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.CiInfiltrationReview))
        {
            reviewDepth = CiReviewDepth.Interrogation;
        }

        CiDoubleAgentSystem.TryResolveAccusationWithDepth(world, personId, confirmed, reviewDepth);
    }

    /// <summary>
    /// With no review ever started, the current GameDay serves as the span.
    /// </summary>
    public static int GetDaysSinceLastReview(GameWorld world)
    {
        if (world.CiInsurgency.LastReviewStartedMinute < 0)
        {
            return world.GameDay;
        }

        return (int)((world.GameMinute - world.CiInsurgency.LastReviewStartedMinute) / 1440);
    }

    public static string GetReviewDepthLabel(CiReviewDepth depth)
    {
        return depth switch
        {
            CiReviewDepth.BackgroundCheck => "背景复核",
            CiReviewDepth.CommMonitoring => "通讯监控",
            CiReviewDepth.Interrogation => "隔离审讯",
            _ => "无"
        };
    }

    /// <summary>
    /// If no review has completed, the hint uses the background-check rate. The rate prints as a
    /// whole percent, so 0.25 shows as 25%.
    /// </summary>
    public static string GetFalseKillRiskHint(GameWorld world)
    {
        CiReviewDepth depth = world.CiInsurgency.LastCompletedReviewDepth;
        if (depth == CiReviewDepth.None)
        {
            depth = CiReviewDepth.BackgroundCheck;
        }

        float rate = CiDoubleAgentSystem.GetFalseKillRate(depth);
        return $"当前审查档位：{GetReviewDepthLabel(depth)} · 误杀风险约 {rate * 100:0}%";
    }
}
