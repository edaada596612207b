/*
 * Playback state for one room: reason text defaulting to Test, an end minute, two alert flags, and
 * the peak exposed count and high exposure minutes as ints.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class Scp066PlaybackSave
{
    public Guid RoomId { get; set; }
    public string Reason { get; set; } = "Test";
    public long PlaybackEndsMinute { get; set; }
    public bool EvacuationAlertSent { get; set; }
    public bool CriticalAlertSent { get; set; }
    public int PeakExposedCount { get; set; }
    public int HighExposureMinutes { get; set; }
}
