/*
 * Tracks naming violations, epithet rotation, pressure and a list of recent epithet hashes for
 * Scp4000; Reset zeroes the counters and pressure, empties the list and sets the minute and day
 * markers to -1.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp4000NamingState
{
    public int ViolationCount { get; set; }
    public long LastViolationMinute { get; set; } = -1;
    public int EpithetRotationIndex { get; set; }
    public float NomenclaturePressure { get; set; }
    public List<int> RecentEpithetHashes { get; } = [];
    public long EshuProtocolCooldownUntil { get; set; } = -1;
    public bool EpithetRotatorUnlocked { get; set; }
    public int LastEpithetRecordDay { get; set; } = -1;

    public void Reset()
    {
        ViolationCount = 0;
        LastViolationMinute = -1;
        EpithetRotationIndex = 0;
        NomenclaturePressure = 0;
        RecentEpithetHashes.Clear();
        EshuProtocolCooldownUntil = -1;
        EpithetRotatorUnlocked = false;
        LastEpithetRecordDay = -1;
    }
}
