/*
 * Egg monitoring state for one room: activity percent, scan days, an alert minute, a mini breach
 * window flag, and hatch countdown hours and stage.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class Scp3199EggSave
{
    public Guid RoomId { get; set; }
    public int EggActivityPercent { get; set; }
    public int LastScanDay { get; set; } = -1;
    public long LastHighActivityAlertMinute { get; set; } = -1;
    public int NextScanDueDay { get; set; }
    public int OverdueScanDays { get; set; }
    public bool MiniBreachWindowActive { get; set; }
    public int HatchCountdownHours { get; set; }
    public int HatchStage { get; set; }
    /// <summary>
    /// Three markers start at -1: LastScanDay, LastHighActivityAlertMinute and this one.
    /// </summary>
    public long LastHatchRollDay { get; set; } = -1;
}
