using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

public enum PrerequisiteStatus
{
    /// <summary>
    /// Explicit values pin the numbers; Met is zero and is the default.
    /// </summary>
    Met = 0,
    Missing = 1,
    Hidden = 2
}

/// <summary>rs-v1 §7.5 · JSON categories only — Observations in 7D.</summary>
public enum ResearchThreatTier
{
    /// <summary>
    /// Zero means no tier; the rest rise from Standard to Keter.
    /// </summary>
    None = 0,
    Standard,
    Elevated,
    High,
    Keter
}
