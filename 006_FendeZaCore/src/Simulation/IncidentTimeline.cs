using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Narrative;
using FendeZa.Core.RegionalNetwork;
using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Simulation;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

public enum IncidentTimelineFilter
{
    /// <summary>
    /// All is zero and shows every entry.
    /// </summary>
    All = 0,
    Breach,
    Ethics,
    Finance
}

public enum TimelineSourceKind
{
    /// <summary>
    /// Event is zero and so is the default source.
    /// </summary>
    Event = 0,
    BreachArchive,
    Ethics
}
