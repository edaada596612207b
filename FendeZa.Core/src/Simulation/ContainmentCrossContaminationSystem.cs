/*
 * Raises the containment-failure multiplier of an SCP when a 4-adjacent containment room on the
 * same floor holds an SCP that is incompatible with it, with a smaller factor when a bio-sealed
 * corridor lies between them. One issue is built per neighbour from the adjacency helper and the
 * compatibility registry, then scaled by a flesh bonus. GetPairMultiplier folds the issues into
 * one factor. UpdateDaily reports each room's worst issue as an event and a mail at the start of
 * each game day.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.FleshCult;
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

/// <summary>一对不兼容相邻收容单元的污染记录。</summary>
public sealed class CrossContaminationIssue
{
    public required string ScpId { get; init; }
    public required string NeighborScpId { get; init; }
    public float Multiplier { get; init; }
    public bool BufferedByBioSeal { get; init; }
}

/// <summary>
/// O5-1：相邻收容单元的 anomalous 属性不兼容时，收容失败概率上升。
/// 生物密封廊（bio-seal）可缓冲相邻室影响。
/// </summary>
public static class ContainmentCrossContaminationSystem
{
    /// <summary>两个不兼容 anomalous 单元紧邻时的失败概率乘数。</summary>
    public const float IncompatibleAdjacentMultiplier = 2.5f;

    /// <summary>相邻但已用 bio-seal 廊隔开时的乘数。</summary>
    public const float BioSealBufferMultiplier = 1.2f;

    /// <summary>返回施加于 <paramref name="scpId"/> 的跨室污染乘数（无影响时为 1）。</summary>
    public static float GetPairMultiplier(GameWorld world, PlacedStructure room, string scpId)
    {
        // Takes the largest issue multiplier, not the product, and then applies the zone factor on
        // top. Example: issues of 2.5 and 1.2 with a flesh bonus of 1 give 2.5, and a zone factor
        // of 2 makes 5. With no issues the result is only the zone factor.
        var multiplier = 1f;
        foreach (var issue in GetIssuesForRoom(world, room, scpId))
            multiplier = Math.Max(multiplier, issue.Multiplier);

        var floor = world.GetStructureFloor(room.InstanceId);
        multiplier *= EpidemicQuarantineSystem.GetZoneCrossContamMultiplier(world, room, floor);
        return multiplier;
    }

    public static IReadOnlyList<CrossContaminationIssue> GetIssuesForRoom(
        GameWorld world, PlacedStructure room, string scpId)
    {
        var issues = new List<CrossContaminationIssue>();
        foreach (var neighbor in ContainmentAdjacencyHelper.GetAdjacentContainmentRooms(world, room))
        {
            if (string.IsNullOrEmpty(neighbor.AssignedScpId)) continue;
            if (!ContainmentCompatibilityRegistry.AreIncompatible(scpId, neighbor.AssignedScpId))
                continue;
            var buffered = ContainmentAdjacencyHelper.HasBioSealBufferBetween(world, room, neighbor);
            // The flesh bonus scales whichever base is chosen, so a buffered pair gives 1.2 ×
            // bonus.
            var multiplier = buffered ? BioSealBufferMultiplier : IncompatibleAdjacentMultiplier;
            var fleshBonus = FleshHelper.GetCrossContamMultiplierBonus(world);
            issues.Add(new CrossContaminationIssue
            {
                ScpId = scpId,
                NeighborScpId = neighbor.AssignedScpId,
                Multiplier = multiplier * fleshBonus,
                BufferedByBioSeal = buffered
            });
        }

        return issues;
    }

    /// <summary>每日向操作员报告活跃的不兼容相邻。</summary>
    public static void UpdateDaily(GameWorld world)
    {
        // Runs only on the exact minute that starts a day, so a tick that skips that minute skips
        // that day's report.
        if (world.GameMinute % GameCalendar.MinutesPerDay != 0) return;

        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId)) continue;
            // Rooms already in breach get no report.
            if (room.ContainmentStatus == ContainmentStatus.Breach) continue;

            var issues = GetIssuesForRoom(world, room, room.AssignedScpId);
            if (issues.Count == 0) continue;

            // Reports only the neighbour with the highest multiplier; because the sort is stable,
            // a tie keeps the first one in enumeration order.
            var worst = issues.OrderByDescending(i => i.Multiplier).First();
            var neighborScp = world.ScpRegistry.Get(worst.NeighborScpId);
            var selfScp = world.ScpRegistry.Get(room.AssignedScpId);

            world.AddEvent(
                "交叉污染",
                $"{selfScp?.Name} 与相邻 {neighborScp?.Name} 不兼容，风险 ×{worst.Multiplier:0.#}。" +
                (worst.BufferedByBioSeal ? "（生物密封缓冲中）" : "建议重新规划布局或铺设 bio-seal 廊。"),
                GameEventSeverity.Warning);
            // The mail id joins the room instance and the game day.
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.crosscontam.{room.InstanceId}.{world.GameDay}",
                Sender = "站点安保部",
                Subject = $"收容布局违规 — {selfScp?.Name}",
                Body = $"审计发现 {selfScp?.Name} 与 {neighborScp?.Name} 相邻收容，违反交叉污染规程。" +
                       $"当前风险乘数 ×{worst.Multiplier:0.#}。",
                GameMinute = world.GameMinute
            });
        }
    }
}
