
/*
 * O5 vote stances; None = 0 is the unset default.
 */
namespace FendeZa.Core.Simulation;

public enum O5VoteStance
{
    None = 0,
    RenewStatement,
    ObservationPeriod,
    Abstain
}
