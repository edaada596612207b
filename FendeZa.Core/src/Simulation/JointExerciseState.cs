/*
 * Keeps the progress and outcome of a joint exercise, with times in game minutes and -1 meaning no
 * completion yet.
 */
namespace FendeZa.Core.Simulation;

public sealed class JointExerciseState
{
    public bool InProgress { get; set; }
    public long StartedMinute { get; set; }
    public long CompletesAtMinute { get; set; }
    public long AuditBuffUntilMinute { get; set; }
    public long LastCompletedMinute { get; set; } = -1;
    public bool FirstInsigniaMailSent { get; set; }
    public List<Guid> ParticipatingSquadIds { get; } = [];

    /// <summary>
    /// The buff counts only while no exercise is running, and only strictly before
    /// AuditBuffUntilMinute.
    /// </summary>
    public bool HasAuditBuff(long gameMinute) => AuditBuffUntilMinute > gameMinute && !InProgress;

    public void Reset()
    {
        InProgress = false;
        StartedMinute = 0;
        CompletesAtMinute = 0;
        // Restores -1 to match the initial value, so a reset state reads as never completed.
        LastCompletedMinute = -1;
        AuditBuffUntilMinute = 0;
        ParticipatingSquadIds.Clear();
        FirstInsigniaMailSent = false;
    }
}
