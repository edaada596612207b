/*
 * Tracks a breach drill and the readiness window it grants, all in game minutes. Readiness counts
 * only once the drill is no longer in progress.
 */
namespace FendeZa.Core.Simulation;

/// <summary>Player-gated breach readiness — a short active drill beats passive prep upgrades.</summary>
public sealed class BreachDrillState
{
    public bool InProgress { get; set; }
    public long StartedMinute { get; set; }
    public long CompletesAtMinute { get; set; }
    public long ReadinessUntilMinute { get; set; }
    /// <summary>
    /// -1 means no drill has completed yet, and Reset restores it.
    /// </summary>
    public long LastCompletedMinute { get; set; } = -1;
    public int CompletedCount { get; set; }

    /// <summary>
    /// The end minute is exclusive, and a running drill suppresses readiness even inside the
    /// window.
    /// </summary>
    public bool HasReadiness(long gameMinute) =>
        ReadinessUntilMinute > gameMinute && !InProgress;

    public void Reset()
    {
        InProgress = false;
        StartedMinute = 0;
        CompletesAtMinute = 0;
        ReadinessUntilMinute = 0;
        LastCompletedMinute = -1;
        CompletedCount = 0;
    }
}
