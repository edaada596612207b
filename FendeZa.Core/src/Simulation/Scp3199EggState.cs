/*
 * Tracks SCP-3199 egg adaptation for one room: an activity percent, a scan schedule whose first
 * due day is 7, an overdue count, the last alert minute, and the mini-breach and hatch fields. The
 * day and minute markers start at -1.
 */
using System.Text.Json.Serialization;
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-3199 蛋适应状态。</summary>
public sealed class Scp3199EggState
{
    public Guid RoomId { get; set; }
    public int EggActivityPercent { get; set; }
    public int LastScanDay { get; set; } = -1;
    public int NextScanDueDay { get; set; } = 7;
    public int OverdueScanDays { get; set; }
    public long LastHighActivityAlertMinute { get; set; } = -1;
    public bool MiniBreachWindowActive { get; set; }
    public int HatchCountdownHours { get; set; }
    public int HatchStage { get; set; }
    public long LastHatchRollDay { get; set; } = -1;
}
