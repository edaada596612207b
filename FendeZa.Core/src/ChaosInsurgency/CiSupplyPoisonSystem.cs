/*
 * Runs a Chaos Insurgency supply-poisoning incident, with at most one active at a time in
 * world.CiInsurgency.ActivePoison. While no incident exists, Update tries to start one on day
 * boundaries. While one is active, Update applies daily losses and illness, advances any trace,
 * and checks the deadline. TryStartInvestigation lets the player begin a trace once
 * CanStartInvestigation confirms staffing. A finished trace and a timeout both clear ActivePoison,
 * the first with a reward and the second with penalties. A raid failure can start an incident
 * directly.
 */
using System;
using System.Linq;
using CiCore = FendeZa.Core.ChaosInsurgency.CiHelper;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

/// <summary>
/// StartedMinute and ResolveDeadlineMinute are set when the incident begins. InjuryCount
/// accumulates across every day of the incident.
/// </summary>
public sealed class CiSupplyPoisonState
{
    public CiPoisonCategory Category { get; set; }
    public bool Detected { get; set; }
    public bool Investigating { get; set; }
    public float InvestigationProgress { get; set; }
    public long StartedMinute { get; set; }
    public long ResolveDeadlineMinute { get; set; }
    public int InjuryCount { get; set; }
}

