/*
 * Checks a flat list of layout regions and reports problems as LayoutViolation records instead of
 * stopping at the first one. Validate visits each region once for size, screen and height checks,
 * and compares it with every later region for overlaps. AssertValid formats Validate's result and
 * throws only when asked to.
 */
using System.Text;
using Microsoft.Xna.Framework;

namespace FendeZa.UI.Layout;

/// <summary>UI 布局断言：Overlap / 贴到屏幕外 / 高度低于最小值</summary>
public static class UiLayoutAssert
{
    public static int MinButtonHeight => UiScale.S(28);

    public static List<LayoutViolation> Validate(
        IReadOnlyList<LayoutRegion> regions,
        Rectangle? screenBounds = null,
        int minButtonHeight = -1)
    {
        // Any negative value selects MinButtonHeight; zero in effect disables the height check,
        // because empty regions are skipped earlier.
        if (minButtonHeight < 0)
            minButtonHeight = MinButtonHeight;

        var violations = new List<LayoutViolation>();

        for (var i = 0; i < regions.Count; i++)
        {
            var a = regions[i];
            if (a.Bounds.Width <= 0 || a.Bounds.Height <= 0)
            {
                violations.Add(new LayoutViolation(
                    "Empty",
                    a.Id,
                    null,
                    a.Bounds,
                    null,
                    $"Region '{a.Id}' has non-positive size {a.Bounds.Width}x{a.Bounds.Height}"));
                // An empty region gets no other checks here, and as the later region of a pair
                // Intersects rejects it, so it never appears in an Overlap.
                continue;
            }

            // The screen check runs only when bounds are given; touching the screen edge is
            // allowed, since Right and Bottom may equal it.
            if (screenBounds is { } screen &&
                (a.Bounds.X < screen.X || a.Bounds.Y < screen.Y ||
                 a.Bounds.Right > screen.Right || a.Bounds.Bottom > screen.Bottom))
            {
                violations.Add(new LayoutViolation(
                    "OutOfScreen",
                    a.Id,
                    null,
                    a.Bounds,
                    screen,
                    $"Region '{a.Id}' extends outside screen {screen}"));
            }

            // Only Button and Chrome regions must reach the minimum height.
            if ((a.Kind == LayoutRegionKind.Button || a.Kind == LayoutRegionKind.Chrome)
                && a.Bounds.Height < minButtonHeight)
            {
                violations.Add(new LayoutViolation(
                    "TooShort",
                    a.Id,
                    null,
                    a.Bounds,
                    null,
                    $"Region '{a.Id}' height {a.Bounds.Height} < min {minButtonHeight}"));
            }

            // Starting at i + 1 compares each unordered pair once, so an overlap is reported a
            // single time, with the earlier region as RegionA.
            for (var j = i + 1; j < regions.Count; j++)
            {
                var b = regions[j];
                if (a.AllowOverlap || b.AllowOverlap)
                    continue;

                // Both regions must be interactive; Panel, Popup, Tooltip, Label and Unknown never
                // produce an Overlap.
                if (!IsInteractive(a.Kind) || !IsInteractive(b.Kind))
                    continue;

                if (!a.Intersects(b))
                    continue;

                var inter = Rectangle.Intersect(a.Bounds, b.Bounds);
                if (inter.Width <= 0 || inter.Height <= 0)
                    continue;

                violations.Add(new LayoutViolation(
                    "Overlap",
                    a.Id,
                    b.Id,
                    a.Bounds,
                    b.Bounds,
                    $"Regions '{a.Id}' and '{b.Id}' overlap at {inter}"));
            }
        }

        return violations;
    }

    /// <summary>断言无违规；throwOnFailure 为 true 时违反则抛出</summary>
    public static void AssertValid(
        IReadOnlyList<LayoutRegion> regions,
        Rectangle? screenBounds = null,
        int minButtonHeight = -1,
        bool throwOnFailure = false)
    {
        var violations = Validate(regions, screenBounds, minButtonHeight);
        if (violations.Count == 0)
            return;

        var sb = new StringBuilder();
        sb.AppendLine($"UiLayoutAssert: {violations.Count} violation(s)");
        // The header counts every violation, but at most the first 12 are listed.
        foreach (var v in violations.Take(12))
            sb.AppendLine($"  [{v.Kind}] {v.Message}");

        if (throwOnFailure)
            throw new InvalidOperationException(sb.ToString());
    }

    /// <summary>子矩形是否完全落在父矩形内</summary>
    public static bool FitsInParent(Rectangle child, Rectangle parent) =>
        child.Width <= 0 || child.Height <= 0 ||
        (child.X >= parent.X && child.Y >= parent.Y &&
         child.Right <= parent.Right && child.Bottom <= parent.Bottom);

    /// <summary>
    /// These three kinds are the only ones that take part in overlap checks.
    /// </summary>
    private static bool IsInteractive(LayoutRegionKind kind) =>
        kind == LayoutRegionKind.Button ||
        kind == LayoutRegionKind.Chrome ||
        kind == LayoutRegionKind.HitOnly;
}
