/*
 * Ways a containment breach can play out; EntityRoaming = 0 is the default.
 */
namespace FendeZa.Core.Simulation;

public enum BreachMode
{
    EntityRoaming = 0,
    InPlaceFailure,
    MemeticEscalation,
    NetworkInfiltration,
    HostPossession
}
