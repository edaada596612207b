/*
 * Simulates a contained SCP-198 room that can trap one staff member in another space, and a rescue
 * that must finish before a deadline. Update runs each tick. For every secure 198 room it
 * recomputes the seal flag, and while the seal is down and no rescue is running it rolls a small
 * chance to trap someone. After the room loop it fails the rescue once the game minute reaches the
 * deadline. All state lives in world.Scp198: the seal flag, the rescue flag, the deadline, the
 * trapped ids and the host room. TryLaunchRescue, FailRescue and OnObjectRecovery end or reset
 * that state, and GetStatusLabel reads it for display.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using System;
using System.Linq;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-198 door panel paradox, trapped agent rescue.
/// </summary>
public static class Scp198DoorSystem
{
    private const string Scp198Id = "scp-198";
    private const string SealMeasureId = "measure.scp-198.door-panel-seal";
    /// <summary>
    /// 1440 minutes is 24 hours, the time between a person being trapped and the rescue deadline.
    /// </summary>
    private const int RescueWindowMinutes = 1440;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp198Id || room.ContainmentStatus != ContainmentStatus.Secure)
                continue;

            // There is one shared flag for the seal, so if several secure 198 rooms exist, the
            // last room visited decides its value.
            world.Scp198.SealActive = IsSealActive(world, room);

            // The roll is 0.3% per room per Update call. Requiring that no rescue is active means
            // a new person is only trapped after the previous rescue has ended.
            if (!world.Scp198.SealActive && !world.Scp198.RescueActive && rng.NextDouble() <= 0.003)
                TryTrapPerson(world, room, rng);
        }

        // This check sits outside the room loop, so the deadline still applies after the room
        // stops being secure.
        if (world.Scp198.RescueActive && world.GameMinute >= world.Scp198.RescueDeadlineMinute)
            FailRescue(world);
    }

    /// <summary>
    /// Counts as contained when at least one room carries the 198 id, is Secure and has finished
    /// construction.
    /// </summary>
    public static bool Is198Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp198Id && r.ContainmentStatus == ContainmentStatus.Secure && !r.IsUnderConstruction);

    public static bool TryAssignHostDoor(GameWorld world, Guid hostRoomId)
    {
        if (!Is198Contained(world))
            return false;

        // The id is stored as given; nothing here checks that it names an existing room.
        world.Scp198.HostRoomId = hostRoomId;
        world.AddEvent("198 宿主门", "SCP-198 附加门已绑定宿主门房间。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static bool TryLaunchRescue(GameWorld world)
    {
        if (!world.Scp198.RescueActive)
            return false;

        const decimal cost = 15_000m;
        // The fee is charged before the outcome is known, so it is spent even when the rescue
        // fails. A balance of exactly 15,000 is enough and leaves 0.
        if (world.Balance < cost)
            return false;

        world.Balance -= cost;

        var hasMtf = world.Personnel.Any(p => p.Type == PersonnelType.Mtf && !p.Evacuated);
        var hasReadySquad = world.MtfSquads.Any(s => MtfHelper.GetSquadReadiness(world, s) >= 40);
        // Succeeds if any non-evacuated MTF staff member exists or any squad has readiness of at
        // least 40.
        var success = hasMtf || hasReadySquad;

        foreach (var id in world.Scp198.TrappedPersonIds.ToList())
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person is null)
                continue;

            // Sets the State back to Idle, replacing the Working state set when the person was
            // trapped.
            person.State = PersonnelState.Idle;
            if (success)
                person.MentalState = Math.Max(0f, person.MentalState - 12f);
            else
            {
                // A failed rescue costs 30 health, clamped at 0 (health 25 becomes 0), and sets a
                // Serious injury. A successful rescue costs only 12 mental state.
                person.Health = Math.Max(0f, person.Health - 30f);
                person.Injury = InjuryLevel.Serious;
            }
        }

        world.Scp198.TrappedPersonIds.Clear();
        world.Scp198.RescueActive = false;
        // -1 marks that no deadline is set. Update only reads the deadline while RescueActive is
        // true.
        world.Scp198.RescueDeadlineMinute = -1;

        world.AddEvent(
            "198 搜救",
            success ? "MTF 已从 SCP-198 异空间救出人员。" : "SCP-198 搜救部分失败。",
            success ? GameEventSeverity.Info : GameEventSeverity.Warning,
            GameEventCategory.Unknown);

        CassieAlertHelper.Broadcast(
            world,
            "DR-198-02",
            CassiePriority.Warning,
            success ? "SCP-198 extradimensional rescue complete." : "SCP-198 rescue partial failure.",
            "dr:198:02",
            cooldownMinutes: 240);

        return success;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Scp198.RescueActive)
        {
            // Whole hours left, rounded down and never negative: 150 minutes left shows 2h.
            var hoursLeft = Math.Max(0L, world.Scp198.RescueDeadlineMinute - world.GameMinute) / 60;
            return $"搜救中 · 剩余 {hoursLeft}h · {world.Scp198.TrappedPersonIds.Count} 人";
        }

        // An active rescue takes priority in the label over the seal state.
        if (!world.Scp198.SealActive)
            return "封印失效 · 误入风险";

        return "门扇封印正常";
    }

    private static void TryTrapPerson(GameWorld world, PlacedStructure room, Random rng)
    {
        // Picks one random person who is not evacuated and not in Medical state, of any type.
        // Sorting by random keys shuffles the list.
        var candidate = world.Personnel
            .Where(p => !p.Evacuated && p.State != PersonnelState.Medical)
            .OrderBy(_ => rng.Next())
            .FirstOrDefault();

        if (candidate is null)
            return;

        world.Scp198.RescueActive = true;
        world.Scp198.TrappedPersonIds.Add(candidate.Id);
        // The deadline is one day after the moment of trapping.
        world.Scp198.RescueDeadlineMinute = world.GameMinute + RescueWindowMinutes;
        // The person stays in Working state until TryLaunchRescue sets Idle or FailRescue sets
        // Medical.
        candidate.State = PersonnelState.Working;

        world.AddEvent("198 误入", $"{candidate.Name} 经 SCP-198 附加门迷失于异空间，须 MTF 搜救。", GameEventSeverity.Critical, GameEventCategory.Unknown);
        CassieAlertHelper.Broadcast(
            world,
            "DR-198-01",
            CassiePriority.Critical,
            "Personnel lost via SCP-198 extradimensional door. Launch rescue.",
            "dr:198:01",
            cooldownMinutes: 360);
    }

    private static void FailRescue(GameWorld world)
    {
        // Every trapped person still on the roster is left at 0 health, with a Critical injury and
        // in Medical state.
        foreach (var id in world.Scp198.TrappedPersonIds.ToList())
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person is not null)
            {
                person.Health = 0f;
                person.Injury = InjuryLevel.Critical;
                person.State = PersonnelState.Medical;
            }
        }

        // Takes the first room carrying the 198 id, whatever its containment status.
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp198Id);
        if (room is not null)
        {
            foreach (var (neighbor, _) in world.GetAllRoomsWithFloor())
            {
                if (neighbor.InstanceId == room.InstanceId ||
                    RoomProximityHelper.ManhattanGridDistance(room, neighbor) > 4)
                    continue;

                foreach (var person in world.Personnel.Where(p => !p.Evacuated))
                    person.MentalState = Math.Max(0f, person.MentalState - 15f);
            }

            ScpBreachRouter.TriggerBreach(world, room, Scp198Id, "SCP-198 搜救超时，异空间泄漏。");
        }

        // The deadline is not cleared here, but setting RescueActive to false stops Update from
        // calling FailRescue again.
        world.Scp198.TrappedPersonIds.Clear();
        world.Scp198.RescueActive = false;
    }

    /// <summary>
    /// The seal holds only if the room lists the door-panel seal measure and the helper reports
    /// every 198 measure active.
    /// </summary>
    private static bool IsSealActive(GameWorld world, PlacedStructure room) =>
        room.ActiveMeasureIds.Contains(SealMeasureId) &&
        ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp198Id);

    public static void OnObjectRecovery(GameWorld world, PlacedStructure room)
    {
        // After the reset the seal measure is added back, and the Contains check keeps it from
        // being listed twice.
        world.Scp198.Reset();
        if (!room.ActiveMeasureIds.Contains(SealMeasureId))
            room.ActiveMeasureIds.Add(SealMeasureId);
    }
}
