
namespace FendeZa.Core.Simulation;

public enum MissionType
{
    /// <summary>
    /// The number is the position; add new types at the end.
    /// </summary>
    ContainScp,
    NoBreachDays,
    ResearchTech,
    MaintainBalance,
    ObservationCompliance,
    SecurityStaff,
    /// <summary>sd-v1 §6.2 — recruit by NIJ weapon family + threat tag (+ optional Keter).</summary>
    HeadcountGrant,
    /// <summary>Quota removal of site assets; its target doubles while the HQ audit team is on site.</summary>
    QuotaRemoval,
    /// <summary>Emergency removal of site assets; its target doubles while the HQ audit team is on site.</summary>
    EmergencyRemoval
}
