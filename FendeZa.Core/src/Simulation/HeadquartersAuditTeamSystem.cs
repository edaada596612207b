/*
 * Decides when the headquarters audit team deploys, runs its stay and changes the rules while it
 * is present. Deployment can follow three consecutive daily audit checks below 35, two breaches in
 * one window, a failed mission, a GOC observer, or two foundation reviews in one window. All of
 * these are blocked while a team is active or before CooldownUntilDay. Update runs once per day
 * boundary; while a team is active it sends a reminder and ends the stay at ExpiresDay, which
 * starts a 45-day cooldown. While active, it doubles removal targets and mission penalties and
 * raises the KPI targets.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>基金会总部特派审计组（ENT-4）。</summary>
public static class HeadquartersAuditTeamSystem
{
    public const int StayDays = 14;
    public const int CooldownDays = 45;
    public const int LowAuditThreshold = 35;
    public const int LowAuditStreakRequired = 3;
    public const int BreachWindowDays = 14;
    public const int BreachCountRequired = 2;
    public const int FoundationReviewWindowDays = 60;
    public const int FoundationReviewCountRequired = 2;
    public const int ClosingAuditPenalty = 5;
    public const int ClosingAuditThreshold = 40;
    public const int ReminderDaysLeft = 3;
    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 720;

    public static bool IsActive(GameWorld world) => world.HeadquartersAudit.Active;

    public static int GetDaysRemaining(GameWorld world)
    {
        if (!world.HeadquartersAudit.Active)
            return 0;
        // The result is clamped so it never goes negative after the expiry day.
        return Math.Max(0, world.HeadquartersAudit.ExpiresDay - world.GameDay);
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!IsActive(world))
            return "";
        var left = GetDaysRemaining(world);
        return $"总部审计组 · KPI×2 · 剩余 {left} 日";
    }

    public static string GetDeployReasonLabel(HeadquartersAuditDeployReason reason)
        => reason switch
        {
            HeadquartersAuditDeployReason.LowAudit => "审计评级持续过低",
            HeadquartersAuditDeployReason.FrequentBreach => "突破频发",
            HeadquartersAuditDeployReason.MissionFailed => "O5 合同违约",
            HeadquartersAuditDeployReason.GocObserver => "GOC 观察员进驻联动",
            HeadquartersAuditDeployReason.RepeatedFoundationReview => "重复基金会审查",
            _ => "总部特派"
        };

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        if (world.Outcome != GameOutcome.Playing)
            return;
        // Only the tick that lands exactly on a day boundary runs the daily logic.
        if (world.GameMinute % MinutesPerGameDay != 0)
            return;

        // This runs before the active check but returns early on its own while a team is active or
        // cooling down, so the streak is frozen during those periods.
        TrackLowAudit(world);

        if (IsActive(world))
        {
            CheckReminder(world);
            // A team deployed on day 10 has ExpiresDay 24 and leaves on the first day-boundary
            // check on or after day 24.
            if (world.GameDay >= world.HeadquartersAudit.ExpiresDay)
                Expire(world);
            return;
        }

        if (world.GameDay < world.HeadquartersAudit.CooldownUntilDay)
            return;

        // This is reached only when no team is active and the cooldown has ended.
        TryAutoDeploy(world);
    }

    public static void OnBreach(GameWorld world)
    {
        var s = world.HeadquartersAudit;
        // The window restarts when it is unset or when more than 14 days have passed since its
        // first breach. Breaches on day 3 and day 17 share a window (17 − 3 = 14, which is not
        // more than 14) and trigger deployment, but a breach on day 18 would start a new window.
        if (s.BreachWindowStartDay < 0 || world.GameDay - s.BreachWindowStartDay > BreachWindowDays)
        {
            s.BreachWindowStartDay = world.GameDay;
            s.BreachCountWindow = 0;
        }

        s.BreachCountWindow++;
        // Breaches are counted even during an active stay or the cooldown, but deployment waits
        // until both are over.
        if (!IsActive(world) && world.GameDay >= s.CooldownUntilDay
            && s.BreachCountWindow >= BreachCountRequired)
            Deploy(world, HeadquartersAuditDeployReason.FrequentBreach);
    }

    public static void OnMissionFailed(GameWorld world)
    {
        if (IsActive(world))
            return;

        if (world.GameDay < world.HeadquartersAudit.CooldownUntilDay)
            return;

        Deploy(world, HeadquartersAuditDeployReason.MissionFailed);
    }

    public static void OnGocObserverDeployed(GameWorld world)
    {
        if (IsActive(world))
            return;
        if (world.GameDay < world.HeadquartersAudit.CooldownUntilDay)
            return;
        Deploy(world, HeadquartersAuditDeployReason.GocObserver);
    }

    public static void OnFoundationReviewStarted(GameWorld world)
    {
        var s = world.HeadquartersAudit;
        // This uses the same window logic as breaches, with a 60-day span.
        if (s.FoundationReviewWindowStartDay < 0
            || world.GameDay - s.FoundationReviewWindowStartDay > FoundationReviewWindowDays)
        {
            s.FoundationReviewWindowStartDay = world.GameDay;
            s.FoundationReviewCountWindow = 0;
        }

        s.FoundationReviewCountWindow++;
        if (!IsActive(world) && world.GameDay >= s.CooldownUntilDay
            && s.FoundationReviewCountWindow >= FoundationReviewCountRequired)
            Deploy(world, HeadquartersAuditDeployReason.RepeatedFoundationReview);
    }

    public static int GetEffectiveMissionTarget(GameWorld world, ActiveMission mission)
    {
        if (!IsActive(world))
            return mission.TargetValue;
        // Only quota removal and emergency removal targets are doubled.
        return mission.Type switch
        {
            MissionType.QuotaRemoval or MissionType.EmergencyRemoval => mission.TargetValue * 2,
            _ => mission.TargetValue
        };
    }

    public static decimal GetEffectiveMissionPenalty(GameWorld world, decimal penalty)
    {
        if (!IsActive(world))
            return penalty;
        return penalty * 2m;
    }

    public static int GetKpiResearchPointsTarget(GameWorld world)
        => IsActive(world) ? 800 : 400;

    public static int GetKpiAuditTarget(GameWorld world)
        => IsActive(world) ? 70 : 65;

    private static void TrackLowAudit(GameWorld world)
    {
        if (IsActive(world))
            return;
        if (world.GameDay < world.HeadquartersAudit.CooldownUntilDay)
            return;

        // A rating of exactly 35 resets the streak, because only values below 35 count.
        if (world.SiteAuditRating < LowAuditThreshold)
            world.HeadquartersAudit.LowAuditStreakDays++;
        else
            world.HeadquartersAudit.LowAuditStreakDays = 0;

        // The third consecutive low check triggers deployment.
        if (world.HeadquartersAudit.LowAuditStreakDays >= LowAuditStreakRequired)
            Deploy(world, HeadquartersAuditDeployReason.LowAudit);
    }

    private static void TryAutoDeploy(GameWorld world)
    {
        // The only automatic trigger is an active GOC observer, so an observer who is still active
        // when the cooldown ends brings the team straight back.
        if (world.GocObserver.Active)
        {
            Deploy(world, HeadquartersAuditDeployReason.GocObserver);
            return;
        }
    }

    private static void Deploy(GameWorld world, HeadquartersAuditDeployReason reason)
    {
        // Deploy does not check whether a team is already active or cooling down, so every caller
        // must gate it first. Only the low-audit streak is cleared here; the breach and review
        // counters are kept.
        var s = world.HeadquartersAudit;
        s.Active = true;
        s.DeployedDay = world.GameDay;
        s.ExpiresDay = world.GameDay + StayDays;
        s.DeployReason = reason;
        // This rating is saved so the net change can be computed at expiry.
        s.AuditRatingAtDeploy = world.SiteAuditRating;
        s.ReminderSent = false;
        s.LowAuditStreakDays = 0;

        world.AddEvent("总部审计组", $"基金会总部特派审计组驻站 {StayDays} 日（{GetDeployReasonLabel(reason)}）。KPI 加倍 scrutiny。", GameEventSeverity.Critical);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.hq.audit.deploy.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "总部审计组驻站通知",
            Body = NarrativeCatalog.FormatHeadquartersAuditDeployMail(StayDays, GetDeployReasonLabel(reason), world.SiteAuditRating),
            GameMinute = world.GameMinute
        });
    }

    private static void CheckReminder(GameWorld world)
    {
        var s = world.HeadquartersAudit;
        var left = GetDaysRemaining(world);
        // The reminder goes out only when 1 to 3 days remain.
        if (left > ReminderDaysLeft || left <= 0)
            return;
        if (s.ReminderSent)
            return;

        s.ReminderSent = true;
        Announce(world, "AUD-HQ-01", $"总部审计组驻站剩余 {left} 日。违规 KPI 扣分加倍，绩效申诉暂停。");
    }

    private static void Expire(GameWorld world)
    {
        var s = world.HeadquartersAudit;
        // These values are read before the fields below are cleared.
        var deployedDay = s.DeployedDay;
        var netChange = world.SiteAuditRating - s.AuditRatingAtDeploy;
        var reason = s.DeployReason;

        s.Active = false;
        // The cooldown runs for 45 days counted from the expiry day.
        s.CooldownUntilDay = world.GameDay + CooldownDays;
        s.DeployedDay = -1;
        s.ExpiresDay = -1;
        s.DeployReason = HeadquartersAuditDeployReason.None;
        s.ReminderSent = false;

        // The penalty applies only when the rating is strictly below 40. netChange was computed
        // before this cut, so it leaves the penalty out, while the rating passed to the mail
        // includes it.
        if (world.SiteAuditRating < ClosingAuditThreshold)
            AuditSystem.AdjustRating(world, -ClosingAuditPenalty, "总部审计组撤离评估");

        world.AddEvent("总部审计组", $"特派审计组驻站期满（自第 {deployedDay} 日起 {StayDays} 日）。审计净变动 {netChange:+0;-0}。", GameEventSeverity.Info);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.hq.audit.expire.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "总部审计组撤离总结",
            Body = NarrativeCatalog.FormatHeadquartersAuditExpireMail(StayDays, netChange, world.SiteAuditRating, GetDeployReasonLabel(reason)),
            GameMinute = world.GameMinute
        });
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // The lowercased code serves as the cooldown key. The same 720 minutes is both checked
        // here and passed to Enqueue.
        var key = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(key, world.GameMinute, CassieCooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown(key, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "审计通告。",
            Message = message,
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 4
        }, key, CassieCooldownMinutes);
    }
}
