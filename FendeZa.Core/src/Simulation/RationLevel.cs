/*
 * Ration levels explicitly numbered from Standard 0 to Wartime 2.
 */
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

public enum RationLevel
{
    Standard = 0,
    Austerity = 1,
    Wartime = 2
}
