/*
 * Enforces a density hard cap for light and heavy containment. Update starts an O5 review when
 * occupancy reaches 100% and stores the end minute in world.ZoneDensityReviewUntilMinute. At
 * expiry it lifts the review if occupancy fell below 95%, or extends it by 3 days otherwise.
 * Between 95% and 100% it sends at most one warning mail per zone per 7-day block. During a
 * review, CanAssignToZone refuses new assignments and GetHardCapMultiplier returns 1.5 while
 * occupancy stays at or above 95%.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 占用率 &gt;95% 预警；100% 硬上限（计算期不逃逸 vs 审查期 ×1.5）。
/// 触达 100% 时触发「O5 密度审查」：冻结该分区新收容分配 7 日。
/// </summary>
public static class ZoneDensityHardCapSystem
{
    public const double ReviewTriggerRatio = 0.95;
    public const double HardCapRatio = 1.00;
    public const int ReviewDurationDays = 7;
    public const int ReviewExtensionDays = 3;

    /// <summary>
    /// The enum name serves as the dictionary key and is embedded in mail ids.
    /// </summary>
    public static string GetZoneKey(SiteZone zone) => zone.ToString();

    public static bool IsUnderDensityReview(GameWorld world, SiteZone zone)
    {
        var key = GetZoneKey(zone);
        // At the exact end minute the review already counts as over, even though the entry stays
        // until Update handles it.
        return world.ZoneDensityReviewUntilMinute.TryGetValue(key, out var until) && until > world.GameMinute;
    }

    public static bool CanAssignToZone(GameWorld world, SiteZone zone, out string reason)
    {
        reason = null!;
        if (!IsUnderDensityReview(world, zone))
            return true;

        reason = $"{SiteZoneHelper.GetDisplayName(zone)} 处于 O5 密度审查期，禁止新收容分配。";
        return false;
    }

    /// <summary>审查期 ×1.5；否则 1.0（计算期已在 DensityMultiplier 逃逸系数中体现）。</summary>
    public static double GetHardCapMultiplier(GameWorld world, SiteZone zone)
    {
        if (!IsUnderDensityReview(world, zone))
            return 1.0;

        var ratio = ZoneDensitySystem.GetOccupancyRatio(world, zone);
        if (ratio < ReviewTriggerRatio)
            return 1.0;

        return 1.5;
    }

    public static void Update(GameWorld world)
    {
        foreach (var zone in new[] { SiteZone.LightContainment, SiteZone.HeavyContainment })
        {
            // Zones with no capacity are skipped; their ratio would be 0 anyway.
            if (!ZoneDensitySystem.HasZoneCapacity(world, zone))
                continue;

            var ratio = ZoneDensitySystem.GetOccupancyRatio(world, zone);
            var key = GetZoneKey(zone);

            // While any entry exists, even an expired one, the zone gets no new trigger and no
            // warning during this pass.
            if (world.ZoneDensityReviewUntilMinute.TryGetValue(key, out var reviewUntil))
            {
                if (world.GameMinute >= reviewUntil)
                {
                    // 审查到期：若已恢复安全则解除，否则延长
                    if (ratio < ReviewTriggerRatio)
                    {
                        world.ZoneDensityReviewUntilMinute.Remove(key);
                    }
                    else
                    {
                        // The extension is counted from the current minute, not from the old end.
                        world.ZoneDensityReviewUntilMinute[key] =
                            world.GameMinute + ReviewExtensionDays * GameCalendar.MinutesPerDay;
                        world.AddEvent("O5 密度审查", $"{SiteZoneHelper.GetDisplayName(zone)} 密度仍超限，审查延长 {ReviewExtensionDays} 日。", GameEventSeverity.Warning);
                    }
                }
                continue;
            }

            if (ratio >= HardCapRatio)
            {
                TriggerDensityReview(world, zone);
                continue;
            }

            // Warnings are considered only on a minute that falls exactly on a day boundary.
            if (ratio >= ReviewTriggerRatio && world.GameMinute % GameCalendar.MinutesPerDay == 0)
                MaybeSendWarningMail(world, zone, ratio);
        }
    }

    private static void TriggerDensityReview(GameWorld world, SiteZone zone)
    {
        var key = GetZoneKey(zone);
        // This guard keeps an existing review from being restarted or its end pushed back.
        if (world.ZoneDensityReviewUntilMinute.ContainsKey(key))
            return;

        world.ZoneDensityReviewUntilMinute[key] =
            world.GameMinute + ReviewDurationDays * GameCalendar.MinutesPerDay;

        AuditSystem.StartFoundationReview(world, ReviewDurationDays);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.density.review.{key}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"收容密度审查 — {SiteZoneHelper.GetDisplayName(zone)}",
            Body = $"{SiteZoneHelper.GetDisplayName(zone)} 收容密度已达硬上限。O5 议会启动专项审查（{ReviewDurationDays} 日）。" +
                   $"审查期间禁止向该分区分配新 SCP。",
            GameMinute = world.GameMinute,
        });
        world.AddEvent("O5 密度审查", $"{SiteZoneHelper.GetDisplayName(zone)} 收容密度超限，新收容分配已冻结。", GameEventSeverity.Critical);
    }

    private static void MaybeSendWarningMail(GameWorld world, SiteZone zone, double ratio)
    {
        var key = GetZoneKey(zone);
        // GameDay / 7 groups days 0–6 under one id, so day 7 begins a new warning period.
        var mailId = $"mail.density.warn.{key}.{world.GameDay / 7}";
        if (world.Mails.Any(m => m.Id == mailId))
            return;

        world.Mails.Add(new MailMessage
        {
            Id = mailId,
            Sender = "O5 议会",
            Subject = $"分区密度预警 — {SiteZoneHelper.GetDisplayName(zone)}",
            Body = $"{SiteZoneHelper.GetDisplayName(zone)} 收容占用率已达 {(int)(ratio * 100)}%。" +
                   "继续扩容将触发 O5 强制审查并冻结新收容分配。",
            GameMinute = world.GameMinute,
        });
    }
}
