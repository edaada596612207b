using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Integrations.Content;
using FendeZa.Core.Simulation;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

/// <summary>scp500-v1 §—</summary>
public enum Scp500Policy
{
    /// <summary>
    /// ReserveCritical is zero and so is the default policy.
    /// </summary>
    ReserveCritical = 0,
    General,
    DenyExceptO5
}
