using System.Text.Json.Serialization;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.GameLoop;
using FendeZa.Core.Integrations;
using FendeZa.Core.Progression;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum Scp423HostLocation
{
    /// <summary>
    /// Journal423 is zero and so is the default location.
    /// </summary>
    Journal423 = 0,
    ShelfBook,
    InTransit,
    External
}
