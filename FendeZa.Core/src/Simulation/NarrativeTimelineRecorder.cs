/*
 * Builds timeline summaries for milestones, O5 votes, sub-designations and terminations and
 * appends them to the campaign's PendingTimelineEvents list. Nothing reaches disk until
 * TryFlushToDisk hands the queue, the active save path and the last save label to
 * NarrativeTimelineStore.
 */
using FendeZa.Core.Save;

namespace FendeZa.Core.Simulation;

/// <summary>Queues timeline entries on <see cref="GameWorld"/>.</summary>
public static class NarrativeTimelineRecorder
{
    public static void QueueEvent(GameWorld world, NarrativeTimelineEventKind kind, string summary)
    {
        world.NarrativeCampaign.PendingTimelineEvents.Add(new PendingTimelineEvent
        {
            Kind = kind,
            Summary = summary,
        });
    }

    public static void RecordMilestone(GameWorld world, NarrativeMilestone milestone)
        => QueueEvent(world, NarrativeTimelineEventKind.Milestone,
            NarrativeCatalog.GetMilestoneTimelineSummary(milestone));

    public static void RecordO5Vote(GameWorld world, O5VoteStance stance)
        => QueueEvent(world, NarrativeTimelineEventKind.O5Vote,
            NarrativeCatalog.FormatO5VoteTimelineSummary(stance, world));

    public static void RecordSubDesignation(GameWorld world, string designation)
    {
        // A null, empty or whitespace-only designation is logged as keeping the default, not as an
        // empty registration.
        var summary = string.IsNullOrWhiteSpace(designation)
            ? "保持默认副代号"
            : $"副代号登记：{designation}";
        QueueEvent(world, NarrativeTimelineEventKind.SubDesignation, summary);
    }

    public static void RecordTermination(GameWorld world, string reason)
        => QueueEvent(world, NarrativeTimelineEventKind.Terminated, reason);

    public static void TryFlushToDisk(GameWorld world)
    {
        var gameRoot = NarrativeTimelineStore.GetGameRootFromSavePath(world.ActiveSavePath);
        // When no game root can be derived from the save path, the flush is skipped and the events
        // stay queued.
        if (string.IsNullOrEmpty(gameRoot))
            return;
        NarrativeTimelineStore.FlushPending(world, gameRoot, world.ActiveSavePath, world.LastSaveLabel);
    }
}
