namespace FendeZa.Core.MarshallCarter;

/// <summary>
/// MCD-01 manual-button parameter for the 273 July catalog offer.
/// Runtime value matches the milestone MCD-02's button parameter (CRD-02).
/// </summary>
public enum McdCatalogChoice
{
    /// <summary>
    /// The values double as the button parameter, so keep Accept 1, Negotiate 2 and Decline 3
    /// fixed.
    /// </summary>
    None = 0,

    /// <summary>Buy what interests you: diagnostics, upgrade kit, memetic buffer, or Sister's data.</summary>
    Accept = 1,

    /// <summary>Lower price, interdimensional anomalies.</summary>
    Negotiate = 2,

    /// <summary>Preserve playcraft main game; offer expires cleanly.</summary>
    Decline = 3,
}

/// <summary>MCD-01 the 273 July catalog goods. Effects ride existing §12 primitives.</summary>
public enum McdCatalogGoods
{
    /// <summary><c>SessionMemeticBuffer</c> + 6-11 Transition, unknown drawback tag.</summary>
    MemeticBuffer = 0,

    /// <summary>17-day half-hack for the 416 BCharlie dual-authorization request.</summary>
    DualAuthUpgradeKit = 1,

    /// <summary>REL diag for landmark 463 FSea + empirical specials frame distortion.</summary>
    SisterSiteIntel = 2,

    /// <summary>49 specimen irregularity (effect bag shape; bag content data-authored).</summary>
    AnomalousSpecimen = 3,
}
