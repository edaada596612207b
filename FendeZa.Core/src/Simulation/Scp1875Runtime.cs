/*
 * Scp1875 chess puzzle ids and steam speeds; Fork and Idle are the zero defaults.
 */
using System.Text.Json.Serialization;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

public enum Scp1875ChessPuzzleId
{
    Fork = 0,
    Pin,
    Skewer,
    BackRank,
    Discovered
}

public enum Scp1875SteamSpeed
{
    Idle = 0,
    Low,
    Medium,
    High,
    Full
}
