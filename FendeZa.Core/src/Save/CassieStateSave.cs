/*
 * Top-level CASSIE persistence: flags, timers kept as game-minute longs, cooldown maps keyed by
 * string, seen event ids, and the sealed-cell and isolation-zone lists. A new instance starts
 * enabled, on floor 1 and in Primary node mode, with every collection empty rather than null.
 */
namespace FendeZa.Core.Save;

public sealed class CassieStateSave
{
    public bool Enabled { get; set; } = true;
    public bool HasPlayedStartupAnnouncement { get; set; }
    public bool IsLockdownActive { get; set; }
    public bool LoadSheddingActive { get; set; }
    public int EmergencyPowerBoost { get; set; }
    public long EmergencyPowerUntil { get; set; }
    public long EmergencyPowerAvailableAfter { get; set; }
    public Dictionary<string, long> Cooldowns { get; set; } = new();
    public Dictionary<string, long> ResponseCooldowns { get; set; } = new();
    public List<Guid> SeenEventIds { get; set; } = new();
    public long PowerStableSince { get; set; }
    public Guid? IsolationOriginRoomId { get; set; }
    public int IsolationFloor { get; set; } = 1;
    /// <summary>
    /// These corridor seals are kept apart from IsolationZones, and each zone has its own
    /// SealedCells list.
    /// </summary>
    public List<SealedCellSave> SealedCorridorCells { get; set; } = new();
    public List<CassieIsolationZoneSave> IsolationZones { get; set; } = new();
    public List<StabilizedRoomSave> StabilizedRooms { get; set; } = new();
    public int LastReportedDay { get; set; }
    public long PrimaryOfflineUntil { get; set; }
    public string? CompromisedReason { get; set; }
    public bool PrimaryRepairQueued { get; set; }
    public long PrimaryRepairCompleteMinute { get; set; }
    public string NodeMode { get; set; } = nameof(Simulation.CassieNodeMode.Primary);
}
