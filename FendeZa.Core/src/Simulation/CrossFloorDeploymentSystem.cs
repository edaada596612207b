/*
 * Tracks how long non-D-class staff work outside their native floor and penalizes long stretches.
 * The assignment hooks set or clear CrossFloorSinceMinute, where 0 means "not cross-floor"; the
 * first cross-floor assignment stamps the current game minute. Update drains mental state once a
 * stamp is 14 or more days old, and from 21 days it queues an HR announcement on day boundaries.
 * The getters turn the same stamp into whole days, an efficiency multiplier and a display label.
 */
using System;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 跨层编制惩罚：原生 vs 跨层派驻，超时降低精神状态与效率。
/// </summary>
public static class CrossFloorDeploymentSystem
{
    private const int MinutesPerDay = 1440;
    private const int PenaltyDays = 14;
    private const int WarnDays = 21;

    public static void OnAssignedToRoom(GameWorld world, StaffMember staff, PlacedStructure room)
    {
        if (staff.Type is PersonnelType.DClass) return;
        var roomFloor = world.GetStructureFloor(room.InstanceId);
        // Returning to the native floor resets the clock, but moving between two foreign floors
        // keeps the original stamp, because it is only written while it is 0.
        if (roomFloor == staff.NativeFloor)
            staff.CrossFloorSinceMinute = 0;
        else if (staff.CrossFloorSinceMinute == 0)
            staff.CrossFloorSinceMinute = world.GameMinute;
    }

    public static void OnClearedAssignment(StaffMember staff)
    {
        staff.CrossFloorSinceMinute = 0;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0) return;
        foreach (var staff in world.Personnel)
        {
            if (staff.Type is PersonnelType.DClass) continue;
            if (staff.CrossFloorSinceMinute == 0) continue;

            // Whole days elapsed since the stamp, using the same integer division as
            // GetCrossFloorDays.
            long days = (world.GameMinute - staff.CrossFloorSinceMinute) / MinutesPerDay;
            if (days < PenaltyDays) continue;

            // The drain is 0.03 per full day, prorated by tick length: a 60-minute tick removes
            // 0.03 × 60 / 1440 = 0.00125, floored at 0.
            staff.MentalState = Math.Max(0, staff.MentalState - 0.03f * deltaMinutes / MinutesPerDay);

            // This only matches when a tick lands exactly on a multiple of 1440, so the notice
            // cannot repeat within a single day. The key includes the staff Id, so each person's
            // notice is queued under its own key.
            if (days >= WarnDays && world.GameMinute % MinutesPerDay == 0)
            {
                world.Cassie.Enqueue(new CassieAnnouncement
                {
                    Code = "HR-XFL-01",
                    Headline = "人事通告",
                    Message = $"{staff.Name} 跨层派驻已 {days} 日，建议轮换回原生楼层。",
                    Priority = CassiePriority.Attention,
                    GameMinute = world.GameMinute,
                }, $"hr.xfl.{staff.Id}", 4320);
            }
        }
    }

    public static int GetCrossFloorDays(GameWorld world, StaffMember person)
    {
        if (person.CrossFloorSinceMinute == 0) return 0;
        // Integer division floors the result: 20159 elapsed minutes gives 13 days, so the 14-day
        // penalty starts at minute 20160.
        return (int)((world.GameMinute - person.CrossFloorSinceMinute) / MinutesPerDay);
    }

    public static float GetEfficiencyMultiplier(GameWorld world, StaffMember person)
    {
        if (person.CrossFloorSinceMinute == 0) return 1f;
        int days = GetCrossFloorDays(world, person);
        // A flat 0.88 applies from day 14 onward and does not scale with further days.
        return days >= PenaltyDays ? 0.88f : 1f;
    }

    public static string CrossFloorLabel(GameWorld world, StaffMember person)
    {
        int days = GetCrossFloorDays(world, person);
        if (days <= 0) return "";
        return days >= PenaltyDays
            ? $"跨层 {days} 日·效率↓"
            : $"跨层 {days} 日";
    }
}
