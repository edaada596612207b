using System.Text.Json;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Research;
using FendeZa.Core.RoomAssignment;
using FendeZa.Core.Routing;
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

/// <summary>rs-v1 §6.1 · rs-infinity-doctrine</summary>
public enum FactoryFeedingMode
{
    /// <summary>
    /// Zero means no feeding mode.
    /// </summary>
    None = 0,
    Blessing,
    Curse
}
