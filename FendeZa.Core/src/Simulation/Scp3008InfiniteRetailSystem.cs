/*
 * Runs a missing-person incident for rooms assigned "scp-3008", all through the single shared
 * world.Scp3008Retail state, so only one incident can be active at a time. Each Update first gives
 * every such room a small chance to trap one random available staff member. While an incident is
 * active, Update tracks an absolute rescue deadline, turns hostile once half the window is left,
 * and periodically harms the trapped staff. When the deadline passes, FailRescue applies site
 * penalties and then hands off to CompleteRescue, which releases the trapped staff, clears the
 * state and logs the outcome.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp3008InfiniteRetailSystem
{
    /// <summary>
    /// Rescue window length in minutes: 60 by default, or 90 when every containment measure for
    /// scp-3008 in the source room is active.
    /// </summary>
    private const int DefaultRescueMinutes = 60;
    private const int ExtendedRescueMinutes = 90;

    /// <summary>
    /// Starts an incident and returns true only when every guard passes, in this order: no active
    /// incident, a scp-3008 room, not breached, powered, and then the random roll.
    /// </summary>
    public static bool TryTriggerMisentry(GameWorld world, PlacedStructure room, Random rng)
    {
        if (world.Scp3008Retail.Active) {
            return false;
        }

        if (room.AssignedScpId != "scp-3008") {
            return false;
        }

        if (room.ContainmentStatus == ContainmentStatus.Breach) {
            return false;
        }

        if (!room.Powered) {
            return false;
        }

        // NextDouble is in [0, 1), so this passes only when the roll is at most 0.002, about once
        // in 500 calls.
        if (rng.NextDouble() > 0.002) {
            return false;
        }

        // Shuffles the candidates by giving each one a random sort key and takes the first, so any
        // staff member who is neither evacuated nor in Medical can be chosen; null means there is
        // no candidate.
        StaffMember person = world.Personnel
            .Where(p => !p.Evacuated && p.State != PersonnelState.Medical)
            .OrderBy(_ => rng.Next())
            .FirstOrDefault();
        if (person == null) {
            return false;
        }

        Scp3008RetailState state = world.Scp3008Retail;
        state.Active = true;
        state.SourceRoomId = room.InstanceId;
        // Clearing first keeps a previous incident's list from carrying over, so exactly one
        // person is trapped per incident.
        state.TrappedPersonIds.Clear();
        state.TrappedPersonIds.Add(person.Id);
        // The deadline is an absolute game minute; for example, at minute 1000 with all measures
        // active it becomes 1090, and otherwise 1060.
        state.RescueDeadlineMinute = world.GameMinute + GetRescueWindowMinutes(world, room);
        state.HostilePhase = false;
        person.State = PersonnelState.Working;

        world.AddEvent("3008 误入", $"{person.Name} 误入 SCP-3008 无限商场侧室，须 MTF 搜救。", GameEventSeverity.Warning);
        CassieAlertHelper.Broadcast(
            world,
            "MTF-3008-01",
            CassiePriority.Warning,
            "Personnel lost inside SCP-3008 retail anomaly. Dispatch MTF rescue.",
            "mtf:3008:01",
            cooldownMinutes: 240);
        return true;
    }

    /// <summary>
    /// The trigger runs first, so an incident started here is checked in the same call, but with
    /// the full window left it is neither hostile nor past its deadline yet.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        TryTriggerMisentryForAll(world, rng);

        if (!world.Scp3008Retail.Active) {
            return;
        }

        Scp3008RetailState state = world.Scp3008Retail;
        long remaining = state.RescueDeadlineMinute - world.GameMinute;
        // The window is recomputed from the room's current measures on every call, and a removed
        // source room falls back to 60. For example, with a deadline of 1090 and a window of 90,
        // the half is 45, so the hostile phase starts at minute 1045. Only CompleteRescue sets
        // HostilePhase back to false.
        int windowHalf = GetRescueWindowMinutes(world, GetSourceRoom(world)) / 2;
        if (remaining <= windowHalf) {
            state.HostilePhase = true;
        }

        // Harm applies only when the current minute is a multiple of 360. The hostile span is 31
        // or 46 minutes long, so at most one such minute falls inside it.
        if (state.HostilePhase && world.GameMinute % 360 == 0) {
            foreach (Guid id in state.TrappedPersonIds) {
                StaffMember person = world.Personnel.FirstOrDefault(p => p.Id == id);
                if (person == null) {
                    continue;
                }

                // Each hit costs 5 mental. A 12% roll also removes 5 to 19 health (Next's upper
                // bound is exclusive) and overwrites the injury level: Critical below 40 health,
                // Minor otherwise.
                person.MentalState = Math.Max(0f, person.MentalState - 5f);
                if (rng.NextDouble() < 0.12) {
                    person.Health = Math.Max(0f, person.Health - rng.Next(5, 20));
                    person.Injury = person.Health < 40f ? InjuryLevel.Critical : InjuryLevel.Minor;
                }
            }
        }

        // The deadline minute itself still receives the hostile-phase damage above before the
        // rescue fails.
        if (world.GameMinute >= state.RescueDeadlineMinute) {
            FailRescue(world);
        }
    }

    /// <summary>
    /// Sets every trapped person who still exists to Idle, and on success also removes 10 mental.
    /// It then resets the active flag, the trapped list, the hostile flag and the deadline, and
    /// logs an Info or Critical event.
    /// </summary>
    public static void CompleteRescue(GameWorld world, bool success)
    {
        Scp3008RetailState state = world.Scp3008Retail;
        foreach (Guid id in state.TrappedPersonIds) {
            StaffMember person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person == null) {
                continue;
            }

            person.State = PersonnelState.Idle;
            if (success) {
                person.MentalState = Math.Max(0f, person.MentalState - 10f);
            }
        }

        state.Active = false;
        state.TrappedPersonIds.Clear();
        state.HostilePhase = false;
        state.RescueDeadlineMinute = 0;
        world.AddEvent(
            "3008 搜救",
            success ? "MTF 已将人员从 SCP-3008 侧室救出。" : "SCP-3008 搜救失败。",
            success ? GameEventSeverity.Info : GameEventSeverity.Critical);
    }

    /// <summary>
    /// Clamped at 0 once the deadline has passed, and 0 whenever no incident is active.
    /// </summary>
    public static int GetRemainingRescueMinutes(GameWorld world)
        => world.Scp3008Retail.Active
            ? (int)Math.Max(0L, world.Scp3008Retail.RescueDeadlineMinute - world.GameMinute)
            : 0;

    /// <summary>
    /// After one room triggers, TryTriggerMisentry's own Active check blocks the remaining rooms in
    /// this loop, so at most one incident starts per call.
    /// </summary>
    private static void TryTriggerMisentryForAll(GameWorld world, Random rng)
    {
        if (world.Scp3008Retail.Active) {
            return;
        }

        foreach (PlacedStructure room in world.GetAllRooms()) {
            if (room.AssignedScpId != "scp-3008") {
                continue;
            }

            TryTriggerMisentry(world, room, rng);
        }
    }

    private static void FailRescue(GameWorld world)
    {
        // D-class staff have their health set to 0. Everyone else loses 30 mental (floored at 0)
        // and is set to Medical.
        foreach (Guid id in world.Scp3008Retail.TrappedPersonIds) {
            StaffMember person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person == null) {
                continue;
            }

            if (person.Type == PersonnelType.DClass) {
                person.Health = 0f;
            }
            else {
                person.MentalState = Math.Max(0f, person.MentalState - 30f);
                person.State = PersonnelState.Medical;
            }
        }

        // Raises the site threat bonus and recalculates it, lowers the audit rating by 4, and
        // broadcasts before CompleteRescue clears the state.
        world.SiteThreatBonus += 1;
        SiteThreatSystem.Recalculate(world);
        AuditSystem.AdjustRating(world, -4, "SCP-3008 搜救失败");
        CassieAlertHelper.Broadcast(
            world,
            "MTF-3008-02",
            CassiePriority.Critical,
            "SCP-3008 personnel rescue timeout. Casualties confirmed.",
            "mtf:3008:02",
            cooldownMinutes: 360);
        CompleteRescue(world, success: false);
    }

    /// <summary>
    /// Returns null if the room recorded in SourceRoomId no longer exists.
    /// </summary>
    private static PlacedStructure? GetSourceRoom(GameWorld world)
    {
        Guid id = world.Scp3008Retail.SourceRoomId;
        return world.GetAllRooms().FirstOrDefault(r => r.InstanceId == id);
    }

    /// <summary>
    /// A null room gives the default 60 minutes.
    /// </summary>
    private static int GetRescueWindowMinutes(GameWorld world, PlacedStructure? room)
    {
        if (room == null) {
            return DefaultRescueMinutes;
        }

        return ContainmentMeasureHelper.AreAllMeasuresActive(world, room, "scp-3008")
            ? ExtendedRescueMinutes
            : DefaultRescueMinutes;
    }
}
