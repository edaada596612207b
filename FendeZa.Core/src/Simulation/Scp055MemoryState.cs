/*
 * Holds a clearness level that starts at 3 and two minute markers that start at -1; Reset returns
 * all three to these values.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public sealed class Scp055MemoryState
{
    public int Clearness { get; set; } = 3;
    public long LastDecayMinute { get; set; } = -1;
    public long LastReviewAlertMinute { get; set; } = -1;

    public void Reset()
    {
        Clearness = 3;
        LastDecayMinute = -1;
        LastReviewAlertMinute = -1;
    }
}
