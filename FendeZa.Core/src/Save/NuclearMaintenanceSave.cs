namespace FendeZa.Core.Save;

/// <summary>
/// Per-room reactor maintenance schedule in game minutes, with an optional scheduled start and one
/// sent flag each for the 14, 7 and 3 warnings.
/// </summary>
public sealed class NuclearMaintenanceSave
{
    public Guid RoomId { get; set; }
    public long NextDueMinute { get; set; }
    public long? ScheduledStartMinute { get; set; }
    public long InMaintenanceUntilMinute { get; set; }
    public long ForcedShutdownUntilMinute { get; set; }
    public bool Warning14Sent { get; set; }
    public bool Warning7Sent { get; set; }
    public bool Warning3Sent { get; set; }
}
