
/*
 * Scp102 variants Apartment1 = 0 and Apartment2 = 1.
 */
namespace FendeZa.Core.Simulation;

public enum Scp102Variant
{
    Apartment1 = 0,
    Apartment2
}
