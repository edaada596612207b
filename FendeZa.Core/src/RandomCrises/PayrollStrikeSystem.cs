/*
 * Simulates a payroll strike that builds from sustained low audit and morale scores. The strike
 * moves through the phases None, Warning and Active, and the shared PayrollStrikeState tracks its
 * progress. Update advances the phase once per game day, but skips the day while an O5 inspection
 * is active or a cooldown is running. While a strike is active, the efficiency getters lower the
 * output of non-security staff, research and construction. TryResolve lets the player end the
 * strike with one of three paid options.
 */
using System;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

public sealed class PayrollStrikeState
{
    public StrikePhase Phase { get; set; } = StrikePhase.None;
    public int WarningStreakDays { get; set; }
    /// <summary>
    /// A value of -1 marks a day that has not been set yet.
    /// </summary>
    public int WarningStartedDay { get; set; } = -1;
    public int ActiveStartedDay { get; set; } = -1;
    public int CooldownUntilDay { get; set; } = -1;
    public bool WarningMailSent { get; set; }
    public bool ActiveAlertSent { get; set; }

    /// <summary>
    /// This also clears the cooldown, so after a warning recovers, a fresh streak can begin on the
    /// next day.
    /// </summary>
    public void Reset()
    {
        Phase = StrikePhase.None;
        WarningStreakDays = 0;
        WarningStartedDay = -1;
        ActiveStartedDay = -1;
        CooldownUntilDay = -1;
        WarningMailSent = false;
        ActiveAlertSent = false;
    }
}

