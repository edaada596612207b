/*
 * Runs a 14-day cycle whose first two days are an SCP-205 hunt window, worked out from GameDay
 * alone. Update acts only on ticks where GameMinute is an exact multiple of 1440. For each
 * non-breached 205 room it warns a day before the window opens. During the window, if the room
 * lacks photic isolation, it injures nearby people and may trigger a breach. Both chances are
 * scaled by the photic risk multiplier.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using System;
using System.Linq;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-205 shadow play hunt windows in unlit rooms.
/// </summary>
public static class Scp205ShadowPlaySystem
{
    private const long MinutesPerDay = 1440;
    private const int WindowCycleDays = 14;
    private const int WindowDurationDays = 2;

    /// <summary>
    /// Days 0 and 1 of each cycle are active: day 28 is in a window, day 30 is not.
    /// </summary>
    public static bool IsHuntWindowActive(GameWorld world) =>
        world.GameDay % WindowCycleDays < WindowDurationDays;

    /// <summary>
    /// Returns 0 inside the window, otherwise the days until the next cycle starts. Day 17 gives 17
    /// % 14 = 3, so 11 days; day 13 gives 1, which triggers the warning.
    /// </summary>
    public static int GetDaysUntilHuntWindow(GameWorld world)
    {
        var cycleStart = world.GameDay % WindowCycleDays;
        if (cycleStart < WindowDurationDays)
            return 0;
        return WindowCycleDays - cycleStart;
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // The rest runs only when GameMinute lands exactly on a day boundary, so at most once per
        // in-game day.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        foreach (var (room, _) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != "scp-205" || room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            // Rooms are skipped if the registry has no SCP-205 entry.
            var scp = world.ScpRegistry.Get("scp-205");
            if (scp is null)
                continue;

            if (GetDaysUntilHuntWindow(world) == 1)
            {
                CassieAlertHelper.Broadcast(
                    world,
                    "LGT-205-01",
                    CassiePriority.Warning,
                    "SCP-205 shadow hunt window begins within 24 hours. Verify photic isolation.",
                    "lgt:205:01",
                    cooldownMinutes: (int)MinutesPerDay);
            }

            if (IsHuntWindowActive(world) && !PhoticIsolationSystem.IsPhoticIsolated(world, room))
            {
                var photicRisk = PhoticIsolationSystem.GetBreachRiskMultiplier(world, room);

                // Anyone not evacuated within 280 units of the room is at risk, whatever room they
                // are in.
                var victims = world.Personnel
                    .Where(p => !p.Evacuated &&
                                RoomProximityHelper.DistanceToRoom(world, p, room) < 280f)
                    .ToList();

                foreach (var victim in victims)
                {
                    // The chance is 25% times the multiplier: a multiplier of 2 gives 50%, and 4
                    // or more makes every roll hit.
                    if (rng.NextDouble() <= 0.25 * photicRisk)
                    {
                        // rng.Next(20, 45) removes 20 to 44 health. The injury level is then
                        // replaced by Serious below 40 health, or Minor otherwise.
                        victim.Health = Math.Max(0f, victim.Health - rng.Next(20, 45));
                        victim.Injury = victim.Health < 40f ? InjuryLevel.Serious : InjuryLevel.Minor;
                        victim.MentalState = Math.Max(0f, victim.MentalState - 15f);
                    }
                }

                // The event fires when anyone was in range, even if no roll hit.
                if (victims.Count > 0)
                {
                    world.AddEvent("205 阴影", "SCP-205 猎杀窗口内阴影触杀事件，邻区人员伤亡。", GameEventSeverity.Critical, GameEventCategory.Unknown);
                    CassieAlertHelper.Broadcast(
                        world,
                        "LGT-205-02",
                        CassiePriority.Critical,
                        "SCP-205 shadow kill window active. Casualties in adjacent sector.",
                        "lgt:205:02",
                        cooldownMinutes: 360);
                }

                // The breach chance is 5% times the same multiplier.
                if (rng.NextDouble() < 0.05 * photicRisk)
                    ScpBreachRouter.TriggerBreach(world, room, scp.Id, "SCP-205 光隔离失效，阴影戏失控。");
            }
        }
    }
}
