/*
 * Opens a one-shot appeal window after a monthly settlement that had a budget overspend penalty or
 * an operation score under 60, and lets the player trade audit rating for partial relief.
 * OnMonthlySettlement snapshots the penalty and the low score into world.Finance. TrySubmit
 * consumes those snapshots, closes the window and pays out, while Update expires an unused window
 * once the game day passes its end. CanSubmit and GetUnavailableReason test the same conditions,
 * and an active headquarters audit team blocks submission in both. Announcements go through
 * Announce, which rate-limits each code channel.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>月度绩效申诉：低运营分/预算超支后开 3 游戏日窗口，一次性退门槛款或改评级。</summary>
public static class PerformanceAppealSystem
{
    private const int WindowDays = 3;
    private const int LowScoreThreshold = 60;
    private const int AuditFilingCost = 2;
    private const int AuditLowScoreBonus = 3;
    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 720;
    private static readonly decimal RefundRatio = 0.40m;

    public static void OnMonthlySettlement(GameWorld world, int operationScore)
    {
        var finance = world.Finance;
        var penalty = finance.LastBudgetOverspendPenalty;
        var lowKpi = operationScore < LowScoreThreshold;
        if (penalty <= 0m && !lowKpi)
            return;

        finance.AppealWindowOpen = true;
        // The window covers the settlement day and the next three days. If settled on day 30,
        // submissions are accepted through day 33 and Update expires the window on day 34.
        finance.AppealWindowUntilDay = world.GameDay + WindowDays;
        finance.AppealSettlementDay = world.GameDay;
        finance.AppealPenaltySnapshot = penalty;
        // A score at or above 60 stores 0, which TrySubmit and the labels read as no low-score
        // claim.
        finance.AppealLowScoreSnapshot = lowKpi ? operationScore : 0;
        // Reset here so that a submission in an earlier window does not block this one.
        finance.AppealSubmittedThisWindow = false;

        Announce(world, "FIN-APP-01", "月度绩效申诉窗口已开放。请在 3 游戏日内于财政面板提交申诉材料。");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.appeal.open.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "月度绩效申诉窗口",
            Body = $"财政部门通知：本月结算存在预算超支下调或运营评分偏低。" +
                   $"请在 {WindowDays} 游戏日内于财政面板提交一次性申诉材料，" +
                   $"经审查后可部分修正绩效扣减。",
            GameMinute = world.GameMinute
        });
    }

    public static void Update(GameWorld world)
    {
        if (!world.Finance.AppealWindowOpen)
            return;
        if (world.Finance.AppealSubmittedThisWindow)
            return;
        // Still inside the window; expiry happens on the first call where GameDay is past
        // AppealWindowUntilDay.
        if (world.GameDay <= world.Finance.AppealWindowUntilDay)
            return;

        CloseWindow(world, expired: true);
    }

    public static bool CanSubmit(GameWorld world)
    {
        if (HeadquartersAuditTeamSystem.IsActive(world))
            return false;
        return world.Finance.AppealWindowOpen
               && !world.Finance.AppealSubmittedThisWindow
               && world.GameDay <= world.Finance.AppealWindowUntilDay;
    }

    public static bool TrySubmit(GameWorld world)
    {
        if (!CanSubmit(world))
            return false;

        var finance = world.Finance;
        // Both flags are set before any payout, so a repeated call fails CanSubmit.
        finance.AppealSubmittedThisWindow = true;
        finance.AppealWindowOpen = false;

        // The refund is 40% of the snapshotted penalty: a 50,000 penalty returns 20,000. With no
        // penalty, nothing is paid.
        var refund = finance.AppealPenaltySnapshot * RefundRatio;
        if (refund > 0m)
            world.Balance += refund;

        // The filing cost of 2 rating points applies to every accepted appeal. A low-score claim
        // adds 3 back, for a net gain of 1.
        AuditSystem.AdjustRating(world, -AuditFilingCost, "绩效申诉行政成本");
        if (finance.AppealLowScoreSnapshot > 0)
            AuditSystem.AdjustRating(world, AuditLowScoreBonus, "绩效申诉材料被采纳");

        // Both labels may be empty, in which case the event and the mail carry only the acceptance
        // sentence.
        var refundLabel = refund > 0m ? $"退还 ¥{refund:N0}（超支下调 40%）。" : "";
        var kpiLabel = finance.AppealLowScoreSnapshot > 0 ? "低运营分申诉已部分采纳。" : "";
        world.AddEvent("绩效申诉受理", "申诉材料已受理。" + refundLabel + kpiLabel, GameEventSeverity.Info);
        Announce(world, "FIN-APP-02", "绩效申诉已受理。财政档案已更新。");
        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Bureaucratic, 3);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.appeal.accept.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "绩效申诉受理通知",
            Body = "站点提交的月度绩效申诉经审查已受理。" + refundLabel + kpiLabel,
            GameMinute = world.GameMinute
        });
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.Finance.AppealWindowOpen)
            return "";
        if (world.Finance.AppealSubmittedThisWindow)
            return "绩效申诉：已提交";
        // Example: on day 31 with the window ending on day 33 this shows 2 days. Max keeps the
        // figure from going negative after the end day but before Update closes the window.
        var remaining = Math.Max(0, world.Finance.AppealWindowUntilDay - world.GameDay);
        // Shows the penalty when there was one; otherwise it shows the low operation score.
        var snap = world.Finance.AppealPenaltySnapshot > 0m
            ? $"超支下调 ¥{world.Finance.AppealPenaltySnapshot:N0}"
            : $"运营分 {world.Finance.AppealLowScoreSnapshot}";
        return $"绩效申诉窗口 · 剩余 {remaining} 日 · {snap}";
    }

    public static string GetUnavailableReason(GameWorld world)
    {
        // The checks run in a fixed order so the most specific reason wins, with the audit-team
        // check first, as in CanSubmit.
        if (HeadquartersAuditTeamSystem.IsActive(world))
            return "总部审计组驻站期间暂停绩效申诉。";
        if (world.Finance.AppealSubmittedThisWindow)
            return "本月申诉窗口已使用。";
        if (!world.Finance.AppealWindowOpen)
            return "当前无开放中的绩效申诉窗口。";
        if (world.GameDay > world.Finance.AppealWindowUntilDay)
            return "申诉窗口已过期。";
        return "无法提交申诉。";
    }

    private static void CloseWindow(GameWorld world, bool expired)
    {
        world.Finance.AppealWindowOpen = false;
        if (expired)
        {
            Announce(world, "FIN-APP-02", "绩效申诉窗口已关闭。未提交材料。");
            world.AddEvent("绩效申诉过期", "月度绩效申诉窗口已关闭，未收到申诉材料。", GameEventSeverity.Info);
        }
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // The lowercased code is the cooldown channel. Acceptance and expiry both use FIN-APP-02,
        // so they share one 720-minute cooldown, and a second message inside it is dropped without
        // notice.
        var channel = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(channel, world.GameMinute, CassieCooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown(channel, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "通知。",
            Message = message,
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 4f
        }, channel, CassieCooldownMinutes);
    }
}
