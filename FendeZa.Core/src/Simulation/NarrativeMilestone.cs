/*
 * Narrative milestones are numbered implicitly from 0, so StandardOperationsComplete is the
 * default and inserting a member renumbers every later one.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// tr-v1 §6.2 — long-form narrative hooks.
/// </summary>
public enum NarrativeMilestone
{
    StandardOperationsComplete,
    RenewalArcComplete,
    SiteTransferContinuity,
    GocSupervisionContinuity,
    OmegaContinuitySurvived,
    RegionalMergeComplete,
    BackupEvacuationContinuity
}
