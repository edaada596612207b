/*
 * Stations a GOC observer at the site while threats are high and freezes nuclear options for as
 * long as it stays. GocObserverState records presence, reason, arrival minute and the day before
 * which redeploys are skipped. Update acts once per game day, deploying when no observer is
 * present and lifting when one is. Outside systems call the On… hooks to deploy at once. Deploy
 * posts an event, a mail and an announcement, costs 3 audit and notifies the headquarters audit
 * team; Lift posts its own event, mail and announcement.
 */
using System;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Goc;

public sealed class GocObserverState
{
    public bool Active { get; set; }

    public GocObserverDeployReason DeployReason { get; set; }

    /// <summary>
    /// -1 means not deployed; Deploy sets it and Lift resets it.
    /// </summary>
    public long DeployedMinute { get; set; } = -1;

    public long LastLiftMinute { get; set; } = -1;

    /// <summary>
    /// Automatic and triggered deploys are skipped while GameDay is below this value; -1 means no
    /// cooldown.
    /// </summary>
    public int CooldownUntilDay { get; set; } = -1;

    public void Reset()
    {
        Active = false;
        DeployedMinute = -1;
        DeployReason = GocObserverDeployReason.None;
        LastLiftMinute = -1;
        CooldownUntilDay = -1;
    }
}

