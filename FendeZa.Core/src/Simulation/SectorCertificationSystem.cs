/*
 * Tracks which floor-and-zone sectors are certified, keyed by TopologyHelper.BuildSectorKey, for
 * zones that TopologyHelper.RequiresSectorCertification flags. InitializeForNewGame certifies the
 * light and heavy containment sectors that already have cells, so only sectors painted later start
 * uncertified. The first paint of an uncertified sector lowers the audit rating and records the
 * day, and UpdateDaily then charges a smaller penalty every 30 days. TryRequestCertification runs
 * only once CanRequestCertification passes; it adds the key and drops the recorded day, which ends
 * the penalties and the 1.25 breach multiplier.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>LCZ/HCZ 分区扩建认证。新存档已有格子默认已认证；后续 HCZ/LCZ 须申请。</summary>
public static class SectorCertificationSystem
{
    public const int CertificationCost = 25_000;
    public const int MinAuditForCertification = 55;
    public const int UncertifiedPaintAuditPenalty = 3;
    public const int RoutineAuditPenalty = 2;
    public const int RoutineAuditIntervalDays = 30;
    /// <summary>
    /// GetBreachRiskMultiplier returns this for rooms in uncertified sectors, so a caller that
    /// multiplies a risk of 0.4 by it gets 0.5.
    /// </summary>
    private const float UncertifiedBreachMultiplier = 1.25f;

    public static void InitializeForNewGame(GameWorld world)
    {
        // Both collections are cleared first, so a repeat call rebuilds from the current zone maps
        // and drops any pending audit days.
        world.CertifiedSectorKeys.Clear();
        world.SectorCertificationAuditDay.Clear();

        foreach (var floor in SiteFloorHelper.All())
        foreach (var zone in new[] { SiteZone.LightContainment, SiteZone.HeavyContainment })
        {
            // Only sectors with at least one cell of the zone are certified; empty ones stay
            // uncertified until a certification is requested.
            if (HasZoneCells(world, floor, zone))
                world.CertifiedSectorKeys.Add(TopologyHelper.BuildSectorKey(floor, zone));
        }
    }

    public static bool IsCertified(GameWorld world, SiteFloor floor, SiteZone zone)
    {
        if (!TopologyHelper.RequiresSectorCertification(zone))
            return true;

        return world.CertifiedSectorKeys.Contains(TopologyHelper.BuildSectorKey(floor, zone));
    }

    public static bool IsCertified(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        var zone = world.Site.GetZoneMap(floor).GetRoomZone(room);
        return IsCertified(world, floor, zone);
    }

    public static float GetBreachRiskMultiplier(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        if (IsCertified(world, room, floor))
            return 1f;

        var zone = world.Site.GetZoneMap(floor).GetRoomZone(room);
        return TopologyHelper.RequiresSectorCertification(zone) ? UncertifiedBreachMultiplier : 1f;
    }

    /// <summary>未认证区划时触发审计负评分。</summary>
    public static void OnZonePainted(GameWorld world, SiteFloor floor, SiteZone zone)
    {
        if (!TopologyHelper.RequiresSectorCertification(zone))
            return;

        if (IsCertified(world, floor, zone))
            return;

        var key = TopologyHelper.BuildSectorKey(floor, zone);
        // An existing entry means this sector was already penalised, so further paints cost
        // nothing more until certification removes the key.
        if (world.SectorCertificationAuditDay.ContainsKey(key))
            return;

        world.SectorCertificationAuditDay[key] = world.GameDay;
        AuditSystem.AdjustRating(world, -UncertifiedPaintAuditPenalty,
            $"{SiteZoneHelper.GetDisplayName(zone)}（{SiteFloorHelper.GetDisplayName(floor)}）未认证扩建");
        world.AddEvent("分区合规",
            $"{SiteFloorHelper.GetDisplayName(floor)} {SiteZoneHelper.GetDisplayName(zone)} 未经基金会分区审计认证，突破风险上升。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
    }

    /// <summary>
    /// The checks run in a fixed order, and the first failure's message is returned. For example,
    /// an uncertified sector with rating 50 reports the rating even if the balance is also short.
    /// </summary>
    public static (bool Ok, string? Reason) CanRequestCertification(GameWorld world, SiteFloor floor, SiteZone zone)
    {
        if (!TopologyHelper.RequiresSectorCertification(zone))
            return (false, "仅 LCZ/HCZ 须分区认证。");

        if (IsCertified(world, floor, zone))
            return (false, "该分区已认证。");

        if (!world.UnlockedTechs.Contains("tech.sector.certification"))
            return (false, "需先完成「分区合规认证」科研。");

        if (world.SiteAuditRating < MinAuditForCertification)
            return (false, $"审计评级须 ≥ {MinAuditForCertification}（当前 {world.SiteAuditRating}）。");

        if (world.Balance < CertificationCost)
            return (false, $"余额不足（需要 ¥{CertificationCost:N0}）。");

        if (!HasControlRoom(world))
            return (false, "需建造控制室或 C.A.S.S.I.E 中枢。");

        if (!HasZoneCells(world, floor, zone))
            return (false, "该楼层尚未划分此分区。");

        return (true, null);
    }

    public static bool TryRequestCertification(GameWorld world, SiteFloor floor, SiteZone zone)
    {
        var (ok, reason) = CanRequestCertification(world, floor, zone);
        if (!ok)
        {
            if (reason != null)
                world.AddEvent("分区认证", reason, GameEventSeverity.Warning, GameEventCategory.Unknown);
            return false;
        }

        // The balance drops by whatever ProjectBudgetSystem.DeductSpend returns for the
        // construction category, not directly by CertificationCost.
        world.Balance -= ProjectBudgetSystem.DeductSpend(world,
            ProjectBudgetCategory.Construction,
            CertificationCost);
        var key = TopologyHelper.BuildSectorKey(floor, zone);
        world.CertifiedSectorKeys.Add(key);
        // Removing the recorded day stops UpdateDaily's routine penalties for this sector.
        world.SectorCertificationAuditDay.Remove(key);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sector.cert.{key}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"分区审计认证 — {SiteZoneHelper.GetDisplayName(zone)}",
            Body = $"O5 议会已批准 {SiteFloorHelper.GetDisplayName(floor)} {SiteZoneHelper.GetDisplayName(zone)} 的分区扩建认证。" +
                   $"认证编号 {key}。请确保后续施工符合基金会分区规范。",
            GameMinute = world.GameMinute,
        });
        world.AddEvent("分区认证",
            $"{SiteFloorHelper.GetDisplayName(floor)} {SiteZoneHelper.GetDisplayName(zone)} 已通过基金会分区审计。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);
        return true;
    }

    public static void UpdateDaily(GameWorld world)
    {
        // Runs only when GameMinute is an exact multiple of 1440, a day boundary; a call at any
        // other minute does nothing.
        if (world.GameMinute % 1440L != 0)
            return;

        foreach (var floor in SiteFloorHelper.All())
        foreach (var zone in new[] { SiteZone.LightContainment, SiteZone.HeavyContainment })
        {
            // Skips certified sectors and sectors with no cells of the zone. An uncertified sector
            // that OnZonePainted never recorded has no entry, so it is skipped below.
            if (IsCertified(world, floor, zone) || !HasZoneCells(world, floor, zone))
                continue;

            var key = TopologyHelper.BuildSectorKey(floor, zone);
            if (!world.SectorCertificationAuditDay.TryGetValue(key, out var flaggedDay))
                continue;
            // For example, a sector recorded on day 10 is penalised on days 40, 70, 100 and so on,
            // while day 10 itself and days 11 to 39 pass without a penalty.
            if (world.GameDay - flaggedDay < 30)
                continue;
            if ((world.GameDay - flaggedDay) % RoutineAuditIntervalDays != 0)
                continue;

            AuditSystem.AdjustRating(world, -RoutineAuditPenalty,
                $"未认证 {SiteZoneHelper.GetShortName(zone)} 例行审计");
        }
    }

    /// <summary>
    /// A room qualifies if its definition id is one of the two listed, or if its registered
    /// definition carries the Cassie or Management tag; a room with an unregistered definition
    /// counts only by its id.
    /// </summary>
    private static bool HasControlRoom(GameWorld world) =>
        world.GetAllRooms().Any(r =>
        {
            var def = world.RoomRegistry.GetRoom(r.DefinitionId);
            return r.DefinitionId is "room.management.control" or "room.system.cassie" ||
                   (def?.Tags.HasFlag(RoomTags.Cassie) ?? false) ||
                   (def?.Tags.HasFlag(RoomTags.Management) ?? false);
        });

    private static bool HasZoneCells(GameWorld world, SiteFloor floor, SiteZone zone)
    {
        var map = world.Site.GetZoneMap(floor);
        // Scans row by row and stops at the first matching cell; an empty map gives false.
        for (var y = 0; y < map.Height; y++)
        {
            for (var x = 0; x < map.Width; x++)
            {
                if (map.GetZone(x, y) == zone)
                    return true;
            }
        }

        return false;
    }
}
