/*
 * Incident timeline filters and entry source kinds; All and Event are the zero defaults.
 */
using FendeZa.Core.RegionalNetwork;
using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

public enum IncidentTimelineFilter
{
    All = 0,
    Breach,
    Ethics,
    Finance
}

public enum TimelineSourceKind
{
    Event = 0,
    BreachArchive,
    Ethics
}
