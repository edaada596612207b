
/*
 * Shelter protection tiers explicitly numbered 0 to 3, from None to DeepShelter.
 */
namespace FendeZa.Core.Simulation;

public enum ShelterProtectionTier
{
    None = 0,
    SurfaceEvac = 1,
    StandardShelter = 2,
    DeepShelter = 3
}
