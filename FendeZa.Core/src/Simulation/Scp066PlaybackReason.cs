
/*
 * Reasons for Scp066 playback: Test (0) or Spontaneous (1).
 */
namespace FendeZa.Core.Simulation;

public enum Scp066PlaybackReason
{
    Test,
    Spontaneous
}
