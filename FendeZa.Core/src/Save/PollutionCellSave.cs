/*
 * Pollution on one cell. A new cell sits on floor 1 at intensity 1, with WorkRequiredMinutes at
 * 480 (eight hours) and no work done.
 */
namespace FendeZa.Core.Save;

public sealed class PollutionCellSave
{
    public int Floor { get; set; } = 1;
    public int X { get; set; }
    public int Y { get; set; }
    public int Intensity { get; set; } = 1;
    public long WorkRequiredMinutes { get; set; } = 480L;
    public long WorkDoneMinutes { get; set; }
    public bool PurgeQueued { get; set; }
    public int Source { get; set; }
}
