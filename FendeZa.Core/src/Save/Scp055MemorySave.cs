/*
 * Memory state: clearness starting at 3 and two minute stamps that start at -1.
 */
namespace FendeZa.Core.Save;

public sealed class Scp055MemorySave
{
    public int Clearness { get; set; } = 3;
    public long LastDecayMinute { get; set; } = -1;
    public long LastReviewAlertMinute { get; set; } = -1;
}
