using FendeZa.Core.Campaign;
using System.Text.Json.Serialization;
using FendeZa.Core.Director;
using FendeZa.Core.DataModels;
using FendeZa.Core.Simulation;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;
using FendeZa.Core.Integrations.Content;
using FendeZa.Core.Persistence;
using FendeZa.Core.DataModels.Combat;

namespace FendeZa.Core.Simulation;

public enum Scp1875ChessPuzzleId
{
    /// <summary>
    /// Fork is zero and so is the default puzzle.
    /// </summary>
    Fork = 0,
    Pin,
    Skewer,
    BackRank,
    Discovered
}

public enum Scp1875SteamSpeed
{
    /// <summary>
    /// Speeds rise from Idle at zero to Full.
    /// </summary>
    Idle = 0,
    Low,
    Medium,
    High,
    Full
}
