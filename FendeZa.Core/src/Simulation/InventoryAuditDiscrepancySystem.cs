/*
 * Runs a recurring stock-discrepancy incident for water, food and medical supplies, with all state
 * kept in world.Logistics. Once a day, while no incident is open and a finished warehouse exists,
 * a weighted chance can open one that records a shortfall for a single category. While open, the
 * incident draws reminder penalties, and after 14 days it is force-written-off. The player can
 * write it off at once for a rating loss, or start a joint investigation that advances with
 * on-duty security staff and ends by rolling a root cause with its own effects. Each way of
 * closing subtracts the recorded amount from the stock and then clears the incident flags.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 库存balance §3.6 E：账实差异待查事件 + 联合调查分支。
/// </summary>
public static class InventoryAuditDiscrepancySystem
{
    /// <summary>
    /// Minimum days between trigger dates, counted from AuditLastTriggerDay rather than from when
    /// the incident closed.
    /// </summary>
    private const int MinTriggerIntervalDays = 45;
    private const float BaseDailyChance = 0.03f;
    private const float MaxDailyChance = 0.12f;
    /// <summary>
    /// Each on-duty security member adds 1/480 progress per minute, so one guard needs 480 minutes
    /// to reach the threshold of 1 and two guards need 240.
    /// </summary>
    private const int InvestigationMinutesPerUnit = 480;
    private const float InvestigationProgressThreshold = 1f;
    private const int TimeoutDays = 14;
    private const int PendingPenaltyIntervalDays = 7;
    /// <summary>
    /// With a 7-day interval and a 14-day timeout, only days 7 and 14 fall inside an incident. When
    /// the daily step runs every day, the count therefore stops at 2 and this cap of 3 is not
    /// reached.
    /// </summary>
    private const int MaxPendingPenalties = 3;
    /// <summary>
    /// Cooldown per announcement topic, in game minutes (12 hours).
    /// </summary>
    private const int CassieCooldownMinutes = 720;

    public static bool IsActive(GameWorld world) =>
        world.Logistics.AuditDiscrepancyActive;

    public static bool IsInvestigating(GameWorld world) =>
        world.Logistics.AuditDiscrepancyActive && world.Logistics.AuditInvestigating;

    public static bool CanStartInvestigation(GameWorld world) =>
        world.Logistics.AuditDiscrepancyActive
        && !world.Logistics.AuditInvestigating
        && CountWorkingSecurity(world) >= 1
        && HasPoweredWarehouse(world);

    /// <summary>
    /// Write-off is refused once an investigation has started. From then on the incident ends only
    /// by completing or by the 14-day timeout.
    /// </summary>
    public static bool CanWriteOff(GameWorld world) =>
        world.Logistics.AuditDiscrepancyActive && !world.Logistics.AuditInvestigating;

    /// <summary>
    /// Checks run in the same order as CanStartInvestigation, and an empty string means a start is
    /// possible.
    /// </summary>
    public static string GetUnavailableReason(GameWorld world)
    {
        if (!world.Logistics.AuditDiscrepancyActive)
            return "当前无待查库存差异。";
        if (world.Logistics.AuditInvestigating)
            return "联合调查进行中。";
        if (CountWorkingSecurity(world) < 1)
            return "需要至少 1 名在岗安保人员。";
        if (!HasPoweredWarehouse(world))
            return "需要至少 1 间已完工通电的仓储室。";
        return "";
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.Logistics.AuditDiscrepancyActive)
            return "";

        string category = GetCategoryLabel(world.Logistics.AuditCategory);
        int delta = world.Logistics.AuditBookDelta;
        if (world.Logistics.AuditInvestigating)
        {
            // Capped at 99 so the label never shows 100 percent; reaching 1 resolves and clears
            // the incident in the same tick.
            int pct = (int)Math.Clamp(world.Logistics.AuditProgress * 100f, 0f, 99f);
            return $"库存审计：{category} 账实差异 −{delta}（联合调查中 {pct}%）";
        }

        int daysOpen = world.GameDay - world.Logistics.AuditOpenedDay;
        return $"库存审计：{category} 账实差异 −{delta}（待调查 · 第 {daysOpen} 日）";
    }

    public static string GetCauseLabel(InventoryAuditCause cause) =>
        cause switch
        {
            InventoryAuditCause.Miscount => "盘点误差",
            InventoryAuditCause.SpoilageLeak => "腐败漏记",
            InventoryAuditCause.InternalTheft => "内部挪用",
            InventoryAuditCause.BlackMarket => "黑市账外",
            _ => "—",
        };

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Daily steps run only on a tick whose GameMinute is an exact multiple of 1440. A tick
        // that steps past midnight skips that day's trigger, reminder and timeout checks.
        if (world.GameMinute % 1440 == 0)
        {
            // The trigger runs first. A newly opened incident has daysOpen 0, so the reminder and
            // timeout below do nothing on the same day.
            TryDailyTrigger(world, rng);
            if (world.Logistics.AuditDiscrepancyActive)
            {
                TryPendingPenalty(world);
                TryTimeout(world);
            }
        }

        if (!world.Logistics.AuditDiscrepancyActive || !world.Logistics.AuditInvestigating)
            return;

        AdvanceInvestigation(world, deltaMinutes, rng);
    }

    public static bool TryStartInvestigation(GameWorld world)
    {
        if (!CanStartInvestigation(world))
            return false;

        world.Logistics.AuditInvestigating = true;
        // Progress restarts from zero each time an investigation starts.
        world.Logistics.AuditProgress = 0f;
        world.AddEvent(
            "库存审计",
            $"安保与财务联合调查已启动（{GetCategoryLabel(world.Logistics.AuditCategory)}，差异 {world.Logistics.AuditBookDelta} 单位）。");
        return true;
    }

    public static bool TryWriteOff(GameWorld world)
    {
        if (!CanWriteOff(world))
            return false;

        // Order matters: the event text below reads AuditBookDelta, which ClearAuditState then
        // sets to 0.
        ApplyInventoryCorrection(world);
        AuditSystem.AdjustRating(world, -5, "库存账实强行核销");
        world.AddEvent(
            "库存审计",
            $"已对 {GetCategoryLabel(world.Logistics.AuditCategory)} 执行账实核销（−{world.Logistics.AuditBookDelta}）。",
            GameEventSeverity.Warning);
        ClearAuditState(world);
        return true;
    }

    /// <summary>调查期间叠加物流评分惩罚（0.92）。</summary>
    public static float GetLogisticsScoreMultiplier(GameWorld world)
    {
        if (!IsInvestigating(world))
            return 1f;
        return 0.92f;
    }

    private static void TryDailyTrigger(GameWorld world, Random rng)
    {
        if (world.Logistics.AuditDiscrepancyActive)
            return;
        if (!HasWarehouse(world))
            return;

        // With no earlier trigger (-1), the gap counts as exactly the minimum, so the first
        // incident can fire on any eligible day.
        int sinceLast = world.Logistics.AuditLastTriggerDay < 0
            ? MinTriggerIntervalDays
            : world.GameDay - world.Logistics.AuditLastTriggerDay;
        if (sinceLast < MinTriggerIntervalDays)
            return;

        float chance = ComputeTriggerChance(world);
        // The incident opens only when the roll is below the chance, for example 3 percent per
        // qualifying day at base.
        if (rng.NextDouble() >= chance)
            return;

        TriggerDiscrepancy(world, rng);
    }

    private static float ComputeTriggerChance(GameWorld world)
    {
        // The chance starts at 0.03. It adds 0.03 for hidden black-market debt, 0.02 when no
        // warehouse is powered, 0.02 when any stock exceeds 85 percent of the cap, and 0.02 when
        // the last convoy note contains the fixed marker text. For example, debt plus an unpowered
        // warehouse gives 0.08, and a difficulty multiplier of 1.5 turns that into 0.12, which is
        // the cap.
        float chance = BaseDailyChance;
        if (world.Logistics.HiddenBlackMarketDebt > 0m)
            chance += BaseDailyChance;
        if (!HasPoweredWarehouse(world))
            chance += 0.02f;

        // A cap of 0 or less skips the fullness bonus.
        int cap = LogisticsSystem.GetStockCap(world);
        if (cap > 0)
        {
            if (world.CleanWater > cap * 0.85f || world.FoodRations > cap * 0.85f
                || world.Logistics.MedicalSupplies > cap * 0.85f)
            {
                chance += 0.02f;
            }
        }

        string convoyNote = world.Logistics.Convoy.LastEventNote;
        if (!string.IsNullOrEmpty(convoyNote) && convoyNote.Contains("遇袭", StringComparison.Ordinal))
            chance += 0.02f;

        return Math.Min(MaxDailyChance, chance * DifficultyModifierSystem.GetEthicsFrequencyMultiplier(world));
    }

    private static void TriggerDiscrepancy(GameWorld world, Random rng)
    {
        var candidates = new List<InventoryAuditCategory>();
        if (world.CleanWater > 0)
            candidates.Add(InventoryAuditCategory.Water);
        if (world.FoodRations > 0)
            candidates.Add(InventoryAuditCategory.Food);
        if (world.Logistics.MedicalSupplies > 0)
            candidates.Add(InventoryAuditCategory.Medical);
        // When every stock is 0, nothing opens and AuditLastTriggerDay stays unchanged, so the
        // roll repeats on the next day.
        if (candidates.Count == 0)
            return;

        var category = candidates[rng.Next(candidates.Count)];
        int bookStock = GetStock(world, category);
        // Next excludes its upper bound, so the shortfall is 5 to 15 percent of the book stock. It
        // is at least 3 and never more than the stock itself. A stock of 200 at 10 percent gives
        // 20, while a stock of 2 gives max(3, 0) = 3, then cut to 2.
        int pct = rng.Next(5, 16);
        int delta = Math.Max(3, bookStock * pct / 100);
        delta = Math.Min(delta, bookStock);

        // Resets every incident field so nothing carries over from a previous incident.
        // AuditLastTriggerDay starts the next 45-day interval.
        world.Logistics.AuditDiscrepancyActive = true;
        world.Logistics.AuditCategory = category;
        world.Logistics.AuditBookDelta = delta;
        world.Logistics.AuditOpenedDay = world.GameDay;
        world.Logistics.AuditInvestigating = false;
        world.Logistics.AuditProgress = 0f;
        world.Logistics.AuditCause = InventoryAuditCause.None;
        world.Logistics.AuditPendingPenaltyCount = 0;
        world.Logistics.AuditLastTriggerDay = world.GameDay;

        AuditSystem.AdjustRating(world, -2, "账实不符待查");
        world.AddEvent(
            "库存审计",
            $"例行审计发现 {GetCategoryLabel(category)} 账实不符：登记多出 {delta} 单位。请安保与财务联合调查。",
            GameEventSeverity.Warning);
        Announce(
            world,
            "LOG-AUD-01",
            "例行库存审计发现账实差异。请安保与财务联合调查。",
            CassiePriority.Warning);
    }

    private static void TryPendingPenalty(GameWorld world)
    {
        // Reminders apply only while nobody is investigating.
        if (world.Logistics.AuditInvestigating)
            return;
        if (world.Logistics.AuditPendingPenaltyCount >= MaxPendingPenalties)
            return;

        int daysOpen = world.GameDay - world.Logistics.AuditOpenedDay;
        // Fires only when the daily step lands exactly on day 7 or 14 after opening. The timeout,
        // which runs right after on day 14, uses >= and so still closes the incident if that day
        // was skipped.
        if (daysOpen <= 0 || daysOpen % PendingPenaltyIntervalDays != 0)
            return;

        world.Logistics.AuditPendingPenaltyCount++;
        AuditSystem.AdjustRating(world, -1, "库存差异未调查");
        Announce(
            world,
            "LOG-AUD-02",
            "库存账实差异仍未结案。请尽快启动联合调查。",
            CassiePriority.Attention);
    }

    private static void TryTimeout(GameWorld world)
    {
        // There is no investigation check here, so an investigation still running after 14 days is
        // also force-written-off.
        if (world.GameDay - world.Logistics.AuditOpenedDay < TimeoutDays)
            return;

        ApplyInventoryCorrection(world);
        AuditSystem.AdjustRating(world, -6, "库存审计逾期未结案");
        world.AddEvent(
            "库存审计",
            $"库存审计超时未结案，已强制核销 {GetCategoryLabel(world.Logistics.AuditCategory)} −{world.Logistics.AuditBookDelta}。",
            GameEventSeverity.Warning);
        Announce(
            world,
            "LOG-AUD-02",
            "库存审计逾期未结案。账实差异已强制核销。",
            CassiePriority.Critical);
        ClearAuditState(world);
    }

    private static void AdvanceInvestigation(GameWorld world, int deltaMinutes, Random rng)
    {
        int securityCount = CountWorkingSecurity(world);
        // Without on-duty security the investigation stalls, but its progress is kept.
        if (securityCount < 1)
            return;

        // For example, a 60-minute tick with 2 guards adds 60 × 2 / 480 = 0.25.
        world.Logistics.AuditProgress += deltaMinutes * securityCount / (float)InvestigationMinutesPerUnit;
        if (world.Logistics.AuditProgress < InvestigationProgressThreshold)
            return;

        ResolveInvestigation(world, rng);
    }

    private static void ResolveInvestigation(GameWorld world, Random rng)
    {
        InventoryAuditCause cause = RollCause(world, rng);
        // The cause is stored before its consequences are applied, but ClearAuditState resets it
        // to None, so afterwards it survives only in the event text.
        world.Logistics.AuditCause = cause;
        ApplyInventoryCorrection(world);
        ApplyCauseConsequences(world, cause);

        world.AddEvent(
            "库存审计",
            $"联合调查完成：{GetCategoryLabel(world.Logistics.AuditCategory)} 根因为「{GetCauseLabel(cause)}」，已校正库存。");
        ClearAuditState(world);
    }

    private static InventoryAuditCause RollCause(GameWorld world, Random rng)
    {
        // Base weights are 40 for miscount and 25 for theft. Spoilage gets 20 only within 30 days
        // of the last spoilage event, and black market gets 45 only while hidden debt exists. With
        // all four enabled, black market wins with odds of 45 in 130.
        var weights = new Dictionary<InventoryAuditCause, int>
        {
            [InventoryAuditCause.Miscount] = 40,
            [InventoryAuditCause.SpoilageLeak] = 0,
            [InventoryAuditCause.InternalTheft] = 25,
            [InventoryAuditCause.BlackMarket] = 0,
        };

        if (world.Logistics.LastSpoilageEventDay >= 0
            && world.GameDay - world.Logistics.LastSpoilageEventDay <= 30)
        {
            weights[InventoryAuditCause.SpoilageLeak] = 20;
        }

        if (world.Logistics.HiddenBlackMarketDebt > 0m)
            weights[InventoryAuditCause.BlackMarket] = 45;

        int total = weights.Values.Sum();
        // The roll lies in 0 to total − 1, and weights are subtracted in turn until it goes
        // negative. Zero weights are skipped, so disabled causes can never be picked.
        int roll = rng.Next(total);
        foreach (var (cause, weight) in weights)
        {
            if (weight <= 0)
                continue;
            roll -= weight;
            if (roll < 0)
                return cause;
        }

        return InventoryAuditCause.Miscount;
    }

    private static void ApplyCauseConsequences(GameWorld world, InventoryAuditCause cause)
    {
        switch (cause)
        {
            case InventoryAuditCause.Miscount:
                AuditSystem.AdjustRating(world, 3, "配合库存联合调查");
                break;
            case InventoryAuditCause.SpoilageLeak:
                AuditSystem.AdjustRating(world, 2, "查明腐败漏记");
                break;
            case InventoryAuditCause.InternalTheft:
                AuditSystem.AdjustRating(world, -1, "内部挪用");
                // Theft removes 2 more food on top of the recorded shortfall, floored at 0.
                world.FoodRations = Math.Max(0, world.FoodRations - 2);
                break;
            case InventoryAuditCause.BlackMarket:
                AuditSystem.AdjustRating(world, -4, "黑市账外物资");
                // The procurement ethics case opens only if at least one black-market purchase is
                // on record.
                if (world.Logistics.BlackMarketPurchases >= 1)
                    EthicsSystem.OpenBlackMarketProcurement(world);
                break;
        }
    }

    private static void ApplyInventoryCorrection(GameWorld world)
    {
        // Subtracts the amount recorded at trigger time, floored at 0, because the stock may have
        // dropped since then.
        int delta = world.Logistics.AuditBookDelta;
        switch (world.Logistics.AuditCategory)
        {
            case InventoryAuditCategory.Water:
                world.CleanWater = Math.Max(0, world.CleanWater - delta);
                break;
            case InventoryAuditCategory.Food:
                world.FoodRations = Math.Max(0, world.FoodRations - delta);
                break;
            case InventoryAuditCategory.Medical:
                world.Logistics.MedicalSupplies = Math.Max(0, world.Logistics.MedicalSupplies - delta);
                break;
        }
    }

    /// <summary>
    /// AuditCategory, AuditOpenedDay and AuditLastTriggerDay keep their values. Only the flags,
    /// progress, amount, cause and reminder count are reset.
    /// </summary>
    private static void ClearAuditState(GameWorld world)
    {
        world.Logistics.AuditDiscrepancyActive = false;
        world.Logistics.AuditInvestigating = false;
        world.Logistics.AuditProgress = 0f;
        world.Logistics.AuditBookDelta = 0;
        world.Logistics.AuditCause = InventoryAuditCause.None;
        world.Logistics.AuditPendingPenaltyCount = 0;
    }

    private static int GetStock(GameWorld world, InventoryAuditCategory category) =>
        category switch
        {
            InventoryAuditCategory.Water => world.CleanWater,
            InventoryAuditCategory.Food => world.FoodRations,
            _ => world.Logistics.MedicalSupplies,
        };

    private static string GetCategoryLabel(InventoryAuditCategory category) =>
        category switch
        {
            InventoryAuditCategory.Water => "净水",
            InventoryAuditCategory.Food => "口粮",
            _ => "医疗耗材",
        };

    private static int CountWorkingSecurity(GameWorld world)
    {
        // Counts only security staff who are working and not evacuated.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security &&
            p.State == PersonnelState.Working &&
            !p.Evacuated);
    }

    /// <summary>
    /// Triggering needs a finished warehouse. Starting an investigation also needs it powered, and
    /// having no powered warehouse raises the trigger chance.
    /// </summary>
    private static bool HasWarehouse(GameWorld world)
    {
        return world.GetAllRooms().Any(r =>
            !r.IsUnderConstruction && r.DefinitionId == "room.storage.warehouse");
    }

    private static bool HasPoweredWarehouse(GameWorld world)
    {
        return world.GetAllRooms().Any(r =>
            !r.IsUnderConstruction
            && r.DefinitionId == "room.storage.warehouse"
            && r.Powered);
    }

    private static void Announce(GameWorld world, string code, string message, CassiePriority priority)
    {
        // Cooldowns are keyed by the lowercased code, so announcements with the same code share
        // one cooldown.
        string topic = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(topic, world.GameMinute, CassieCooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown(topic, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = priority >= CassiePriority.Critical ? "警告。" : "通知。",
            Message = message,
            Priority = priority,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f,
        }, topic, CassieCooldownMinutes);
    }
}
