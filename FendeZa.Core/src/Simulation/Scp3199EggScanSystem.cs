/*
 * Keeps one egg-activity record per room assigned "scp-3199", stored in world.Scp3199Eggs under
 * the room's instance id as a string and created on first use by any public method. Once per game
 * day, Update raises activity for rooms that are not breached, based on overdue scans, lost power
 * and contaminated neighbours. It then derives a hatch stage and sends alerts. At critical
 * activity it hands the record to Scp3199HatchSystem and may trigger a breach. TryExecuteScan is
 * the way to lower activity: it needs power, a satisfied containment flag and a nearby scientist,
 * and it resets the schedule and the hatch state.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp3199EggScanSystem
{
    private const string Scp3199Id = "scp-3199";
    /// <summary>
    /// The scan deadline is set this many days after creation or after each successful scan.
    /// </summary>
    private const int ScanIntervalDays = 7;
    private const int HighActivityThreshold = 75;
    /// <summary>
    /// At or above 90, the hatch stage is left to Scp3199HatchSystem, which checks the same value
    /// of 90.
    /// </summary>
    private const int CriticalActivityThreshold = 90;

    /// <summary>
    /// Read-only callers such as GetStatusLabel also create the record, with its first scan due 7
    /// days from the current day.
    /// </summary>
    public static Scp3199EggState GetOrCreate(GameWorld world, PlacedStructure room)
    {
        string key = room.InstanceId.ToString();
        if (!world.Scp3199Eggs.TryGetValue(key, out Scp3199EggState state)) {
            state = new Scp3199EggState {
                RoomId = room.InstanceId,
                NextScanDueDay = world.GameDay + ScanIntervalDays
            };
            world.Scp3199Eggs[key] = state;
        }

        return state;
    }

    public static void OnScpAssigned(GameWorld world, PlacedStructure room, string scpId)
    {
        if (scpId != Scp3199Id) {
            return;
        }

        GetOrCreate(world, room);
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Processes rooms only on minutes divisible by 1440, once per game day, and only if Update
        // is called on that exact minute.
        if (world.GameMinute % 1440 != 0) {
            return;
        }

        foreach (PlacedStructure room in world.GetAllRooms()) {
            // Breached rooms are skipped, so their activity and schedule stay frozen until
            // containment returns.
            if (room.AssignedScpId != Scp3199Id || room.ContainmentStatus == ContainmentStatus.Breach) {
                continue;
            }

            Scp3199EggState state = GetOrCreate(world, room);
            ProcessDaily(world, room, state, rng);
        }
    }

    /// <summary>
    /// Uses the first matching case in priority order: an active mini-breach window gives 3,
    /// critical activity gives 2, an overdue scan gives 1.3, and anything else gives 1. Rooms
    /// without scp-3199 return 1 without creating a record.
    /// </summary>
    public static float GetBreachRiskMultiplier(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp3199Id) {
            return 1f;
        }

        Scp3199EggState state = GetOrCreate(world, room);
        if (state.MiniBreachWindowActive) {
            return 3f;
        }

        if (state.EggActivityPercent >= CriticalActivityThreshold) {
            return 2f;
        }

        if (state.OverdueScanDays > 0) {
            return 1.3f;
        }

        return 1f;
    }

    public static bool CanExecuteScan(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp3199Id || !room.Powered) {
            return false;
        }

        // The requirement counts as met when the room's satisfied measure flags include
        // AggressiveEntity.
        if (!HasCryoSuppression(world, room)) {
            return false;
        }

        // Needs at least one scientist who is not evacuated and is within 220 distance units of
        // the room.
        return CountScientistsNear(world, room) >= 1;
    }

    public static bool TryExecuteScan(GameWorld world, PlacedStructure room)
    {
        if (!CanExecuteScan(world, room)) {
            return false;
        }

        Scp3199EggState state = GetOrCreate(world, room);
        state.LastScanDay = world.GameDay;
        state.NextScanDueDay = world.GameDay + ScanIntervalDays;
        state.OverdueScanDays = 0;
        // Removes 15 to 34 points, floored at 0, using Random.Shared rather than the rng passed to
        // Update; for example, 92 minus 20 gives 72.
        state.EggActivityPercent = Math.Max(0, state.EggActivityPercent - Random.Shared.Next(15, 35));
        state.MiniBreachWindowActive = false;
        // The hatch countdown and stage are cleared even if activity is still 90 or more; the next
        // daily pass rebuilds them from the activity level.
        Scp3199HatchSystem.ResetHatchState(state);
        world.AddEvent("3199 卵扫描", $"SCP-3199 卵活性扫描完成：{state.EggActivityPercent}%", GameEventSeverity.Info);
        return true;
    }

    public static string GetStatusLabel(GameWorld world, PlacedStructure room)
    {
        Scp3199EggState state = GetOrCreate(world, room);
        string hatchSuffix = state.HatchCountdownHours > 0
            ? $" · {Scp3199HatchSystem.GetHatchStageLabel(state)} {state.HatchCountdownHours}h"
            : "";
        if (state.OverdueScanDays > 0) {
            return $"卵活性 {state.EggActivityPercent}% · 扫描逾期 {state.OverdueScanDays} 日{hatchSuffix}";
        }

        // On the due day itself OverdueScanDays is still 0, so the label shows "0 days until scan"
        // rather than an overdue message.
        int daysLeft = Math.Max(0, state.NextScanDueDay - world.GameDay);
        return $"卵活性 {state.EggActivityPercent}% · {daysLeft} 日后扫描{hatchSuffix}";
    }

    private static void ProcessDaily(GameWorld world, PlacedStructure room, Scp3199EggState state, Random rng)
    {
        // Activity rises by 3 on the due day and on every later unscanned day, but the audit
        // penalty starts the day after. For example, with a due day of 14, day 16 gives 2 overdue
        // days, 3 more activity and a rating change of -2.
        if (world.GameDay >= state.NextScanDueDay) {
            state.OverdueScanDays = world.GameDay - state.NextScanDueDay;
            state.EggActivityPercent = Math.Min(100, state.EggActivityPercent + 3);
            if (state.OverdueScanDays > 0) {
                AuditSystem.AdjustRating(world, -2, "SCP-3199 卵扫描逾期");
            }
        }

        // An unpowered room adds 8 more each day, capped at 100, so an overdue, unpowered room
        // gains 11 per day before contamination is added.
        if (!room.Powered) {
            state.EggActivityPercent = Math.Min(100, state.EggActivityPercent + 8);
        }

        ApplyCrossContaminationBoost(world, room, state);

        // Patterns are checked top-down: 90 and above keeps the stage set by the hatch system,
        // 75–89 gives 2, 50–74 gives 1, and below 50 gives 0.
        state.HatchStage = state.EggActivityPercent switch {
            >= CriticalActivityThreshold => state.HatchStage,
            >= HighActivityThreshold => 2,
            >= 50 => 1,
            _ => 0
        };

        // The 720-minute gap is shorter than the once-a-day call rate, so in practice this alert
        // can fire on every daily pass while activity stays at 75 or more.
        if (state.EggActivityPercent >= HighActivityThreshold && world.GameMinute - state.LastHighActivityAlertMinute > 720) {
            state.LastHighActivityAlertMinute = world.GameMinute;
            CassieAlertHelper.Broadcast(
                world,
                "EGG-3199-01",
                CassiePriority.Warning,
                "SCP-3199 egg activity elevated. Pre-breach incubation warning.",
                "egg:3199:01",
                cooldownMinutes: 720);
        }

        // OnCriticalActivity must run before TickHatchDaily so the 72-hour countdown exists before
        // the first 24 hours are taken off. The 8% breach roll also requires scp-3199 to be in the
        // registry.
        if (state.EggActivityPercent >= CriticalActivityThreshold) {
            state.MiniBreachWindowActive = true;
            Scp3199HatchSystem.OnCriticalActivity(world, room, state);
            Scp3199HatchSystem.TickHatchDaily(world, room, state, rng);
            if (rng.NextDouble() < 0.08 && world.ScpRegistry.Get(Scp3199Id) != null) {
                ScpBreachRouter.TriggerBreach(world, room, Scp3199Id, "SCP-3199 卵活性临界，孵化窗口突破收容。");
            }
        }
        else {
            // Between 75 and 89 the window closes but any countdown in progress is kept; only a
            // drop below 75 clears it.
            state.MiniBreachWindowActive = false;
            if (state.EggActivityPercent < HighActivityThreshold) {
                Scp3199HatchSystem.ResetHatchState(state);
            }
        }

        // Runs on every processed room, even though it acts on all juveniles in the world.
        Scp3199HatchSystem.UpdateJuvenileBounds(world);
    }

    private static void ApplyCrossContaminationBoost(
        GameWorld world,
        PlacedStructure room,
        Scp3199EggState state)
    {
        // Each reported issue counts separately: an scp-008 neighbour adds 2 and an scp-610
        // neighbour adds 1, each capped at 100.
        foreach (CrossContaminationIssue issue in ContainmentCrossContaminationSystem.GetIssuesForRoom(world, room, Scp3199Id)) {
            if (issue.NeighborScpId == "scp-008") {
                state.EggActivityPercent = Math.Min(100, state.EggActivityPercent + 2);
            }

            if (issue.NeighborScpId == "scp-610") {
                state.EggActivityPercent = Math.Min(100, state.EggActivityPercent + 1);
            }
        }
    }

    private static bool HasCryoSuppression(GameWorld world, PlacedStructure room)
        => ContainmentMeasureHelper.GetSatisfiedFlags(world, room, Scp3199Id)
            .HasFlag(ScpBehaviorFlags.AggressiveEntity);

    private static int CountScientistsNear(GameWorld world, PlacedStructure room)
        => world.Personnel.Count(p =>
            p.Type == PersonnelType.Scientist &&
            !p.Evacuated &&
            RoomProximityHelper.DistanceToRoom(world, p, room) < 220f);
}
