/*
 * Where a reality cell comes from: Scp3001 = 0 or RandomRift = 1.
 */
using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

public enum RealityCellSource
{
    Scp3001 = 0,
    RandomRift = 1
}
