/*
 * Holds the state of a device aging wave and the structures it marks for maintenance, with
 * per-structure work and repair progress; the classes are plain data with no logic beyond Reset.
 */
namespace FendeZa.Core.RandomCrises;

public sealed class WaveMaintenanceEntry
{
    public Guid StructureId { get; set; }
    public int WorkRequiredMinutes { get; set; }
    public int WorkDoneMinutes { get; set; }
    public bool RepairQueued { get; set; }
    public bool IsRepaired { get; set; }
}

public sealed class DeviceAgingWaveState
{
    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long EndsAtMinute { get; set; } = -1;
    public int LastCooldownDay { get; set; } = -1;
    public bool StartAlertSent { get; set; }
    public bool EndPenaltyApplied { get; set; }
    public int LastDailyProgressDay { get; set; } = -1;
    /// <summary>
    /// Targets has no setter, so Reset empties the same list in place; minute and day fields use -1
    /// for not set.
    /// </summary>
    public List<WaveMaintenanceEntry> Targets { get; } = new();

    public void Reset()
    {
        Active = false;
        StartedMinute = -1;
        EndsAtMinute = -1;
        LastCooldownDay = -1;
        StartAlertSent = false;
        EndPenaltyApplied = false;
        LastDailyProgressDay = -1;
        Targets.Clear();
    }
}
