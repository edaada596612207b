/*
 * Runs a scripted time-loop crisis tied to SCP-152 and SCP-087, moving through the phases None,
 * Hint, Active and Resolved stored on world.TimeLoopCrisis. TryTriggerHint may start the hint once
 * its prerequisites hold. Update raises a hint to Active one game day later, sending a choice mail
 * and an alert, and forces the archive choice if the 48-hour deadline passes unanswered.
 * TryApplyChoice applies the player's reply from that mail. Every resolution path goes through
 * ApplyChoice, which sets Completed so the crisis never restarts.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

public static class TimeLoopCrisisSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // deltaMinutes serves only as a guard; timing is measured from world.GameMinute, not
        // accumulated here.
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;
        if (world.TimeLoopCrisis.Completed)
            return;

        // The None and Resolved phases need no work on each tick.
        switch (world.TimeLoopCrisis.Phase)
        {
            case TimeLoopCrisisPhase.Hint:
                MaybeEscalateToActive(world);
                break;
            case TimeLoopCrisisPhase.Active:
                ProcessActive(world);
                break;
        }
    }

    public static bool TryTriggerHint(GameWorld world, Random rng)
    {
        if (world.TimeLoopCrisis.Completed)
            return false;
        if (world.TimeLoopCrisis.Phase != TimeLoopCrisisPhase.None)
            return false;
        if (!MeetsPrerequisites(world))
            return false;
        // NextDouble returns a value in [0, 1), so the roll passes 25% of the time. The roll is
        // spent only after every earlier check has passed.
        if (rng.NextDouble() >= 0.25)
            return false;

        world.TimeLoopCrisis.Phase = TimeLoopCrisisPhase.Hint;
        world.TimeLoopCrisis.HintMinute = world.GameMinute;
        world.Scp152Forecast.TimeLoopHintTriggered = true;
        world.AddEvent(
            "年鉴异常",
            "SCP-152 新增条目时间戳与 SCP-087 探索日志矛盾——疑似时间循环 hint。",
            GameEventSeverity.Info);
        return true;
    }

    public static bool IsActive(GameWorld world) => world.TimeLoopCrisis.Phase == TimeLoopCrisisPhase.Active;

    public static string GetStatusLabel(GameWorld world) => world.TimeLoopCrisis.Phase switch
    {
        TimeLoopCrisisPhase.Hint => "时间循环 · 年鉴异常 hint",
        TimeLoopCrisisPhase.Active => "时间循环 · 危机进行中",
        _ => ""
    };

    /// <summary>SCP-152 童话年鉴预报队列可包含的候选（含尚未解锁触发的 hint）。</summary>
    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.TimeLoopCrisis.Completed)
            return false;
        // A hint or active crisis stays a candidate even if its prerequisites have since lapsed.
        return world.TimeLoopCrisis.Phase != TimeLoopCrisisPhase.None
               || MeetsPrerequisites(world);
    }

    public static bool TryApplyChoice(GameWorld world, MailMessage mail, TimeLoopResolutionChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsTimeLoopCrisis)
        {
            reason = "非时间循环危机函。";
            return false;
        }
        if (mail.TimeLoopChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }
        if (world.TimeLoopCrisis.Phase != TimeLoopCrisisPhase.Active)
        {
            reason = "时间循环危机未激活。";
            return false;
        }
        // The 087 abort option needs a descent in progress; this is checked before anything
        // changes.
        if (choice == TimeLoopResolutionChoice.Abort087Review && !world.Scp087Descent.Active)
        {
            reason = "当前无进行中的 SCP-087 探索。";
            return false;
        }

        // The mail is marked before the effects are applied, so a second reply to it is refused.
        mail.TimeLoopChoiceTaken = true;
        mail.TimeLoopChoiceKind = choice;
        ApplyChoice(world, choice);
        return true;
    }

    // ── 内部 ──────────────────────────────────────────────────────────────────

    private static bool MeetsPrerequisites(GameWorld world)
    {
        // SCP-152 must have a room that is not in breach, SCP-087 must have a room, and an 087
        // descent must be running or have finished at least once.
        var s152 = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == "scp-152");
        if (s152 == null || s152.ContainmentStatus == ContainmentStatus.Breach)
            return false;

        var s087 = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == "scp-087");
        if (s087 == null)
            return false;

        return world.Scp087Descent.Active || world.Scp087Descent.CompletedDescents >= 1;
    }

    private static void MaybeEscalateToActive(GameWorld world)
    {
        if (world.TimeLoopCrisis.Phase != TimeLoopCrisisPhase.Hint)
            return;
        // 1440 game minutes, one day, must pass after the hint.
        if (world.GameMinute - world.TimeLoopCrisis.HintMinute < 1440)
            return;

        world.TimeLoopCrisis.Phase = TimeLoopCrisisPhase.Active;
        world.TimeLoopCrisis.ActiveMinute = world.GameMinute;
        // The deadline is 2880 minutes after activation, the 48 hours stated in the mail.
        world.TimeLoopCrisis.DeadlineMinute = world.GameMinute + 2880;

        // The two identical events make up the duplicate log entry the message describes; the flag
        // keeps them from being added again.
        if (!world.TimeLoopCrisis.DuplicateEventLogged)
        {
            world.TimeLoopCrisis.DuplicateEventLogged = true;
            world.AddEvent(
                "时间循环",
                "事件日志出现重复条目——同一分钟记录了两次相同安保巡查。",
                GameEventSeverity.Warning);
            world.AddEvent(
                "时间循环",
                "事件日志出现重复条目——同一分钟记录了两次相同安保巡查。",
                GameEventSeverity.Warning);
        }

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.timeloop.{world.GameMinute}",
            Sender = "基金会档案馆",
            Subject = "时间异常危机 — SCP-152 / SCP-087 联动",
            Body =
                "档案部确认：SCP-152 未来条目与 SCP-087 探索日志出现不可调和的时间戳矛盾。\n\n" +
                "请选择处置方案：\n" +
                "· **归档封存 152**：结束危机，审计 +1\n" +
                "· **中止 087 探索并复核**（须探索进行中）：召回探索队，全站 mental −2\n" +
                "· **提交伦理时间异常案**：开启轻量伦理审查，解锁档案 flavor\n\n" +
                "请在 48 游戏小时内答复。",
            GameMinute = world.GameMinute,
            IsTimeLoopCrisis = true
        });

        CassieAlertHelper.Broadcast(
            world,
            "TMP-LOOP-01",
            CassiePriority.Critical,
            "Temporal anomaly detected. Chronicle timestamps contradict descent logs.",
            "tmp:loop:01",
            cooldownMinutes: 24 * 60,
            holdSeconds: 5f);
    }

    private static void ProcessActive(GameWorld world)
    {
        // Acts only once the deadline minute is reached with no choice made.
        if (world.TimeLoopCrisis.ChoiceTaken)
            return;
        if (world.GameMinute < world.TimeLoopCrisis.DeadlineMinute)
            return;

        // This timeout penalty stacks with the forced choice's +1, for a net audit change of -2.
        AuditSystem.AdjustRating(world, -3, "时间循环危机未处置");
        if (world.Scp087Descent.Active)
        {
            // The rescue deadline moves 15 minutes earlier but never before now: at minute 1000
            // with a deadline of 1010, it becomes 1000.
            world.Scp087Descent.RescueDeadlineMinute = Math.Max(
                world.GameMinute,
                world.Scp087Descent.RescueDeadlineMinute - 15);
        }

        ApplyChoice(world, TimeLoopResolutionChoice.ArchiveSeal152);
        world.AddEvent(
            "时间循环",
            "处置窗口超时，档案部强制封存 SCP-152 相关条目。",
            GameEventSeverity.Warning);
    }

    /// <summary>
    /// The state is marked Resolved and Completed before the effects run, so Update and
    /// TryTriggerHint ignore the crisis from then on.
    /// </summary>
    private static void ApplyChoice(GameWorld world, TimeLoopResolutionChoice choice)
    {
        var s = world.TimeLoopCrisis;
        s.ChoiceTaken = true;
        s.Choice = choice;
        s.Phase = TimeLoopCrisisPhase.Resolved;
        s.Completed = true;

        switch (choice)
        {
            case TimeLoopResolutionChoice.ArchiveSeal152:
                AuditSystem.AdjustRating(world, 1, "152 时间条目封存");
                world.AddEvent("时间循环", "SCP-152 矛盾条目已归档封存。", GameEventSeverity.Info);
                break;

            case TimeLoopResolutionChoice.Abort087Review:
                Scp087DescentSystem.TryAbortDescent(world);
                // Evacuated staff are skipped, and mental state never drops below 0.
                foreach (var staff in world.Personnel.Where(p => !p.Evacuated))
                    staff.MentalState = Math.Max(0f, staff.MentalState - 2f);
                world.AddEvent("时间循环", "087 探索已中止并完成时间异常复核。", GameEventSeverity.Info);
                break;

            case TimeLoopResolutionChoice.EthicsTimeAnomaly:
                EthicsSystem.OpenResearchOversight(world, "timeloop.anomaly", "SCP-152/087 时间异常");
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.timeloop.flavor.{world.GameMinute}",
                    Sender = "基金会档案馆",
                    Subject = "时间循环档案摘录（分级）",
                    Body = "伦理委员会已立案。附录摘录：「……同一分钟，两次巡查，同一结果，不同日期。」",
                    GameMinute = world.GameMinute
                });
                world.AddEvent("时间循环", "伦理委员会已受理时间异常案。", GameEventSeverity.Info);
                break;
        }

        // Every resolution path, including the timeout, ends with this broadcast that the crisis
        // is resolved.
        CassieAlertHelper.Broadcast(
            world,
            "TMP-LOOP-CLR",
            CassiePriority.Attention,
            "Temporal anomaly crisis resolved.",
            "tmp:loop:clr",
            cooldownMinutes: 30 * 24 * 60,
            holdSeconds: 5f);
    }
}
