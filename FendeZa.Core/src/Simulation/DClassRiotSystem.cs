/*
 * Runs the D-class riot cycle as a state machine on world.Logistics. While no riot is active,
 * Update checks the unrest and headcount triggers. While one is active, it charges daily audit
 * penalties, adds passive suppression from nearby security, may spread stress to other staff, and
 * ends the riot either at 100 progress or after 7 days. Manual deployment only raises progress;
 * the riot actually ends on the next Update that sees 100. EndRiot resets the flags and sets
 * unrest to a post-riot level, and its end day starts the 14-day cooldown before another trigger.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// D 级劳务：不满层级 → 暴动镇压 → 邻近轻量事故。
/// </summary>
public static class DClassRiotSystem
{
    private const float SuppressionPerMinute = 0.04f;
    private const float PassiveSuppressionThreshold = 2.5f;
    private const float DClassZoneRange = 120f;
    private const int MaxRiotDays = 7;
    private const int DeploySuppressionHours = 4;
    private const float DeploySuppressionGain = 40f;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0) return;

        // Triggering and processing never happen in the same call, so a new riot is first
        // processed on the following tick.
        if (!world.Logistics.DClassRiotActive)
        {
            TryTriggerRiot(world);
            return;
        }

        ProcessActiveRiot(world, deltaMinutes);
    }

    /// <summary>派遣安保部执行镇压（手动）。</summary>
    public static bool TryDeploySuppression(GameWorld world)
    {
        if (!world.Logistics.DClassRiotActive) return false;
        // This filter must stay in step with CanDeploySuppression. Only the first two eligible
        // staff are used and fatigued, even when more are on duty.
        var security = world.Personnel
            .Where(p => p.Type == PersonnelType.Security
                && ShiftScheduleSystem.IsOnDuty(p, world)
                && !p.Evacuated && !p.OnMandatoryLeave)
            .Take(2).ToList();
        if (security.Count < 2) return false;

        foreach (var p in security)
            p.Fatigue = Math.Min(100, p.Fatigue + 8);

        // Adds 40 progress, capped at 100. DeploySuppressionHours only appears in the event text.
        world.Logistics.RiotSuppressionProgress = Math.Min(
            100, world.Logistics.RiotSuppressionProgress + DeploySuppressionGain);
        world.AddEvent("D级镇压", $"安保部部署 {security.Count} 人镇压 D 级劳务区失控（占用 {DeploySuppressionHours} 小时）。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        return true;
    }

    public static bool CanDeploySuppression(GameWorld world) =>
        world.Logistics.DClassRiotActive
        && world.Personnel.Count(p => p.Type == PersonnelType.Security
            && ShiftScheduleSystem.IsOnDuty(p, world)
            && !p.Evacuated && !p.OnMandatoryLeave) >= 2;

    private static void TryTriggerRiot(GameWorld world)
    {
        int dCount = world.Personnel.Count(p => p.Type == PersonnelType.DClass);
        // The trigger checks still run when labor is enabled with no D-class present, which is
        // what the understaffed case relies on.
        if (dCount == 0 && !world.DClassLaborEnabled) return;

        var unrest = world.Logistics.DClassUnrestPressure;
        var looseScp = world.ScpEntities.Count(e => e.IsLoose);

        // There are three independent triggers: unrest 90 with at least one loose SCP; labor
        // enabled with at most one D-class and unrest 60; or unrest 100 on its own.
        bool escapeRiot = unrest >= 90f && looseScp >= 1;
        bool understaffedRiot = dCount <= 1 && world.DClassLaborEnabled && unrest >= 60f;
        bool fullRiot = unrest >= 100f;

        if (!escapeRiot && !understaffedRiot && !fullRiot) return;
        // The 14-day gap is measured from the previous riot's end day, which EndRiot records.
        if (world.GameDay - world.Logistics.LastRiotEndDay < 14) return;

        world.Logistics.DClassRiotActive = true;
        world.Logistics.RiotSuppressionProgress = 0;
        world.Logistics.RiotStartedDay = world.GameDay;
        world.Logistics.LastLab02AlertDay = world.GameDay;
        world.AddEvent("D级暴动", "D 级劳务区纪律失控，须安保镇压。研究劳务暂停。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        AuditSystem.AdjustRating(world, -5, "D级暴动");

        if (!world.Cassie.IsOnResponseCooldown("lab:02", world.GameMinute, 10080))
        {
            // The cooldown is marked before enqueueing, and the same 10080-minute (7-day) window
            // is checked, so LAB-02 repeats at most weekly.
            world.Cassie.MarkResponseCooldown("lab:02", world.GameMinute);
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "LAB-02",
                Headline = "警告。",
                Message = "D 级人员劳务区失控。请立即部署安保镇压并恢复站点秩序。",
                Priority = CassiePriority.Critical,
                GameMinute = world.GameMinute,
                HoldSeconds = 8,
            }, "lab:02", 10080);
        }
    }

    private static void ProcessActiveRiot(GameWorld world, int deltaMinutes)
    {
        int rDay = world.GameDay;
        // The start day is skipped because TryTriggerRiot already charged -5. Every later day
        // charges -5 once, tracked by LastRiotAuditDay.
        if (rDay > world.Logistics.RiotStartedDay && rDay != world.Logistics.LastRiotAuditDay)
        {
            world.Logistics.LastRiotAuditDay = rDay;
            AuditSystem.AdjustRating(world, -5, "D级暴动持续");
        }

        var passiveWeight = GetPassiveSuppressionNearDClassZone(world);
        // Below a combined weight of 2.5 there is no passive progress at all. At weight 3 with
        // 10-minute ticks, progress gains 1.2 per tick, so reaching 100 from 0 takes about 834
        // minutes.
        if (passiveWeight >= PassiveSuppressionThreshold)
        {
            world.Logistics.RiotSuppressionProgress = Math.Min(
                100,
                world.Logistics.RiotSuppressionProgress
                + SuppressionPerMinute * deltaMinutes * passiveWeight);
        }

        // The chaos roll runs before the end checks, so it can still fire on the tick where the
        // riot ends.
        TryRiotChaosEvent(world, world.GameDay);

        if (world.Logistics.RiotSuppressionProgress >= 100f)
        {
            EndRiot(world, suppressed: true);
            return;
        }

        // The timeout is only reached if suppression did not reach 100 on this tick. It ends the
        // riot as unsuppressed, with the harsher penalties.
        if (world.GameDay - world.Logistics.RiotStartedDay >= MaxRiotDays)
            EndRiot(world, suppressed: false);
    }

    /// <summary>
    /// Sums suppression weights of on-duty Security and MTF staff on the zone's floor within 120
    /// units (Euclidean) of the zone center. It returns 0 when there is no center.
    /// </summary>
    private static float GetPassiveSuppressionNearDClassZone(GameWorld world)
    {
        var center = GetDClassZoneCenter(world);
        if (center is null) return 0f;
        var (cx, cy, floor) = center.Value;

        float weight = 0f;
        foreach (var staff in world.Personnel)
        {
            if (staff.Type is not (PersonnelType.Security or PersonnelType.Mtf)) continue;
            if (staff.Floor != floor || staff.Evacuated || staff.OnMandatoryLeave) continue;
            if (!ShiftScheduleSystem.IsOnDuty(staff, world)) continue;
            float dx = staff.PosX - cx;
            float dy = staff.PosY - cy;
            if (MathF.Sqrt(dx * dx + dy * dy) > DClassZoneRange) continue;
            weight += StaffSpecializationSystem.GetSecuritySuppressionWeight(staff);
        }

        return weight;
    }

    /// <summary>
    /// Uses the first D-class housing room found across floors. Without one, it falls back to the
    /// first D-class person's position, and returns null when there are no D-class at all.
    /// </summary>
    private static (float X, float Y, SiteFloor Floor)? GetDClassZoneCenter(GameWorld world)
    {
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.DefinitionId != "room.housing.dclass") continue;
            var c = MapEntityHelper.RoomCenter(world.GetMapForFloor(floor), room);
            return (c.X, c.Y, floor);
        }
        var dClass = world.Personnel.FirstOrDefault(p => p.Type == PersonnelType.DClass);
        if (dClass is not null) return (dClass.PosX, dClass.PosY, dClass.Floor);
        return null;
    }

    private static void TryRiotChaosEvent(GameWorld world, int day)
    {
        // The event fires at most once every 2 days, with a 35% chance. Random.Shared makes the
        // roll independent of any game seed.
        if (day - world.Logistics.LastRiotChaosDay < 2) return;
        if (Random.Shared.NextDouble() > 0.35) return;

        world.Logistics.LastRiotChaosDay = day;

        foreach (var staff in world.Personnel.Where(p => p.Type != PersonnelType.DClass && !p.Evacuated))
        {
            // Medics lose 1 mental state and other non-D-class, non-evacuated staff lose 3,
            // floored at 0.
            staff.MentalState = Math.Max(0, staff.MentalState - (staff.Type == PersonnelType.Medic ? 1f : 3f));
        }

        world.AddEvent("劳务区混乱", "D 级暴动波及邻近走廊，编内人员精神压力上升。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void EndRiot(GameWorld world, bool suppressed)
    {
        world.Logistics.DClassRiotActive = false;
        world.Logistics.RiotSuppressionProgress = 0;
        world.Logistics.LastRiotEndDay = world.GameDay;
        // Unrest drops to 35 after suppression but to 80 after a timeout. 80 is still above the
        // understaffed trigger of 60, so such a riot can recur as soon as the 14-day gap passes.
        world.Logistics.DClassUnrestPressure = suppressed ? 35f : 80f;

        if (suppressed)
        {
            AuditSystem.AdjustRating(world, -3, "D级暴动镇压");
            world.AddEvent("D级镇压完成", "安保部已恢复 D 级劳务区秩序。", GameEventSeverity.Info, GameEventCategory.Unknown);
            if (!world.Cassie.IsOnResponseCooldown("lab:03", world.GameMinute, 4320))
            {
                world.Cassie.MarkResponseCooldown("lab:03", world.GameMinute);
                world.Cassie.Enqueue(new CassieAnnouncement
                {
                    Code = "LAB-03",
                    Headline = "通知。",
                    Message = "D 级劳务区秩序已恢复。请加强后勤补给与测试日程合规。",
                    Priority = CassiePriority.Attention,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 6,
                }, "lab:03", 4320);
            }
        }
        else
        {
            AuditSystem.AdjustRating(world, -8, "D级暴动未控");
            // Lose a D-class from riot
            var dClasses = world.Personnel.Where(p => p.Type == PersonnelType.DClass).ToList();
            if (dClasses.Count > 0)
            {
                // The first D-class in list order is lost, mirroring the monthly labor casualty,
                // and is counted toward the monthly report.
                var casualty = dClasses[0];
                world.Personnel.Remove(casualty);
                EntityPositionSystem.ClearStaffRoute(casualty.Id);
                EthicsSystem.OpenCasualtyReport(world, casualty.Name);
                DClassMonthlyReportSystem.RecordCasualty(world);
                world.AddEvent("D级损耗", casualty.Name + " 在暴动镇压失败中损耗。",
                    GameEventSeverity.Critical, GameEventCategory.Unknown);
            }
        }

        // -1 marks that no riot is running. ProcessActiveRiot only reads this value while a riot
        // is active.
        world.Logistics.RiotStartedDay = -1;
    }
}
