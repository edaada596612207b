/*
 * Paints safety zones onto the currently viewed floor with a square brush while the tool is
 * active. Each Paint call writes the selected zone into the zone map, then notifies sector
 * certification and zone identification compliance once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Rendering;

namespace FendeZa.Input;

public sealed class ZonePaintController
{
    public bool IsActive { get; private set; }
    public SiteZone SelectedZone { get; private set; } = SiteZone.LightContainment;
    public int BrushSize { get; private set; } = 1;

    public void Enter(SiteZone zone = SiteZone.LightContainment)
    {
        IsActive = true;
        SelectedZone = zone;
    }

    public void Exit() => IsActive = false;

    public void SelectZone(SiteZone zone) => SelectedZone = zone;

    /// <summary>
    /// Brush sizes outside 1 to 5 are clamped, so 0 becomes 1 and 9 becomes 5.
    /// </summary>
    public void SetBrushSize(int size) => BrushSize = Math.Clamp(size, 1, 5);

    public void Paint(GameWorld world, int centerX, int centerY)
    {
        if (!IsActive) return;
        var floor = world.Site.ViewFloor;
        var zoneMap = world.Site.GetZoneMap(floor);
        // The square is centered for odd sizes. Size 3 covers -1 to +1, while size 2 covers -1 to
        // 0 and leans up and left.
        int half = BrushSize / 2;

        for (int dy = 0; dy < BrushSize; dy++)
        for (int dx = 0; dx < BrushSize; dx++)
        {
            zoneMap.SetZone(centerX - half + dx, centerY - half + dy, SelectedZone);
        }

        // Notifications run once per call, after the whole brush is written.
        SectorCertificationSystem.OnZonePainted(world, floor, SelectedZone);
        ZoneIdentificationComplianceSystem.OnZonePainted(world);
    }
}
