using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Containment;
using FendeZa.Core.Environment;
using FendeZa.Core.Persistence.Offline;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.Psych;

namespace FendeZa.Core.Simulation;

/// <summary>CASSIE node mode — Primary / Backup / Offline.</summary>
public enum CassieNodeMode
{
    /// <summary>
    /// Primary is zero and so is the default node mode.
    /// </summary>
    Primary = 0,
    Backup,
    Offline
}
