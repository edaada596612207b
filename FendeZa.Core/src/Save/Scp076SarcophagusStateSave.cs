/*
 * Sarcophagus state for one room: integrity starts at 100, and both breach minutes default to -1,
 * so a new record differs from one set at minute 0.
 */
namespace FendeZa.Core.Save;

public sealed class Scp076SarcophagusStateSave
{
    public Guid RoomId { get; set; }
    public int Integrity { get; set; } = 100;
    public bool MaintenanceQueued { get; set; }
    public int MaintenanceWorkDone { get; set; }
    public long LastBreachMinute { get; set; } = -1;
    public long BreachCooldownUntilMinute { get; set; } = -1;
}
