/*
 * Tracks an SCP-035 host: its room, the current host if one is set, the rotation due day (14 by
 * default), health starting at 100, overdue days and the last check days.
 */
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-035 宿主状态。</summary>
public sealed class Scp035HostState
{
    public Guid RoomId { get; set; }
    public Guid? CurrentHostPersonId { get; set; }
    public int RotationDueDay { get; set; } = 14;
    public int LastHealthCheckDay { get; set; } = -1;
    public int HostHealthPercent { get; set; } = 100;
    public int OverdueDays { get; set; }
    public int LastMentalSpreadDay { get; set; } = -1;
}
