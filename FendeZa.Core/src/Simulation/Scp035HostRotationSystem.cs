/*
 * Tracks one SCP-035 host record per containment room, stored in world.Scp035Hosts under the
 * room's instance id as a string. Update runs once per game day for each powered, non-breached
 * room holding scp-035: it fills an empty host slot, runs the medic health check and applies
 * mental spread on set overdue days. TryRotateHost is gated by CanRotateHost staffing; it swaps
 * the host and resets the due day, health and check day. GetBreachRiskMultiplier and
 * GetStatusLabel read the same record, and every entry point goes through GetOrCreate.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-035「像你一样思考」宿主轮换与精神扩散循环。
/// </summary>
public static class Scp035HostRotationSystem
{
    private const string Scp035Id = "scp-035";
    private const int BaseRotationDays = 14;
    private const int ExtendedRotationDays = 18;
    private const int HealthCheckIntervalDays = 3;
    private const float ProximityRange = 200f;

    /// <summary>
    /// Creates the record on first access, including from read-only callers such as GetStatusLabel.
    /// The first due day is today plus 14 whatever the display state, so the 18-day period only
    /// applies after a rotation.
    /// </summary>
    public static Scp035HostState GetOrCreate(GameWorld world, PlacedStructure room)
    {
        var key = room.InstanceId.ToString();
        if (!world.Scp035Hosts.TryGetValue(key, out var state))
        {
            state = new Scp035HostState
            {
                RoomId = room.InstanceId,
                RotationDueDay = world.GameDay + BaseRotationDays
            };
            world.Scp035Hosts[key] = state;
        }

        return state;
    }

    public static void OnScpAssigned(GameWorld world, PlacedStructure room, string scpId)
    {
        if (scpId != Scp035Id) return;
        var state = GetOrCreate(world, room);
        if (state.CurrentHostPersonId == null)
            AssignHost(world, room, state);
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // The daily tick fires only when GameMinute lands exactly on a multiple of 1440; a step
        // that jumps past one skips that day.
        if (world.GameMinute % 1440 != 0) return;

        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp035Id) continue;
            if (room.ContainmentStatus == ContainmentStatus.Breach) continue;
            if (!room.Powered) continue;

            var state = GetOrCreate(world, room);
            var hasSealedDisplay = HasSealedDisplay(world, room);

            if (state.CurrentHostPersonId == null)
                AssignHost(world, room, state);

            UpdateHealthCheck(world, room, state);

            // Example with due day 20: day 23 gives overdue 3 and one spread; days 27, 29, 31…
            // spread again; days 21, 22, 24–26 and even days from 28 on do not.
            if (world.GameDay >= state.RotationDueDay)
            {
                // Recomputed every tick while overdue, so the spread schedule below reads the
                // current day's count.
                state.OverdueDays = world.GameDay - state.RotationDueDay;
                if (state.OverdueDays == 3)
                    ApplyMentalSpread(world, room, state, rng);
                else if (state.OverdueDays >= 7 && (state.OverdueDays - 7) % 2 == 0)
                    ApplyMentalSpread(world, room, state, rng);
            }
            else
            {
                // Resetting here means a later due-date extension clears the overdue-driven risk
                // multiplier straight away.
                state.OverdueDays = 0;
            }
        }
    }

    public static float GetBreachRiskMultiplier(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp035Id) return 1f;
        var state = GetOrCreate(world, room);
        // Overdue is checked before health, so low health only counts when overdue is under 3. For
        // example, overdue 4 with health 10 gives 1.4, not 1.5.
        if (state.OverdueDays >= 7) return 2f;
        if (state.OverdueDays >= 3) return 1.4f;
        if (state.HostHealthPercent < 30) return 1.5f;
        return 1f;
    }

    public static bool CanRotateHost(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp035Id) return false;
        // Both counts use CountStaffNear's 200-unit radius and ignore floor, so staff on any floor
        // within that distance qualify.
        return CountStaffNear(world, room, PersonnelType.Security) >= 2
               && CountStaffNear(world, room, PersonnelType.Medic) >= 1;
    }

    public static bool TryRotateHost(GameWorld world, PlacedStructure room)
    {
        if (!CanRotateHost(world, room)) return false;

        var state = GetOrCreate(world, room);
        // Release must run before AssignHost so the old host's penalties apply and the slot is
        // null while a new host is chosen.
        ReleaseHost(world, state);
        AssignHost(world, room, state);
        var extended = HasSealedDisplay(world, room);
        // Extended means the MemeticHazard measure is satisfied: due in 18 days instead of 14.
        state.RotationDueDay = world.GameDay + (extended ? ExtendedRotationDays : BaseRotationDays);
        state.OverdueDays = 0;
        state.HostHealthPercent = 100;
        state.LastHealthCheckDay = world.GameDay;
        world.AddEvent("035 宿主轮换", "SCP-035 面具宿主已完成轮换与健康评估。",
            GameEventSeverity.Info, GameEventCategory.Containment);
        return true;
    }

    public static string GetStatusLabel(GameWorld world, PlacedStructure room)
    {
        var state = GetOrCreate(world, room);
        // A host id that no longer matches any staff member shows as "未知"; a null id shows as
        // "无宿主".
        var host = state.CurrentHostPersonId is { } id
            ? world.Personnel.FirstOrDefault(p => p.Id == id)?.Name ?? "未知"
            : "无宿主";
        if (state.OverdueDays > 0)
            return $"宿主 {host} · 健康 {state.HostHealthPercent}% · 轮换逾期 {state.OverdueDays} 日";
        // Clamped so a due day already passed (overdue count not yet refreshed by the daily tick)
        // shows 0 rather than a negative count.
        var daysUntilDue = Math.Max(0, state.RotationDueDay - world.GameDay);
        return $"宿主 {host} · 健康 {state.HostHealthPercent}% · {daysUntilDue} 日后轮换";
    }

    private static void AssignHost(GameWorld world, PlacedStructure room, Scp035HostState state)
    {
        // Prefers the non-evacuated, unpossessed D-class with the lowest MentalState. If neither
        // query finds anyone, the host stays null and Update retries on the next daily tick.
        var volunteer = world.Personnel
            .Where(p => p.Type == PersonnelType.DClass && !p.Evacuated && !p.PossessedBy035)
            .OrderBy(p => p.MentalState)
            .FirstOrDefault();
        if (volunteer != null)
        {
            state.CurrentHostPersonId = volunteer.Id;
            return;
        }

        // The scientist fallback does not filter on PossessedBy035, and choosing one opens an
        // ethics research-oversight case.
        var fallback = world.Personnel
            .Where(p => p.Type == PersonnelType.Scientist && !p.Evacuated)
            .OrderBy(p => p.MentalState)
            .FirstOrDefault();
        if (fallback != null)
        {
            state.CurrentHostPersonId = fallback.Id;
            EthicsSystem.OpenResearchOversight(world, Scp035Id, "SCP-035 科研志愿者宿主");
        }
    }

    private static void ReleaseHost(GameWorld world, Scp035HostState state)
    {
        if (state.CurrentHostPersonId is not { } hostId) return;
        var host = world.Personnel.FirstOrDefault(p => p.Id == hostId);
        if (host == null) return;
        // A host at MentalState 12 drops to 0, not -8; only D-class with positive health also lose
        // 15 Health.
        host.MentalState = Math.Max(0f, host.MentalState - 20f);
        if (host.Type == PersonnelType.DClass && host.Health > 0)
            host.Health = Math.Max(0f, host.Health - 15f);
        state.CurrentHostPersonId = null;
    }

    private static void UpdateHealthCheck(GameWorld world, PlacedStructure room, Scp035HostState state)
    {
        // LastHealthCheckDay advances only when a medic is near. Without one, every daily tick
        // from the third day on costs 15%: last check on day 0 gives 85 on day 3 and 0 by day 9.
        if (world.GameDay - state.LastHealthCheckDay < HealthCheckIntervalDays) return;

        if (CountStaffNear(world, room, PersonnelType.Medic) >= 1)
        {
            state.LastHealthCheckDay = world.GameDay;
            state.HostHealthPercent = Math.Min(100, state.HostHealthPercent + 5);
            return;
        }

        state.HostHealthPercent = Math.Max(0, state.HostHealthPercent - 15);
        // At 0 the host is marked possessed and loses 35 MentalState. A breach fires only if
        // scp-035 has a registry definition.
        if (state.HostHealthPercent <= 0 && state.CurrentHostPersonId is { } hostId)
        {
            var host = world.Personnel.FirstOrDefault(p => p.Id == hostId);
            if (host != null)
            {
                host.PossessedBy035 = true;
                host.MentalState = Math.Max(0f, host.MentalState - 35f);
            }

            var scp = world.ScpRegistry.Get(Scp035Id);
            if (scp != null)
                ScpBreachRouter.TriggerBreach(world, room, Scp035Id, "SCP-035 宿主健康监测失败，面具失控。");
        }
    }

    private static void ApplyMentalSpread(GameWorld world, PlacedStructure room, Scp035HostState state, Random rng)
    {
        // Guards against a second spread on the same game day.
        if (state.LastMentalSpreadDay == world.GameDay) return;
        state.LastMentalSpreadDay = world.GameDay;

        var floor = world.GetStructureFloor(room.InstanceId);
        foreach (var staff in world.Personnel.Where(p => !p.Evacuated && p.Floor == floor))
        {
            // Spread reaches same-floor staff within 350 units, wider than the 200-unit staffing
            // radius.
            if (RoomProximityHelper.DistanceToRoom(world, staff, room) > 350f) continue;
            // Each staff member rolls separately: a multiplier of 1 gives 35%. A multiplier of
            // about 2.86 or more makes every roll hit, because NextDouble is below 1.
            var spreadChance = 0.35 * JointResearchSystem.Get035MentalSpreadMultiplier(world);
            if (rng.NextDouble() > spreadChance) continue;
            staff.MentalState = Math.Max(0f, staff.MentalState - 8f);
        }

        // The CASSIE warning repeats on each spread from overdue day 7, but the memetic compliance
        // case opens only on exactly day 7.
        if (state.OverdueDays >= 7)
        {
            CassieAlertHelper.Broadcast(world, "HST-035-01", CassiePriority.Warning,
                "SCP-035 host rotation overdue. Psychic contamination spreading.", "hst:035:01", 1440, 5f);
            if (state.OverdueDays == 7)
                EthicsSystem.OpenMemeticComplianceCase(world, "SCP-035");
        }
    }

    private static bool HasSealedDisplay(GameWorld world, PlacedStructure room)
    {
        var satisfied = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, Scp035Id);
        return satisfied.HasFlag(ScpBehaviorFlags.MemeticHazard);
    }

    private static int CountStaffNear(GameWorld world, PlacedStructure room, PersonnelType type)
    {
        return world.Personnel.Count(p =>
            p.Type == type
            && !p.Evacuated
            && RoomProximityHelper.DistanceToRoom(world, p, room) < ProximityRange);
    }
}
