/*
 * Runs the extra features of the Archivist difficulty preset. Update sends a background-summary
 * mail every 14 game days, and OnMilestoneGranted may unlock a codex fragment. Both return early
 * unless the difficulty preset is Archivist. ApplyNewGame only sets the campaign flag.
 */
namespace FendeZa.Core.Simulation;

public static class ArchivistModeSystem
{
    public const float ThreatChanceMultiplier = 0.7f;
    public const float BreachEscalationScale = 0.8f;
    public const float CiThresholdScale = 1.25f;
    public const int SummaryMailIntervalDays = 14;

    private static readonly string[] SummarySubjects =
    [
        "档案员摘要 — Safe 级收容背景摘录",
        "档案员摘要 — 基金会编年史片段",
        "档案员摘要 — 姐妹站点通讯摘要",
        "档案员摘要 — 编内人员口述史选段"
    ];

    /// <summary>
    /// Returns 1.25 under Archivist and 1 otherwise, so callers can scale their threshold without
    /// checking the preset themselves.
    /// </summary>
    public static float GetCiThresholdScale(GameWorld world)
        => world.Difficulty.Preset == DifficultyPreset.Archivist ? CiThresholdScale : 1f;

    public static void ApplyNewGame(GameWorld world)
    {
        world.NarrativeCampaign.ArchivistModeActive = true;
    }

    public static void Update(GameWorld world)
    {
        if (world.Difficulty.Preset != DifficultyPreset.Archivist)
            return;

        var camp = world.NarrativeCampaign;
        // The last send day is stored on the campaign, so the interval continues across calls. The
        // gap must reach 14 full days before another mail is sent.
        if (world.GameDay - camp.LastArchivistSummaryDay < SummaryMailIntervalDays)
            return;

        camp.LastArchivistSummaryDay = world.GameDay;
        // The subject rotates with the current 14-day block. For example, day 28 gives 28 / 14 =
        // 2, and 2 % 4 = 2, which picks the third subject.
        var subject = SummarySubjects[(world.GameDay / SummaryMailIntervalDays) % SummarySubjects.Length];
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.archivist.summary.{world.GameMinute}",
            Sender = "基金会档案部",
            Subject = subject,
            Body = "档案员模式：以下为 Safe/Euclid 级背景摘录，仅供主管参考，不影响 KPI。\n\n" +
                   "「收容不仅是锁门，更是记录。每一页档案都是一次尚未发生的 breach 的预演。」",
            GameMinute = world.GameMinute
        });
    }

    public static void OnMilestoneGranted(GameWorld world, NarrativeMilestone milestone)
    {
        if (world.Difficulty.Preset != DifficultyPreset.Archivist)
            return;
        var codexId = NarrativeCodexCatalog.GetCodexIdForMilestone(milestone);
        if (string.IsNullOrEmpty(codexId))
            return;

        // Half the time a fragment entry is unlocked, under the milestone's codex id with
        // ".fragment" appended. If the milestone has no codex id, nothing happens.
        if (world.Rng.NextDouble() < 0.5)
            NarrativeMilestoneSystem.UnlockCodex(world, codexId + ".fragment");
    }
}
