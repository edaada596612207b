/*
 * Tracks a maintenance cycle for each warhead silo room and turns neglect into warnings,
 * deactivation and misfires. On each tick, Update walks every finished silo room, creating its
 * state on first sight. It closes a window that has ended, sends countdown warnings, then checks
 * due dates, which either starts a scheduled window or escalates an overdue one.
 * TryScheduleMaintenance sets ScheduledStartMinute from player action. IsLaunchReady, IsOverdue
 * and TryRollMisfire answer launch-time questions, and ApplyMisfire passes a misfire to
 * WarheadSectorSystem.ApplySectorDestruction for the silo's own sector with a shorter fallout. All
 * state lives in world.WarheadSilos, keyed by the silo room's instance id.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Minute fields are absolute game minutes. An InMaintenanceUntilMinute of 0 means no window is
/// open or the last one has been closed, and the three flags keep each countdown warning from
/// repeating within a cycle.
/// </summary>
public sealed class WarheadSiloMaintenanceState
{
    public long NextDueMinute { get; set; }
    public long? ScheduledStartMinute { get; set; }
    public long InMaintenanceUntilMinute { get; set; }
    public bool Warning14Sent { get; set; }
    public bool Warning7Sent { get; set; }
    public bool Warning3Sent { get; set; }
    public bool Deactivated { get; set; }
}

public static class WarheadSiloMaintenanceSystem
{
    /// <summary>
    /// 120 days is 172800 minutes between windows. Scheduling must happen at least 7 days (10080
    /// minutes) before the due minute, and an unscheduled silo 14 or more days past due is
    /// deactivated.
    /// </summary>
    public const int MaintenanceCycleDays = 120;
    public const int ScheduleLeadDays = 7;
    public const int MaintenanceDurationDays = 3;
    public const int DeactivationGraceDays = 14;
    public const int MisfireFalloutDays = 15;
    public const float MisfireChance = 0.05f;
    public const int MisfireAuditPenalty = 10;

    /// <summary>
    /// Only the first entry is read, as the outer cut-off in SendWarnings.
    /// </summary>
    static readonly int[] WarningDays = { 14, 7, 3 };

    public static void Update(GameWorld world, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (!IsWarheadSilo(room.DefinitionId) || room.IsUnderConstruction)
                continue;

            var state = GetOrCreate(world, room.InstanceId);
            // Deactivated silos are skipped until a recovery window is scheduled, and silos inside
            // an open window are skipped until it ends.
            if ((state.Deactivated && state.ScheduledStartMinute == null) || state.InMaintenanceUntilMinute > world.GameMinute)
                continue;

            // A window that has ended starts a fresh cycle counted from the current minute, not
            // from the old due minute, and re-arms all three warnings.
            if (state.InMaintenanceUntilMinute > 0 && state.InMaintenanceUntilMinute <= world.GameMinute)
            {
                state.InMaintenanceUntilMinute = 0;
                state.NextDueMinute = world.GameMinute + MaintenanceCycleDays * 24L * 60L;
                state.ScheduledStartMinute = null;
                state.Warning14Sent = state.Warning7Sent = state.Warning3Sent = false;
                world.AddEvent("弹头维护", $"{GetSiloLabel(room)} 例行检修已完成，弹头恢复待命状态。",
                    GameEventSeverity.Info);
            }

            SendWarnings(world, room, state);
            CheckDue(world, room, state);
        }
    }

    public static bool IsWarheadSilo(string definitionId)
        => definitionId.StartsWith("room.warhead.silo.", StringComparison.Ordinal);

    /// <summary>
    /// A silo with no state yet counts as ready. Deactivation or an open window blocks launch, but
    /// being overdue alone does not.
    /// </summary>
    public static bool IsLaunchReady(GameWorld world, Guid siloRoomId)
    {
        if (!world.WarheadSilos.TryGetValue(siloRoomId, out var state))
            return true;
        if (state.Deactivated)
            return false;
        if (state.InMaintenanceUntilMinute > world.GameMinute)
            return false;
        return true;
    }

    /// <summary>
    /// Deactivated counts as overdue; otherwise a silo is overdue when it is past its due minute
    /// and no window is open.
    /// </summary>
    public static bool IsOverdue(GameWorld world, Guid siloRoomId)
    {
        if (!world.WarheadSilos.TryGetValue(siloRoomId, out var state))
            return false;
        if (state.Deactivated)
            return true;
        var overdue = world.GameMinute > state.NextDueMinute;
        var inWindow = state.InMaintenanceUntilMinute > world.GameMinute;
        return overdue && !inWindow;
    }

    /// <summary>
    /// Returns false only for a deactivated silo. A silo that is not overdue returns true without
    /// drawing from rng. For an overdue active silo, a roll below MisfireChance sets misfired, so
    /// NextDouble 0.03 misfires and 0.05 does not.
    /// </summary>
    public static bool TryRollMisfire(GameWorld world, Guid siloRoomId, Random rng, out bool misfired)
    {
        misfired = false;
        if (!IsOverdue(world, siloRoomId))
            return true;
        if (world.WarheadSilos.TryGetValue(siloRoomId, out var state) && state.Deactivated)
            return false;

        if (rng.NextDouble() < MisfireChance)
        {
            misfired = true;
            return true;
        }
        return true;
    }

    /// <summary>
    /// Without a resolvable sector, only a critical event is raised. Otherwise the silo's sector is
    /// destroyed as a Gamma detonation with 15 fallout days (21600 minutes), the audit rating drops
    /// by 10, and a research oversight, a mail whose id carries the current minute, an event and a
    /// CASSIE broadcast follow.
    /// </summary>
    public static void ApplyMisfire(GameWorld world, Guid siloRoomId)
    {
        var sectorKey = ResolveSiloSectorKey(world, siloRoomId);
        if (sectorKey == null)
        {
            world.AddEvent("弹头误射", "维护失当的弹头在发射井内异常引爆。请立即评估站点态势。",
                GameEventSeverity.Critical);
            return;
        }

        WarheadSectorSystem.ApplySectorDestruction(
            world, sectorKey, WarheadType.Gamma, MisfireFalloutDays);

        AuditSystem.AdjustRating(world, -MisfireAuditPenalty, "弹头维护失职误射");
        EthicsSystem.OpenResearchOversight(world, "warhead.silo",
            "弹头维护失职 — 异常引爆");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.warhead.misfire.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "弹头异常引爆通报 — 站点继续运营",
            Body = $"主管：\n\n" +
                   $"{SectorFallenSystem.FormatSectorKey(sectorKey)} 发生弹头维护失职导致的异常引爆。\n" +
                   $"该扇区已进入 {MisfireFalloutDays} 游戏日辐射禁建期，编内人员 vitals 将受影响。\n\n" +
                   "**本站任务并未终止。** 请完成 silo 检修排程、轮换辐射区人员，并维持其余区域收容运营。\n\n" +
                   "O5 议会",
            GameMinute = world.GameMinute
        });

        world.AddEvent("弹头误射", SectorFallenSystem.FormatSectorKey(sectorKey) +
                                   " 发生维护失职误射。站点其余区域继续运营。",
            GameEventSeverity.Critical);

        CassieAlertHelper.Broadcast(world, "RNW-MNT-03", CassiePriority.Emergency,
            "Warhead misfire detected due to maintenance negligence. Site operations continue in unaffected sectors.",
            $"rnw:mnt:misfire:{sectorKey}", 720, 5f);
    }

    /// <summary>
    /// Rejects non-silo rooms, silos with an open window and silos with an existing schedule.
    /// </summary>
    public static bool TryScheduleMaintenance(GameWorld world, Guid roomId, out string message)
    {
        message = null!;
        var room = world.FindStructure(roomId);
        if (room == null || !IsWarheadSilo(room.DefinitionId))
        {
            message = "目标不是弹头发射井。";
            return false;
        }

        var state = GetOrCreate(world, roomId);
        if (state.InMaintenanceUntilMinute > world.GameMinute)
        {
            message = "发射井正在检修中。";
            return false;
        }
        if (state.ScheduledStartMinute != null)
        {
            message = "已存在排程。";
            return false;
        }

        var leadMinutes = ScheduleLeadDays * 24 * 60;
        // A deactivated silo can be scheduled at any time for recovery 7 days from now; its due
        // minute is pulled to the present.
        if (state.Deactivated)
        {
            state.ScheduledStartMinute = world.GameMinute + leadMinutes;
            state.NextDueMinute = world.GameMinute;
            world.AddEvent("弹头维护", $"{GetSiloLabel(room)} 失效弹头恢复检修已排程。",
                GameEventSeverity.Warning);
            message = "恢复检修已排程。";
            return true;
        }

        // An active silo needs at least 10080 minutes left. Example: due 172800 at minute 100000
        // leaves 72800, so the window starts exactly at the due minute and the event shows day
        // 172800 / 1440 + 1 = 121.
        if (state.NextDueMinute - world.GameMinute < leadMinutes)
        {
            message = $"须在到期前 {ScheduleLeadDays} 游戏日排程。";
            return false;
        }

        state.ScheduledStartMinute = state.NextDueMinute;
        world.AddEvent("弹头维护", $"{GetSiloLabel(room)} 检修已排程，将于游戏日 {(int)(state.NextDueMinute / 1440) + 1} 开始。",
            GameEventSeverity.Info);
        message = "检修窗口已排程。";
        return true;
    }

    /// <summary>
    /// Starts a full cycle from now for an unseen room; a room that is already tracked keeps its
    /// state.
    /// </summary>
    public static void RegisterNewSilo(GameWorld world, Guid roomId)
    {
        if (world.WarheadSilos.ContainsKey(roomId))
            return;
        world.WarheadSilos[roomId] = new WarheadSiloMaintenanceState
        {
            NextDueMinute = world.GameMinute + MaintenanceCycleDays * 24L * 60L
        };
    }

    /// <summary>
    /// Update and scheduling both go through this, so a silo that was never registered still gets a
    /// cycle starting from first sight.
    /// </summary>
    public static WarheadSiloMaintenanceState GetOrCreate(GameWorld world, Guid roomId)
    {
        if (!world.WarheadSilos.TryGetValue(roomId, out var state))
        {
            state = new WarheadSiloMaintenanceState
            {
                NextDueMinute = world.GameMinute + MaintenanceCycleDays * 24L * 60L
            };
            world.WarheadSilos[roomId] = state;
        }
        return state;
    }

    static void SendWarnings(GameWorld world, PlacedStructure room, WarheadSiloMaintenanceState state)
    {
        // daysLeft is fractional: due 172800 at minute 160000 gives 12800 / 1440 ≈ 8.9, so only
        // the 14-day notice goes out. The checks are independent, so a silo first seen with under
        // 3 days left sends all three notices in one tick.
        var daysLeft = (state.NextDueMinute - world.GameMinute) / 1440f;
        if (daysLeft > WarningDays[0])
            return;

        if (daysLeft <= 14 && !state.Warning14Sent)
        {
            state.Warning14Sent = true;
            EnqueueWarning(world, room, DeactivationGraceDays);
        }
        if (daysLeft <= 7 && !state.Warning7Sent)
        {
            state.Warning7Sent = true;
            EnqueueWarning(world, room, 7);
        }
        if (daysLeft <= 3 && !state.Warning3Sent)
        {
            state.Warning3Sent = true;
            EnqueueWarning(world, room, 3);
        }
    }

    static void CheckDue(GameWorld world, PlacedStructure room, WarheadSiloMaintenanceState state)
    {
        // A scheduled start that has arrived opens maintenance, and a schedule still pending
        // suppresses all overdue handling.
        if (state.ScheduledStartMinute != null && world.GameMinute >= state.ScheduledStartMinute.Value)
        {
            BeginMaintenance(world, room, state);
            return;
        }
        if (state.ScheduledStartMinute != null)
            return;

        if (world.GameMinute < state.NextDueMinute)
            return;

        var daysLate = (world.GameMinute - state.NextDueMinute) / 1440f;
        // Once 14 or more days late, the silo is deactivated a single time, with one event and one
        // broadcast.
        if (daysLate >= DeactivationGraceDays)
        {
            if (!state.Deactivated)
            {
                state.Deactivated = true;
                world.AddEvent("弹头维护", $"{GetSiloLabel(room)} 长期未检修，弹头已失效。须排程恢复检修后方可发射。",
                    GameEventSeverity.Critical);
                CassieAlertHelper.Broadcast(world, "RNW-MNT-02", CassiePriority.Critical,
                    $"Warhead silo {GetSiloLabel(room)} deactivated due to missed maintenance.",
                    $"rnw:mnt:dead:{room.InstanceId}", 720, 5f);
            }
            return;
        }

        // Below the grace period, a reminder is added only on ticks that land exactly on a
        // multiple of 1440 minutes.
        if (world.GameMinute % 1440 == 0)
            world.AddEvent("弹头维护", $"{GetSiloLabel(room)} 检修逾期 {(int)daysLate} 日。发射存在误射风险，请立即排程。",
                GameEventSeverity.Warning);
    }

    static void BeginMaintenance(GameWorld world, PlacedStructure room, WarheadSiloMaintenanceState state)
    {
        // 3 days is 4320 minutes, cut to 3672 when any non-evacuated engineer exists. Clearing
        // Deactivated here is how a recovery schedule reactivates a silo.
        var durationMinutes = MaintenanceDurationDays * 24 * 60;
        var engineersOnSite = world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer && !p.Evacuated) >= 1;
        if (engineersOnSite)
            durationMinutes = (int)(durationMinutes * 0.85);

        state.InMaintenanceUntilMinute = world.GameMinute + durationMinutes;
        state.ScheduledStartMinute = null;
        state.Deactivated = false;
        state.Warning14Sent = state.Warning7Sent = state.Warning3Sent = false;

        world.AddEvent("弹头维护", $"{GetSiloLabel(room)} 进入计划检修窗口。",
            GameEventSeverity.Warning);
    }

    /// <summary>
    /// Priority rises to Warning for the 3-day notice. The key combines the day count and the silo
    /// id, so each notice level has its own key per silo.
    /// </summary>
    static void EnqueueWarning(GameWorld world, PlacedStructure room, int days)
    {
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "RNW-MNT-01",
            Headline = "注意。",
            Message = $"{GetSiloLabel(room)} 须在 {days} 游戏日内完成检修排程（提前 {ScheduleLeadDays} 日申报）。",
            Priority = days <= 3 ? CassiePriority.Warning : CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, $"rnw:mnt:warn:{days}:{room.InstanceId}", 1440);
    }

    /// <summary>
    /// Returns null when no room with this id exists, and ApplyMisfire then raises only a generic
    /// event.
    /// </summary>
    static string? ResolveSiloSectorKey(GameWorld world, Guid siloRoomId)
    {
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.InstanceId != siloRoomId)
                continue;
            return SectorHelper.BuildSectorKeyForStructure(world, room, floor);
        }
        return null;
    }

    /// <summary>
    /// Strips the definition prefix and upper-cases the rest, so "room.warhead.silo.alpha" gives
    /// "ALPHA silo".
    /// </summary>
    static string GetSiloLabel(PlacedStructure room)
        => room.DefinitionId.Replace("room.warhead.silo.", "", StringComparison.Ordinal).ToUpperInvariant() + " silo";
}
