/*
 * Runs a timed expedition in which a D-class member, and a security guard if one is free, descend
 * the SCP-087 stairwell, plus a knocking hazard that can start in the room after the first
 * expedition ends. All descent data lives in the single world.Scp087Descent record, so only one
 * descent can run at a time. A descent starts with TryStartDescent, and Update then advances it
 * each tick. It ends through TryAbortDescent or, once the rescue deadline passes, through
 * FailRescue. Both paths reset the record in CompleteDescent and raise CompletedDescents, which
 * TickKnocking requires to be at least one.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-087 D 级人员下行探索：探索进度、救援窗口、087-2 敲门。
/// </summary>
public static class Scp087DescentSystem
{
    /// <summary>
    /// Rescue window lengths in game minutes; the longer one applies when the room satisfies the
    /// AggressiveEntity flag.
    /// </summary>
    private const int DefaultRescueMinutes = 45;
    private const int ExtendedRescueMinutes = 60;
    /// <summary>
    /// Depth at which the one-time SCP-087-1 encounter fires.
    /// </summary>
    private const int EncounterDepthMeters = 120;

    public static bool TryStartDescent(GameWorld world, PlacedStructure room)
    {
        if (world.Scp087Descent.Active)
        {
            return false;
        }

        // The room must hold SCP-087, be powered and not be in breach.
        if (room.AssignedScpId != "scp-087" || room.ContainmentStatus == ContainmentStatus.Breach || !room.Powered)
        {
            return false;
        }

        // Takes the first non-evacuated, non-medical D-class and security member in list order.
        // Only the D-class is required; the guard is optional.
        var expendable = world.Personnel.FirstOrDefault(p =>
            p.Type == PersonnelType.DClass && !p.Evacuated && p.State != PersonnelState.Medical);
        var guard = world.Personnel.FirstOrDefault(p =>
            p.Type == PersonnelType.Security && !p.Evacuated && p.State != PersonnelState.Medical);

        if (expendable is null)
        {
            world.AddEvent("087 探索", "无可用 D 级人员，无法派遣下行探索。", GameEventSeverity.Warning);
            return false;
        }

        var state = world.Scp087Descent;
        state.Active = true;
        state.SourceRoomId = room.InstanceId;
        state.DepthMeters = 0;
        // For example, starting at minute 200 with a 45-minute window sets the deadline to 245.
        state.RescueDeadlineMinute = world.GameMinute + GetRescueWindowMinutes(world, room);
        // Clearing first makes sure that only the members of this expedition are tracked.
        state.TrappedPersonIds.Clear();
        state.TrappedPersonIds.Add(expendable.Id);
        if (guard is not null)
        {
            state.TrappedPersonIds.Add(guard.Id);
        }

        state.Encountered0871 = false;
        expendable.State = PersonnelState.Working;
        if (guard is not null)
        {
            guard.State = PersonnelState.Working;
        }

        world.AddEvent("087 下行探索", "探索队进入 SCP-087 异常楼梯，深度传感器开始记录。", GameEventSeverity.Warning);
        return true;
    }

    public static bool TryAbortDescent(GameWorld world)
    {
        if (!world.Scp087Descent.Active)
        {
            return false;
        }

        CompleteDescent(world, success: true, message: "探索队已手动召回。");
        return true;
    }

    /// <summary>
    /// Advances an active descent by deltaMinutes in three steps: depth and stress, then the
    /// encounter at depth, then the deadline check.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!world.Scp087Descent.Active)
        {
            return;
        }

        var state = world.Scp087Descent;
        // Next(15, 41) rolls 15 to 40, and integer division truncates: a roll of 30 over 3 minutes
        // adds 30 m, while a roll of 20 over 1 minute adds 6 m.
        state.DepthMeters += rng.Next(15, 41) * deltaMinutes / 3;

        // 下行中深度累积 psych -3/周期。
        foreach (var id in state.TrappedPersonIds.ToList())
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person is not null)
            {
                // The net drain is one point per minute (3 per 3-minute cycle), clamped at 0; ids
                // with no matching person are skipped.
                person.MentalState = Math.Max(0, person.MentalState - 3f * deltaMinutes / 3f);
            }
        }

        // The flag makes this fire once per descent; both start and CompleteDescent reset it.
        if (!state.Encountered0871 && state.DepthMeters >= EncounterDepthMeters)
        {
            state.Encountered0871 = true;
            foreach (var id in state.TrappedPersonIds)
            {
                var person = world.Personnel.FirstOrDefault(p => p.Id == id);
                if (person is not null)
                {
                    person.MentalState = Math.Max(0, person.MentalState - 25f);
                    TraumaChainSystem.ApplyTrauma(world, person, "scp-087", TraumaSeverity.Acute);
                }
            }

            world.AddEvent("SCP-087-1", "探索队遭遇 SCP-087-1，全队陷入极度偏执与恐惧。", GameEventSeverity.Critical);
        }

        // Checked after the depth and stress updates, so the final tick still applies them before
        // the team is lost.
        if (world.GameMinute >= state.RescueDeadlineMinute)
        {
            FailRescue(world, rng);
        }
    }

    /// <summary>
    /// Rolls for a knocking event in a powered SCP-087 room, but only after at least one descent
    /// has completed.
    /// </summary>
    public static void TickKnocking(GameWorld world, PlacedStructure room, Random rng, int deltaMinutes)
    {
        var state = world.Scp087Descent;
        if (state.CompletedDescents < 1 || !room.Powered)
        {
            return;
        }

        var flags = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, "scp-087");
        // The per-minute chance is scaled by deltaMinutes, so 10 minutes at 0.001 gives a 1% roll.
        var knockChance = flags.HasFlag(ScpBehaviorFlags.AggressiveEntity) ? 0.0003 : 0.001;
        if (rng.NextDouble() >= knockChance * deltaMinutes)
        {
            return;
        }

        // A 5-minute cooldown since the last knock, checked only after the roll succeeds.
        if (world.GameMinute - state.LastKnockMinute < 5)
        {
            return;
        }

        state.KnockingActive = true;
        state.LastKnockMinute = world.GameMinute;
        world.AddEvent(
            "087 敲门",
            "SCP-087 收容单元内检测到规律敲门声（间隔 1–2 秒）。",
            GameEventSeverity.Warning);
        CassieAlertHelper.Broadcast(world, "SCP-087-02", CassiePriority.Attention,
            "Knocking detected inside SCP-087 containment. Maintain padding seal.", "scp:087:02", 720, 5f);
    }

    /// <summary>
    /// Can only shorten the deadline, to at most 10 minutes from now; it never extends a closer
    /// one.
    /// </summary>
    public static void OnLooseBreach(GameWorld world, PlacedStructure room)
    {
        if (world.Scp087Descent.Active)
        {
            world.Scp087Descent.RescueDeadlineMinute =
                Math.Min(world.Scp087Descent.RescueDeadlineMinute, world.GameMinute + 10);
        }
    }

    /// <summary>
    /// D-class members die outright; any other member loses 40 mental, goes to Medical and takes
    /// acute trauma. Missing ids are skipped.
    /// </summary>
    private static void FailRescue(GameWorld world, Random rng)
    {
        foreach (var id in world.Scp087Descent.TrappedPersonIds)
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (person is null)
            {
                continue;
            }

            if (person.Type == PersonnelType.DClass)
            {
                person.Health = 0f;
            }
            else
            {
                person.MentalState = Math.Max(0, person.MentalState - 40f);
                person.State = PersonnelState.Medical;
                TraumaChainSystem.ApplyTrauma(world, person, "scp-087", TraumaSeverity.Acute);
            }
        }

        CassieAlertHelper.Broadcast(world, "SCP-087-01", CassiePriority.Critical,
            "SCP-087 descent rescue timeout. Casualties confirmed.", "scp:087:01", 360, 5f);
        world.AddEvent("087 救援失败", "SCP-087 下行探索超出救援窗口，探索队失联。", GameEventSeverity.Critical);
        world.SiteThreatBonus += 1;
        // With a null message, CompleteDescent adds no extra ended event, because the failure
        // event above already covers it.
        CompleteDescent(world, success: false, null);
    }

    /// <summary>
    /// Used for both recall and failure: it counts the descent and resets every tracked field so
    /// that a new descent starts clean.
    /// </summary>
    private static void CompleteDescent(GameWorld world, bool success, string? message)
    {
        var state = world.Scp087Descent;
        state.CompletedDescents++;
        state.Active = false;
        state.DepthMeters = 0;
        state.TrappedPersonIds.Clear();
        state.RescueDeadlineMinute = 0;
        state.Encountered0871 = false;
        if (message is not null)
        {
            world.AddEvent("087 探索结束", message,
                success ? GameEventSeverity.Info : GameEventSeverity.Warning);
        }
    }

    private static int GetRescueWindowMinutes(GameWorld world, PlacedStructure room)
    {
        var flags = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, "scp-087");
        return flags.HasFlag(ScpBehaviorFlags.AggressiveEntity)
            ? ExtendedRescueMinutes
            : DefaultRescueMinutes;
    }

    public static int GetRemainingRescueMinutes(GameWorld world)
    {
        if (!world.Scp087Descent.Active)
        {
            return 0;
        }

        // Clamped at 0, so it returns 0 once the deadline has passed but before Update has
        // processed the failure.
        return (int)Math.Max(0, world.Scp087Descent.RescueDeadlineMinute - world.GameMinute);
    }
}
