/*
 * Runs the 28-day SCP-2845 ritual cycle, whose last three days form a window. Once per game day,
 * Update drains the mental state of everyone on each SCP-2845 room's floor while a post-failure
 * debuff lasts, or while the window is open and the ritual is incomplete. On the window's last day
 * it applies a one-time failure penalty with a chance of breach. Per-room state is created lazily
 * by GetOrCreate.
 */
namespace FendeZa.Core.Simulation;

using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

public static class Scp2845RitualSystem
{
    private const long MinutesPerDay = 1440;
    private const int CycleDays = 28;
    private const int WindowDurationDays = 3;

    public static bool IsRitualWindowActive(int gameDay)
    {
        // The window covers cycle days 25, 26 and 27; for example, day 53 is cycle day 25 and
        // therefore active.
        var dayInCycle = gameDay % CycleDays;
        return dayInCycle >= CycleDays - WindowDurationDays;
    }

    public static int GetDaysUntilRitualWindow(int gameDay)
    {
        var dayInCycle = gameDay % CycleDays;
        var windowStart = CycleDays - WindowDurationDays;
        if (dayInCycle >= windowStart)
        {
            return 0;
        }

        // Cycle day 24 returns 1, the value Update uses to send its advance warning.
        return windowStart - dayInCycle;
    }

    public static Scp2845RitualState GetOrCreate(GameWorld world, PlacedStructure room)
    {
        var key = room.InstanceId.ToString();
        if (!world.Scp2845Rituals.TryGetValue(key, out var state))
        {
            state = new Scp2845RitualState { RoomId = room.InstanceId };
            world.Scp2845Rituals[key] = state;
        }

        return state;
    }

    /// <summary>
    /// Complete means the room is powered, all its measures are active, and at least one working,
    /// non-evacuated scientist is anywhere on its floor. No distance check applies.
    /// </summary>
    public static bool IsRitualComplete(GameWorld world, PlacedStructure room)
    {
        if (!room.Powered)
        {
            return false;
        }

        if (!Containment.ContainmentMeasureHelper.AreAllMeasuresActive(world, room, "scp-2845"))
        {
            return false;
        }

        var floor = world.GetStructureFloor(room.InstanceId);
        var researchers = world.Personnel.Count(p =>
            p.Type == PersonnelType.Scientist
            && p.State == PersonnelState.Working
            && !p.Evacuated
            && p.Floor == floor);
        return researchers >= 1;
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (world.GameMinute % MinutesPerDay != 0)
        {
            return;
        }

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != "scp-2845" || room.ContainmentStatus == ContainmentStatus.Breach)
            {
                continue;
            }

            var definition = world.ScpRegistry.Get("scp-2845");
            if (definition is null)
            {
                continue;
            }

            var state = GetOrCreate(world, room);
            var gameDay = world.GameDay;

            // The counter is decremented before the drain, so a debuff set to 7 hits on the next
            // seven daily updates. Each SCP-2845 room on a floor applies its own drain, so
            // occupants lose 3 per room.
            if (state.ZoneDebuffDaysRemaining > 0)
            {
                state.ZoneDebuffDaysRemaining--;
                var floorOccupants = world.Personnel.Where(p => !p.Evacuated && p.Floor == floor);
                foreach (var person in floorOccupants)
                {
                    person.MentalState = Math.Max(0f, person.MentalState - 3f);
                }
            }

            var daysUntilWindow = GetDaysUntilRitualWindow(gameDay);
            if (daysUntilWindow == 1)
            {
                Cassie.CassieAlertHelper.Broadcast(
                    world,
                    "RIT-2845-01",
                    Cassie.CassiePriority.Warning,
                    "SCP-2845 STORMA ritual window begins within 24 hours.",
                    "rit:2845:01",
                    cooldownMinutes: 1440);
            }

            if (IsRitualWindowActive(gameDay))
            {
                var ritualComplete = IsRitualComplete(world, room);
                // During a failed window, occupants lose 10 per day on top of any debuff drain.
                if (!ritualComplete)
                {
                    var floorOccupants = world.Personnel.Where(p => !p.Evacuated && p.Floor == floor);
                    foreach (var person in floorOccupants)
                    {
                        person.MentalState = Math.Max(0f, person.MentalState - 10f);
                    }

                    if (rng.NextDouble() < 0.20)
                    {
                        world.AddEvent("设施故障", "STORMA 仪式窗口内设施随机故障（2845 关联）。", GameEventSeverity.Warning);
                    }
                }

                // windowEndDay is the first day of the next cycle, so the failure branch runs only
                // on the window's last day. Example: day 55 is cycle day 27, giving 55 - 27 + 28 =
                // 56, and 55 >= 55. Only completion on that day counts.
                var windowEndDay = gameDay - (gameDay % CycleDays) + CycleDays;
                if (gameDay >= windowEndDay - 1 && !ritualComplete)
                {
                    // Recording LastWindowEndDay limits the penalty to one per window, even if
                    // Update fires twice on that day.
                    if (state.LastWindowEndDay < windowEndDay)
                    {
                        state.LastWindowEndDay = windowEndDay;
                        state.ZoneDebuffDaysRemaining = 7;
                        AuditSystem.AdjustRating(world, -8, "SCP-2845 STORMA 仪式失败");
                        world.SiteThreatBonus += 1;
                        world.AddEvent(
                            "区域天灾",
                            "SCP-2845 STORMA 仪式未完成，区域天灾 debuff 持续 7 日。",
                            GameEventSeverity.Critical);

                        if (rng.NextDouble() < 0.35)
                        {
                            ScpBreachRouter.TriggerBreach(world, room, definition.Id, "SCP-2845 STORMA 仪式失败，鹿神收容崩溃。");
                        }
                    }
                }
            }
        }
    }
}
