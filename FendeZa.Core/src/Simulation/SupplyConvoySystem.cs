/*
 * Runs the monthly supply convoy as a small state machine kept in world.Logistics.Convoy. An Idle
 * convoy is scheduled for the next 30-day boundary. Once its arrival minute passes, one random
 * roll decides between a delay, an ambush, a reroute or a normal delivery, and DeliverCargo adds
 * the cargo to stocks capped by LogisticsSystem.GetStockCap, then schedules the next run. A
 * delayed convoy returns to Scheduled, with arrival set to the current minute, once the delay
 * ends. Announcements go through CASSIE with a per-code cooldown.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Minute fields use -1 for "not set". The default cargo matches BaseFood and BaseMedical.
/// </summary>
public sealed class SupplyConvoyState
{
    public SupplyConvoyPhase Phase { get; set; }
    public long NextArrivalMinute { get; set; } = -1;
    public long DelayedUntilMinute { get; set; } = -1;
    public int PendingFood { get; set; } = 40;
    public int PendingMedical { get; set; } = 25;
    public int PendingWater { get; set; }
    public string? LastEventNote { get; set; }

    /// <summary>
    /// Returns the convoy to Idle, so the next Update schedules a new arrival from the current
    /// minute.
    /// </summary>
    public void Reset()
    {
        Phase = SupplyConvoyPhase.Idle;
        NextArrivalMinute = -1;
        DelayedUntilMinute = -1;
        PendingFood = 40;
        PendingMedical = 25;
        PendingWater = 0;
        LastEventNote = null;
    }
}

public static class SupplyConvoySystem
{
    private const long MinutesPerDay = 1440;
    private const long ConvoyIntervalMinutes = 43200; // 30 game days
    private const int BaseFood = 40;
    private const int BaseMedical = 25;
    /// <summary>
    /// Six game hours must pass before the same announcement code can be queued again.
    /// </summary>
    private const int CooldownMinutes = 360;

    /// <summary>
    /// Arrival checks compare absolute GameMinute values, so a large tick still triggers at most
    /// one arrival per call.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random? rng = null)
    {
        // Without a supplied generator, the seed comes from the current minute, so two calls in
        // the same minute roll identically.
        rng ??= new Random((int)(world.GameMinute % int.MaxValue));
        SupplyConvoyState convoy = world.Logistics.Convoy;

        if (convoy.Phase == SupplyConvoyPhase.Idle)
        {
            // Scheduling and arrival never happen in the same call, because this returns right
            // away.
            ScheduleNextConvoy(world);
            return;
        }

        if (convoy.Phase == SupplyConvoyPhase.Delayed)
        {
            if (world.GameMinute >= convoy.DelayedUntilMinute)
            {
                convoy.Phase = SupplyConvoyPhase.Scheduled;
                // The overdue arrival is handled on the next Update, since this branch returns
                // first.
                convoy.NextArrivalMinute = world.GameMinute;
            }

            return;
        }

        if (convoy.Phase == SupplyConvoyPhase.Scheduled && world.GameMinute >= convoy.NextArrivalMinute)
            ProcessArrival(world, rng);
    }

    /// <summary>
    /// Resets the pending cargo to base amounts and discards any delay or earlier reduction.
    /// </summary>
    public static void ScheduleNextFromCrisis(GameWorld world)
    {
        ScheduleNextConvoy(world);
    }

    private static void ScheduleNextConvoy(GameWorld world)
    {
        SupplyConvoyState convoy = world.Logistics.Convoy;
        // Rounds up to the next multiple of 43200; for example, minute 50000 becomes 86400, and
        // exactly 43200 also becomes 86400.
        long next = ((world.GameMinute / ConvoyIntervalMinutes) + 1) * ConvoyIntervalMinutes;
        if (next <= world.GameMinute)
            next = world.GameMinute + ConvoyIntervalMinutes;

        convoy.Phase = SupplyConvoyPhase.Scheduled;
        convoy.NextArrivalMinute = next;
        convoy.PendingFood = BaseFood;
        convoy.PendingMedical = BaseMedical;
        convoy.PendingWater = 0;
        convoy.LastEventNote = null;
    }

    private static void ProcessArrival(GameWorld world, Random rng)
    {
        // While an ambush crisis blocks delivery, the phase stays Scheduled with an arrival time
        // already past, so each Update tries again.
        if (ConvoyAmbushCrisisSystem.IsBlockingDelivery(world))
            return;

        SupplyConvoyState convoy = world.Logistics.Convoy;
        double roll = rng.NextDouble();

        // The single roll splits like this: below 0.18 is a delay (18%), 0.18 up to 0.28 is an
        // ambush unless an ambush crisis is active (10%), and everything below 0.38 after that is
        // a reroute. With a crisis active, a roll of 0.25 lands on the reroute.
        if (roll < 0.18)
        {
            convoy.Phase = SupplyConvoyPhase.Delayed;
            // The upper bound is exclusive, so the delay is 3 to 7 days and the cargo is kept.
            int days = rng.Next(3, 8);
            convoy.DelayedUntilMinute = world.GameMinute + days * MinutesPerDay;
            convoy.LastEventNote = $"船期延迟 {days} 游戏日";
            world.AddEvent("后勤补给", $"基金会补给船受全球物流事件影响，预计延迟 {days} 日抵达。",
                GameEventSeverity.Warning);
            Announce(world, "LOG-SHP-01", "基金会补给船延迟。请启用本地储备与 MTF 补给。", CassiePriority.Warning);
            return;
        }

        if (roll < 0.28 && !ConvoyAmbushCrisisSystem.IsActive(world))
        {
            convoy.Phase = SupplyConvoyPhase.Ambushed;
            // Truncating 70% turns 40 food into 28 and 25 medical into 17.
            convoy.PendingFood = (int)(convoy.PendingFood * 0.7);
            convoy.PendingMedical = (int)(convoy.PendingMedical * 0.7);
            convoy.LastEventNote = "运输车队遇袭，部分物资损失";
            world.AddEvent("后勤补给", "补给运输车队遇袭，到货量减少约 30%。", GameEventSeverity.Warning);
            Announce(world, "LOG-SHP-03", "补给车队遇袭。到货量减少。请评估库存。", CassiePriority.Critical);
        }
        else if (roll < 0.38)
        {
            // Only food is halved, for example 40 to 20; medical arrives in full.
            convoy.PendingFood = (int)(convoy.PendingFood * 0.5);
            convoy.LastEventNote = "改道：仅医疗物资抵达";
            world.AddEvent("后勤补给", "补给船改道，本次仅医疗耗材全额抵达，口粮减半。",
                GameEventSeverity.Info);
        }

        DeliverCargo(world);
    }

    private static void DeliverCargo(GameWorld world)
    {
        SupplyConvoyState convoy = world.Logistics.Convoy;
        // One cap applies to food, medical and water. Stock already above the cap is cut down to
        // it by Math.Min.
        int cap = LogisticsSystem.GetStockCap(world);
        world.FoodRations = Math.Min(cap, world.FoodRations + convoy.PendingFood);
        world.Logistics.MedicalSupplies = Math.Min(cap, world.Logistics.MedicalSupplies + convoy.PendingMedical);
        // Receives the medical amount after any ambush reduction.
        Scp178GogglesSystem.OnConvoyArrival(world, convoy.PendingMedical);
        FendeZa.Core.Mtf.MtfSupplySystem.OnConvoyArrival(world);
        if (convoy.PendingWater > 0)
            world.CleanWater = Math.Min(cap, world.CleanWater + convoy.PendingWater);

        world.AddEvent("后勤补给",
            $"基金会月度物资船抵达：口粮 +{convoy.PendingFood}，医疗耗材 +{convoy.PendingMedical}。",
            GameEventSeverity.Info);

        Announce(world, "LOG-SHP-02", "基金会补给船抵达。物资已入库。", CassiePriority.Attention);

        // Arrived lasts only until ScheduleNextConvoy, which sets Scheduled and clears the note.
        convoy.Phase = SupplyConvoyPhase.Arrived;
        convoy.LastEventNote = "已抵达";
        ScheduleNextConvoy(world);
    }

    private static void Announce(GameWorld world, string code, string message, CassiePriority priority)
    {
        string key = "log:shp:" + code;
        // The cooldown is checked and marked before the announcement is queued, so a repeat of the
        // same code within 360 minutes is dropped.
        if (world.Cassie.IsOnResponseCooldown(key, world.GameMinute, CooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown(key, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = priority == CassiePriority.Attention ? "通知。" : "警告。",
            Message = message,
            Priority = priority,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, key, CooldownMinutes);
    }

    public static string GetStatusLabel(GameWorld world)
    {
        SupplyConvoyState c = world.Logistics.Convoy;
        // Day counts use integer division and truncate, so 1.9 days remaining shows as 1.
        return c.Phase switch
        {
            SupplyConvoyPhase.Delayed => $"船期延迟 — 预计 {(c.DelayedUntilMinute - world.GameMinute) / MinutesPerDay} 日后抵达",
            SupplyConvoyPhase.Scheduled => $"下一船期 — {(c.NextArrivalMinute - world.GameMinute) / MinutesPerDay} 日后",
            SupplyConvoyPhase.Ambushed => "上一船期遇袭 — 部分物资损失",
            SupplyConvoyPhase.Arrived => c.LastEventNote ?? "最近船期已抵达",
            _ => "船期调度中"
        };
    }
}
