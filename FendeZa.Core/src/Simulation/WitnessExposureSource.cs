/*
 * Witness exposure sources; Direct = 0 is the default.
 */
namespace FendeZa.Core.Simulation;

public enum WitnessExposureSource
{
    Direct = 0,
    Chain,
    Media
}
