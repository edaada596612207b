/*
 * Grants each narrative milestone once and sends each grant on to the codex, archivist mode, the
 * timeline queue, mail, the event log, CASSIE and the O5 vote check. A granted milestone waits in
 * PendingMilestoneOverlay until DismissAndContinue clears it and returns the world to Playing,
 * unpaused. MigrateLegacyVictory turns a Won outcome into the StandardOperationsComplete milestone
 * without any of the grant side effects.
 */
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public static class NarrativeMilestoneSystem
{
    public static bool TryGrant(GameWorld world, NarrativeMilestone milestone)
    {
        var campaign = world.NarrativeCampaign;
        // Makes granting idempotent: a repeat call returns false and sends no second mail, event
        // or broadcast.
        if (campaign.AchievedMilestones.Contains(milestone))
            return false;

        campaign.AchievedMilestones.Add(milestone);
        // A later grant made before dismissal replaces this value, so only the latest milestone
        // stays pending.
        campaign.PendingMilestoneOverlay = milestone;
        UnlockCodexForMilestone(world, milestone);
        ArchivistModeSystem.OnMilestoneGranted(world, milestone);
        NarrativeTimelineRecorder.RecordMilestone(world, milestone);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.milestone.{milestone}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = NarrativeCatalog.GetMilestoneMailSubject(milestone),
            Body = NarrativeCatalog.FormatMilestoneMail(milestone, world),
            GameMinute = world.GameMinute,
        });

        var (evtTitle, evtDetail, cassieId) = NarrativeCatalog.GetMilestoneEvent(milestone);
        world.AddEvent(evtTitle, evtDetail, GameEventSeverity.Info);
        // The dedup key carries GameDay, and the cooldown of 20160 minutes is 14 days of 1440
        // minutes.
        if (cassieId is not null)
            CassieAlertHelper.Broadcast(
                world,
                cassieId,
                CassiePriority.Attention,
                NarrativeCatalog.GetMilestoneCassieMessage(milestone),
                $"milestone:{milestone}:{world.GameDay}",
                cooldownMinutes: 20160,
                holdSeconds: 5f);

        // Runs last, after the milestone is already in AchievedMilestones.
        O5CouncilVoteSystem.TryTriggerAfterMilestone(world);

        return true;
    }

    public static void DismissAndContinue(GameWorld world)
    {
        var campaign = world.NarrativeCampaign;
        if (campaign.PendingMilestoneOverlay is null)
            return;

        campaign.PendingMilestoneOverlay = null;
        world.Outcome = GameOutcome.Playing;
        world.IsPaused = false;
        world.AddEvent("站点运营", "叙事里程碑已归档。站点继续常规运营，请维持收容与合同 KPI。", GameEventSeverity.Info);
    }

    public static void UnlockCodex(GameWorld world, string? codexId)
    {
        if (string.IsNullOrEmpty(codexId))
            return;
        world.NarrativeCampaign.UnlockedCodexIds.Add(codexId);
    }

    /// <summary>Migrate legacy Won outcome from pre-narrative saves.</summary>
    public static void MigrateLegacyVictory(GameWorld world)
    {
        // Only a save still marked Won is touched. If the milestone is already recorded, the
        // outcome is reset but IsPaused is left as it was.
        if (world.Outcome != GameOutcome.Won)
            return;

        var campaign = world.NarrativeCampaign;
        if (campaign.AchievedMilestones.Contains(NarrativeMilestone.StandardOperationsComplete))
        {
            world.Outcome = GameOutcome.Playing;
            return;
        }

        campaign.AchievedMilestones.Add(NarrativeMilestone.StandardOperationsComplete);
        world.Outcome = GameOutcome.Playing;
        world.IsPaused = false;
    }

    private static void UnlockCodexForMilestone(GameWorld world, NarrativeMilestone milestone)
    {
        var codexId = NarrativeCodexCatalog.GetCodexIdForMilestone(milestone);
        if (codexId is not null)
            UnlockCodex(world, codexId);
    }
}
