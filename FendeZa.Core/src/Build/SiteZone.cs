namespace FendeZa.Core.Build;

/// <summary>Layout planning quadrant (CRD-03): DSA Minimum Separation / Appropriate Risk-Type recommendations.</summary>
public enum SiteZone
{
    /// <summary>
    /// Unassigned is 0, the zone of any layout entry not yet given one.
    /// </summary>
    Unassigned = 0,
    Entrance = 1,
    Administrative = 2,
    LightContainment = 3,
    HeavyContainment = 4,
    Support = 5,
    /// <summary>The deep floor's southern quadrant, below its heavy-containment half.</summary>
    DeepEmbedded = 6,
}