public static class CiSupplyPoisonSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        var poison = world.CiInsurgency.ActivePoison;
        if (poison == null)
        {
            TryTrigger(world);
            return;
        }

        // Daily effects fire only on a tick where GameMinute is an exact multiple of 1440. They
        // run before the trace tick, so they still apply on the tick the trace completes.
        if (world.GameMinute % 1440 == 0)
            ApplyDailyEffects(world, poison);

        if (poison.Investigating)
            TickInvestigation(world, poison, deltaMinutes);

        // The deadline is 4320 minutes (three days) after the start. A running trace suspends the
        // timeout, so a trace begun near the deadline still runs its full four days.
        if (world.GameMinute >= poison.ResolveDeadlineMinute && !poison.Investigating)
            ResolveTimeout(world, poison);
    }

    public static void TryTriggerFromRaidFailure(GameWorld world)
    {
        // Only an already active incident blocks this path; it skips the day-boundary, pressure
        // and 18% checks that ambient triggering needs.
        if (world.CiInsurgency.ActivePoison != null)
            return;
        BeginPoison(world);
    }

    private static void TryTrigger(GameWorld world)
    {
        if (world.GameMinute % 1440 != 0)
            return;
        if (world.CiInsurgency.ActivePoison != null)
            return;

        // int.MaxValue when no incident has happened yet, so the 12-day spacing check passes.
        var daysSince = world.CiInsurgency.LastPoisonDay < 0
            ? int.MaxValue
            : world.GameDay - world.CiInsurgency.LastPoisonDay;
        var hasSleepers = CiCore.CountSleepers(world) > 0;
        // Either route qualifies: pressure of 45 or more with at least one sleeper, or pressure of
        // 55 or more with at least 12 days since the last incident. For example, pressure 50 with
        // no sleepers meets neither route.
        var mediumCond = world.CiInfiltrationPressure >= 45f && hasSleepers;
        var highCond = world.CiInfiltrationPressure >= 55f && daysSince >= 12;
        if (!mediumCond && !highCond)
            return;

        // Even when the conditions pass, an incident starts only 18% of the time on each
        // qualifying day.
        if (Random.Shared.NextDouble() >= 0.18)
            return;

        BeginPoison(world);
    }

    private static void BeginPoison(GameWorld world)
    {
        // Next(3) yields 0, 1 or 2, so only the categories with those underlying values can be
        // picked here.
        var category = (CiPoisonCategory)Random.Shared.Next(3);
        world.CiInsurgency.ActivePoison = new CiSupplyPoisonState
        {
            Category = category,
            Detected = false,
            StartedMinute = world.GameMinute,
            ResolveDeadlineMinute = world.GameMinute + 4320
        };
        // Recording the start day feeds the 12-day spacing check in TryTrigger.
        world.CiInsurgency.LastPoisonDay = world.GameDay;

        var typeName = category switch
        {
            CiPoisonCategory.Food => "口粮",
            CiPoisonCategory.Medical => "医疗耗材",
            CiPoisonCategory.Water => "清洁水",
            _ => "物资"
        };

        world.AddEvent("CI 供应链投毒", $"后勤报告 {typeName} 批次出现异常，疑似遭渗透者污染。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ci.poison.{world.GameMinute}",
            Sender = "站点后勤部",
            Subject = $"供应链异常 — {typeName}批次",
            Body = NarrativeCatalog.FormatCiPoisonMail(typeName),
            GameMinute = world.GameMinute
        });
        CiCore.Broadcast(world, "CI-POISON-01", CassiePriority.Critical,
            "Supply chain contamination suspected. Initiate trace protocol.");
    }

    private static void ApplyDailyEffects(GameWorld world, CiSupplyPoisonState poison)
    {
        switch (poison.Category)
        {
            case CiPoisonCategory.Food:
                // Next's upper bound is exclusive, so 8 to 15 rations are lost, clamped at zero.
                var foodLoss = Random.Shared.Next(8, 16);
                world.FoodRations = Math.Max(0, world.FoodRations - foodLoss);
                TrySpreadIllness(world, poison, 0.30f);
                break;
            case CiPoisonCategory.Medical:
                var medLoss = Random.Shared.Next(5, 12);
                world.Logistics.MedicalSupplies = Math.Max(0, world.Logistics.MedicalSupplies - medLoss);
                TrySpreadIllness(world, poison, 0.15f);
                break;
            case CiPoisonCategory.Water:
                world.CleanWater = Math.Max(0, world.CleanWater - Random.Shared.Next(10, 20));
                // A Water incident sets the crisis flag every day, and within this class only a
                // completed Water trace clears it.
                world.Logistics.WaterCrisisActive = true;
                TrySpreadIllness(world, poison, 0.20f);
                break;
            case CiPoisonCategory.SitePersonnel:
                TrySpreadIllness(world, poison, 0.30f);
                break;
        }

        // Until a trace begins, infiltration pressure rises by 1 each day, capped at 100.
        if (!poison.Investigating)
            world.CiInfiltrationPressure = Math.Min(100f, world.CiInfiltrationPressure + 1f);
    }

    private static void TrySpreadIllness(GameWorld world, CiSupplyPoisonState poison, float chance)
    {
        // Each non-D-class person who has not evacuated is rolled separately. Anyone already at
        // Minor injury or worse is skipped, so nobody is counted twice.
        foreach (var p in world.Personnel.Where(p => p.Type != PersonnelType.DClass && !p.Evacuated))
        {
            if (p.Injury >= InjuryLevel.Minor || Random.Shared.NextDouble() >= chance)
                continue;
            p.Injury = InjuryLevel.Minor;
            // Health drops by 10, but the result is never below 20.
            p.Health = Math.Max(20f, p.Health - 10f);
            poison.InjuryCount++;
        }

        // Because InjuryCount accumulates across days, the inquiry opens once three injuries have
        // built up, and only if no inquiry of this type is already pending.
        if (poison.InjuryCount >= 3 && !EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.CiSupplyPoisonInquiry))
            EthicsSystem.OpenCiSupplyPoisonInquiry(world, poison.InjuryCount);
    }

    /// <summary>
    /// Checks run in order and report only the first failure: no incident, a trace already running,
    /// fewer than two security, or no engineer or medic who is neither evacuated nor on mandatory
    /// leave.
    /// </summary>
    public static bool CanStartInvestigation(GameWorld world, out string? reason)
    {
        reason = null;
        var poison = world.CiInsurgency.ActivePoison;
        if (poison == null)
        {
            reason = "当前无供应链污染事件。";
            return false;
        }
        if (poison.Investigating)
        {
            reason = "溯源已在进行中。";
            return false;
        }
        if (CiCore.CountSecurity(world) < 2)
        {
            reason = "至少需要 2 名安保。";
            return false;
        }
        var hasSupport = world.Personnel.Count(p =>
            (p.Type == PersonnelType.Engineer || p.Type == PersonnelType.Medic) &&
            !p.Evacuated &&
            !p.OnMandatoryLeave) >= 1;
        if (!hasSupport)
        {
            reason = "至少需要 1 名工程师或医护。";
            return false;
        }
        return true;
    }

    public static bool TryStartInvestigation(GameWorld world, out string? reason)
    {
        if (!CanStartInvestigation(world, out reason))
            return false;

        var poison = world.CiInsurgency.ActivePoison!;
        poison.Investigating = true;
        // Starting a trace marks the incident detected and resets progress. It also stops the
        // timeout and the daily pressure rise, since both check Investigating.
        poison.Detected = true;
        poison.InvestigationProgress = 0f;

        world.AddEvent("供应链溯源", "安保与后勤已启动污染物资溯源调查（预计 4 游戏日）。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        CiCore.Broadcast(world, "CI-POISON-01", CassiePriority.Attention,
            "Supply chain contamination trace initiated.");
        return true;
    }

    private static void TickInvestigation(GameWorld world, CiSupplyPoisonState poison, int deltaMinutes)
    {
        // 100% over 5760 minutes, which is four game days. A 60-minute tick adds about 1.04%.
        const float progressPerMinute = 100f / 5760f;
        poison.InvestigationProgress = Math.Min(100f, poison.InvestigationProgress + progressPerMinute * deltaMinutes);

        if (poison.InvestigationProgress >= 100f)
            ResolveInvestigation(world, poison);
    }

    private static void ResolveInvestigation(GameWorld world, CiSupplyPoisonState poison)
    {
        world.CiInfiltrationPressure = Math.Max(0f,
            world.CiInfiltrationPressure -
            10f);
        AuditSystem.AdjustRating(world, 3, "完成 CI 供应链溯源");
        // Clears the water crisis only for a Water incident; for other categories the flag keeps
        // its current value.
        world.Logistics.WaterCrisisActive = poison.Category != CiPoisonCategory.Water
            && world.Logistics.WaterCrisisActive;

        world.AddEvent("供应链溯源", "污染批次已隔离并清除，供应链恢复正常。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        CiCore.Broadcast(world, "CI-POISON-OK", CassiePriority.Attention,
            "Supply chain contamination trace complete. Affected stock quarantined.");
        world.CiInsurgency.ActivePoison = null;
    }

    private static void ResolveTimeout(GameWorld world, CiSupplyPoisonState poison)
    {
        // Failure lowers the audit rating by 10 and raises D-class unrest by 15 (capped at 100).
        // It also opens the inquiry if none is pending.
        AuditSystem.AdjustRating(world, -10, "CI 供应链投毒未处置");
        world.Logistics.DClassUnrestPressure = Math.Min(100f, world.Logistics.DClassUnrestPressure + 15f);
        if (!EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.CiSupplyPoisonInquiry))
            EthicsSystem.OpenCiSupplyPoisonInquiry(world, poison.InjuryCount);

        world.AddEvent("CI 供应链投毒", "污染事件超时未溯源，D 级动荡上升并触发伦理审查。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        CiCore.Broadcast(world, "CI-POISON-FAIL", CassiePriority.Critical,
            "Supply chain contamination unresolved. Quarantine protocols failed.");
        world.CiInsurgency.ActivePoison = null;
    }

    /// <summary>
    /// Returns 0.6 for the whole life of a Medical incident, whether detected or not, and 1
    /// otherwise.
    /// </summary>
    public static float GetMedicalEfficiencyMultiplier(GameWorld world)
    {
        var poison = world.CiInsurgency.ActivePoison;
        return poison is { Category: CiPoisonCategory.Medical } ? 0.6f : 1f;
    }
}
