namespace FendeZa.Core.Mtf;

/// <summary>Passive command alignment attached to a task force at formation.</summary>
public enum MtfCommanderTrait
{
    /// <summary>
    /// None is 0, so a task force with no trait set reads as None.
    /// </summary>
    None = 0,
    /// <summary>Balanced interception doctrine.</summary>
    SteadyHand = 1,
    /// <summary>Extra pressure in breach fronts; counter-memetic downside.</summary>
    Aggressive = 2,
    /// <summary>Refined memetic and anomaly handling.</summary>
    Tactical = 3,
    /// <summary>Field command; containment workload favored over raw pressure.</summary>
    Logistician = 4,
}
