/*
 * Charges a monthly surcharge when the weighted occupancy of the light and heavy containment zones
 * goes above a quota based on their combined capacity. GetQuotaStatus is the shared calculation.
 * ComputeMonthlyTax prices the excess, and ApplyMonthlyTax records it, raises an event and may
 * mail a warning. GetStatusLabel formats the same figures for display.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 中期压力玩法（O5-11 决策 B）：LCZ + HCZ 运行中收容室加权占用超过「编内配额」后，
/// 月结按超额加收潜在风险附加费（演示档）。
/// </summary>
public static class ContainmentQuotaTaxSystem
{
    /// <summary>编内配额 = ⌊LCZ 容量 × 0.85 + HCZ 容量 × 0.85⌋。</summary>
    private const double QuotaCapacityRatio = 0.85;

    /// <summary>超出 1 个加权单位时的月费（¥）。</summary>
    private static readonly decimal TaxPerOverUnit = 14_000m;

    /// <summary>
    /// Lowest possible quota; it is also returned when the zones have no capacity.
    /// </summary>
    private const int MinQuotaUnits = 4;
    /// <summary>
    /// Smallest excess at which a warning mail is considered.
    /// </summary>
    private const int WarningOverUnits = 2;

    /// <summary>当前编内配额与超额（纯函数，供月结与自检）。</summary>
    public static (int Occupancy, int Quota, int OverUnits) GetQuotaStatus(GameWorld world)
    {
        var lcz = ZoneDensitySystem.GetZoneCapacity(world, SiteZone.LightContainment);
        var hcz = ZoneDensitySystem.GetZoneCapacity(world, SiteZone.HeavyContainment);
        var capacity = lcz + hcz;
        if (capacity <= 0)
            return (0, MinQuotaUnits, 0);

        var occupancy = ZoneDensitySystem.GetZoneOccupancy(world, SiteZone.LightContainment)
                        + ZoneDensitySystem.GetZoneOccupancy(world, SiteZone.HeavyContainment);
        // Example: capacities 10 and 6 give floor(16 × 0.85) = 13, and an occupancy of 15 then
        // gives 2 over units.
        var quota = Math.Max(MinQuotaUnits, (int)Math.Floor(capacity * QuotaCapacityRatio));
        var over = Math.Max(0, occupancy - quota);
        return (occupancy, quota, over);
    }

    /// <summary>月结税额（0 = 未超额）。</summary>
    public static decimal ComputeMonthlyTax(GameWorld world)
    {
        var (_, _, over) = GetQuotaStatus(world);
        if (over <= 0) return 0;
        // Example: 2 over units at a multiplier of 1 cost 28,000.
        return over * TaxPerOverUnit * (decimal)DifficultyModifierSystem.GetFinanceExpenseMultiplier(world);
    }

    public static void ApplyMonthlyTax(GameWorld world, decimal tax)
    {
        // Stored before the zero check, so a month with no excess records 0.
        world.Finance.LastRiskSurcharge = tax;
        if (tax <= 0) return;

        var (occ, quota, over) = GetQuotaStatus(world);
        world.AddEvent("收容配额税",
            $"超编收容加权占用 {occ}/{quota}，本月潜在风险附加费 ¥{tax:N0}。",
            GameEventSeverity.Warning);

        if (over >= WarningOverUnits)
            MaybeSendQuotaWarningMail(world, occ, quota, over);
    }

    /// <summary>供状态 HUD 显示（不改变世界）。</summary>
    public static string GetStatusLabel(GameWorld world)
    {
        var (occ, quota, over) = GetQuotaStatus(world);
        var tax = ComputeMonthlyTax(world);
        // The tax is computed every time but is shown only when there is an excess.
        if (over <= 0)
            return $"收容配额 {occ}/{quota} · 无附加费";
        return $"收容配额 {occ}/{quota} · 预计附加费 ¥{tax:N0}";
    }

    private static void MaybeSendQuotaWarningMail(GameWorld world, int occupancy, int quota, int overUnits)
    {
        // Months are 30-day buckets of GameDay: day 45 is bucket 1 and gets the id
        // mail.quota.tax.1.
        var monthId = world.GameDay / 30;
        var mailId = $"mail.quota.tax.{monthId}";
        if (world.Mails.Any(m => m.Id == mailId)) return;

        var lastWarnDay = world.Finance.LastQuotaWarningDay;
        // A second guard: no mail is sent when the stored last warning day falls in the current
        // 30-day bucket.
        if (lastWarnDay / 30 == world.GameDay / 30)
            return;

        world.Finance.LastQuotaWarningDay = world.GameDay;
        world.Mails.Add(new MailMessage
        {
            Id = mailId,
            Sender = "O5 议会",
            Subject = "收容超编风险附加费预警",
            Body = $"站点 LCZ/HCZ 加权占用已达 {occupancy}（编内配额 {quota}，超 {overUnits} 单位）。"
                   + "月结时将按单位收取潜在风险附加费。请考虑转运、扩建或暂缓新收容分配。",
            GameMinute = world.GameMinute
        });
    }
}
