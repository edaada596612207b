/*
 * Holds the data for an elevator failure wave. ElevatorShaftFailureEntry tracks repair progress
 * for one shaft link group. ElevatorFailureWaveState holds the wave's timing, alert and penalty
 * flags and its failed shafts.
 */
namespace FendeZa.Core.RandomCrises;

public sealed class ElevatorShaftFailureEntry
{
    public Guid LinkGroupId { get; set; }
    public int WorkRequiredMinutes { get; set; }
    public int WorkDoneMinutes { get; set; }
    public bool IsRepaired { get; set; }
}

public sealed class ElevatorFailureWaveState
{
    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long EndsAtMinute { get; set; } = -1;
    public int LastCooldownDay { get; set; } = -1;
    public bool StartAlertSent { get; set; }
    public bool EndPenaltyApplied { get; set; }
    /// <summary>
    /// This list is get-only, so Reset clears it in place instead of replacing it.
    /// </summary>
    public List<ElevatorShaftFailureEntry> FailedShafts { get; } = [];

    public void Reset()
    {
        Active = false;
        StartedMinute = -1;
        EndsAtMinute = -1;
        LastCooldownDay = -1;
        StartAlertSent = false;
        EndPenaltyApplied = false;
        FailedShafts.Clear();
    }
}
