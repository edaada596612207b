using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.Director;
using FendeZa.Core.Environment;
using FendeZa.Core.Simulation;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

/// <summary>scp682-v1 §—</summary>
public enum Scp682ExecutionMethod
{
    /// <summary>
    /// Acid is zero and so is the default method.
    /// </summary>
    Acid = 0,
    Electrocution,
    PhysicalCrush,
    ScpInteraction
}
