/*
 * Runs the SCP-682 execution calendar while it sits in a secure, finished room. A 3-day window
 * repeats every 28 days, with a warning mail on the day before and a mandate mail when it opens.
 * On closing, a window with no logged attempt costs audit rating and threat. TryLogExecution
 * counts attempts only inside an open window. Each counted attempt raises that method's
 * resistance, the site threat and an abuse counter. All state lives in world.Scp682Adaptive, and
 * the number of stored attempts also lowers the global breach multiplier.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-682 月度处决窗口与每次失败的适应性 debuff。</summary>
public static class Scp682ExecutionLogSystem
{
    private const string Scp682Id = "scp-682";
    /// <summary>
    /// Per-method resistance reaches its cap after five counted attempts with a method (5 × 0.15 =
    /// 0.75).
    /// </summary>
    private const float ResistancePerAttempt = 0.15f;
    private const float MaxResistance = 0.75f;
    /// <summary>
    /// With a 0.05 reduction per stored attempt, ten attempts reach the 0.5 floor. The stored list
    /// is capped at 20.
    /// </summary>
    private const float GlobalBreachReductionPerAttempt = 0.05f;
    private const int AbuseThreshold30Days = 3;
    private const int WindowIntervalDays = 28;
    private const int WindowDurationDays = 3;

    /// <summary>
    /// Requires a contained SCP-682 and, in addition, either the procedure research or the
    /// reinforced-pit measure.
    /// </summary>
    public static bool CanLogExecution(GameWorld world)
    {
        if (!Is682Contained(world)) return false;
        return world.UnlockedTechs.Contains(ResearchNodeIds.Procedure(Scp682Id)) ||
               world.UnlockedContainmentMeasures.Contains("reinforced-pit");
    }

    /// <summary>
    /// Returns true only for an attempt counted inside an open window. An attempt outside the
    /// window is still penalised (−5 audit and an oversight case) but records nothing and returns
    /// false.
    /// </summary>
    public static bool TryLogExecution(GameWorld world, Scp682ExecutionMethod method)
    {
        if (!CanLogExecution(world)) return false;
        if (!world.Scp682Adaptive.WindowOpen)
        {
            AuditSystem.AdjustRating(world, -5, "SCP-682 窗口外处决登记");
            EthicsSystem.OpenResearchOversight(world, Scp682Id, "SCP-682 非窗口处决登记");
            world.AddEvent("682 处决登记", "当前不在 O5 月度处决窗口内，登记已记录但不计入适应实验。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            return false;
        }

        // Resistance is keyed by the enum name, so renaming an enum member would orphan its stored
        // resistance.
        var key = method.ToString();
        var prior = world.Scp682Adaptive.MethodResistance.GetValueOrDefault(key);
        // The summary is built from the resistance before this attempt, so the first attempt with
        // a method carries no adaptation note.
        var summary = GetFailureSummary(method, prior);
        // Newest attempts go to the front, and the oldest are trimmed so at most 20 stay stored.
        world.Scp682Adaptive.ExecutionAttempts.Insert(0, new Scp682ExecutionAttempt
        {
            GameMinute = world.GameMinute,
            Method = method,
            Summary = summary,
        });
        while (world.Scp682Adaptive.ExecutionAttempts.Count > 20)
            world.Scp682Adaptive.ExecutionAttempts.RemoveAt(world.Scp682Adaptive.ExecutionAttempts.Count - 1);

        // For example, 0.60 becomes 0.75, and 0.75 stays at 0.75.
        prior = Math.Min(MaxResistance, prior + ResistancePerAttempt);
        world.Scp682Adaptive.MethodResistance[key] = prior;
        world.SiteThreatLevel = Math.Min(10, world.SiteThreatLevel + 1);
        // Half a point is added per counted attempt, so every second attempt raises
        // SiteThreatBonus by one.
        world.Scp682Adaptive.ThreatBonusAccumulated += 0.5f;
        if (world.Scp682Adaptive.ThreatBonusAccumulated >= 1f)
        {
            world.SiteThreatBonus++;
            world.Scp682Adaptive.ThreatBonusAccumulated -= 1f;
        }
        // An attempt within 30 days of the previous one adds to the counter, while a longer gap
        // restarts it at 1. Attempts on days 1, 2, 3 and 4 count 1 to 4. The fourth exceeds the
        // threshold, costs 8 audit rating, and zeroes the counter.
        if (world.GameDay - world.Scp682Adaptive.LastAttemptDay <= 30)
            world.Scp682Adaptive.AttemptsLast30Days++;
        else
            world.Scp682Adaptive.AttemptsLast30Days = 1;
        world.Scp682Adaptive.LastAttemptDay = world.GameDay;
        world.Scp682Adaptive.WindowAttemptLoggedThisMonth = true;

        world.AddEvent("682 处决失败", summary, GameEventSeverity.Critical, GameEventCategory.Unknown);
        if (world.Scp682Adaptive.AttemptsLast30Days > AbuseThreshold30Days)
        {
            AuditSystem.AdjustRating(world, -8, "SCP-682 处决尝试滥用");
            EthicsSystem.OpenResearchOversight(world, Scp682Id, "SCP-682 处决记录");
            world.Scp682Adaptive.AttemptsLast30Days = 0;
        }

        return true;
    }

    /// <summary>
    /// When SCP-682 is not contained, the method returns before any scheduling, opening or closing,
    /// so the calendar pauses.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!Is682Contained(world)) return;

        // Example: first scheduled on day 10, the window runs on days 38 to 40 and the warning
        // comes on day 37. It closes on the first update of day 41, and the next window is days 69
        // to 71.
        EnsureCalendarScheduled(world);

        if (world.GameDay == world.Scp682Adaptive.NextExecutionWindowDay - 1 &&
            !world.Scp682Adaptive.WindowWarningMailSent)
        {
            SendWindowWarningMail(world);
            world.Scp682Adaptive.WindowWarningMailSent = true;
        }

        // Inside the window, the flag is set and the mandate mail is sent once. The early return
        // keeps the closing check from running on these days.
        if (world.GameDay >= world.Scp682Adaptive.NextExecutionWindowDay &&
            world.GameDay <= world.Scp682Adaptive.WindowOpenUntilDay)
        {
            if (!world.Scp682Adaptive.WindowOpen)
            {
                world.Scp682Adaptive.WindowOpen = true;
                if (!world.Scp682Adaptive.WindowMandateMailSent)
                {
                    SendWindowMandateMail(world);
                    world.Scp682Adaptive.WindowMandateMailSent = true;
                }
            }
            return;
        }

        // The day guard makes sure closing runs at most once per day. Closing reschedules the
        // window 28 days from today, so the next window moves later if closing itself comes late.
        if (world.GameDay > world.Scp682Adaptive.WindowOpenUntilDay &&
            world.Scp682Adaptive.LastCalendarClosedDay != world.GameDay)
        {
            CloseExecutionWindow(world);
        }
    }

    /// <summary>
    /// While the window is open, returns the days left before it ends, which is 0 on its last day.
    /// Before anything is scheduled, it returns a full interval.
    /// </summary>
    public static int GetDaysUntilWindow(GameWorld world)
    {
        if (world.Scp682Adaptive.WindowOpen)
            return Math.Max(0, world.Scp682Adaptive.WindowOpenUntilDay - world.GameDay);
        if (world.Scp682Adaptive.NextExecutionWindowDay < 0)
            return WindowIntervalDays;
        return Math.Max(0, world.Scp682Adaptive.NextExecutionWindowDay - world.GameDay);
    }

    /// <summary>全局失控率乘数（0.5–1.0）。</summary>
    public static float GetGlobalBreachMultiplier(GameWorld world)
    {
        // For example, 4 stored attempts give 1 − 0.2 = 0.8. Ten or more give 0.5.
        var reduction = world.Scp682Adaptive.ExecutionAttempts.Count * GlobalBreachReductionPerAttempt;
        return Math.Max(0.5f, 1f - reduction);
    }

    /// <summary>
    /// Returns 0 for a method that has never been counted.
    /// </summary>
    public static float GetMethodResistance(GameWorld world, Scp682ExecutionMethod method) =>
        world.Scp682Adaptive.MethodResistance.GetValueOrDefault(method.ToString());

    public static string GetMethodLabel(Scp682ExecutionMethod method) => method switch
    {
        Scp682ExecutionMethod.Acid => "酸蚀",
        Scp682ExecutionMethod.Electrocution => "电击",
        Scp682ExecutionMethod.PhysicalCrush => "物理碾压",
        Scp682ExecutionMethod.ScpInteraction => "SCP 交互",
        _ => method.ToString(),
    };

    /// <summary>
    /// Steps through the enum by its integer value, wrapping from 3 back to 0.
    /// </summary>
    public static Scp682ExecutionMethod CycleMethod(Scp682ExecutionMethod current) =>
        (Scp682ExecutionMethod)(((int)current + 1) % 4);

    private static void EnsureCalendarScheduled(GameWorld world)
    {
        // A negative NextExecutionWindowDay means no window is scheduled yet. Any other value is
        // left untouched.
        if (world.Scp682Adaptive.NextExecutionWindowDay >= 0) return;
        world.Scp682Adaptive.NextExecutionWindowDay = world.GameDay + WindowIntervalDays;
        world.Scp682Adaptive.WindowOpenUntilDay =
            world.Scp682Adaptive.NextExecutionWindowDay + WindowDurationDays - 1;
    }

    /// <summary>
    /// Runs once after the window ends. A window with no logged attempt costs 12 audit rating and
    /// one threat level.
    /// </summary>
    private static void CloseExecutionWindow(GameWorld world)
    {
        world.Scp682Adaptive.WindowOpen = false;
        world.Scp682Adaptive.LastCalendarClosedDay = world.GameDay;
        if (!world.Scp682Adaptive.WindowAttemptLoggedThisMonth)
        {
            world.Scp682Adaptive.WindowMissedCount++;
            AuditSystem.AdjustRating(world, -12, "SCP-682 月度处决窗口错过");
            world.SiteThreatLevel = Math.Min(10, world.SiteThreatLevel + 1);
            world.AddEvent("682 处决窗口", "O5 月度处决窗口已关闭且未登记任何处决尝试。",
                GameEventSeverity.Critical, GameEventCategory.Unknown);
            // WindowMissedCount is cleared only here, when the warning mail goes out on the second
            // missed window it has counted.
            if (world.Scp682Adaptive.WindowMissedCount >= 2)
            {
                world.Mails.Add(new MailMessage
                {
                    Id = Guid.NewGuid().ToString(),
                    Sender = "O5 议会",
                    Subject = "SCP-682 处决合同警告",
                    Body = "连续错过月度处决窗口将触发专项合同审查。请在下个窗口（28 游戏日）内完成登记。",
                    GameMinute = world.GameMinute,
                });
                world.Scp682Adaptive.WindowMissedCount = 0;
            }
        }

        // Clears the per-window flags and schedules the next 3-day window 28 days after today.
        world.Scp682Adaptive.WindowAttemptLoggedThisMonth = false;
        world.Scp682Adaptive.WindowWarningMailSent = false;
        world.Scp682Adaptive.WindowMandateMailSent = false;
        world.Scp682Adaptive.NextExecutionWindowDay = world.GameDay + WindowIntervalDays;
        world.Scp682Adaptive.WindowOpenUntilDay =
            world.Scp682Adaptive.NextExecutionWindowDay + WindowDurationDays - 1;
    }

    private static void SendWindowWarningMail(GameWorld world)
    {
        world.Mails.Add(new MailMessage
        {
            Id = Guid.NewGuid().ToString(),
            Sender = "O5-6",
            Subject = "SCP-682 处决窗口预警",
            Body = $"明日开启 SCP-682 月度处决窗口（持续 {WindowDurationDays} 游戏日）。请在检视面板登记处决尝试。",
            GameMinute = world.GameMinute,
        });
    }

    private static void SendWindowMandateMail(GameWorld world)
    {
        world.Mails.Add(new MailMessage
        {
            Id = Guid.NewGuid().ToString(),
            Sender = "O5 议会",
            Subject = "SCP-682 月度处决令",
            Body = "处决窗口已开启。须按基金会规程登记处决尝试（预期失败）。窗口外登记不计入适应实验。",
            GameMinute = world.GameMinute,
        });
    }

    /// <summary>
    /// True if any finished room holding SCP-682 is Secure. Other rooms holding it do not matter.
    /// </summary>
    private static bool Is682Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp682Id &&
                                     r.ContainmentStatus == ContainmentStatus.Secure &&
                                     !r.IsUnderConstruction);

    private static string GetFailureSummary(Scp682ExecutionMethod method, float priorResistance)
    {
        var label = GetMethodLabel(method);
        // The resistance is shown as a whole percentage, so 0.3 appears as 30%.
        var adaptedNote = priorResistance > 0f
            ? $"（SCP-682 对该手段已有 {priorResistance * 100f:0}% 适应记录）"
            : "";
        return method switch
        {
            Scp682ExecutionMethod.Acid =>
                "酸蚀处决尝试失败。SCP-682 再生并分泌中和黏液。" + adaptedNote,
            Scp682ExecutionMethod.Electrocution =>
                "电击处决尝试失败。SCP-682 表皮电阻异常升高。" + adaptedNote,
            Scp682ExecutionMethod.PhysicalCrush =>
                "物理碾压尝试失败。SCP-682 骨骼结构重组。" + adaptedNote,
            _ => $"与 SCP 交互处决尝试失败。{label} 方案无效。" + adaptedNote,
        };
    }
}
