namespace FendeZa.Core.Build;

/// <summary>
/// Painted zones must match quadrant / floor rules.
/// Cross paths (x=30 or the main corridor row per floor) stay neutral.
/// Surface rows up to SurfaceEntranceBandMaxY outside the core are entrance, not administrative.
/// </summary>
public static class ZoneComplianceRules
{
    public const int CoreOriginX = 10;
    public const int CoreOriginY = 0;
    public const int CoreWidth = 40;
    public const int CoreHeight = 40;
    public const int SplitX = 30;
    public const int SplitY = 20;

    /// <summary>Surface cells with y ≤ this outside the 40×40 core are splash/entrance, not admin rooms.</summary>
    public const int SurfaceEntranceBandMaxY = 12;

    /// <summary>
    /// Half-open bounds: x runs 10–49 and y runs 0–39.
    /// </summary>
    public static bool IsInCoreArea(int x, int y)
    {
        return x >= CoreOriginX
               && x < CoreOriginX + CoreWidth
               && y >= CoreOriginY
               && y < CoreOriginY + CoreHeight;
    }

    /// <summary>Cells on the 2 m central cross — compliance cannot be determined from floor alone.</summary>
    public static bool IsCrossCell(SiteFloor floor, int x, int y)
    {
        if (x == SplitX && y >= CoreOriginY && y < CoreOriginY + CoreHeight)
            return true;

        // The surface main corridor is row 10, and every other floor uses row 20. Column 30 is
        // neutral on all floors.
        var rowY = floor == SiteFloor.Surface ? 10 : SplitY;
        if (y == rowY && x >= CoreOriginX && x < CoreOriginX + CoreWidth)
            return true;

        return false;
    }

    /// <summary>Surface rows with y ≤ SurfaceEntranceBandMaxY (gate band).</summary>
    public static bool IsSurfaceEntranceBand(SiteFloor floor, int x, int y)
        => floor == SiteFloor.Surface && y >= 0 && y <= SurfaceEntranceBandMaxY;

    public static SiteZone? GetExpectedZone(SiteFloor floor, int x, int y)
    {
        // The cross check comes first, so cross cells are Entrance even inside a quadrant.
        if (IsCrossCell(floor, x, y))
            return SiteZone.Entrance;

        // The band applies only outside the core. Surface core cells with y ≤ 12 still fall
        // through to the quadrant rules below.
        if (IsSurfaceEntranceBand(floor, x, y) && !IsInCoreArea(x, y))
            return SiteZone.Entrance;

        if (!IsInCoreArea(x, y))
            return null;

        // Comparisons are inclusive, so row 20 and column 30 count as north and west. Example:
        // Middle (31,19) gives Support, and (31,21) gives LightContainment.
        var north = y <= SplitY;
        var west = x <= SplitX;

        return floor switch
        {
            SiteFloor.Surface => north
                ? (west ? SiteZone.Administrative : SiteZone.Support)
                : SiteZone.LightContainment,
            SiteFloor.Middle => north
                ? (west ? SiteZone.Administrative : SiteZone.Support)
                : SiteZone.LightContainment,
            SiteFloor.Deep => north
                ? SiteZone.HeavyContainment
                : SiteZone.DeepEmbedded,
            _ => null
        };
    }

    /// <summary>
    /// Serious mis-zones audits should fix: heavy outside the heavy quadrant, or
    /// admin outside its quadrant below the divide.
    /// </summary>
    public static bool IsHardViolation(SiteFloor floor, int x, int y, SiteZone painted)
    {
        // HeavyContainment painted on any floor other than Deep is a violation, whatever the
        // position.
        if (painted == SiteZone.HeavyContainment && floor != SiteFloor.Deep)
            return true;
        // Admin on Deep is flagged only south of row 20. Admin on Deep at y ≤ 20 is not a hard
        // violation.
        if (painted == SiteZone.Administrative && floor == SiteFloor.Deep && y > SplitY)
            return true;
        return false;
    }

    /// <summary>
    /// Entrance and any zone not listed are never checked.
    /// </summary>
    public static bool ShouldCheckCell(SiteZone painted) =>
        painted is SiteZone.LightContainment
            or SiteZone.HeavyContainment
            or SiteZone.Administrative
            or SiteZone.Support
            or SiteZone.DeepEmbedded;
}
