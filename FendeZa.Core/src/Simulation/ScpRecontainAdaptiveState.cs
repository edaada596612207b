/*
 * Holds an anomaly's recontainment failure streak, permanent threat bonus and operation and
 * failure minutes.
 */
namespace FendeZa.Core.Simulation;

public sealed class ScpRecontainAdaptiveState
{
    public int FailureStreak { get; set; }
    public float PermanentThreatBonus { get; set; }
    public long LastFailureMinute { get; set; }
    public long OperationStartedMinute { get; set; }
}
