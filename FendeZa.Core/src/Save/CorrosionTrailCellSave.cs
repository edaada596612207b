/*
 * One grid cell record: floor and X/Y, creation minute, an intensity starting at 1 and a
 * neutralize-queued flag.
 */
namespace FendeZa.Core.Save;

public sealed class CorrosionTrailCellSave
{
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public long CreatedAtMinute { get; set; }
    public int Intensity { get; set; } = 1;
    public bool NeutralizeQueued { get; set; }
}
