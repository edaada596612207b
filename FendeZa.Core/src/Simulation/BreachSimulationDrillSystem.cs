/*
 * Runs a paid breach-response drill as a small state machine kept on world.BreachDrill.
 * CanSchedule and GetUnavailableReason apply the same checks in the same order: one returns a
 * yes/no answer and the other returns a message. TrySchedule charges the cost, marks the drill in
 * progress and pulls guards onto the drill. Update is then called each tick and calls
 * CompleteDrill once the game clock reaches the end minute. CompleteDrill opens a readiness
 * window, and OnEntityBreachDuringReadiness checks that window when an entity breaches.
 */
using System;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class BreachSimulationDrillSystem
{
    public const int RequiredGuards = 3;
    public const int DrillDurationMinutes = 90;
    public const int ReadinessDays = 28;
    public const int CooldownDays = 14;
    public const int MinAudit = 35;
    public const decimal Cost = 65000m;

    /// <summary>
    /// A game day is 1440 minutes, so the 28-day readiness window is 40320 minutes.
    /// </summary>
    private const int ReadinessMinutes = 1440 * ReadinessDays;
    /// <summary>
    /// 14 days is 20160 minutes, counted from the minute the last drill completed.
    /// </summary>
    private const int CooldownMinutes = 1440 * CooldownDays;

    /// <summary>
    /// Any single failing check blocks scheduling. Keep this order in step with
    /// GetUnavailableReason so the message matches the check that failed.
    /// </summary>
    public static bool CanSchedule(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return false;
        if (world.BreachDrill.InProgress)
            return false;
        if (ScpBreachQuery.CountRoamingEntities(world) > 0)
            return false;
        if (world.SiteAuditRating < MinAudit)
            return false;
        if (world.Balance < Cost)
            return false;
        if (CountAvailableGuards(world) < RequiredGuards)
            return false;
        // A negative LastCompletedMinute skips the cooldown, so a site that has never completed a
        // drill is not held back.
        if (world.BreachDrill.LastCompletedMinute >= 0
            && world.GameMinute - world.BreachDrill.LastCompletedMinute < CooldownMinutes)
            return false;
        return true;
    }

    public static string GetUnavailableReason(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return "游戏已结束。";
        if (world.BreachDrill.InProgress)
        {
            // Math.Max(1, …) below shows at least 1 minute when the end minute has been reached
            // but Update has not yet completed the drill.
            var remain = world.BreachDrill.CompletesAtMinute - world.GameMinute;
            return $"演习进行中（剩余约 {Math.Max(1, remain)} 分钟）。";
        }

        if (ScpBreachQuery.CountRoamingEntities(world) > 0)
            return "存在失控实体，无法安排演习。";
        if (world.SiteAuditRating < MinAudit)
            return $"审计须 ≥{MinAudit} 方可申请演习预算。";
        if (world.Balance < Cost)
            return $"余额不足（需 ¥{Cost:N0}）。";
        if (CountAvailableGuards(world) < RequiredGuards)
            return $"至少需要 {RequiredGuards} 名在编安保参与演习。";
        if (world.BreachDrill.LastCompletedMinute >= 0
            && world.GameMinute - world.BreachDrill.LastCompletedMinute < CooldownMinutes)
        {
            // Whole days left, rounded down by integer division. For example, with the last drill
            // at minute 1000 and now 5000, elapsed is 4000 and (20160 − 4000) / 1440 = 11.
            // Math.Max shows 1 once less than a day remains.
            var left = (CooldownMinutes - (world.GameMinute - world.BreachDrill.LastCompletedMinute))
                       / 1440;
            return $"演习冷却中（剩余约 {Math.Max(1, left)} 游戏日）。";
        }

        // An empty reason is returned only when every check above passes.
        return "";
    }

    /// <summary>
    /// Returns false without changing anything when CanSchedule fails. Otherwise it subtracts
    /// whatever DeductSpend returns for the MTF category from the balance.
    /// </summary>
    public static bool TrySchedule(GameWorld world)
    {
        if (!CanSchedule(world))
            return false;

        world.Balance -= ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Mtf, Cost);
        world.BreachDrill.InProgress = true;
        world.BreachDrill.StartedMinute = world.GameMinute;
        // For example, a drill scheduled at minute 600 completes at minute 690.
        world.BreachDrill.CompletesAtMinute = world.GameMinute + DrillDurationMinutes;
        AssignGuards(world);

        world.AddEvent("突破演习",
            $"全站突破模拟演习已开始（{DrillDurationMinutes} 分钟），消耗 ¥{Cost:N0}。",
            GameEventSeverity.Info);

        // The mail Id carries the game minute, so drills started at different minutes get distinct
        // ids.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.breach.drill.start.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "突破模拟演习 — 排程确认",
            Body = ($"安保部已按预算批准开展全站突破响应演习（代号 DRILL）。\n\n" +
                    $"· 参演安保：{RequiredGuards} 人\n" +
                    $"· 预计时长：{DrillDurationMinutes} 游戏分钟\n" +
                    $"· 费用：¥{Cost:N0}（MTF 训练预算）\n\n" +
                    $"演习完成后 {ReadinessDays} 游戏日内，若发生实体收容失效，首 60 分钟混乱将显著降低。"
                ).Replace("\r", "").Trim(),
            GameMinute = world.GameMinute,
        });

        CassieAlertHelper.Broadcast(world, "DRILL-01", CassiePriority.Attention,
            "Containment breach simulation drill initiated. " +
            "Non-participating personnel maintain normal duties.",
            cooldownKey: "drill:01", cooldownMinutes: 360, 6f);

        return true;
    }

    /// <summary>
    /// deltaMinutes is not read. Completion depends only on the absolute game minute, so a large
    /// tick step still completes the drill on its first call past the end.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!world.BreachDrill.InProgress)
            return;
        if (world.GameMinute < world.BreachDrill.CompletesAtMinute)
            return;

        CompleteDrill(world);
    }

    private static void CompleteDrill(GameWorld world)
    {
        world.BreachDrill.InProgress = false;
        world.BreachDrill.LastCompletedMinute = world.GameMinute;
        world.BreachDrill.CompletedCount++;
        // The readiness window starts at completion, not at scheduling.
        world.BreachDrill.ReadinessUntilMinute = world.GameMinute + ReadinessMinutes;
        ReleaseGuards(world);

        // The +3 is clamped at 100, so a morale of 98.5 becomes 100.
        world.SiteMorale = Math.Min(100f, world.SiteMorale + 3f);

        world.AddEvent("突破演习",
            $"演习完成，突破响应就绪状态生效 {ReadinessDays} 游戏日。",
            GameEventSeverity.Info);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.breach.drill.done.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "突破模拟演习 — 评估通过",
            Body = ($"本次突破响应演习评估为合格。编内安保已完成 C.A.S.S.I.E 协同拦截与避险流程演练。\n\n" +
                    $"· 就绪状态：{ReadinessDays} 游戏日\n" +
                    $"· 效果：真实收容失效后首 60 分钟混乱显著降低\n" +
                    $"· 士气：站点士气小幅回升\n\n" +
                    $"请在就绪窗口内维持常规观察与电力冗余。"
                ).Replace("\r", "").Trim(),
            GameMinute = world.GameMinute,
        });

        CassieAlertHelper.Broadcast(world, "DRILL-02", CassiePriority.Attention,
            "Breach simulation drill complete. " +
            "Response readiness elevated for twenty-eight days.",
            cooldownKey: "drill:02", cooldownMinutes: 720, 5f);
    }

    public static void OnEntityBreachDuringReadiness(GameWorld world, string scpName)
    {
        // Both guards must pass. The second queries the same key and 1440-minute window that are
        // passed to the broadcast below.
        if (!world.BreachDrill.HasReadiness(world.GameMinute))
            return;
        if (world.Cassie.IsOnResponseCooldown("cnt:dr:01", world.GameMinute, 1440))
            return;

        CassieAlertHelper.Broadcast(world, "CNT-DR-01", CassiePriority.Warning,
            $"Containment breach detected. Drill readiness protocols engaged for {scpName}.",
            cooldownKey: "cnt:dr:01", cooldownMinutes: 1440, 6f);
    }

    /// <summary>
    /// Counts security staff who are not evacuated and have health above zero. AssignGuards applies
    /// the same filter.
    /// </summary>
    private static int CountAvailableGuards(GameWorld world)
        => world.Personnel.Count(p =>
            p.Type == PersonnelType.Security && !p.Evacuated && p.Health > 0f);

    /// <summary>
    /// Takes the first three matching guards in personnel list order, sets them Working and clears
    /// any CASSIE directive.
    /// </summary>
    private static void AssignGuards(GameWorld world)
    {
        var assigned = 0;
        foreach (var p in world.Personnel.Where(p =>
                     p.Type == PersonnelType.Security && !p.Evacuated && p.Health > 0f))
        {
            if (assigned >= RequiredGuards)
                break;
            p.State = PersonnelState.Working;
            p.CassieDirective = CassieDirective.None;
            assigned++;
        }
    }

    /// <summary>
    /// Moves every security member who is Working with no directive to Patrolling. This is not
    /// limited to the guards picked by AssignGuards.
    /// </summary>
    private static void ReleaseGuards(GameWorld world)
    {
        foreach (var p in world.Personnel.Where(p => p.Type == PersonnelType.Security))
        {
            if (p.State == PersonnelState.Working && p.CassieDirective == CassieDirective.None)
                p.State = PersonnelState.Patrolling;
        }
    }
}
