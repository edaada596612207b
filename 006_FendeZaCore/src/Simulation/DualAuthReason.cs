using System.Text.Json.Serialization;
using FendeZa.Core.Director;
using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Containment;
using FendeZa.Core.Persistence.Offline;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum DualAuthReason
{
    /// <summary>
    /// Recontainment is zero and so is the default reason.
    /// </summary>
    Recontainment = 0,
    Transfer,
    Maintenance,
    ManualEntry,
    SerpentHandIntrusion
}
