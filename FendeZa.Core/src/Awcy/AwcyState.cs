/*
 * Holds the art line's state: at most one active installation with its deadline, penalty tally and
 * reply, plus the last start day (-1 meaning none) and a resolved count. Reset restores these
 * defaults.
 */
using FendeZa.Core.Awcy;

namespace FendeZa.Core.Awcy;

public sealed class AwcyInstallationState
{
    public Guid RoomId { get; set; }
    public long StartedMinute { get; set; }
    public long EndsAtMinute { get; set; }
    public int AuditPenaltiesApplied { get; set; }
    public bool ChoiceTaken { get; set; }
    public AwcyChoice Choice { get; set; }
}

public sealed class AwcyState
{
    public AwcyInstallationState? ActiveInstallation { get; set; }
    public int LastInstallationDay { get; set; } = -1;
    public int InstallationsResolved { get; set; }

    public void Reset()
    {
        ActiveInstallation = null;
        LastInstallationDay = -1;
        InstallationsResolved = 0;
    }
}
