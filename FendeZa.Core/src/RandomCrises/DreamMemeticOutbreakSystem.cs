/*
 * Runs a station-wide crisis that lowers every person's MentalState once per day and asks the
 * player to answer a mail with a response choice. Update only attempts a trigger on ticks where
 * GameMinute is an exact multiple of MinutesPerDay. While an outbreak is active, those same
 * boundary ticks run the daily step instead. TryApplyChoice writes the chosen response into both
 * the mail and the shared world.DreamMemeticOutbreak state. ProcessDaily then turns that state
 * into supply costs, neglect penalties and escalating broadcasts. The outbreak ends when its
 * duration runs out or when average mental state stays at 55 or above for two consecutive days.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

/// <summary>环四：全站梦境模因爆发（无目视，精神压力 + Mail 决策）。</summary>
public static class DreamMemeticOutbreakSystem
{
    /// <summary>
    /// If any of these SCPs is contained, the trigger chance rises and the outbreak becomes a
    /// forecast candidate.
    /// </summary>
    private static readonly string[] MemeticScpIds = ["scp-012", "scp-513", "scp-1981"];

    /// <summary>
    /// This is the drain per day before medic and firewall mitigation are applied.
    /// </summary>
    private const float BaseMentalDrainPerDay = 1.5f;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.DreamMemeticOutbreak.Active)
        {
            if (world.GameMinute % GameCalendar.MinutesPerDay == 0)
                ProcessDaily(world);
            return;
        }

        if (world.GameMinute % GameCalendar.MinutesPerDay != 0)
            return;

        TryTrigger(world, rng);
    }

    public static bool IsActive(GameWorld world) => world.DreamMemeticOutbreak.Active;

    /// <summary>梦境模因爆发全局效率 0.88。</summary>
    public static float GetEfficiencyMultiplier(GameWorld world)
    {
        if (!world.DreamMemeticOutbreak.Active)
            return 1f;
        // The multiplier is a flat 0.88 for as long as the outbreak is active, whatever choice was
        // taken.
        return 0.88f;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.DreamMemeticOutbreak.Active)
            return "";
        int daysLeft = Math.Max(0, (int)((world.DreamMemeticOutbreak.EndsAtMinute - world.GameMinute) / GameCalendar.MinutesPerDay));
        string choice = world.DreamMemeticOutbreak.ChoiceTaken ? GetChoiceLabel(world.DreamMemeticOutbreak.Choice) : "待处置";
        return $"梦境模因 · {choice} · 剩余 {daysLeft} 日";
    }

    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.DreamMemeticOutbreak.Active)
            return true;
        if (GetAverageMental(world) < 50f)
            return true;
        return MemeticScpIds.Any(id => world.IsScpContained(id));
    }

    public static bool TryApplyChoice(GameWorld world, MailMessage mail, DreamMemeticChoice choice, out string? reason)
    {
        reason = null;
        // Checks run in order: the mail must be an outbreak mail, it must not already be answered,
        // and an outbreak must be active. Only the first failure's reason is returned.
        if (!mail.IsDreamMemeticOutbreak)
        {
            reason = "非梦境模因函。";
            return false;
        }
        if (mail.DreamMemeticChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }
        if (!world.DreamMemeticOutbreak.Active)
        {
            reason = "无活跃梦境模因爆发。";
            return false;
        }

        // The choice is stored on both the mail and the world state. ProcessDaily reads only the
        // world state.
        mail.DreamMemeticChoiceTaken = true;
        mail.DreamMemeticChoiceKind = choice;
        var state = world.DreamMemeticOutbreak;
        state.ChoiceTaken = true;
        state.Choice = choice;

        // A choice of None matches no case, yet it still marks ChoiceTaken.
        switch (choice)
        {
            case DreamMemeticChoice.MandatoryRest:
                EthicsSystem.OpenDreamMemeticRestCase(world);
                world.AddEvent("梦境模因", "已发布强制休息令，部分编制进入轮换休整。", GameEventSeverity.Warning, GameEventCategory.Unknown);
                break;
            case DreamMemeticChoice.SedationProtocol:
                world.AddEvent("梦境模因", "模因镇静协议生效，医疗耗材将额外消耗。", GameEventSeverity.Warning, GameEventCategory.Unknown);
                break;
            case DreamMemeticChoice.Neglect:
                world.AddEvent("梦境模因", "主管选择暂不处置全站梦境模因事件。", GameEventSeverity.Critical, GameEventCategory.Unknown);
                break;
        }
        return true;
    }

    private static void TryTrigger(GameWorld world, Random rng)
    {
        var state = world.DreamMemeticOutbreak;
        // Outbreaks can only start from day 20 onward, with a 50-day cooldown counted from the
        // last start.
        if (world.GameDay < 20)
            return;
        if (world.GameDay - state.LastCooldownDay < 50 && state.LastCooldownDay >= 0)
            return;

        // Worked maximum: 0.012 + 0.008 + 0.006 + 0.005 = 0.031 before the coordinator scales it.
        double chance = 0.012;
        if (GetAverageMental(world) < 50f)
            chance += 0.008;
        if (MemeticScpIds.Any(id => world.IsScpContained(id)))
            chance += 0.006;
        if (world.CassieAutomation.LockdownFatigueLevel >= 25f)
            chance += 0.005;

        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
        if (rng.NextDouble() >= chance)
            return;
        if (!RandomCrisisTriggerCoordinator.CanTriggerNewCrisisToday(world))
            return;

        // The outbreak lasts 5 days, shortened to 3 when the memetic firewall tier is 2 or higher.
        int durationDays = 5;
        if (MemeticFirewallSystem.GetTier(world) >= 2)
            durationDays -= 2;
        state.Active = true;
        state.StartedMinute = world.GameMinute;
        state.EndsAtMinute = world.GameMinute + durationDays * GameCalendar.MinutesPerDay;
        state.LastCooldownDay = world.GameDay;
        state.StartAlertSent = false;
        state.ChoiceTaken = false;
        state.Choice = DreamMemeticChoice.None;
        state.NeglectDays = 0;
        state.EthicsCaseOpened = 0;
        state.LastBroadcastStage = 0;
        state.StableMentalDays = 0;

        RandomCrisisTriggerCoordinator.MarkTriggeredToday(world);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.dream.mem.{world.GameMinute}",
            Sender = "站点医疗部",
            Subject = "全站梦境模因爆发 — 处置方案",
            Body = NarrativeCatalog.FormatDreamMemeticOutbreakMail(),
            GameMinute = world.GameMinute,
            IsDreamMemeticOutbreak = true
        });
    }

    private static void ProcessDaily(GameWorld world)
    {
        var state = world.DreamMemeticOutbreak;
        // Drain is applied on every daily step, including the one that sends the start alert.
        ApplyMentalDrain(world);

        if (!state.StartAlertSent)
        {
            state.StartAlertSent = true;
            state.LastBroadcastStage = 1;
            world.AddEvent("梦境模因", "全站人员报告共享梦境模因污染，须 CASSIE 广播与医护介入。",
                GameEventSeverity.Critical, GameEventCategory.Unknown);
            CassieAlertHelper.Broadcast(world, "MEM-DREAM-01", CassiePriority.Emergency,
                "Site-wide dream memetic outbreak. All personnel report cognitive hazard symptoms.", "mem:dream:01", 240, 7f);
        }
        else
        {
            // The stage is 1 plus the whole days since the start day, capped at 3. A broadcast
            // goes out only when the stage exceeds the last announced one, so each stage is
            // announced at most once.
            int stage = Math.Min(3, 1 + (world.GameDay - (int)(state.StartedMinute / GameCalendar.MinutesPerDay)));
            if (stage > state.LastBroadcastStage)
            {
                state.LastBroadcastStage = stage;
                CassieAlertHelper.Broadcast(world, $"MEM-DREAM-0{stage}", CassiePriority.Emergency,
                    $"Dream memetic outbreak stage {stage}. Medical and broadcast protocols required.", $"mem:dream:0{stage}", 360, 6f);
            }
        }

        // Sedation costs 5 medical supplies per day, and supplies never drop below 0.
        if (state.Choice == DreamMemeticChoice.SedationProtocol)
            world.Logistics.MedicalSupplies = Math.Max(0, world.Logistics.MedicalSupplies - 5);

        // NeglectDays starts at 0 and only ever increases, so this branch runs on every day with
        // no answer and on every day after Neglect was chosen.
        if (state.Choice == DreamMemeticChoice.Neglect || (!state.ChoiceTaken && state.NeglectDays >= 0))
        {
            if (!state.ChoiceTaken)
                state.NeglectDays++;
            else if (state.Choice == DreamMemeticChoice.Neglect)
                state.NeglectDays++;

            // From the third counted day onward, the rating drops by 2 on every daily step.
            if (state.NeglectDays >= 3)
                AuditSystem.AdjustRating(world, -2, "梦境模因未处置");
            // EthicsCaseOpened acts as a once-only flag for the neglect case.
            if (state.NeglectDays >= 3 && state.EthicsCaseOpened == 0)
            {
                state.EthicsCaseOpened = 1;
                EthicsSystem.OpenDreamMemeticNeglectCase(world);
            }
        }

        // StableMentalDays counts consecutive days. Any day below 55 resets it to zero.
        if (GetAverageMental(world) >= 55f)
            state.StableMentalDays++;
        else
            state.StableMentalDays = 0;

        if (world.GameMinute >= state.EndsAtMinute || state.StableMentalDays >= 2)
            Resolve(world);
    }

    private static void Resolve(GameWorld world)
    {
        // The cooldown day is saved across Reset so the 50-day cooldown survives the end of the
        // outbreak.
        int cooldownDay = world.DreamMemeticOutbreak.LastCooldownDay;
        world.DreamMemeticOutbreak.Reset();
        world.DreamMemeticOutbreak.LastCooldownDay = cooldownDay;
        CassieAlertHelper.Broadcast(world, "MEM-DREAM-CLR", CassiePriority.Attention,
            "Dream memetic outbreak subsided.", "mem:dream:clr", 720, 4f);
        world.AddEvent("梦境模因", "全站梦境模因事件已消退。", GameEventSeverity.Info, GameEventCategory.Unknown);
    }

    private static void ApplyMentalDrain(GameWorld world)
    {
        // Checks whether any powered room exists whose registry definition carries the Medical
        // tag.
        bool medicUsed = world.GetAllRooms().Any(r => r.Powered &&
            world.RoomRegistry.GetRoom(r.DefinitionId) is { } room &&
            room.Tags.HasFlag(RoomTags.Medical));
        int medics = world.Personnel.Count(p => p.Type == PersonnelType.Medic && p.State == PersonnelState.Working && !p.Evacuated);
        // The drain is halved only when there is both a powered medical room and at least one
        // working, non-evacuated medic.
        float mitigation = medicUsed && medics > 0 ? 0.5f : 1f;
        float drain = BaseMentalDrainPerDay * mitigation;
        // With both mitigations, the drain is 1.5 × 0.5 × 0.7 = 0.525 per day.
        if (MemeticFirewallSystem.GetTier(world) >= 2)
            drain *= 0.7f;

        // Every person loses mental state, evacuated or not, with a floor of 0.
        foreach (var p in world.Personnel)
            p.MentalState = Math.Max(0f, p.MentalState - drain);
    }

    private static float GetAverageMental(GameWorld world)
    {
        // With no personnel the average is treated as 100. That counts as stable for resolving and
        // never meets the below-50 conditions.
        if (world.Personnel.Count == 0)
            return 100f;
        return world.Personnel.Average(p => p.MentalState);
    }

    /// <summary>
    /// None and any unlisted value display as a dash.
    /// </summary>
    private static string GetChoiceLabel(DreamMemeticChoice choice) => choice switch
    {
        DreamMemeticChoice.MandatoryRest => "强制休息",
        DreamMemeticChoice.SedationProtocol => "镇静协议",
        DreamMemeticChoice.Neglect => "忽视",
        _ => "—"
    };
}
