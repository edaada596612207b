using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Environment;
using FendeZa.Core.Integrations;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;
using FendeZa.Core.Security;

namespace FendeZa.Core.Simulation;

public enum Scp066PlaybackReason
{
    /// <summary>
    /// Test is zero and so is the default reason.
    /// </summary>
    Test,
    Spontaneous
}
