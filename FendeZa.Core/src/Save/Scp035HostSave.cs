/*
 * Host rotation state for one room: an optional current host Guid, due and overdue day counts,
 * host health percent starting at 100, and two last-day markers.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class Scp035HostSave
{
    public Guid RoomId { get; set; }
    public Guid? CurrentHostPersonId { get; set; }
    public int RotationDueDay { get; set; }
    public int OverdueDays { get; set; }
    public int HostHealthPercent { get; set; } = 100;
    /// <summary>
    /// Both day markers start at -1, so a fresh record differs from one marked at day 0.
    /// </summary>
    public int LastHealthCheckDay { get; set; } = -1;
    public int LastMentalSpreadDay { get; set; } = -1;
}
