/*
 * Decides whether an announcement is breach-related from its priority and code, and turns the most
 * intense threat-radar cell on the viewed floor into a left/right stereo pan relative to the
 * camera. A pan is only produced while at least one SCP is roaming and the floor has heat cells.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

/// <summary>Breach-related announcement detection and stereo panning toward the dominant roaming cluster.</summary>
public static class BreachDirectionQuery
{
    /// <summary>
    /// Sets the distance from the camera that gives full pan, as a fraction of map width; e.g. a
    /// 40-cell map with 16-unit cells gives 40 * 16 * 0.35 = 224 world units.
    /// </summary>
    private const float PanSpanFraction = 0.35f;

    public static bool IsBreachRelatedAnnouncement(string? code, CassiePriority priority)
    {
        // Emergency and above count regardless of code; only Warning is checked by code prefix or
        // content.
        if (priority >= CassiePriority.Emergency)
            return true;

        // Priorities below Warning never count, and those from Warning up to just below Emergency
        // fall through to the code checks.
        if (priority < CassiePriority.Warning)
            return false;

        if (string.IsNullOrEmpty(code))
            return false;

        if (code.StartsWith("SCP-096-", StringComparison.OrdinalIgnoreCase))
            return true;

        if (code.Contains("BREACH", StringComparison.OrdinalIgnoreCase))
            return true;

        if (code.StartsWith("CONTAINMENT-", StringComparison.OrdinalIgnoreCase))
            return true;

        return false;
    }

    /// <summary>Stereo pan toward dominant cluster; -1..+1 (left/right).</summary>
    public static bool TryGetStereoPan(GameWorld world, SiteFloor viewFloor, float cameraCenterWorldX, out float pan)
    {
        pan = 0f;
        if (ScpBreachQuery.CountRoamingEntities(world) == 0)
            return false;

        var map = world.Site.GetMap(viewFloor);
        var cells = ThreatRadarQuery.GetHeatCells(world, viewFloor);
        if (cells.Count == 0)
            return false;

        // When intensities tie, the sort keeps list order, so the first such cell wins.
        var top = cells.OrderByDescending(c => c.Intensity).First();
        float clusterWorldX = top.X * map.CellSize + map.CellSize * 0.5f;
        // Max keeps the divisor at least one cell wide on very narrow maps.
        float halfView = Math.Max(map.CellSize, map.Width * map.CellSize * PanSpanFraction);
        float delta = clusterWorldX - cameraCenterWorldX;
        pan = Math.Clamp(delta / halfView, -1f, 1f);
        // Pan is still written when it is tiny, but a result within 0.05 of centre reports false.
        return Math.Abs(pan) > 0.05f;
    }
}
