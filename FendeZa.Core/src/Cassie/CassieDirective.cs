/*
 * CASSIE directives; None is 0 and the rest number implicitly from 1 to 7.
 */
namespace FendeZa.Core.Cassie;

public enum CassieDirective
{
    None = 0,
    InterceptScp,
    ShelterInPlace,
    RepairPower,
    MedicalSupport,
    RecontainScp,
    ObservationPost,
    EvacuateToSurface,
}
