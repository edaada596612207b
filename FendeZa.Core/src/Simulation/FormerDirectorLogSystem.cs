/*
 * Advances a three-part narrative log when rooms are demolished. A demolition counts only if the
 * room is one of the campaign's legacy rooms or had pollution history. Each qualifying demolition
 * adds one fragment, sends a mail, unlocks that fragment's codex entry and logs an event. The
 * third fragment marks the log complete and unlocks a completion entry. The progress counter and
 * completion flag live on the world's narrative campaign, so they persist between calls.
 */
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 前主管工作日志 — 拆除遗留区域时解锁三份日志片段。
/// </summary>
public static class FormerDirectorLogSystem
{
    /// <summary>
    /// 拆除房间时调用 — 若为遗留房间或曾受污染则推进日志片段。
    /// </summary>
    /// <param name="world">游戏世界。</param>
    /// <param name="roomId">被拆除房间的实例 ID。</param>
    /// <param name="hadPollutionHistory">拆除前房间是否曾处于污染状态。</param>
    public static void OnRoomDemolished(GameWorld world, Guid roomId, bool hadPollutionHistory)
    {
        var campaign = world.NarrativeCampaign;
        // Once the log is complete, further demolitions do nothing.
        if (campaign.FormerDirectorLogComplete)
        {
            return;
        }

        if (!campaign.LegacyRoomIds.Contains(roomId) && !hadPollutionHistory)
        {
            return;
        }

        // This caps fragments at three even if the completion flag was never set.
        if (campaign.FormerDirectorLogFragments >= 3)
        {
            return;
        }

        // The counter is incremented before it is read, so fragments are numbered 1, 2 and 3. The
        // game minute in the mail ID keeps mail IDs distinct.
        campaign.FormerDirectorLogFragments++;
        var fragment = campaign.FormerDirectorLogFragments;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.former_director.{fragment}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"上一任主管工作日志 — 片段 {fragment}/3",
            Body = NarrativeCatalog.FormatFormerDirectorLog(fragment),
            GameMinute = world.GameMinute,
        });
        NarrativeMilestoneSystem.UnlockCodex(world, $"codex.former_director.{fragment}");
        world.AddEvent(
            "环境叙事",
            $"拆除中发现上一任主管日志片段（{fragment}/3）。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);

        // The completion flag and final codex entry are set only on the third fragment.
        if (fragment >= 3)
        {
            campaign.FormerDirectorLogComplete = true;
            NarrativeMilestoneSystem.UnlockCodex(world, "codex.former_director.complete");
        }
    }
}
