/*
 * Builds a threat heat map for one floor from roaming SCP entities. Each entity's weight comes
 * from its threat level, escalation stage and a sleep-deprivation multiplier, then spreads outward
 * by breadth-first search, decaying by 0.65 per step up to 8 steps. A cell keeps the strongest
 * value it receives, and cells below 0.15 are dropped from the result.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 威胁雷达热力图：每只漫游异常为热源，按距离衰减叠加。
/// </summary>
public static class ThreatRadarQuery
{
    public sealed record HeatCell(int X, int Y, float Intensity);

    public const int MaxRadius = 8;
    public const float DecayPerCell = 0.65f;
    public const float MinVisibleHeat = 0.15f;

    public static IReadOnlyList<HeatCell> GetHeatCells(GameWorld world, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var heat = new Dictionary<(int X, int Y), float>();

        foreach (var entity in ScpBreachQuery.GetRoamingEntities(world))
        {
            if (entity.Floor != floor)
                continue;

            var scp = world.ScpRegistry.Get(entity.ScpDefinitionId);
            // A missing definition defaults to threat 5; threat 4 at stage 2 gives 4 × 1.5 = 6.
            var baseWeight = (scp?.ThreatLevel ?? 5) * (1f + entity.EscalationStage * 0.25f);
            var sleepMult = Scp966SleepDeprivationSystem.GetRadarIntensityMultiplier(world, entity);
            // A multiplier of zero or less removes the entity from the map entirely.
            if (sleepMult <= 0f)
                continue;
            baseWeight *= sleepMult;
            // World position is truncated to a cell index using the map's cell size.
            var gx = (int)(entity.PosX / map.CellSize);
            var gy = (int)(entity.PosY / map.CellSize);
            AccumulateHeat(map, heat, gx, gy, baseWeight);
        }

        return heat
            .Where(kv => kv.Value >= MinVisibleHeat)
            .Select(kv => new HeatCell(kv.Key.X, kv.Key.Y, kv.Value))
            .ToList();
    }

    public static float GetPeakIntensity(GameWorld world, SiteFloor floor)
    {
        var cells = GetHeatCells(world, floor);
        // An empty map gives 0 rather than throwing from Max.
        return cells.Count == 0 ? 0f : cells.Max(c => c.Intensity);
    }

    public static int CountRoamingEntities(GameWorld world)
        => ScpBreachQuery.CountRoamingEntities(world);

    private static void AccumulateHeat(
        SiteMap map,
        Dictionary<(int X, int Y), float> heat,
        int originX,
        int originY,
        float baseWeight)
    {
        // Breadth-first search over four neighbours, so spread distance is grid steps, forming a
        // diamond of radius 8.
        var queue = new Queue<(int X, int Y, int Dist)>();
        var visited = new HashSet<(int, int)>();
        queue.Enqueue((originX, originY, 0));
        visited.Add((originX, originY));

        while (queue.Count > 0)
        {
            var (cx, cy, dist) = queue.Dequeue();
            // Out-of-map cells are dequeued but neither written nor expanded.
            if (cx < 0 || cy < 0 || cx >= map.Width || cy >= map.Height)
                continue;

            // A weight of 6 at distance 3 gives 6 × 0.65³ ≈ 1.65.
            var w = baseWeight * MathF.Pow(DecayPerCell, dist);
            var key = (cx, cy);
            heat.TryGetValue(key, out var existing);
            // Overlapping sources keep the maximum rather than the sum.
            heat[key] = MathF.Max(existing, w);

            if (dist >= MaxRadius)
                continue;

            foreach (var (nx, ny) in new[] { (cx - 1, cy), (cx + 1, cy), (cx, cy - 1), (cx, cy + 1) })
            {
                if (visited.Add((nx, ny)))
                    queue.Enqueue((nx, ny, dist + 1));
            }
        }
    }
}
