/*
 * Research sponsorship departments; BioResearch = 0 is the default.
 */
using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

public enum ResearchSponsorshipDepartment
{
    BioResearch = 0,
    AppliedPhysics,
    AnomalousMaterials
}
