/*
 * Scp135 frequency settings; Calm = 0 is the default.
 */
namespace FendeZa.Core.Simulation;

public enum Scp135Frequency
{
    Calm = 0,
    Focus,
    Stimulate
}
