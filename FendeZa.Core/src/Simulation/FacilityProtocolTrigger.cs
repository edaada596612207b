
/*
 * Triggers for a facility protocol; None = 0 is the unset default.
 */
namespace FendeZa.Core.Simulation;

public enum FacilityProtocolTrigger
{
    None = 0,
    O5Auto,
    Manual
}
