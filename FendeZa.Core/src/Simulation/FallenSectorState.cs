/*
 * Holds the state of one fallen sector. SectorKey must be given at construction and cannot change
 * afterwards; the other members are freely settable minute stamps, a casualty count and flags,
 * with no logic of their own.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// 失守扇区的持续状态。
/// </summary>
public sealed class FallenSectorState
{
    public required string SectorKey { get; init; }
    public long FallenSinceMinute { get; set; }
    public int CasualtyCount { get; set; }
    public bool BroadcastSent { get; set; }
    public long PurgeDueMinute { get; set; }
    public bool PurgeQueued { get; set; }
}
