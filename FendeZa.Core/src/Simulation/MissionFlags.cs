/*
 * Bit flags, so values combine; for example, HighStakes | Secret equals 3.
 */
using System;

namespace FendeZa.Core.Simulation;

[Flags]
public enum MissionFlags
{
    None = 0,
    HighStakes = 1 << 0,
    Secret = 1 << 1
}
