/*
 * Gate door edges, phases including Sealed, and audio cues for open and close starts.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

public enum GateDoorEdge
{
    North,
    South,
    East,
    West
}

public enum GateDoorPhase
{
    Closed,
    Opening,
    Open,
    Closing,
    Sealed
}

public enum GateDoorAudioCueKind
{
    OpenStart = 0,
    CloseStart = 1
}
