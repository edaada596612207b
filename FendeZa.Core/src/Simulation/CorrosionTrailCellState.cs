/*
 * Records one corrosion-trail cell: its floor and grid position, an intensity starting at 1, the
 * minute it was created and a flag for queued neutralization.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>一段履带腐蚀轨迹。</summary>
public sealed class CorrosionTrailCellState
{
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Intensity { get; set; } = 1;
    public long CreatedAtMinute { get; set; }
    public bool NeutralizeQueued { get; set; }
}
