/*
 * Manages the goggles stock that gates SCP-178 observation tests and the penalties when that stock
 * runs dry. Stock lives in world.Logistics: InitializeNewGame seeds it, convoys and object
 * recovery add to it up to capacity, and TryConsumeForTest takes one per test. Update runs only
 * while SCP-178 is securely contained; it counts zero-stock days and suspends testing after three,
 * and TryConsumeForTest then refuses tests. An empty stock without a suspension instead harms a
 * staff member through ApplyNoGogglesIncident. The wearers recorded for each test feed
 * GetActiveWearer and are cleared on recovery.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-178 护目镜库存与观察禁令。</summary>
public static class Scp178GogglesSystem
{
    private const string Scp178Id = "scp-178";
    private const int BaseStock = 8;
    private const int MaxStock = 16;
    private const int LowStockThreshold = 2;
    private const int ZeroStockSuspendDays = 3;

    public static void InitializeNewGame(GameWorld world)
    {
        world.Logistics.Scp178GogglesStock = BaseStock;
        world.Logistics.Scp178GogglesCapacity = MaxStock;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!Is178Contained(world))
            return;

        if (world.Logistics.Scp178GogglesStock <= 0)
        {
            // Days are counted only on ticks that land exactly on a multiple of 1440 minutes. A
            // tick stride that skips the day boundary never advances the counter.
            if (world.GameMinute % 1440 == 0)
                world.Logistics.Scp178ZeroStockDays++;
        }
        else
        {
            // Any positive stock resets the count and lifts a suspension at once.
            world.Logistics.Scp178ZeroStockDays = 0;
            world.Logistics.Scp178TestsSuspended = false;
        }

        if (world.Logistics.Scp178ZeroStockDays >= ZeroStockSuspendDays)
            world.Logistics.Scp178TestsSuspended = true;

        // The threshold is inclusive and also covers zero stock. The alert repeats at each day
        // boundary while stock stays at 2 or below.
        if (world.Logistics.Scp178GogglesStock <= LowStockThreshold && world.GameMinute % 1440 == 0)
        {
            CassieAlertHelper.Broadcast(world, "EQP-178-01", CassiePriority.Warning,
                "SCP-178 protective goggles stock critical. Observation protocol at risk.", "eqp:178:01", 1440);
        }
    }

    public static bool Is178Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp178Id && r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    public static bool TryConsumeForTest(GameWorld world, string scpId, StaffMember? wearer = null)
    {
        // Other SCP ids need no goggles, so the call succeeds without touching stock.
        if (scpId != Scp178Id)
            return true;
        if (world.Logistics.Scp178TestsSuspended)
            return false;

        if (world.Logistics.Scp178GogglesStock > 0)
        {
            world.Logistics.Scp178GogglesStock--;
            if (wearer != null)
            {
                world.Scp178ActiveWearers.Add(new Scp178WearerEntry
                {
                    PersonId = wearer.Id,
                    AssignedMinute = world.GameMinute,
                });
            }
            return true;
        }

        // This is reached only when stock is at or below zero and testing is not yet suspended.
        ApplyNoGogglesIncident(world);
        return false;
    }

    public static StaffMember? GetActiveWearer(GameWorld world)
    {
        // The most recently added entry counts as the active wearer. The method returns null if
        // that person is evacuated or absent from Personnel.
        var entry = world.Scp178ActiveWearers.LastOrDefault();
        if (entry == null)
            return null;
        return world.Personnel.FirstOrDefault(p => p.Id == entry.PersonId && !p.Evacuated);
    }

    public static float GetBreachRiskMultiplier(GameWorld world, string scpId)
    {
        if (scpId != Scp178Id)
            return 1f;
        if (world.Logistics.Scp178GogglesStock <= 0)
            return 2f;
        return 1f;
    }

    public static void OnConvoyArrival(GameWorld world, int medicalBonus)
    {
        // Example: with medical priority active and a bonus of 25, the delivery is 2 - 1 + 1 = 2.
        // With stock 15 and capacity 16, the total is clamped to 16.
        var stock = 2;
        if (world.Logistics.MedicalPriorityActive)
            stock = Math.Max(0, stock - 1);
        stock += medicalBonus > 20 ? 1 : 0;
        world.Logistics.Scp178GogglesStock = Math.Min(world.Logistics.Scp178GogglesCapacity,
            world.Logistics.Scp178GogglesStock + stock);
    }

    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp178ActiveWearers.Clear();
        world.Logistics.Scp178GogglesStock = Math.Min(world.Logistics.Scp178GogglesCapacity,
            world.Logistics.Scp178GogglesStock + 1);
        foreach (var p in world.Personnel.Where(p => p.ViolentEpisode))
            p.ViolentEpisode = false;
    }

    public static string GetStockLabel(GameWorld world) =>
        $"{world.Logistics.Scp178GogglesStock}/{world.Logistics.Scp178GogglesCapacity}";

    public static string GetMeasureComplianceLabel(GameWorld world)
    {
        if (world.Logistics.Scp178GogglesStock <= 0)
            return "措施失效 · 护目镜库存 0";
        if (world.Logistics.Scp178GogglesStock <= LowStockThreshold)
            return $"措施临界 · {GetStockLabel(world)}";
        return $"措施合规 · {GetStockLabel(world)}";
    }

    private static void ApplyNoGogglesIncident(GameWorld world)
    {
        // Prefers the first non-evacuated D-class and falls back to any non-evacuated person. If
        // nobody is available, the whole incident is skipped, including the audit penalty.
        var wearer = world.Personnel.FirstOrDefault(p =>
            p.Type == PersonnelType.DClass && !p.Evacuated) ?? world.Personnel.FirstOrDefault(p => !p.Evacuated);
        if (wearer == null)
            return;

        wearer.ViolentEpisode = true;
        wearer.Health = Math.Max(0f, wearer.Health - 25f);
        wearer.MentalState = Math.Max(0f, wearer.MentalState - 20f);
        wearer.State = PersonnelState.Medical;
        world.AddEvent("178 眼镜规程", $"{wearer.Name} 在无护目镜情况下观察 SCP-178，出现自伤行为。",
            Events.GameEventSeverity.Critical);
        AuditSystem.AdjustRating(world, -3, "SCP-178 护目镜库存耗尽");
    }
}
