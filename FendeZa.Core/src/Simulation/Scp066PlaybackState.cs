/*
 * Holds one playback's state as settable properties with no logic of its own, so any rules about
 * its values are kept by its callers.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp066PlaybackState
{
    public Guid RoomId { get; set; }
    public long PlaybackEndsMinute { get; set; }
    public Scp066PlaybackReason Reason { get; set; }
    public bool EvacuationAlertSent { get; set; }
    public bool CriticalAlertSent { get; set; }
    public int PeakExposedCount { get; set; }
    public int HighExposureMinutes { get; set; }
}
