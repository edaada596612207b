/*
 * Runs a random O5 surprise inspection that, once started, checks three KPIs after a 24-hour
 * window. Update is the entry point for each tick. While an inspection is active, it sends
 * reminders and resolves the inspection when the window expires. Otherwise it attempts a trigger
 * at each day boundary. Deploy records baselines in the shared O5SurpriseInspectionState, and
 * Resolve later compares against them, adjusts the audit rating and finance values, then sets a
 * 30-day cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

public static class O5SurpriseInspectionSystem
{
    private static readonly string[] KpiPool =
    {
        "zero_breach",
        "audit_floor",
        "research_progress",
        "keter_powered",
        "no_loose",
        "dclass_stable"
    };

    /// <summary>
    /// An active inspection is processed on every tick with a positive delta. A new inspection is
    /// only considered when GameMinute falls exactly on a 1440-minute day boundary.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        var state = world.O5SurpriseInspection;
        if (state.Active)
        {
            ProcessActive(world, state);
            return;
        }

        if (world.GameMinute % 1440 != 0)
        {
            return;
        }

        TryTrigger(world);
    }

    public static bool IsActive(GameWorld world) => world.O5SurpriseInspection.Active;

    public static string GetStatusLabel(GameWorld world)
    {
        var state = world.O5SurpriseInspection;
        if (!state.Active)
        {
            return string.Empty;
        }

        // Hours are rounded up and clamped at zero. For example, 90 minutes left becomes 1.5,
        // which is shown as 2h. An overdue state shows 0h.
        var hoursLeft = Math.Max(0, (int)Math.Ceiling((state.ExpiresMinute - world.GameMinute) / 60f));
        return $"O5 突击视察 · 剩余 {hoursLeft}h · {string.Join(" · ", state.KpiIds.Select(id => GetKpiShortLabel(id) + "?"))}";
    }

    /// <summary>
    /// The inactive branch uses the same audit and breach-free condition that raises the trigger
    /// chance in TryTrigger.
    /// </summary>
    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.O5SurpriseInspection.Active)
        {
            return true;
        }

        return world.SiteAuditRating >= 70 && MissionSystem.GetDaysSinceLastBreach() >= 30;
    }

    private static void TryTrigger(GameWorld world)
    {
        var state = world.O5SurpriseInspection;
        // No inspection can start before day 15 or while the cooldown set by Resolve is running.
        if (world.GameDay < 15 || world.GameDay < state.CooldownUntilDay)
        {
            return;
        }

        // Inspections never overlap a headquarters audit or an active epidemic quarantine.
        if (HeadquartersAuditTeamSystem.IsActive(world) || world.EpidemicQuarantine.Active)
        {
            return;
        }

        // The daily base chance is 0.012. A site with an audit rating of 70 or more and at least
        // 30 breach-free days gets 0.027. The coordinator then scales this value before the roll.
        var chance = 0.012;
        if (world.SiteAuditRating >= 70 && MissionSystem.GetDaysSinceLastBreach() >= 30)
        {
            chance += 0.015;
        }

        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
        if (Random.Shared.NextDouble() >= chance)
        {
            return;
        }

        Deploy(world, state);
    }

    private static void Deploy(GameWorld world, O5SurpriseInspectionState state)
    {
        state.Active = true;
        state.StartedMinute = world.GameMinute;
        state.ExpiresMinute = world.GameMinute + 1440;
        // These baselines are snapshotted so that the zero_breach and research_progress KPIs are
        // judged relative to the start of the inspection, not in absolute terms.
        state.BreachCountAtStart = world.ActiveBreachIncidents.Count;
        state.ResearchPointsAtStart = world.ResearchPoints;
        // Setting the reminder clock to the start time makes the first reminder arrive six hours
        // into the window.
        state.LastReminderMinute = world.GameMinute;
        state.StartMailSent = false;
        state.KpiIds.Clear();

        var pool = KpiPool.ToList();
        // The RNG is seeded from the start minute, so an inspection deployed at the same
        // GameMinute always draws the same KPIs.
        var rng = new Random((int)world.GameMinute);
        // Removing each pick from the copied pool draws without replacement. This gives three
        // distinct KPIs out of the six available.
        for (var i = 0; i < 3 && pool.Count > 0; i++)
        {
            var idx = rng.Next(pool.Count);
            state.KpiIds.Add(pool[idx]);
            pool.RemoveAt(idx);
        }

        world.AddEvent("O5 突击视察", $"O5 议会突击视察已启动，须在 24 游戏小时内达成 {state.KpiIds.Count} 项 KPI。", GameEventSeverity.Critical);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.inspection.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 突击视察通知 — 24 小时 KPI 考核",
            Body = NarrativeCatalog.FormatO5SurpriseInspectionMail(state.KpiIds.Select(GetKpiLabel).ToList(), state.ExpiresMinute),
            GameMinute = world.GameMinute
        });

        CassieAlertHelper.Broadcast(world, "O5-INSP-01", CassiePriority.Critical,
            "O5 council surprise inspection initiated. Twenty-four hour KPI window active.", "o5:insp:01", 360, 5f);
        state.StartMailSent = true;
    }

    private static void ProcessActive(GameWorld world, O5SurpriseInspectionState state)
    {
        if (world.GameMinute >= state.ExpiresMinute)
        {
            Resolve(world, state);
            return;
        }

        // Reminders fire at least 360 minutes apart. Over a 1440-minute window, they fire at 6, 12
        // and 18 hours. At 24 hours, Resolve runs instead.
        if (world.GameMinute - state.LastReminderMinute < 360)
        {
            return;
        }

        state.LastReminderMinute = world.GameMinute;
        // The value is clamped to at least 1, so a reminder never announces zero hours remaining.
        var hoursLeft = Math.Max(1, (int)Math.Ceiling((state.ExpiresMinute - world.GameMinute) / 60f));
        CassieAlertHelper.Broadcast(world, "O5-INSP-REM", CassiePriority.Warning,
            $"O5 surprise inspection: {hoursLeft} hours remaining. KPI compliance required.", "o5:insp:rem", 350, 5f);
    }

    private static void Resolve(GameWorld world, O5SurpriseInspectionState state)
    {
        var passed = 0;
        var failed = 0;
        var results = new List<string>();

        // Each KPI adjusts the audit rating by +3 on a pass or -8 on a fail. For example, two
        // passes and one fail net -2 before any bonus, and the result is logged as a Warning
        // event.
        foreach (var kpiId in state.KpiIds)
        {
            if (EvaluateKpi(world, state, kpiId))
            {
                passed++;
                AuditSystem.AdjustRating(world, 3, "O5 视察 KPI 通过 — " + GetKpiLabel(kpiId));
                results.Add(GetKpiLabel(kpiId) + "：通过");
            }
            else
            {
                failed++;
                AuditSystem.AdjustRating(world, -8, "O5 视察 KPI 未达标 — " + GetKpiLabel(kpiId));
                results.Add(GetKpiLabel(kpiId) + "：未达标");
            }
        }

        // Only a clean sweep earns the extra +5, a 30-day inspection bonus, and a +0.02 budget
        // multiplier capped at 1.15. Only a total failure earns -10 and a reprimand mail. Mixed
        // results get neither.
        if (passed == state.KpiIds.Count)
        {
            AuditSystem.AdjustRating(world, 5, "O5 突击视察全项通过");
            world.Finance.InspectionBonusUntilDay = world.GameDay + 30;
            world.Finance.BudgetPerformanceMultiplier = Math.Min(1.15f, world.Finance.BudgetPerformanceMultiplier + 0.02f);
        }
        else if (failed == state.KpiIds.Count)
        {
            AuditSystem.AdjustRating(world, -10, "O5 突击视察全项失败");
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.o5.inspection.fail.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 训诫 — 突击视察未达标",
                Body = NarrativeCatalog.FormatO5SurpriseInspectionFailMail(results, world.SiteAuditRating),
                GameMinute = world.GameMinute
            });
        }

        world.AddEvent("O5 突击视察", $"突击视察结束：{passed} 项通过，{failed} 项未达标。", failed > 0 ? GameEventSeverity.Warning : GameEventSeverity.Info);
        state.Active = false;
        // Clearing the state and setting a 30-day cooldown lets TryTrigger resume rolling only
        // after the cooldown passes.
        state.CooldownUntilDay = world.GameDay + 30;
        state.KpiIds.Clear();
    }

    private static bool EvaluateKpi(GameWorld world, O5SurpriseInspectionState state, string kpiId)
    {
        return kpiId switch
        {
            "zero_breach" => world.ActiveBreachIncidents.Count <= state.BreachCountAtStart,
            "audit_floor" => world.SiteAuditRating >= 58,
            "research_progress" => world.ResearchPoints - state.ResearchPointsAtStart >= 120,
            "keter_powered" => AreAllKeterRoomsPowered(world),
            "no_loose" => !ScpBreachQuery.HasEntityBreachEmergency(world),
            "dclass_stable" => world.Logistics.DClassUnrestPressure < 70f,
            _ => false
        };
    }

    private static bool AreAllKeterRoomsPowered(GameWorld world)
    {
        // Keter rooms are those with an assigned SCP whose registry entry has the class "Keter".
        // Lookups that return null are excluded. With no such rooms, the KPI passes.
        var keterRooms = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => (r, scp: world.ScpRegistry.Get(r.AssignedScpId!)))
            .Where(t => t.scp?.ObjectClass == "Keter")
            .ToList();
        return keterRooms.Count == 0 || keterRooms.All(t => t.r.Powered);
    }

    /// <summary>
    /// Full labels are used in mails, events and audit reasons. The short labels below appear only
    /// in the status bar, and both sets fall back to the raw id.
    /// </summary>
    private static string GetKpiLabel(string id) => id switch
    {
        "zero_breach" => "零突破",
        "audit_floor" => "审计≥58",
        "research_progress" => "科研+120",
        "keter_powered" => "Keter 供电",
        "no_loose" => "无游荡异常",
        "dclass_stable" => "D级稳定",
        _ => id
    };

    private static string GetKpiShortLabel(string id) => id switch
    {
        "zero_breach" => "零突破",
        "audit_floor" => "审计",
        "research_progress" => "科研",
        "keter_powered" => "Keter电",
        "no_loose" => "无游荡",
        "dclass_stable" => "D级",
        _ => id
    };
}
