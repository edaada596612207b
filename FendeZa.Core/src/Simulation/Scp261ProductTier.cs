using System.Text.Json.Serialization;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

/// <summary>scp261-v1 · product tiers for vending sketch outcomes.</summary>
public enum Scp261ProductTier
{
    /// <summary>
    /// Tiers are declared from SafeSnack at zero to AuditTrigger.
    /// </summary>
    SafeSnack = 0,
    ResearchSample,
    Dangerous,
    AuditTrigger
}
