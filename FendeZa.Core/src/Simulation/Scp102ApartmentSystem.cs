/*
 * Runs the SCP-102 apartment lease cycle: a visitor goes in through the front door for a set time,
 * staying too long opens a rescue window, and a missed deadline turns the trapped people into
 * casualties and triggers a breach. All state sits in world.Scp102, and most entry points first
 * require a secure, finished SCP-102 room. TryStartVisit fills the trapped list. Update moves a
 * visit to rescue, and a rescue to failure, by comparing the game minute against stored start and
 * deadline minutes. TryLaunchRescue or FailRescue then resolves the trapped people and clears the
 * visit and rescue flags.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp102ApartmentSystem
{
    private const string Scp102Id = "scp-102";
    private const string LeaseMeasureId = "measure.scp-102.front-door-lease";
    private const int MissingDeadlineMinutes = 4320; // 72h

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Only the checks are skipped without containment. Because elapsed time uses absolute
        // minutes, a visit that ran long is caught as soon as containment returns.
        if (!Is102Contained(world)) return;

        if (world.Scp102.VisitActive && !world.Scp102.RescueActive)
        {
            var elapsed = world.GameMinute - world.Scp102.VisitStartMinute;
            // Moving to rescue and failing it can happen in the same tick if the rescue window is
            // zero or negative, since the deadline check below runs right after.
            if (elapsed >= world.Scp102.VisitDurationMinutes)
                ActivateRescue(world);
        }

        if (world.Scp102.RescueActive && world.GameMinute >= world.Scp102.RescueDeadlineMinute)
            FailRescue(world);
    }

    public static bool Is102Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp102Id &&
            r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    public static bool TryAssignHostDoor(GameWorld world, Guid hostRoomId)
    {
        if (!Is102Contained(world)) return false;
        // The room id is stored as given. Only the containment requirement is checked.
        world.Scp102.HostRoomId = hostRoomId;
        world.AddEvent("102 宿主门", "SCP-102 公寓入口已绑定宿主门。", GameEventSeverity.Info);
        return true;
    }

    public static bool TryStartVisit(GameWorld world, StaffMember visitor)
    {
        if (!Is102Contained(world)) return false;
        // Only one visit or rescue can exist at a time.
        if (world.Scp102.VisitActive || world.Scp102.RescueActive) return false;
        if (visitor.Evacuated) return false;

        world.Scp102.VisitActive = true;
        world.Scp102.VisitorId = visitor.Id;
        world.Scp102.VisitorName = visitor.Name;
        world.Scp102.VisitStartMinute = world.GameMinute;
        // The trapped list is reset to just this visitor, so people left from an earlier cycle are
        // not carried over.
        world.Scp102.TrappedPersonIds.Clear();
        world.Scp102.TrappedPersonIds.Add(visitor.Id);
        visitor.State = PersonnelState.Working;

        world.AddEvent(
            "102 租约访问",
            $"{visitor.Name} 经 SCP-102 正门进入异界公寓（限时 {world.Scp102.VisitDurationMinutes / 60}h）。",
            GameEventSeverity.Info);

        return true;
    }

    public static bool TryLaunchRescue(GameWorld world)
    {
        if (!world.Scp102.RescueActive) return false;
        // The 12000 fee is charged whatever the outcome. Without enough balance, nothing changes
        // and false is returned.
        if (world.Balance < 12000m) return false;

        world.Balance -= 12000m;
        // Success needs either a non-evacuated MTF staff member or any squad at readiness 40 or
        // higher. Nothing else is rolled.
        var hasMtf = world.Personnel.Any(p => p.Type == PersonnelType.Mtf && !p.Evacuated) ||
                     world.MtfSquads.Any(s => MtfHelper.GetSquadReadiness(world, s) >= 40f);
        var success = hasMtf;

        // Variant sets how much is lost: Apartment2 costs 18 mental on success or 35 health on
        // failure, and other variants cost 12 or 30.
        var failDamage = world.Scp102.Variant == Scp102Variant.Apartment2 ? 18f : 12f;
        var critDamage = world.Scp102.Variant == Scp102Variant.Apartment2 ? 35f : 30f;

        foreach (var id in world.Scp102.TrappedPersonIds)
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person is null) continue;

            person.State = PersonnelState.Idle;
            // Mental state and health are floored at 0.
            if (success)
                person.MentalState = Math.Max(0, person.MentalState - failDamage);
            else
            {
                person.Health = Math.Max(0, person.Health - critDamage);
                person.Injury = InjuryLevel.Serious;
            }
        }

        // Both outcomes end the cycle completely, so a new visit can start afterward.
        world.Scp102.TrappedPersonIds.Clear();
        world.Scp102.RescueActive = false;
        world.Scp102.RescueDeadlineMinute = -1;
        world.Scp102.VisitActive = false;
        world.Scp102.VisitorId = null;
        world.Scp102.VisitorName = null;

        world.AddEvent(
            "102 搜救",
            success ? "MTF 已从 SCP-102 异界公寓救出人员。" : "SCP-102 搜救部分失败。",
            success ? GameEventSeverity.Info : GameEventSeverity.Warning);

        CassieAlertHelper.Broadcast(
            world,
            "APT-102-02",
            CassiePriority.Warning,
            success ? "SCP-102 extradimensional rescue complete." : "SCP-102 rescue partial failure.",
            "apt:102:02",
            240);

        return success;
    }

    public static void OnProcedureComplete(GameWorld world)
    {
        world.Scp102.DecayProtocolUnlocked = true;
    }

    public static void TrySetVariant(GameWorld world, Scp102Variant variant)
    {
        // Apartment2 is ignored until OnProcedureComplete has unlocked it. Other variants are
        // always accepted.
        if (!world.Scp102.DecayProtocolUnlocked && variant == Scp102Variant.Apartment2)
            return;
        world.Scp102.Variant = variant;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Scp102.RescueActive)
        {
            // Hours use whole-number division: 150 minutes left shows as 2h.
            var remaining = Math.Max(0L, world.Scp102.RescueDeadlineMinute - world.GameMinute);
            return $"搜救中 · 剩余 {remaining / 60}h · {world.Scp102.TrappedPersonIds.Count} 人";
        }

        // An active rescue takes priority over the visit label, because both flags stay set during
        // a rescue.
        if (world.Scp102.VisitActive)
        {
            var elapsed = world.GameMinute - world.Scp102.VisitStartMinute;
            var left = Math.Max(0L, world.Scp102.VisitDurationMinutes - elapsed);
            return $"租约访问 · {world.Scp102.VisitorName} · 剩余 {left / 60}h";
        }

        var variant = world.Scp102.Variant == Scp102Variant.Apartment2 ? "102-2" : "102-1";
        if (world.Scp102.HostRoomId is null)
            return "未绑定宿主门";

        return $"入口正常 · {variant}";
    }

    public static void OnObjectRecovery(GameWorld world, PlacedStructure room)
    {
        // All lease state is reset, and the lease measure is added to the room once without
        // duplicating it.
        world.Scp102.Reset();
        if (!room.ActiveMeasureIds.Contains(LeaseMeasureId))
            room.ActiveMeasureIds.Add(LeaseMeasureId);
    }

    private static void ActivateRescue(GameWorld world)
    {
        world.Scp102.RescueActive = true;
        // The deadline is an absolute game minute that Update compares against.
        world.Scp102.RescueDeadlineMinute = world.GameMinute + world.Scp102.RescueWindowMinutes;

        world.AddEvent(
            "102 超时",
            $"SCP-102 租约访问超时，{world.Scp102.VisitorName} 未按时返回，须 MTF 搜救。",
            GameEventSeverity.Critical);

        CassieAlertHelper.Broadcast(
            world,
            "APT-102-01",
            CassiePriority.Critical,
            "SCP-102 lease visit overdue. Launch extradimensional rescue.",
            "apt:102:01",
            360);
    }

    private static void FailRescue(GameWorld world)
    {
        foreach (var id in world.Scp102.TrappedPersonIds)
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person is null) continue;

            // Trapped people are marked evacuated with zero health, so other systems that skip
            // evacuated or dead staff leave them out.
            person.Evacuated = true;
            person.Health = 0;
            person.Injury = InjuryLevel.Critical;
        }

        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp102Id);
        // The breach and the ethics oversight only happen if some room is still assigned SCP-102.
        if (room is not null)
        {
            ScpBreachRouter.TriggerBreach(
                world,
                room,
                Scp102Id,
                "SCP-102 搜救超时，人员失踪，入口结构失稳。");
            EthicsSystem.OpenResearchOversight(world, Scp102Id, "SCP-102 人员失踪");
        }

        world.Scp102.TrappedPersonIds.Clear();
        world.Scp102.RescueActive = false;
        world.Scp102.VisitActive = false;
    }
}
