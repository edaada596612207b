/*
 * Gives a mission that reaches its deadline a chance at a grace period. TryInterceptDeadlineFail
 * opens a 48-hour decision window when the audit rating is at least 45 and the mission has not
 * used negotiation. TryAccept trades audit rating and monthly income for a fresh five-day
 * deadline. TryDecline, or a window that runs out in Update, fails the mission through
 * MissionSystem.FailMissionByDeadline. The pending flag and the window end are stored on the
 * world, so only one offer is open at a time.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>合同过期一次性违约谈判（S8.3）。</summary>
public static class MissionNegotiationSystem
{
    private const int MinutesPerGameDay = 1440;
    private const int DecisionWindowHours = 48;
    private const int ExtensionDays = 5;
    private static readonly decimal MonthlyPenalty = 3000m;
    private const int MinAuditRating = 45;
    private const int AuditCost = 12;

    public static void Update(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (!world.MissionNegotiationOfferPending)
        {
            return;
        }

        var mission = world.ActiveMission;
        // If the mission ended or vanished while the offer was open, the offer is dropped
        // silently.
        if (mission == null || mission.IsComplete || mission.IsFailed)
        {
            world.MissionNegotiationOfferPending = false;
            return;
        }

        // The window is inclusive: at exactly the end minute the offer still stands, and the
        // mission fails on the first update after it.
        if (world.GameMinute <= world.MissionNegotiationDecisionUntilMinute)
        {
            return;
        }

        world.MissionNegotiationOfferPending = false;
        MissionSystem.FailMissionByDeadline(world, mission);
    }

    /// <summary>截止日未接受/拒绝且审计充足时拦截期限失败。返回 true 表示进入谈判窗口。</summary>
    public static bool TryInterceptDeadlineFail(GameWorld world, ActiveMission mission)
    {
        // Returns true while an offer is already open, so a repeated call during the window
        // reports interception without sending another mail.
        if (world.MissionNegotiationOfferPending)
        {
            return true;
        }

        // Example: a rating of 44 lets the deadline failure proceed, while 45 opens the window.
        if (mission.NegotiationUsed || world.SiteAuditRating < MinAuditRating)
        {
            return false;
        }

        world.MissionNegotiationOfferPending = true;
        // 48 hours times 60 gives 2,880 minutes; the long literal keeps the sum in 64-bit
        // arithmetic.
        world.MissionNegotiationDecisionUntilMinute = world.GameMinute + DecisionWindowHours * 60L;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mission.negotiate.{mission.Id}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 合同违约谈判 — 审计换宽限",
            Body = NarrativeCatalog.FormatMissionNegotiationOffer(mission.Title, DecisionWindowHours),
            GameMinute = world.GameMinute
        });
        world.AddEvent(
            "合同违约谈判",
            $"O5 提供一次性违约谈判窗口以延长「{mission.Title}」。",
            GameEventSeverity.Warning);
        CassieAlertHelper.Broadcast(
            world,
            "O5-MSN-NEG",
            CassiePriority.Attention,
            "Contract breach negotiation window open.",
            $"o5:neg:{mission.Id}",
            10080,
            5f);
        return true;
    }

    public static bool CanAccept(GameWorld world)
    {
        if (!world.MissionNegotiationOfferPending)
        {
            return false;
        }

        var mission = world.ActiveMission;
        return mission != null && !mission.NegotiationUsed && !mission.IsComplete && !mission.IsFailed;
    }

    public static bool CanDecline(GameWorld world) => world.MissionNegotiationOfferPending;

    public static bool TryAccept(GameWorld world)
    {
        if (!CanAccept(world))
        {
            return false;
        }

        var mission = world.ActiveMission!;
        world.MissionNegotiationOfferPending = false;
        mission.NegotiationUsed = true;
        // Unlike the downgrade extension, the new deadline counts from now: 5 × 1440 = 7,200
        // minutes after the current minute.
        mission.DeadlineMinute = world.GameMinute + ExtensionDays * MinutesPerGameDay;
        AuditSystem.AdjustRating(world, -AuditCost, "O5 合同违约谈判");
        world.MonthlyIncomePenalty += MonthlyPenalty;
        world.AddEvent(
            "合同违约谈判",
            $"已接受 O5 宽限方案：期限延长 {ExtensionDays} 日，审计 -{AuditCost}。",
            GameEventSeverity.Warning);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mission.negotiate.accept.{mission.Id}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "违约谈判方案已生效",
            Body = NarrativeCatalog.FormatMissionNegotiationAccepted(mission.Title, ExtensionDays, AuditCost),
            GameMinute = world.GameMinute
        });
        return true;
    }

    public static bool TryDecline(GameWorld world)
    {
        if (!CanDecline(world))
        {
            return false;
        }

        // Declining needs a mission to fail; without one it returns false and leaves the pending
        // flag set until Update clears it.
        var mission = world.ActiveMission;
        if (mission == null)
        {
            return false;
        }

        world.MissionNegotiationOfferPending = false;
        MissionSystem.FailMissionByDeadline(world, mission);
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.MissionNegotiationOfferPending)
        {
            return "";
        }

        // Truncates partial hours and clamps to 0 once the window has passed but Update has not
        // yet resolved it.
        var remainHours = Math.Max(0, (int)((world.MissionNegotiationDecisionUntilMinute - world.GameMinute) / 60));
        return $"待决：O5 违约谈判 · 剩余 {remainHours} 小时";
    }
}
