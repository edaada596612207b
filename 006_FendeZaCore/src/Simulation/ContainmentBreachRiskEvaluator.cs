using System;
using FendeZa.Core.Culture;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Director;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.GameLoop;
using FendeZa.Core.Progression;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum WarheadProtocolMode
{
    /// <summary>
    /// Zero means no protocol.
    /// </summary>
    None = 0,
    Single,
    O5Salvo
}

public enum WarheadProtocolTrigger
{
    /// <summary>
    /// Zero means no trigger.
    /// </summary>
    None = 0,
    CassieAuto,
    Manual,
    O5Manual
}
