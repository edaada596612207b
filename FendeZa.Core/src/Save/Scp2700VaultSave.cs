/*
 * Per-room vault countdown that starts at 90 days, with an assignment minute and a last inspection
 * day that defaults to -1.
 */
namespace FendeZa.Core.Save;

public sealed class Scp2700VaultSave
{
    public Guid RoomId { get; set; }
    public int CountdownDaysRemaining { get; set; } = 90;
    public long AssignedAtMinute { get; set; }
    public long LastInspectionDay { get; set; } = -1;
    public bool YkEventTriggered { get; set; }
}
