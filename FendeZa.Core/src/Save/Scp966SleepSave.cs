/*
 * Holds one object's sleep-check day, two alert minutes, all starting at -1, and a radar flag.
 */
namespace FendeZa.Core.Save;

/// <summary>E30 SCP-966 runtime state.</summary>
public sealed class Scp966SleepSave
{
    public int LastSleepCheckDay { get; set; } = -1;
    public long LastDeprivationAlertMinute { get; set; } = -1L;
    public long LastInfraredFailAlertMinute { get; set; } = -1L;
    public bool RadarRevealActive { get; set; }
}
