/*
 * Zone ambient kinds; Generic = 0 is the default.
 */
namespace FendeZa.Core.Simulation;

public enum ZoneAmbientKind
{
    Generic = 0,
    Lcz,
    Hcz,
    Admin
}
