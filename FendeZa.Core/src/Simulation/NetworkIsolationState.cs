/*
 * Keeps streak day counts per string key, compared ordinally, plus the last remote door event
 * minute and the last ethics case day; Reset restores the starting values of -1.
 */
namespace FendeZa.Core.Simulation;

/// <summary>网络隔离运行时状态。</summary>
public sealed class NetworkIsolationState
{
    public Dictionary<string, int> RemoteDoorEventStreakDays { get; } = new(StringComparer.Ordinal);
    public long LastRemoteDoorEventMinute { get; set; } = -1;
    public int LastEthicsCaseDay { get; set; } = -1;

    public void Reset()
    {
        RemoteDoorEventStreakDays.Clear();
        LastRemoteDoorEventMinute = -1;
        LastEthicsCaseDay = -1;
    }
}
