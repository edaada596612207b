/*
 * Warhead protocol mode and trigger enums; None = 0 is the default of each.
 */
using System;

namespace FendeZa.Core.Simulation;

public enum WarheadProtocolMode
{
    None = 0,
    Single,
    O5Salvo
}

public enum WarheadProtocolTrigger
{
    None = 0,
    CassieAuto,
    Manual,
    O5Manual
}
