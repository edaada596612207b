/*
 * Holds flags and minute stamps for a site-wide face-cover order. Reset clears the flags and
 * zeroes the minutes, matching a fresh instance, since no member has an initializer.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// 面罩带全站指令状态。
/// </summary>
public sealed class SiteWideFaceCoverOrderState
{
    public bool Active { get; set; }
    public long ActiveUntilMinute { get; set; }
    public long IssuedAtMinute { get; set; }
    public bool ExpandedToFullFloor { get; set; }
    public long ChainThresholdMetMinute { get; set; }

    public void Reset()
    {
        Active = false;
        ActiveUntilMinute = 0;
        IssuedAtMinute = 0;
        ExpandedToFullFloor = false;
        ChainThresholdMetMinute = 0;
    }
}
