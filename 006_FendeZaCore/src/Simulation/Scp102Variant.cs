using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.Environment;
using FendeZa.Core.Narrative;
using FendeZa.Core.Persistence;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum Scp102Variant
{
    /// <summary>
    /// Apartment1 is zero and so is the default variant.
    /// </summary>
    Apartment1 = 0,
    Apartment2
}
