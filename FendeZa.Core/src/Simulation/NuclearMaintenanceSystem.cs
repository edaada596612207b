/*
 * Tracks a maintenance cycle for each built nuclear room, stored in world.PowerNetwork.Nuclear and
 * keyed by room instance id. Update runs each tick. It ends finished maintenance or forced
 * shutdowns and restarts the 60-day cycle, then sends due-date warnings and checks whether the due
 * minute has passed. The player must call TryScheduleMaintenance at least 7 days before the due
 * minute. A scheduled reactor enters a short maintenance at the due minute, while an unscheduled
 * one is forced offline for 3 days and costs audit rating. IsGenerating reads the same state to
 * decide whether the room produces power.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>Nuclear power station maintenance cycle and forced shutdown.</summary>
public static class NuclearMaintenanceSystem
{
    public const string NuclearRoomId = "room.power.nuclear";
    public const int MaintenanceCycleDays = 60;
    public const int ScheduleLeadDays = 7;
    public const int MaintenanceDurationDays = 2;
    public const int ForcedShutdownDays = 3;
    public const int ForcedAuditPenalty = 8;

    /// <summary>
    /// Only the first value is read, as the cutoff above which SendWarnings does nothing; the three
    /// thresholds are written out again in SendWarnings.
    /// </summary>
    private static readonly int[] WarningDays = { 14, 7, 3 };

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var power = world.PowerNetwork;
        foreach (var room in world.GetAllRooms())
        {
            if (room.DefinitionId != NuclearRoomId || room.IsUnderConstruction)
                continue;

            // A room not registered through RegisterNewNuclear gets a state whose due minute is
            // the current minute, so CheckDue on this same pass already treats it as due.
            var state = GetOrCreate(power, room.InstanceId, world.GameMinute);

            if (state.InMaintenanceUntilMinute > world.GameMinute)
                continue;

            // Maintenance has just ended, so a fresh 60-day cycle starts from now rather than from
            // the old due minute. Falling through lets warnings and the due check run on this same
            // pass.
            if (state.InMaintenanceUntilMinute > 0 && state.InMaintenanceUntilMinute <= world.GameMinute)
            {
                state.InMaintenanceUntilMinute = 0;
                state.NextDueMinute = world.GameMinute + GameCalendar.MinutesPerDay * MaintenanceCycleDays;
                state.ScheduledStartMinute = null;
                world.AddEvent("核电站", "核电站计划检修已完成，反应堆已恢复并网。", GameEventSeverity.Info);
            }

            if (state.ForcedShutdownUntilMinute > world.GameMinute)
                continue;

            // A forced shutdown sets NextDueMinute to its own end minute. Without pushing it a
            // full cycle ahead here, CheckDue would find the reactor due again on the same tick
            // and force another shutdown.
            if (state.ForcedShutdownUntilMinute > 0 && state.ForcedShutdownUntilMinute <= world.GameMinute)
            {
                state.ForcedShutdownUntilMinute = 0;
                state.NextDueMinute = world.GameMinute + GameCalendar.MinutesPerDay * MaintenanceCycleDays;
            }

            SendWarnings(world, room, state);
            CheckDue(world, room, state);
        }
    }

    /// <summary>
    /// A room with no recorded state counts as generating; only an active maintenance or
    /// forced-shutdown window stops output. Unlike Update, this never creates state.
    /// </summary>
    public static bool IsGenerating(GameWorld world, PlacedStructure room)
    {
        if (room.DefinitionId != NuclearRoomId || room.IsUnderConstruction)
            return false;

        var state = world.PowerNetwork.Nuclear.GetValueOrDefault(room.InstanceId);
        if (state is null)
            return true;
        if (state.InMaintenanceUntilMinute > world.GameMinute)
            return false;
        if (state.ForcedShutdownUntilMinute > world.GameMinute)
            return false;

        return true;
    }

    public static bool TryScheduleMaintenance(GameWorld world, Guid roomId, out string? message)
    {
        message = null;
        var room = world.FindStructure(roomId);
        if (room is null || room.DefinitionId != NuclearRoomId)
        {
            message = "目标不是核电站。";
            return false;
        }

        // During a forced shutdown NextDueMinute equals the shutdown end, at most 3 days away, so
        // the lead check below rejects the request.
        var state = GetOrCreate(world.PowerNetwork, roomId, world.GameMinute);
        if (state.InMaintenanceUntilMinute > world.GameMinute)
        {
            message = "核电站正在检修中。";
            return false;
        }

        if (state.ScheduledStartMinute.HasValue)
        {
            message = "已存在排程。";
            return false;
        }

        var minLead = GameCalendar.MinutesPerDay * ScheduleLeadDays;
        // Example: with the due minute at day 60, a request on day 50 leaves 10 days and is
        // accepted, but one on day 55 leaves 5 and is rejected. The window always starts exactly
        // at the due minute.
        if (state.NextDueMinute - world.GameMinute < minLead)
        {
            message = $"须在到期前 {ScheduleLeadDays} 游戏日排程。";
            return false;
        }

        state.ScheduledStartMinute = state.NextDueMinute;
        // Minutes are turned into a 1-based day number, so a due minute of exactly three whole
        // days prints day 4.
        world.AddEvent("核电站", $"核电站检修已排程，将于游戏日 {state.NextDueMinute / GameCalendar.MinutesPerDay + 1} 开始。", GameEventSeverity.Info);
        message = "检修窗口已排程。";
        return true;
    }

    public static void RegisterNewNuclear(GameWorld world, Guid roomId)
    {
        // An existing state is left untouched, so registering a room again does not reset its
        // cycle or warning flags.
        var due = world.GameMinute + GameCalendar.MinutesPerDay * MaintenanceCycleDays;
        if (!world.PowerNetwork.Nuclear.ContainsKey(roomId))
            world.PowerNetwork.Nuclear[roomId] = new NuclearMaintenanceState { NextDueMinute = due };
    }

    /// <summary>
    /// nextDue is used only when a new state is created; an existing state keeps its own due
    /// minute.
    /// </summary>
    private static NuclearMaintenanceState GetOrCreate(PowerNetworkState network, Guid roomId, long nextDue)
    {
        if (!network.Nuclear.TryGetValue(roomId, out var state))
        {
            state = new NuclearMaintenanceState { NextDueMinute = nextDue };
            network.Nuclear[roomId] = state;
        }

        return state;
    }

    private static void SendWarnings(GameWorld world, PlacedStructure room, NuclearMaintenanceState state)
    {
        // Float division keeps partial days. With 14.5 days left nothing is sent, and with 13.9
        // days left the 14-day warning goes out. When a reactor is first seen close to its due
        // minute, or already past it, several flags can fire in one call.
        var inDays = (state.NextDueMinute - world.GameMinute) / (float)GameCalendar.MinutesPerDay;
        if (inDays > WarningDays[0])
            return;

        if (inDays <= 14 && !state.Warning14Sent)
        {
            state.Warning14Sent = true;
            EnqueueWarning(world, room, 14);
        }

        if (inDays <= 7 && !state.Warning7Sent)
        {
            state.Warning7Sent = true;
            EnqueueWarning(world, room, 7);
        }

        if (inDays <= 3 && !state.Warning3Sent)
        {
            state.Warning3Sent = true;
            EnqueueWarning(world, room, 3);
        }
    }

    private static void CheckDue(GameWorld world, PlacedStructure room, NuclearMaintenanceState state)
    {
        if (world.GameMinute < state.NextDueMinute)
            return;

        // The scheduled start equals the due minute, so maintenance begins on the first tick at or
        // after it.
        if (state.ScheduledStartMinute.HasValue && world.GameMinute >= state.ScheduledStartMinute.Value)
        {
            BeginMaintenance(world, room, state);
            return;
        }

        if (state.ScheduledStartMinute.HasValue)
            return;

        // An unscheduled reactor at its due minute goes offline for 3 days and the warnings rearm
        // for the next cycle. The audit rating drops by 8 but never goes below 0.
        state.ForcedShutdownUntilMinute = world.GameMinute + GameCalendar.MinutesPerDay * ForcedShutdownDays;
        state.NextDueMinute = state.ForcedShutdownUntilMinute;
        state.Warning14Sent = state.Warning7Sent = state.Warning3Sent = false;

        world.SiteAuditRating = Math.Max(0, world.SiteAuditRating - ForcedAuditPenalty);
        world.AddEvent("核电站", "核电站检修窗口未排程，反应堆已强制停堆。审计评分下降。", GameEventSeverity.Critical);
        // The key carries no room id, unlike the warning key, so every nuclear room shares it.
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-NUC-02",
            Headline = "紧急通报。",
            Message = "核电站未按计划排程检修，已强制停堆。请立即安排工程组评估。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 8,
            AutonomousAction = "核电强制停堆"
        }, "pwr:nuc:forced", cooldownMinutes: 720);
    }

    private static void BeginMaintenance(GameWorld world, PlacedStructure room, NuclearMaintenanceState state)
    {
        var duration = GameCalendar.MinutesPerDay * MaintenanceDurationDays;
        // Example: the 2-day duration becomes 1.5 days when at least two non-evacuated engineers
        // exist. The count covers the whole site, not just this room.
        var engineers = world.Personnel.Count(p => p is { Type: PersonnelType.Engineer, Evacuated: false });
        if (engineers >= 2)
            duration = (int)(duration * 0.75f);

        state.InMaintenanceUntilMinute = world.GameMinute + duration;
        // Clearing the schedule and the warning flags lets the next cycle, set when this
        // maintenance ends, start from a clean state.
        state.ScheduledStartMinute = null;
        state.Warning14Sent = state.Warning7Sent = state.Warning3Sent = false;
        world.AddEvent("核电站", "核电站按计划进入停堆检修。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// The 3-day warning uses Warning priority, while 14 and 7 days use Attention. The key includes
    /// both the threshold and the room, so each room gets its own three reminders.
    /// </summary>
    private static void EnqueueWarning(GameWorld world, PlacedStructure room, int days)
    {
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-NUC-03",
            Headline = "注意。",
            Message = $"核电站须在 {days} 游戏日内完成检修排程（提前 {ScheduleLeadDays} 日申报）。",
            Priority = days <= 3 ? CassiePriority.Warning : CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 5
        }, $"pwr:nuc:warn:{days}:{room.InstanceId}", cooldownMinutes: 1440);
    }
}

public sealed class NuclearSectorState
{
    public required string SectorKey { get; init; }
    public long DetonatedAtMinute { get; set; }
    public long BuildBlockedUntilMinute { get; set; }
    public Warhead.WarheadType WarheadType { get; set; }
}
