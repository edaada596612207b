using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum RationLevel
{
    /// <summary>
    /// Explicit values rise with how severe rationing is.
    /// </summary>
    Standard = 0,
    Austerity = 1,
    Wartime = 2
}
