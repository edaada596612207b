/*
 * Runs a downgrade offer for the active mission. Update raises it when the mission is near its
 * deadline with under half its target done, or when the site audit rating is low. TryAccept or
 * TryDecline then resolves it. The pending flag lives on the world and blocks new offers until it
 * is cleared. Accepting sets the mission's DowngradeUsed, so Update never raises the offer again
 * for that mission.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>接近失败的委任降级谈判（S8.3）。</summary>
public static class MissionDowngradeSystem
{
    private const int MinutesPerGameDay = 1440;
    private const int ExtensionDays = 7;
    private static readonly decimal MonthlyPenalty = 5000m;

    public static void Update(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (world.MissionDowngradeOfferPending)
        {
            return;
        }

        var mission = world.ActiveMission;
        if (mission == null || mission.IsComplete || mission.IsFailed || mission.DowngradeUsed)
        {
            return;
        }

        // Integer division truncates toward zero, so 4,319 minutes left gives 2 days; once the
        // deadline has passed the value is zero or negative, which still counts as nearing.
        var daysLeft = (int)((mission.DeadlineMinute - world.GameMinute) / MinutesPerGameDay);
        var effectiveTarget = HeadquartersAuditTeamSystem.GetEffectiveMissionTarget(world, mission);
        // A zero or negative effective target gives a ratio of 0, which counts as under half.
        // Example: progress 3 of 10 gives 0.3, so with 2 days left the offer fires.
        var progressRatio = effectiveTarget > 0 ? (float)mission.Progress / effectiveTarget : 0f;
        var nearingDeadline = daysLeft <= 3 && progressRatio < 0.5f;
        // A low audit rating alone triggers the offer, whatever the progress or time left.
        var lowAudit = world.SiteAuditRating < 40;
        if (!nearingDeadline && !lowAudit)
        {
            return;
        }

        // Only the pending flag is set here; DowngradeUsed stays false until acceptance, so after
        // a decline the offer is raised again on a later Update if the conditions still hold.
        world.MissionDowngradeOfferPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mission.downgrade.{mission.Id}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 合同降级谈判 — 缩编续命",
            Body = NarrativeCatalog.FormatMissionDowngradeOffer(mission.Title, daysLeft),
            GameMinute = world.GameMinute
        });
        world.AddEvent(
            "合同降级谈判",
            $"O5 提供缩编续命方案以延长「{mission.Title}」期限。",
            GameEventSeverity.Warning);
    }

    public static bool CanAccept(GameWorld world)
    {
        if (!world.MissionDowngradeOfferPending)
        {
            return false;
        }

        var mission = world.ActiveMission;
        return mission != null && !mission.DowngradeUsed && !mission.IsComplete && !mission.IsFailed;
    }

    public static bool CanDecline(GameWorld world) => world.MissionDowngradeOfferPending;

    public static bool TryAccept(GameWorld world)
    {
        if (!CanAccept(world))
        {
            return false;
        }

        var mission = world.ActiveMission!;
        world.MissionDowngradeOfferPending = false;
        mission.DowngradeUsed = true;
        // Extends from the current deadline, not from now: a deadline already two days past ends
        // up five days ahead.
        mission.DeadlineMinute += ExtensionDays * MinutesPerGameDay;

        // Removes at most one non-D-Class staff member, the one with the lowest Health; if there
        // is none, nothing is removed and the event reports 0.
        var pool = world.Personnel
            .Where(p => p.Type != PersonnelType.DClass)
            .OrderBy(p => p.Health)
            .Take(1)
            .ToList();
        foreach (var staff in pool)
        {
            world.Personnel.Remove(staff);
        }

        // The staff cap drops by one but never below 1.
        world.AuthorizedStaffCap = Math.Max(1, world.AuthorizedStaffCap - 1);
        AuditSystem.AdjustRating(world, -8, "O5 合同缩编续命");
        world.MonthlyIncomePenalty += MonthlyPenalty;
        world.AddEvent(
            "合同缩编续命",
            $"已接受缩编方案：裁减 {pool.Count} 人，期限延长 {ExtensionDays} 日。",
            GameEventSeverity.Warning);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mission.downgrade.accept.{mission.Id}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "合同降级方案已生效",
            Body = NarrativeCatalog.FormatMissionDowngradeAccepted(mission.Title, ExtensionDays),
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

        world.MissionDowngradeOfferPending = false;
        world.AddEvent("合同降级拒绝", "已拒绝 O5 缩编续命方案，合同按原期限执行。", GameEventSeverity.Info);
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        return world.MissionDowngradeOfferPending ? "待决：O5 合同缩编续命" : "";
    }
}
