/*
 * Reasons a game can be lost; None = 0 is the unset default.
 */
namespace FendeZa.Core.Simulation;

public enum LossCause
{
    None = 0,
    Bankruptcy,
    SiteOverrun,
    GocStrike,
    NuclearProtocol
}
