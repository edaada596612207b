using FendeZa.Core.DataModels.Dreams;
using FendeZa.Core.GameLoop;
using FendeZa.Core.Intelligence;
using FendeZa.Core.Persistence;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum RealityCellSource
{
    /// <summary>
    /// Explicit values keep the two sources fixed.
    /// </summary>
    Scp3001 = 0,
    RandomRift = 1
}
