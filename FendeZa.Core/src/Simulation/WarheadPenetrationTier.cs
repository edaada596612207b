
namespace FendeZa.Core.Simulation;

/// <summary>Alpha-1 active tip penetration (pp-v1 §3.1).</summary>
public enum WarheadPenetrationTier
{
    /// <summary>
    /// This enum starts at 1 with no zero member, so a default value is not one of the named tiers.
    /// </summary>
    Local = 1,
    Regional = 2,
    Global = 3,
    Apollyon = 4
}
