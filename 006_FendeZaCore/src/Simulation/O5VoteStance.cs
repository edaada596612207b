using FendeZa.Core.Campaign;
using FendeZa.Core.Environment;
using FendeZa.Core.GameLoop;
using FendeZa.Core.Narrative;
using FendeZa.Core.Progression;
using FendeZa.Core.Staff;

namespace FendeZa.Core.Simulation;

public enum O5VoteStance
{
    /// <summary>
    /// Zero means no stance has been taken.
    /// </summary>
    None = 0,
    RenewStatement,
    ObservationPeriod,
    Abstain
}
