using FendeZa.Core.Campaign;
using System.Text.Json.Serialization;
using FendeZa.Core.Director;
using FendeZa.Core.DataModels;
using FendeZa.Core.GameLoop;
using FendeZa.Core.Simulation;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;
using FendeZa.Core.Persistence;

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
