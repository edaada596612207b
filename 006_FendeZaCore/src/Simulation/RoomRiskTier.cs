using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.Environment;
using FendeZa.Core.Progression;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum RoomRiskTier
{
    /// <summary>
    /// Tiers rise in order from Low at zero to Critical.
    /// </summary>
    Low = 0,
    Medium,
    High,
    Critical
}
