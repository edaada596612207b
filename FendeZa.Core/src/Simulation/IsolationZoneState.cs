/*
 * Holds the mutable state of one zone: its id, covered grid cells and floor, start and end times
 * in game minutes, and completion and alert flags. Cells starts empty and is filled in place.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

public sealed class IsolationZoneState
{
    public required Guid ZoneId { get; init; }
    public List<(int X, int Y)> Cells { get; } = [];
    public SiteFloor Floor { get; set; }
    public long DeployStartedMinute { get; set; }
    public long ActiveUntilMinute { get; set; }
    public bool DeployComplete { get; set; }
    public bool ExpiryAlertSent { get; set; }
}
