/*
 * Scp682 execution methods; Acid = 0 is the default.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

/// <summary>scp682-v1 §—</summary>
public enum Scp682ExecutionMethod
{
    Acid = 0,
    Electrocution,
    PhysicalCrush,
    ScpInteraction
}
