/*
 * Ranks occupied, intact and finished containment rooms by risk. For each room it collects the
 * unsatisfied lines from ScpBreachRiskSummary. It scores them as ten per line plus a per-label
 * weight and maps that score to a tier. The list is sorted by score, then by unsatisfied count,
 * and cut to topN. GetTopForMapBadges runs the same query with a smaller default count.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 全站收容室风险排名：未满足条件越多、情报权重越高则排名越前。
/// </summary>
public static class RoomRiskRankingQuery
{
    public sealed record RoomRiskEntry(
        Guid RoomId,
        string ScpId,
        string DisplayName,
        SiteFloor Floor,
        int RiskScore,
        int UnsatisfiedCount,
        string TopIssueLabel,
        RoomRiskTier Tier);

    /// <summary>
    /// 全站风险排序：未满足收容条件越多、情报权重越高则排名越前。
    /// </summary>
    public static IReadOnlyList<RoomRiskEntry> GetRanked(GameWorld world, int topN = 20)
    {
        var list = new List<RoomRiskEntry>();
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            // Skips rooms with no assignment, rooms in breach, rooms under construction and ids
            // missing from the registry.
            if (string.IsNullOrEmpty(room.AssignedScpId)) continue;
            if (room.ContainmentStatus == ContainmentStatus.Breach) continue;
            if (room.IsUnderConstruction) continue;
            var def = world.ScpRegistry.Get(room.AssignedScpId);
            if (def == null) continue;

            var unsatisfied = ScpBreachRiskSummary.GetForRoom(world, room, def)
                .Where(l => !l.Satisfied).ToList();
            // A fully satisfied entity still appears as Low with score 5 as baseline escape risk;
            // other kinds with nothing unsatisfied are left out.
            if (unsatisfied.Count == 0 && def.EntityKind == ScpEntityKind.Entity)
            {
                list.Add(new RoomRiskEntry(room.InstanceId, def.Id,
                    CognitiveHazardUiSystem.FilterDisplayName(world, def.Id, def.Name), floor, 5, 0, "基础脱逃", RoomRiskTier.Low));
                continue;
            }
            // Kinds other than Entity with nothing unsatisfied never appear.
            if (unsatisfied.Count == 0) continue;

            int score = ComputeScore(unsatisfied);
            // The label shown is the heaviest line. On equal weights the stable sort keeps the
            // earlier line.
            var top = unsatisfied.OrderByDescending(l => LineWeight(l)).First();
            list.Add(new RoomRiskEntry(room.InstanceId, def.Id,
                CognitiveHazardUiSystem.FilterDisplayName(world, def.Id, def.Name), floor, score, unsatisfied.Count, top.Label + ": " + top.Detail,
                ScoreToTier(score)));
        }

        // A topN of zero or less yields an empty list.
        return list
            .OrderByDescending(e => e.RiskScore)
            .ThenByDescending(e => e.UnsatisfiedCount)
            .Take(topN)
            .ToList();
    }

    /// <summary>地图叠加：返回得分最高的前 N 项（默认 5）。</summary>
    public static IReadOnlyList<RoomRiskEntry> GetTopForMapBadges(GameWorld world, int count = 5)
        => GetRanked(world, count);

    private static int ComputeScore(IReadOnlyList<ScpBreachRiskSummary.RiskLine> unsatisfied)
    {
        // For example, unsatisfied "电力" and "生物密封" give 2×10 + 50 + 18 = 88, which is Critical.
        int score = unsatisfied.Count * 10;
        foreach (var line in unsatisfied)
            score += LineWeight(line);
        return score;
    }

    /// <summary>
    /// An unlisted label weighs 10, so a single such line scores 20 (Medium).
    /// </summary>
    private static int LineWeight(ScpBreachRiskSummary.RiskLine line) => line.Label switch
    {
        "电力" => 50,
        "收容等级" => 25,
        "断网收容" => 30,
        "模因隔离" => 30,
        "临时收容" => 40,
        "交叉污染" => 35,
        "生物密封" => 18,
        "分区认证" => 15,
        "双人核验" => 22,
        "观察缺岗" => 20,
        "O5 密度审查" => 28,
        _ => 10,
    };

    /// <summary>
    /// The Entity baseline score of 5 always maps to Low.
    /// </summary>
    private static RoomRiskTier ScoreToTier(int score) => score switch
    {
        >= 80 => RoomRiskTier.Critical,
        >= 45 => RoomRiskTier.High,
        >= 20 => RoomRiskTier.Medium,
        _ => RoomRiskTier.Low,
    };
}