public static class PayrollStrikeSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (world.GameMinute % 1440 != 0)
        {
            return;
        }

        // The whole day is skipped during an O5 inspection, which pauses streak counting, warning
        // escalation and the daily audit drain of an active strike.
        if (world.O5SurpriseInspection.Active)
        {
            return;
        }

        if (world.PayrollStrike.CooldownUntilDay > world.GameDay)
        {
            return;
        }

        switch (world.PayrollStrike.Phase)
        {
            case StrikePhase.None:
                UpdateWarningStreak(world);
                break;
            case StrikePhase.Warning:
                ProcessWarning(world);
                break;
            case StrikePhase.Active:
                ProcessActiveStrike(world);
                break;
        }
    }

    public static bool IsStrikeActive(GameWorld world) => world.PayrollStrike.Phase == StrikePhase.Active;

    public static float GetEfficiencyMultiplier(GameWorld world, StaffMember person)
    {
        if (world.PayrollStrike.Phase != StrikePhase.Active)
        {
            return 1f;
        }

        // During a strike, Security and Medic staff keep full efficiency, while every other type
        // works at 0.75.
        return person.Type switch
        {
            PersonnelType.Security or PersonnelType.Medic => 1f,
            _ => 75f / 100f
        };
    }

    public static float GetResearchEfficiencyMultiplier(GameWorld world)
    {
        if (world.PayrollStrike.Phase != StrikePhase.Active)
        {
            return 1f;
        }

        return 75f / 100f;
    }

    public static float GetConstructionEfficiencyMultiplier(GameWorld world) => GetResearchEfficiencyMultiplier(world);

    public static string GetStatusLabel(GameWorld world) => world.PayrollStrike.Phase switch
    {
        StrikePhase.Warning => "停薪罢工 · 预警中",
        StrikePhase.Active => "停薪罢工 · 进行中",
        _ => string.Empty
    };

    public static bool IsForecastCandidate(GameWorld world)
        => world.PayrollStrike.Phase != StrikePhase.None || world.SiteAuditRating < 45 && world.SiteMorale < 45f;

    public static bool CanResolve(GameWorld world) => world.PayrollStrike.Phase == StrikePhase.Active;

    public static bool TryResolve(GameWorld world, StrikeResolutionChoice choice, out string? reason)
    {
        reason = null;
        if (world.PayrollStrike.Phase != StrikePhase.Active)
        {
            reason = "当前无活跃罢工。";
            return false;
        }

        // Each failed check returns false before EndStrike runs, leaving the strike active and the
        // balance untouched.
        switch (choice)
        {
            case StrikeResolutionChoice.EmergencyPay:
                if (world.Balance < 25000m)
                {
                    reason = $"余额不足（需 ¥{25000m:N0}）。";
                    return false;
                }

                world.Balance -= 25000m;
                AuditSystem.AdjustRating(world, -3, "罢工紧急拨款");
                break;
            case StrikeResolutionChoice.O5Arbitration:
                AuditSystem.AdjustRating(world, -5, "O5 罢工仲裁");
                SiteMoraleSystem.Adjust(world, 8f, "O5 仲裁");
                // Only arbitration sets a cooldown. EndStrike leaves CooldownUntilDay as it is, so
                // the other choices do not postpone a new streak.
                world.PayrollStrike.CooldownUntilDay = world.GameDay + 30;
                break;
            case StrikeResolutionChoice.ForcedResume:
                AuditSystem.AdjustRating(world, -8, "强制复工令");
                EthicsSystem.OpenForcedLaborResumeCase(world);
                break;
            default:
                reason = "无效选项。";
                return false;
        }

        EndStrike(world, choice);
        return true;
    }

    private static void UpdateWarningStreak(GameWorld world)
    {
        var state = world.PayrollStrike;
        // The streak counts consecutive daily checks where both values are below 45, and any day
        // that breaks the condition resets it. For example, low days 10 through 14 move the strike
        // to Warning on day 14.
        var lowStreak = world.SiteAuditRating < 45 && world.SiteMorale < 45f;
        if (lowStreak)
        {
            state.WarningStreakDays++;
            if (state.WarningStreakDays >= 5)
            {
                state.Phase = StrikePhase.Warning;
                state.WarningStartedDay = world.GameDay;
                state.WarningMailSent = false;
            }
        }
        else
        {
            state.WarningStreakDays = 0;
        }
    }

    private static void ProcessWarning(GameWorld world)
    {
        var state = world.PayrollStrike;
        // The notice is sent on the first Warning-phase tick, which is the day after the phase
        // changes, and it is sent only once.
        if (!state.WarningMailSent)
        {
            state.WarningMailSent = true;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.strike.warn.{world.GameMinute}",
                Sender = "人事与编制办",
                Subject = "编内停薪罢工风险预警",
                Body = NarrativeCatalog.FormatPayrollStrikeWarningMail(),
                GameMinute = world.GameMinute
            });
            CassieAlertHelper.Broadcast(world, "LAB-STR-01", CassiePriority.Warning,
                "Payroll strike risk elevated. Audit and morale below threshold.", "lab:str:01", 720, 5f);
            world.AddEvent("劳工风险", "低审计与低士气触发停薪罢工预警。", GameEventSeverity.Warning);
        }

        // Escalation needs seven days in Warning plus either an audit rating below 40 or morale
        // below 45. For example, a warning that began on day 14 can first escalate on day 21.
        if (world.GameDay - state.WarningStartedDay >= 7
            && (world.SiteAuditRating < 40 || world.SiteMorale < 45f))
        {
            BeginActiveStrike(world);
            return;
        }

        // Recovery needs both values back at 45 or higher. Otherwise the strike stays in Warning
        // and is checked again the next day.
        if (world.SiteAuditRating >= 45 && world.SiteMorale >= 45f)
        {
            state.Reset();
        }
    }

    private static void BeginActiveStrike(GameWorld world)
    {
        var state = world.PayrollStrike;
        state.Phase = StrikePhase.Active;
        state.ActiveStartedDay = world.GameDay;
        state.ActiveAlertSent = false;
        world.AddEvent("停薪罢工", "编内人员部分岗位停止协作，科研与施工效率下降。", GameEventSeverity.Critical);
    }

    private static void ProcessActiveStrike(GameWorld world)
    {
        var state = world.PayrollStrike;
        if (!state.ActiveAlertSent)
        {
            state.ActiveAlertSent = true;
            CassieAlertHelper.Broadcast(world, "LAB-STR-02", CassiePriority.Critical,
                "Partial site strike active. Non-security operations degraded.", "lab:str:02", 360, 6f);
        }

        // Each day the strike stays active costs one audit point, which can push the rating
        // further below the warning thresholds.
        AuditSystem.AdjustRating(world, -1, "罢工持续");
    }

    private static void EndStrike(GameWorld world, StrikeResolutionChoice choice)
    {
        // WarningStartedDay and ActiveStartedDay keep their old values here. They are overwritten
        // the next time their phase begins.
        world.PayrollStrike.Phase = StrikePhase.None;
        world.PayrollStrike.WarningStreakDays = 0;
        world.PayrollStrike.WarningMailSent = false;
        world.PayrollStrike.ActiveAlertSent = false;
        CassieAlertHelper.Broadcast(world, "LAB-STR-CLR", CassiePriority.Attention,
            "Labor strike resolved.", "lab:str:clr", 720, 4f);
        world.AddEvent("停薪罢工", "罢工已通过 " + GetResolutionLabel(choice) + " 化解。", GameEventSeverity.Info);
    }

    private static string GetResolutionLabel(StrikeResolutionChoice choice) => choice switch
    {
        StrikeResolutionChoice.EmergencyPay => "紧急拨款",
        StrikeResolutionChoice.O5Arbitration => "O5 仲裁",
        StrikeResolutionChoice.ForcedResume => "强制复工令",
        _ => "未知"
    };
}
