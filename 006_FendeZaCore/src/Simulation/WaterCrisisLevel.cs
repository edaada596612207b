using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.Environment;
using FendeZa.Core.Progression;
using FendeZa.Core.Research;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

/// <summary>wd-v1 · water shortage tier.</summary>
public enum WaterCrisisLevel
{
    /// <summary>
    /// Zero means no shortage; the levels rise to PlantDown.
    /// </summary>
    None = 0,
    LowStock,
    PlantDown
}
