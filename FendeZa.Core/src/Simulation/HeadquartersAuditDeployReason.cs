/*
 * Reasons headquarters deploys an audit team; None = 0 is unset.
 */
namespace FendeZa.Core.Simulation;

public enum HeadquartersAuditDeployReason
{
    None = 0,
    LowAudit,
    FrequentBreach,
    MissionFailed,
    GocObserver,
    RepeatedFoundationReview
}
