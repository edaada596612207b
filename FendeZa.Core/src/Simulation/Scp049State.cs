/*
 * Holds mutable state records for scent cells, flesh cells, Scp939 packs and the Scp049 horde, and
 * code elsewhere reads and writes their properties directly. Scp939PackState and Scp049HordeState
 * each have a Reset that puts every property back to its initializer value and empties its list.
 * The cell records and Scp049ConversionPending have no Reset.
 */
namespace FendeZa.Core.Simulation;

public sealed class ScentCellState
{
    public Guid PackId { get; set; }
    public int Intensity { get; set; } = 1;
    public int LastUpdatedDay { get; set; } = -1;
}

public sealed class FleshCellState
{
    public int Progress { get; set; }
    public Guid SourceRoomId { get; set; }
    public int WorkRequiredMinutes { get; set; } = 180;
    public int WorkDoneMinutes { get; set; }
    public bool SuppressQueued { get; set; }
}

public sealed class Scp939PackState
{
    public Guid PackId { get; set; }
    /// <summary>
    /// The list is get-only, so members are added and removed in place and Reset clears it, and any
    /// reference held elsewhere keeps pointing at the same list.
    /// </summary>
    public List<Guid> MemberInstanceIds { get; } = [];
    public long SilentHuntCooldownUntilMinute { get; set; } = -1;
    public bool PackEncirclementAlertSent { get; set; }
    public bool ScentTrackingAlertSent { get; set; }

    public void Reset()
    {
        PackId = Guid.Empty;
        MemberInstanceIds.Clear();
        SilentHuntCooldownUntilMinute = -1;
        PackEncirclementAlertSent = false;
        ScentTrackingAlertSent = false;
    }
}

public sealed class Scp049ConversionPending
{
    public Guid PersonId { get; init; }
    /// <summary>
    /// Set only at construction, through init.
    /// </summary>
    public long ConvertAfterMinute { get; init; }
}

public sealed class Scp049HordeState
{
    public string? OriginSectorKey { get; set; }
    public Guid? OriginRoomId { get; set; }
    public List<Scp049ConversionPending> PendingConversions { get; } = [];
    public int ActiveMinionCount { get; set; }
    public bool HordeAlertSent { get; set; }
    public bool SectorSaturatedAlertSent { get; set; }

    public void Reset()
    {
        OriginSectorKey = null;
        OriginRoomId = null;
        ActiveMinionCount = 0;
        HordeAlertSent = false;
        SectorSaturatedAlertSent = false;
        PendingConversions.Clear();
    }
}
