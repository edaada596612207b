
/*
 * Outcomes of a radiation recon; None = 0 is the unset default.
 */
namespace FendeZa.Core.Simulation;

public enum RadiationReconOutcome
{
    None = 0,
    Clear,
    Contact,
    Inconclusive
}
