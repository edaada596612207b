/*
 * Supply convoy phases; Idle = 0 is the default.
 */
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

public enum SupplyConvoyPhase
{
    Idle = 0,
    Scheduled,
    Delayed,
    Arrived,
    Ambushed
}
