/*
 * Collects the regions a frame registers and validates them when the frame ends. Calls go Begin,
 * then any number of Add or AddRange calls, then End. End runs UiLayoutAssert.Validate against the
 * screen bounds given to Begin and keeps the result in LastViolations for DrawDebugOverlay. Begin
 * clears both the regions and the violations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.UI.Layout;

/// <summary>
/// UI 渲染帧布局收集器：一帧内收集所有 Add 登记的区域，结束时校验布局违规。
/// </summary>
public sealed class UiLayoutScope
{
    private readonly List<LayoutRegion> _regions = new(64);
    private Rectangle? _screenBounds;
    private bool _active;

    public static UiLayoutScope Shared { get; } = new();
    public static bool DebugOverlayEnabled { get; set; }

    public IReadOnlyList<LayoutRegion> Regions => _regions;
    public IReadOnlyList<LayoutViolation> LastViolations { get; private set; } = Array.Empty<LayoutViolation>();

    public void Begin(Rectangle? screenBounds = null)
    {
        // End does not clear the regions, so the last frame's regions stay available to the
        // overlay after End.
        _regions.Clear();
        _screenBounds = screenBounds;
        _active = true;
        LastViolations = Array.Empty<LayoutViolation>();
    }

    public LayoutRegion Add(string id, Rectangle bounds, LayoutRegionKind kind = LayoutRegionKind.Button, bool allowOverlap = false)
    {
        var r = new LayoutRegion(id, bounds, kind, allowOverlap);
        _regions.Add(r);
        return r;
    }

    public LayoutRegion Add(LayoutRegion region)
    {
        _regions.Add(region);
        return region;
    }

    public void AddRange(IEnumerable<LayoutRegion> regions)
    {
        foreach (var r in regions)
            Add(r);
    }

    public IReadOnlyList<LayoutViolation> End(bool assertInDebug = true)
    {
        _active = false;
        // Uses the default minimum button height, as no override is passed.
        LastViolations = UiLayoutAssert.Validate(_regions, _screenBounds);
        return LastViolations;
    }

    public void DrawDebugOverlay(SpriteBatch sb, UiRenderer ui)
    {
        // DebugOverlayEnabled is static, so it switches the overlay for every scope.
        if (!DebugOverlayEnabled)
            return;

        // Regions are tinted by kind first, so the violation highlights drawn afterwards sit on
        // top; HitOnly, Popup, Tooltip and Unknown share the gray default.
        foreach (var r in _regions)
        {
            var c = r.Kind switch
            {
                LayoutRegionKind.Button => new Color(80, 200, 120, 60),
                LayoutRegionKind.Chrome => new Color(80, 160, 255, 50),
                LayoutRegionKind.Panel => new Color(200, 200, 80, 30),
                LayoutRegionKind.Label => new Color(180, 180, 180, 25),
                _ => new Color(200, 200, 200, 20)
            };
            ui.Fill(sb, r.Bounds, c);
            ui.Border(sb, r.Bounds, new Color(255, 255, 255, 80), 1);
        }

        foreach (var v in LastViolations)
        {
            var c = v.Kind switch
            {
                "Overlap" => new Color(255, 40, 40, 140),
                "TooShort" => new Color(255, 200, 40, 120),
                "OutOfScreen" => new Color(255, 120, 40, 120),
                _ => new Color(255, 0, 255, 100)
            };
            ui.Fill(sb, v.BoundsA, c);
            ui.Border(sb, v.BoundsA, Color.Red, 2);
            // Overlap violations outline both regions, and OutOfScreen ones also tint the whole
            // screen rectangle stored as BoundsB; Empty falls to the magenta default.
            if (v.BoundsB.HasValue)
            {
                var b = v.BoundsB.Value;
                ui.Fill(sb, b, c);
                ui.Border(sb, b, Color.Red, 2);
            }
        }
    }
}
