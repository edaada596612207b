using FendeZa.Core.Research;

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