/// <summary>
/// GOC Observer passive occupation mode: auto deploy / auto lift, nuclear protocol freeze, audit/attention memo.
/// </summary>
public static class GocObserverSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        // Only ticks that land exactly on a multiple of 1440 minutes act, so at most one check
        // runs per game day.
        if (world.GameMinute % 1440 != 0)
            return;

        if (!world.GocObserver.Active)
        {
            TryAutoDeploy(world);
            return;
        }

        TryAutoLift(world);
    }

    public static bool IsActive(GameWorld world) => world.GocObserver.Active;

    /// <summary>True when nuclear report/use is blocked by observer protocol.</summary>
    public static bool BlocksNuclearUse(GameWorld world, out string? reason)
    {
        reason = null;
        if (!world.GocObserver.Active)
            return false;

        reason = "GOC 观察员驻站，核武协议冻结。";
        return true;
    }

    /// <summary>
    /// Deploys only if no observer is present, the cooldown has passed (unless ignoreCooldown is
    /// set) and EvaluateDeployTrigger finds the named condition still true now.
    /// </summary>
    public static void TryDeployFromTrigger(GameWorld world, GocObserverDeployReason reason, bool ignoreCooldown = false)
    {
        if (world.GocObserver.Active)
            return;
        if (!ignoreCooldown && world.GameDay < world.GocObserver.CooldownUntilDay)
            return;
        if (!EvaluateDeployTrigger(world, reason))
            return;

        Deploy(world, reason);
    }

    public static void OnHighThreatStageEscalation(GameWorld world, int stage)
    {
        // Stages below 4 do not trigger.
        if (stage < 4)
            return;
        TryDeployFromTrigger(world, GocObserverDeployReason.HighThreatEscalation);
    }

    public static void OnGocAttentionThreshold(GameWorld world)
    {
        TryDeployFromTrigger(world, GocObserverDeployReason.GocAttention);
    }

    public static void OnGocLock(GameWorld world)
    {
        TryDeployFromTrigger(world, GocObserverDeployReason.GocLock, ignoreCooldown: true);
    }

    public static void OnSiteThreatChanged(GameWorld world)
    {
        if (world.SiteThreatLevel >= 8)
            TryDeployFromTrigger(world, GocObserverDeployReason.SiteThreat);
    }

    /// <summary>
    /// Deploys with the GocLock reason if no observer is present, and in either case overwrites the
    /// cooldown with today plus extendedDays; for example, day 10 with the default gives day 55.
    /// </summary>
    public static void ForceDeploy(GameWorld world, int extendedDays = 45)
    {
        if (!world.GocObserver.Active)
            Deploy(world, GocObserverDeployReason.GocLock);
        world.GocObserver.CooldownUntilDay = world.GameDay + extendedDays;
    }

    public static void OnStage4BreachDuringObservation(GameWorld world)
    {
        if (!world.GocObserver.Active)
            return;
        // The -2 audit applies only while an observer is present and some escalation stands at
        // stage 4 or above.
        if (!GocHelper.HasEscalationAtOrAbove(world, 4))
            return;
        AuditSystem.AdjustRating(world, -2, "GOC 观察期间突破升级");
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.GocObserver.Active)
            return "GOC 观察员：未进驻";

        // The stay hint is dropped once the minimum stay has been served.
        var stayLeft = GocHelper.GetMinStayDaysRemaining(world);
        var stayHint = stayLeft > 0 ? $" · 最短驻站剩余 {stayLeft} 日" : "";
        return $"GOC 观察员 · 已进驻 · 核武冻结 · {GocHelper.GetDeployReasonLabel(world.GocObserver.DeployReason)}{stayHint}";
    }

    public static string DescribeRestrictions(GameWorld world)
    {
        if (!world.GocObserver.Active)
            return "";
        return "单弹头 / O5 齐射 / C.A.S.S.I.E 自动核武响应均已冻结。";
    }

    /// <summary>
    /// The first matching condition wins, in this order: GOC lock, high threat escalation,
    /// attention of 55 or more, site threat of 8 or more. The order decides the recorded reason.
    /// </summary>
    private static void TryAutoDeploy(GameWorld world)
    {
        if (world.GocObserver.Active)
            return;
        if (world.GameDay < world.GocObserver.CooldownUntilDay)
            return;

        if (world.GocLockedScpIds.Count > 0)
        {
            Deploy(world, GocObserverDeployReason.GocLock);
            return;
        }

        if (GocHelper.HasHighThreatEscalation(world))
        {
            Deploy(world, GocObserverDeployReason.HighThreatEscalation);
            return;
        }

        if (world.GocAttentionLevel >= 55f)
        {
            Deploy(world, GocObserverDeployReason.GocAttention);
            return;
        }

        if (world.SiteThreatLevel >= 8)
            Deploy(world, GocObserverDeployReason.SiteThreat);
    }

    private static bool EvaluateDeployTrigger(GameWorld world, GocObserverDeployReason reason)
    {
        return reason switch
        {
            GocObserverDeployReason.GocLock => world.GocLockedScpIds.Count > 0,
            GocObserverDeployReason.HighThreatEscalation => GocHelper.HasHighThreatEscalation(world),
            GocObserverDeployReason.GocAttention => world.GocAttentionLevel >= 55f,
            GocObserverDeployReason.SiteThreat => world.SiteThreatLevel >= 8,
            _ => false
        };
    }

    private static void Deploy(GameWorld world, GocObserverDeployReason reason)
    {
        var state = world.GocObserver;
        state.Active = true;
        state.DeployedMinute = world.GameMinute;
        state.DeployReason = reason;

        AuditSystem.AdjustRating(world, -3, "GOC 观察员进驻");

        world.AddEvent(
            "GOC 观察员",
            $"全球超自然联盟观察员已进驻（{GocHelper.GetDeployReasonLabel(reason)}）。核武协议冻结。",
            GameEventSeverity.Critical);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.observer.deploy.{world.GameMinute}",
            Sender = "GOC 联络处",
            Subject = "协同观察员进驻通知",
            Body = NarrativeCatalog.FormatGocObserverDeployMail(
                GocHelper.GetDeployReasonLabel(reason), world.GocAttentionLevel),
            GameMinute = world.GameMinute
        });

        Announce(world, "GOC-OBS-01", "GOC 协同观察员已进驻。全部核武协议冻结，直至危机解除。");

        HeadquartersAuditTeamSystem.OnGocObserverDeployed(world);
    }

    /// <summary>
    /// All three must hold together: minimum stay served, no escalation at stage 3 or above, and
    /// attention below 45. Because the exit mark of 45 sits below the entry mark of 55, attention
    /// between them neither deploys nor lifts.
    /// </summary>
    private static void TryAutoLift(GameWorld world)
    {
        if (!world.GocObserver.Active)
            return;

        if (GocHelper.GetDaysDeployed(world) < GocHelper.GetEffectiveMinStayDays(world))
            return;

        if (GocHelper.HasEscalationAtOrAbove(world, 3))
            return;

        if (world.GocAttentionLevel >= 45f)
            return;

        Lift(world);
    }

    private static void Lift(GameWorld world)
    {
        var state = world.GocObserver;
        var days = GocHelper.GetDaysDeployed(world);

        state.Active = false;
        state.LastLiftMinute = world.GameMinute;
        // Sets at least a 21-day cooldown on automatic and triggered redeploys; GOC locks and ForceDeploy
        // ignore it.
        state.CooldownUntilDay = Math.Max(state.CooldownUntilDay, world.GameDay + 21);
        state.DeployReason = GocObserverDeployReason.None;
        state.DeployedMinute = -1;

        world.AddEvent(
            "GOC 观察员",
            $"协同观察员已撤离（驻站 {days} 日）。核武协议恢复授权流程。",
            GameEventSeverity.Info);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.observer.lift.{world.GameMinute}",
            Sender = "GOC 联络处",
            Subject = "协同观察员撤离确认",
            Body = NarrativeCatalog.FormatGocObserverLiftMail(days, world.GocAttentionLevel),
            GameMinute = world.GameMinute
        });

        Announce(world, "GOC-OBS-OK", "GOC 观察员已撤离。核武协议恢复既有授权流程。");
    }

    /// <summary>
    /// Does nothing when no observer is present.
    /// </summary>
    public static void AnnounceDeny(GameWorld world)
    {
        if (!world.GocObserver.Active)
            return;
        Announce(world, "GOC-OBS-DENY", "GOC 观察员否决：核武协议冻结中。");
    }

    /// <summary>
    /// The lowercased code is the dedupe key; it is marked before enqueuing, which allows one
    /// announcement per key per 720 game minutes (12 hours).
    /// </summary>
    private static void Announce(GameWorld world, string code, string message)
    {
        var dedupeKey = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(dedupeKey, world.GameMinute, 720))
            return;

        world.Cassie.MarkResponseCooldown(dedupeKey, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "GOC 通告。",
            Message = message,
            Priority = CassiePriority.Emergency,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, dedupeKey, 720);
    }
}
