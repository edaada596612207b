using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.Director;
using FendeZa.Core.Environment;
using FendeZa.Core.GameLoop;
using FendeZa.Core.RoomAssignment;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.Psych;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum Scp096SilencePhase
{
    /// <summary>
    /// Normal is zero; the phases are declared in cycle order.
    /// </summary>
    Normal = 0,
    DistressFade,
    Silent,
    Recovering
}
