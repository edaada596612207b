/*
 * Tracks whether Scp3002 is bound, its holder, two minute markers and interview state; Reset
 * unbinds it, clears the holder, sets InterviewClarity back to 100 and the markers back to -1.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp3002State
{
    public bool Bound { get; set; }
    public Guid? HolderId { get; set; }
    public string? HolderName { get; set; }
    public long BoundSinceMinute { get; set; } = -1;
    public long LeftRoomSinceMinute { get; set; } = -1;
    public float InterviewClarity { get; set; } = 100;
    public int LastInterviewDay { get; set; } = -1;
    public bool InterviewProtocolUnlocked { get; set; }

    public void Reset()
    {
        Bound = false;
        HolderId = null;
        HolderName = null;
        BoundSinceMinute = -1;
        LeftRoomSinceMinute = -1;
        InterviewClarity = 100;
        LastInterviewDay = -1;
        InterviewProtocolUnlocked = false;
    }
}
