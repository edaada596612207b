/*
 * Record for one fallen sector key: since and purge-due minutes, a casualty count, and broadcast
 * and purge-queued flags.
 */
namespace FendeZa.Core.Save;

public sealed class FallenSectorSave
{
    public string SectorKey { get; set; } = "";
    public long FallenSinceMinute { get; set; }
    public int CasualtyCount { get; set; }
    public bool BroadcastSent { get; set; }
    public long PurgeDueMinute { get; set; }
    public bool PurgeQueued { get; set; }
}
