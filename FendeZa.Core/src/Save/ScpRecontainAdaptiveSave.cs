/*
 * Per-SCP recontainment record: a failure streak, a float permanent threat bonus, and last failure
 * and operation start minutes.
 */
namespace FendeZa.Core.Save;

public sealed class ScpRecontainAdaptiveSave
{
    public string ScpId { get; set; } = "";
    public int FailureStreak { get; set; }
    public float PermanentThreatBonus { get; set; }
    public long LastFailureMinute { get; set; }
    public long OperationStartedMinute { get; set; }
}
