/*
 * Site-wide order state: an active flag, until and issued minutes, a full floor expansion flag and
 * a threshold-met minute.
 */
namespace FendeZa.Core.Save;

public sealed class SiteWideFaceCoverOrderSave
{
    public bool Active { get; set; }
    public long ActiveUntilMinute { get; set; }
    public long IssuedAtMinute { get; set; }
    public bool ExpandedToFullFloor { get; set; }
    public long ChainThresholdMetMinute { get; set; }
}
