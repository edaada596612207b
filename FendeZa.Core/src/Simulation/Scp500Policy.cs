/*
 * Scp500 usage policies; ReserveCritical = 0 is the default.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

/// <summary>scp500-v1 §—</summary>
public enum Scp500Policy
{
    ReserveCritical = 0,
    General,
    DenyExceptO5
}
