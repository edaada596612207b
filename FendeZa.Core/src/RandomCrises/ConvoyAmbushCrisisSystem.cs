/*
 * Runs a random supply-convoy ambush crisis. A daily roll may freeze the scheduled convoy's cargo
 * and mail a request for a response. The player's mailed choice, or a default when time runs out,
 * decides how much cargo survives and when it lands. ConvoyAmbushCrisisState, held on the world,
 * is the shared record: Update either triggers a crisis at a day boundary or, while Active, drives
 * it through ProcessActive. Choices pass through ApplyChoice into ApplyChoiceEffects, which sets
 * DeliveryMinute; DeliverCargo then adds the reduced cargo, ends the crisis and hands scheduling
 * back to the convoy system.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

/// <summary>Supply convoy ambush with timed response choices.</summary>
public sealed class ConvoyAmbushCrisisState
{
    /// <summary>
    /// Minute and day fields use -1 to mean not yet set; a LastCooldownDay of -1 lets TryTrigger
    /// skip the cooldown check.
    /// </summary>
    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long ChoiceDeadlineMinute { get; set; } = -1;
    public long DeliveryMinute { get; set; } = -1;
    public int LastCooldownDay { get; set; } = -1;
    public bool ChoiceTaken { get; set; }
    public ConvoyAmbushChoice Choice { get; set; }
    /// <summary>
    /// Copied from the convoy when the crisis starts, then cut by the chosen response before
    /// delivery.
    /// </summary>
    public int PendingFood { get; set; }
    public int PendingMedical { get; set; }
    public bool StartAlertSent { get; set; }
    public bool DeliveryProcessed { get; set; }

    /// <summary>
    /// Clears every field, including LastCooldownDay, so a reset state can trigger again without
    /// waiting out the 40-day cooldown.
    /// </summary>
    public void Reset()
    {
        Active = false;
        StartedMinute = -1;
        ChoiceDeadlineMinute = -1;
        DeliveryMinute = -1;
        LastCooldownDay = -1;
        ChoiceTaken = false;
        Choice = ConvoyAmbushChoice.None;
        PendingFood = 0;
        PendingMedical = 0;
        StartAlertSent = false;
        DeliveryProcessed = false;
    }
}

public static class ConvoyAmbushCrisisSystem
{
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.ConvoyAmbushCrisis.Active)
        {
            ProcessActive(world);
            return;
        }

        // New crises are only considered on exact day-boundary minutes, so a step that jumps past
        // the boundary minute rolls nothing that day.
        if (world.GameMinute % GameCalendar.MinutesPerDay != 0)
            return;

        TryTrigger(world, rng);
    }

    /// <summary>
    /// True from the trigger until DeliverCargo runs, because DeliverCargo clears Active and sets
    /// DeliveryProcessed together.
    /// </summary>
    public static bool IsBlockingDelivery(GameWorld world) =>
        world.ConvoyAmbushCrisis.Active && !world.ConvoyAmbushCrisis.DeliveryProcessed;

    public static bool IsActive(GameWorld world) => world.ConvoyAmbushCrisis.Active;

    /// <summary>
    /// Scales airdrop success by 0.8 while the crisis is active.
    /// </summary>
    public static float GetAirdropSuccessMultiplier(GameWorld world) =>
        world.ConvoyAmbushCrisis.Active
            ? 0.8f
            : 1f;

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.ConvoyAmbushCrisis.Active)
            return "";
        if (!world.ConvoyAmbushCrisis.ChoiceTaken)
        {
            // Integer division truncates, so 90 minutes left shows as 1h; Max clamps the value to
            // 0 once the deadline has passed but ProcessActive has not yet run.
            var hoursLeft = Math.Max(0, (world.ConvoyAmbushCrisis.ChoiceDeadlineMinute - world.GameMinute) / 60);
            return $"车队遇袭 · 待处置 · 剩余 {hoursLeft}h";
        }

        var daysLeft = Math.Max(0, (world.ConvoyAmbushCrisis.DeliveryMinute - world.GameMinute) / GameCalendar.MinutesPerDay);
        return $"车队遇袭 · {GetChoiceLabel(world.ConvoyAmbushCrisis.Choice)} · 预计 {daysLeft} 日后抵达";
    }

    /// <summary>
    /// Uses the same anomaly and infiltration thresholds that raise the trigger chance in
    /// TryTrigger.
    /// </summary>
    public static bool IsForecastCandidate(GameWorld world) =>
        world.ConvoyAmbushCrisis.Active ||
        world.GlobalAnomalyIndex >= 40f ||
        world.CiInfiltrationPressure >= 35f;

    /// <summary>
    /// Checks the mail against the live crisis before recording the choice on both the mail and the
    /// state; reason explains any refusal and is null on success.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, MailMessage mail, ConvoyAmbushChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsConvoyAmbushCrisis)
        {
            reason = "非车队遇袭函。";
            return false;
        }

        if (mail.ConvoyAmbushChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        if (!world.ConvoyAmbushCrisis.Active)
        {
            reason = "无活跃车队遇袭危机。";
            return false;
        }

        // Matching the mail's minute to StartedMinute ties the mail to this crisis, so an answer
        // sent through an earlier crisis's mail is refused.
        if (world.ConvoyAmbushCrisis.ChoiceTaken || mail.GameMinute != world.ConvoyAmbushCrisis.StartedMinute)
        {
            reason = "该处置已失效。";
            return false;
        }

        // Only the escort has a cost (35,000), and it is checked here before any state changes.
        if (choice == ConvoyAmbushChoice.MtfEscort &&
            world.Balance < 35000m)
        {
            reason = $"余额不足（需 ¥{35000m:N0}）。";
            return false;
        }

        mail.ConvoyAmbushChoiceTaken = true;
        mail.ConvoyAmbushChoiceKind = choice;
        ApplyChoice(world, choice, fromMail: true);
        return true;
    }

    private static void TryTrigger(GameWorld world, Random rng)
    {
        var crisis = world.ConvoyAmbushCrisis;
        // Trigger gates: day 15 or later, outside the 40-day cooldown, and the convoy still
        // scheduled with an arrival ahead of the current minute.
        if (world.GameDay < 15)
            return;
        if (world.GameDay - crisis.LastCooldownDay < 40 &&
            crisis.LastCooldownDay >= 0)
            return;

        var convoy = world.Logistics.Convoy;
        if (convoy.Phase != SupplyConvoyPhase.Scheduled || convoy.NextArrivalMinute <= world.GameMinute)
            return;

        // Counts whole days to arrival, truncated; 4.5 days counts as 4, which falls inside the
        // 3-to-5 window.
        var etaDays = (convoy.NextArrivalMinute - world.GameMinute) / GameCalendar.MinutesPerDay;
        if (etaDays is < 3 or > 5)
            return;

        // The base daily chance is 0.011, rising to 0.022 when both pressure thresholds are met,
        // before the coordinator scales it.
        var chance = 0.011;
        if (world.GlobalAnomalyIndex >= 40f)
            chance += 0.006;
        if (world.CiInfiltrationPressure >= 35f)
            chance += 0.005;

        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
        if (rng.NextDouble() >= chance)
            return;
        // The roll happens first, so the coordinator's once-a-day limit is only consulted when
        // this crisis would fire.
        if (!RandomCrisisTriggerCoordinator.CanTriggerNewCrisisToday(world))
            return;

        crisis.Active = true;
        crisis.StartedMinute = world.GameMinute;
        crisis.ChoiceDeadlineMinute = world.GameMinute + 2880L;
        crisis.DeliveryMinute = -1;
        // Stamping the cooldown at trigger time means the 40 days count from the start of the
        // crisis, not from its end.
        crisis.LastCooldownDay = world.GameDay;
        crisis.ChoiceTaken = false;
        crisis.Choice = ConvoyAmbushChoice.None;
        // Snapshot of the convoy's cargo; DeliverCargo adds this copy, not the convoy's own
        // figures.
        crisis.PendingFood = convoy.PendingFood;
        crisis.PendingMedical = convoy.PendingMedical;
        crisis.StartAlertSent = false;
        crisis.DeliveryProcessed = false;

        convoy.Phase = SupplyConvoyPhase.Delayed;
        // Parks the convoy as Delayed with a release minute far in the future; DeliverCargo later
        // marks it Arrived.
        convoy.DelayedUntilMinute = long.MaxValue / 2;
        convoy.LastEventNote = "运输车队遇袭，物资在途冻结";

        RandomCrisisTriggerCoordinator.MarkTriggeredToday(world);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.convoy.amb.{world.GameMinute}",
            Sender = "站点后勤部",
            Subject = "补给运输车队遇袭 — 处置方案",
            Body = NarrativeCatalog.FormatConvoyAmbushCrisisMail(),
            GameMinute = world.GameMinute,
            IsConvoyAmbushCrisis = true,
        });
    }

    /// <summary>
    /// The start alert fires on the first update after the trigger, because the triggering Update
    /// returns without calling ProcessActive.
    /// </summary>
    private static void ProcessActive(GameWorld world)
    {
        var crisis = world.ConvoyAmbushCrisis;
        if (!crisis.StartAlertSent)
        {
            crisis.StartAlertSent = true;
            world.AddEvent("后勤补给", "补给运输车队遭袭，物资在途冻结，须立即处置。", GameEventSeverity.Critical);
            CassieAlertHelper.Broadcast(
                world,
                "LOG-AMB-01",
                CassiePriority.Critical,
                "Supply convoy under attack. Cargo frozen in transit.",
                "log:amb:01",
                cooldownMinutes: 6 * GameCalendar.MinutesPerHour,
                6f);
        }

        // If no answer arrives within 2880 minutes (48 hours), AbandonEscort is applied by
        // default.
        if (!crisis.ChoiceTaken && world.GameMinute >= crisis.ChoiceDeadlineMinute)
            ApplyChoice(world, ConvoyAmbushChoice.AbandonEscort, fromMail: false);

        // DeliveryMinute stays -1 until a choice sets it, so the check for zero or above keeps
        // delivery from running before a choice exists.
        if (crisis.ChoiceTaken && !crisis.DeliveryProcessed && crisis.DeliveryMinute >= 0 &&
            world.GameMinute >= crisis.DeliveryMinute)
            DeliverCargo(world);
    }

    /// <summary>
    /// Shared by mailed and timed-out choices; fromMail only changes the wording of the event.
    /// </summary>
    private static void ApplyChoice(GameWorld world, ConvoyAmbushChoice choice, bool fromMail)
    {
        var crisis = world.ConvoyAmbushCrisis;
        crisis.ChoiceTaken = true;
        crisis.Choice = choice;
        ApplyChoiceEffects(world, choice);
        var note = fromMail ? "车队遇袭处置" : "车队遇袭处置（超时默认）";
        world.AddEvent("后勤补给", $"{note}：{GetChoiceLabel(choice)}。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// Each response scales cargo with truncation and sets the arrival time: 100 food becomes 80 in
    /// 72 hours with an escort, 70 in 192 hours if rerouted, or 40 in 288 hours if abandoned.
    /// </summary>
    private static void ApplyChoiceEffects(GameWorld world, ConvoyAmbushChoice choice)
    {
        var crisis = world.ConvoyAmbushCrisis;
        switch (choice)
        {
            case ConvoyAmbushChoice.MtfEscort:
                // The balance is checked again, and the cost is skipped when it is short.
                if (world.Balance >= 35000m)
                    world.Balance -= 35000m;
                ApplyMtfEscortFatigue(world);
                crisis.PendingFood = (int)(crisis.PendingFood * 0.8f);
                crisis.PendingMedical = (int)(crisis.PendingMedical * 0.8f);
                crisis.DeliveryMinute = world.GameMinute + 4320L;
                CassieAlertHelper.Broadcast(
                    world,
                    "LOG-AMB-02",
                    CassiePriority.Attention,
                    "MTF escort authorized for supply convoy.",
                    "log:amb:02");
                break;
            case ConvoyAmbushChoice.Reroute:
                crisis.PendingFood = (int)(crisis.PendingFood * 0.7f);
                crisis.PendingMedical = (int)(crisis.PendingMedical * 0.7f);
                crisis.DeliveryMinute = world.GameMinute + 11520L;
                CassieAlertHelper.Broadcast(
                    world,
                    "LOG-AMB-02",
                    CassiePriority.Attention,
                    "Supply convoy rerouted. Delayed arrival expected.",
                    "log:amb:02");
                break;
            case ConvoyAmbushChoice.AbandonEscort:
                crisis.PendingFood = (int)(crisis.PendingFood * 0.4f);
                crisis.PendingMedical = (int)(crisis.PendingMedical * 0.4f);
                crisis.DeliveryMinute = world.GameMinute + 17280L;
                // Abandoning the convoy also costs 5 audit rating points.
                AuditSystem.AdjustRating(world, -5, "放弃护卫补给车队");
                CassieAlertHelper.Broadcast(
                    world,
                    "LOG-AMB-03",
                    CassiePriority.Critical,
                    "Supply convoy abandoned to hostile action. Severe cargo loss.",
                    "log:amb:03");
                break;
        }
    }

    private static void DeliverCargo(GameWorld world)
    {
        var crisis = world.ConvoyAmbushCrisis;
        var convoy = world.Logistics.Convoy;
        // Both stocks are clamped to the same cap, so any cargo above it is discarded.
        var cap = LogisticsSystem.GetStockCap(world);
        world.FoodRations = Math.Min(cap, world.FoodRations + crisis.PendingFood);
        world.Logistics.MedicalSupplies = Math.Min(cap, world.Logistics.MedicalSupplies + crisis.PendingMedical);
        MtfSupplySystem.OnConvoyArrival(world);

        world.AddEvent("后勤补给", $"遇袭车队最终抵达：口粮 +{crisis.PendingFood}，医疗耗材 +{crisis.PendingMedical}。", GameEventSeverity.Info);
        crisis.DeliveryProcessed = true;
        // Active is cleared without calling Reset, so LastCooldownDay survives and the cooldown
        // still applies to the next trigger.
        crisis.Active = false;
        convoy.Phase = SupplyConvoyPhase.Arrived;
        convoy.LastEventNote = "遇袭车队已抵达";
        SupplyConvoySystem.ScheduleNextFromCrisis(world);
    }

    /// <summary>
    /// Only the first idle squad gains 15 fatigue, capped at 100; if no squad is idle, none is
    /// affected.
    /// </summary>
    private static void ApplyMtfEscortFatigue(GameWorld world)
    {
        foreach (var squad in world.MtfSquads.Where(s => s.Status == MtfSquadStatus.Idle))
        {
            squad.Fatigue = Math.Min(100f, squad.Fatigue + 15f);
            break;
        }
    }

    /// <summary>
    /// Any other value, including None, shows a dash.
    /// </summary>
    private static string GetChoiceLabel(ConvoyAmbushChoice choice) => choice switch
    {
        ConvoyAmbushChoice.MtfEscort => "MTF 护卫",
        ConvoyAmbushChoice.Reroute => "改道绕行",
        ConvoyAmbushChoice.AbandonEscort => "放弃护卫",
        _ => "—",
    };
}
