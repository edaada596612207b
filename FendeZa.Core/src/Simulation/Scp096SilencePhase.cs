
/*
 * Scp096 silence phases; Normal = 0 is the default.
 */
namespace FendeZa.Core.Simulation;

public enum Scp096SilencePhase
{
    Normal = 0,
    DistressFade,
    Silent,
    Recovering
}
