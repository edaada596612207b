/*
 * Runs a joint exercise for two of the site's squads. CanSchedule gates it on game state, balance,
 * powered command and range rooms, eligible squads, a cooldown and the anomaly index. TrySchedule
 * then charges the cost, marks the top two squads as JointExercise and records a completion
 * minute. Update finishes the exercise once the clock reaches that minute: it returns the squads
 * to Idle, raises the audit rating and morale, and opens a window in which
 * GetAuditIncomeMultiplier returns 1.05. All timing is in game minutes, with 1440 minutes shown as
 * one game day.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

public static class MtfJointExerciseSystem
{
    public static bool CanSchedule(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return false;
        if (world.JointExercise.InProgress)
            return false;
        if (!MtfCommanderSystem.IsUnlocked(world))
            return false;
        if (ScpBreachQuery.CountRoamingEntities(world) > 0)
            return false;
        if (world.SiteAuditRating < 40)
            return false;
        if (world.Balance < 85000m)
            return false;
        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfCommand).Any())
            return false;
        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfRange).Any())
            return false;
        if (CountEligibleSquads(world) < 2)
            return false;

        // A negative LastCompletedMinute means no exercise has finished yet, so no cooldown
        // applies. Otherwise 30240 minutes, or 21 game days, must pass after the last completion.
        if (world.JointExercise.LastCompletedMinute >= 0
            && world.GameMinute - world.JointExercise.LastCompletedMinute < 30240L)
            return false;
        if (GocGlobalAnomalyIndexSystem.BlocksJointExercise(world))
            return false;

        return true;
    }

    /// <summary>
    /// Repeats CanSchedule check by check, in the same order, and returns the message for the first
    /// check that fails, or an empty string when scheduling is allowed. A threshold changed in one
    /// method must be changed in the other.
    /// </summary>
    public static string GetUnavailableReason(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return "游戏已结束。";
        if (world.JointExercise.InProgress)
        {
            var left = world.JointExercise.CompletesAtMinute - world.GameMinute;
            // Integer division rounds down and Math.Max shows at least one day: both 2000 and 1000
            // minutes left display as 1.
            return $"联合演习进行中（剩余约 {Math.Max(1, left / 1440L)} 游戏日）。";
        }
        if (!MtfCommanderSystem.IsUnlocked(world))
            return "须完成进阶战术训练。";
        if (ScpBreachQuery.CountRoamingEntities(world) > 0)
            return "存在失控实体，无法安排联合演习。";
        if (world.SiteAuditRating < 40)
            return "审计须 ≥40。";
        if (world.Balance < 85000m)
            return $"余额不足（需 ¥{85000m:N0}）。";
        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfCommand).Any())
            return "需要通电特遣队指挥室。";
        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfRange).Any())
            return "需要通电靶场。";
        if (CountEligibleSquads(world) < 2)
            return "至少需要 2 支待命且满编的特遣编队。";
        if (world.JointExercise.LastCompletedMinute >= 0
            && world.GameMinute - world.JointExercise.LastCompletedMinute < 30240L)
        {
            var left = 30240L - (world.GameMinute - world.JointExercise.LastCompletedMinute);
            return $"联合演习冷却中（剩余约 {Math.Max(1, left / 1440L)} 游戏日）。";
        }
        if (GocGlobalAnomalyIndexSystem.BlocksJointExercise(world))
            return $"全球异常指数 ≥{75f:0}%，外援演习暂缓。";
        return "";
    }

    public static bool TrySchedule(GameWorld world)
    {
        if (!CanSchedule(world))
            return false;

        // The two eligible squads with the highest average readiness take part.
        var participating = PickParticipatingSquads(world);
        if (participating.Count < 2)
            return false;

        // Balance is reduced by whatever DeductSpend returns for an 85000 charge to the Mtf budget
        // category.
        var spend = ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Mtf, 85000m);
        world.Balance -= spend;

        world.JointExercise.InProgress = true;
        world.JointExercise.StartedMinute = world.GameMinute;
        // 7200 minutes is the five game days stated in the event and mail text.
        world.JointExercise.CompletesAtMinute = world.GameMinute + 7200L;
        // The id list is cleared here and not in Complete, so after completion it still names the
        // last participants.
        world.JointExercise.ParticipatingSquadIds.Clear();
        foreach (var squad in participating)
        {
            world.JointExercise.ParticipatingSquadIds.Add(squad.Id);
            // JointExercise status takes these squads out of Idle, so the eligibility check and
            // GetReadySquads skip them until Complete restores them.
            squad.Status = MtfSquadStatus.JointExercise;
        }

        world.AddEvent("联合演习", $"与外部 MTF（Nu-7）联合战术评估已开始（5 游戏日），消耗 ¥{85000m:N0}。",
            GameEventSeverity.Info);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.joint.start.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "联合 MTF 战术评估 — 排程确认",
            Body = $"""
                    O5 议会已批准与姐妹站点 Nu-7「落锤」特遣队的联合战术评估（代号 JOINT-EVAL）。

                    · 参演编队：{string.Join("、", participating.Select(s => s.Designation))}
                    · 预计时长：5 游戏日
                    · 费用：¥{85000m:N0}（MTF 训练预算）

                    评估完成后将提升站点审计信誉，并在 30 游戏日内改善月结审计拨款系数。
                    """.Replace("\r", "").Trim(),
            GameMinute = world.GameMinute
        });
        CassieAlertHelper.Broadcast(world, "MTF-JNT-01", CassiePriority.Attention,
            "Joint MTF tactical evaluation initiated with external task force element.",
            "mtf:jnt:01", 720, 6f);
        return true;
    }

    /// <summary>
    /// Completion depends on the absolute game minute, not on deltaMinutes. Clearing InProgress in
    /// Complete makes it run only once.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!world.JointExercise.InProgress)
            return;
        if (world.GameMinute < world.JointExercise.CompletesAtMinute)
            return;

        Complete(world);
    }

    public static decimal GetAuditIncomeMultiplier(GameWorld world)
    {
        if (!HasAuditBuff(world))
            return 1.0m;
        return 1.05m;
    }

    public static bool HasAuditBuff(GameWorld world) => world.JointExercise.HasAuditBuff(world.GameMinute);

    private static void Complete(GameWorld world)
    {
        world.JointExercise.InProgress = false;
        world.JointExercise.LastCompletedMinute = world.GameMinute;
        // 43200 minutes is the 30-day window in which HasAuditBuff holds and the 1.05 multiplier
        // applies.
        world.JointExercise.AuditBuffUntilMinute = world.GameMinute + 43200L;

        // Each listed squad is set to Idle whatever its current status; ids whose squad no longer
        // exists are skipped.
        foreach (var id in world.JointExercise.ParticipatingSquadIds)
        {
            var squad = MtfHelper.GetSquad(world, id);
            if (squad is not null)
                squad.Status = MtfSquadStatus.Idle;
        }

        AuditSystem.AdjustRating(world, 4, "联合 MTF 演习评估通过");
        world.SiteMorale = Math.Min(100f, world.SiteMorale + 2f);
        world.AddEvent("联合演习", "联合战术评估完成，审计加成生效 30 游戏日。",
            GameEventSeverity.Info);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.joint.done.{world.GameMinute}",
            Sender = "MTF 指挥部",
            Subject = "联合 MTF 演习 — 评估通过",
            Body = $"""
                    与 Nu-7 的联合战术评估已结束。外部观察员评定为合格。

                    · 即时审计：+4
                    · 月结审计系数：×{1.05f:0.00}（30 游戏日）
                    · 参演编队已恢复待命

                    请在加成窗口内维持常规 KPI 与伦理合规记录。
                    """.Replace("\r", "").Trim(),
            GameMinute = world.GameMinute
        });
        CassieAlertHelper.Broadcast(world, "MTF-JNT-02", CassiePriority.Attention,
            "Joint MTF evaluation complete. Audit standing improved for thirty days.",
            "mtf:jnt:02", 1440, 5f);
    }

    private static int CountEligibleSquads(GameWorld world) =>
        world.MtfSquads.Count(s => IsEligibleSquad(world, s));

    /// <summary>
    /// Orders eligible squads by average readiness, highest first, and keeps up to two. Ties keep
    /// list order because OrderByDescending is stable.
    /// </summary>
    private static List<MtfSquad> PickParticipatingSquads(GameWorld world) =>
        world.MtfSquads.Where(s => IsEligibleSquad(world, s))
            .OrderByDescending(s => MtfHelper.GetSquadReadiness(world, s))
            .Take(2)
            .ToList();

    /// <summary>
    /// Eligibility ignores the availability minute and readiness threshold that GetReadySquads
    /// uses. It needs only Idle status, acceptable fatigue and the squad's minimum operative count.
    /// </summary>
    private static bool IsEligibleSquad(GameWorld world, MtfSquad squad) =>
        squad.Status == MtfSquadStatus.Idle
        && !MtfFatigueSystem.IsTooFatigued(squad)
        && squad.OperativeIds.Count >= MtfSquadSystem.GetMinOperatives(squad);
}
