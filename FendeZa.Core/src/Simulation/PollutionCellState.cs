using FendeZa.Core.Build;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// (#2920) Pollution state of a single cell and its cleanup progress.
/// </summary>
public sealed class PollutionCellState
{
    public int Intensity { get; set; } = 1;

    /// <summary>Game-minutes of cleanup accumulated so far on this cell.</summary>
    public long WorkDoneMinutes { get; set; }

    public PollutionSource? Source { get; set; }

    public bool PurgeQueued { get; set; }

    /// <summary>
    /// The default is 8 hours (480 minutes). A cell has pending work until the work done reaches
    /// this value.
    /// </summary>
    public long WorkRequiredMinutes { get; set; } = 8 * 60;

    /// <summary>
    /// Setting the required minutes to 0 or less means the cell never has pending work.
    /// </summary>
    public bool HasPendingWork => WorkDoneMinutes < WorkRequiredMinutes;
}
