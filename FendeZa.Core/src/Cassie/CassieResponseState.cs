/*
 * Holds the mutable state of the site's response systems. That covers node status, the emergency
 * power boost and its cooldown, timed room stabilisation, corridor isolation and nuclear outage
 * tracking. Every time is a game minute, and each "until" value is an exclusive end. Isolation is
 * kept twice: as a multi-zone list and as a legacy single-floor cell set that
 * SyncLegacyIsolationFields rebuilds from that list. ExpireStaleEntries must run as time advances,
 * because that is what drops expired stabilisations and ends the power boost. Reset returns every
 * field to its starting value.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public sealed class CassieResponseState
{
    public const int EmergencyPowerBoostAmount = 60;
    public const int EmergencyPowerDurationMinutes = 120;
    public const int EmergencyPowerCooldownMinutes = 360;
    public const int StabilizationDurationMinutes = 30;
    public const int EngineerStabilizationExtensionMinutes = 15;
    public const int PowerRecoveryStableMinutes = 30;
    /// <summary>物理封锁走廊最大格数。</summary>
    public const int MaxSealedCorridorCells = 8;

    public CassieNodeMode NodeMode { get; set; }
    public long PrimaryOfflineUntil { get; set; }
    public string? CompromisedReason { get; set; }
    public bool PrimaryRepairQueued { get; set; }
    public long PrimaryRepairCompleteMinute { get; set; }

    public bool LoadSheddingActive { get; set; }
    public int EmergencyPowerBoost { get; set; }
    public long EmergencyPowerUntil { get; set; }
    public long EmergencyPowerAvailableAfter { get; set; }

    public Dictionary<Guid, long> StabilizedRooms { get; } = new();
    /// <summary>兼容存档：旧版单区物理封锁走廊格。</summary>
    public HashSet<(int X, int Y)> SealedCorridorCells { get; } = new();
    /// <summary>多区隔离。</summary>
    public List<CassieIsolationZoneEntry> IsolationZones { get; } = new();
    public Guid? IsolationOriginRoomId { get; set; }
    public int IsolationFloor { get; set; } = 1;
    public long PowerStableSince { get; set; }
    public Dictionary<Guid, long> NuclearOutageSince { get; } = new();
    public HashSet<Guid> NuclearWarningsSent { get; } = new();

    /// <summary>
    /// Both conditions are needed: a boost of 0 is inactive even before EmergencyPowerUntil.
    /// </summary>
    public bool IsEmergencyPowerActive(long gameMinute) =>
        EmergencyPowerBoost > 0 && gameMinute < EmergencyPowerUntil;

    public bool IsEmergencyPowerOnCooldown(long gameMinute) =>
        gameMinute < EmergencyPowerAvailableAfter;

    public void BeginEmergencyPowerCooldown(long gameMinute)
    {
        // For example, calling this at minute 100 makes power available again from minute 460.
        EmergencyPowerAvailableAfter = gameMinute + EmergencyPowerCooldownMinutes;
    }

    public bool IsRoomStabilized(Guid roomId, long gameMinute)
    {
        // The end minute is exclusive, so a room stabilised until minute 130 is no longer
        // stabilised at minute 130.
        return StabilizedRooms.TryGetValue(roomId, out var until) && gameMinute < until;
    }

    public void StabilizeRoom(Guid roomId, long gameMinute, int durationMinutes)
    {
        var until = gameMinute + durationMinutes;
        // Stabilising again can only extend a room's window, never shorten it. For example, if a
        // room is stabilised until 150, a call at minute 100 for 30 minutes (until 130) changes
        // nothing.
        if (!StabilizedRooms.TryGetValue(roomId, out var existing) || until > existing)
            StabilizedRooms[roomId] = until;
    }

    public void ExpireStaleEntries(long gameMinute)
    {
        // The keys are copied first because entries are removed while looping. The <= test matches
        // the exclusive end in IsRoomStabilized.
        foreach (var pair in StabilizedRooms.Keys.ToList())
        {
            if (StabilizedRooms[pair] <= gameMinute)
                StabilizedRooms.Remove(pair);
        }

        // The cooldown starts when the expiry is processed, not at EmergencyPowerUntil. A boost
        // ending at 220 but processed at 230 is available again after 590.
        if (EmergencyPowerBoost > 0 && gameMinute >= EmergencyPowerUntil)
        {
            EmergencyPowerBoost = 0;
            EmergencyPowerUntil = 0;
            BeginEmergencyPowerCooldown(gameMinute);
        }
    }

    public bool IsCorridorSealed(int floor, int x, int y)
    {
        foreach (var zone in IsolationZones)
        {
            if ((int)zone.Floor == floor && zone.IsCorridorSealed(x, y))
                return true;
        }

        // The legacy cell set only applies on IsolationFloor and only when no zones exist, because
        // it otherwise mirrors zone cells from every floor. Both save formats are honoured.
        if (IsolationZones.Count == 0 && floor == IsolationFloor && SealedCorridorCells.Contains((x, y)))
            return true;

        return false;
    }

    /// <summary>
    /// With no floor given, the check uses IsolationFloor.
    /// </summary>
    public bool IsCorridorSealed(int x, int y) => IsCorridorSealed(IsolationFloor, x, y);

    public int TotalSealedCellCount()
    {
        // While zones exist the legacy set is ignored, because it holds a copy of their cells and
        // would count them twice.
        if (IsolationZones.Count > 0)
            return IsolationZones.Sum(z => z.SealedCells.Count);
        return SealedCorridorCells.Count;
    }

    public void SyncLegacyIsolationFields()
    {
        SealedCorridorCells.Clear();
        if (IsolationZones.Count == 0)
        {
            // With no zones, the legacy fields return to the same defaults that ClearIsolation
            // uses.
            IsolationOriginRoomId = null;
            IsolationFloor = 1;
            return;
        }

        // Cells from zones on other floors are also added to this set, so IsCorridorSealed does
        // not read it while zones exist.
        var primary = IsolationZones[0];
        // The first zone supplies the legacy origin and floor.
        IsolationOriginRoomId = primary.OriginRoomId;
        IsolationFloor = (int)primary.Floor;
        foreach (var zone in IsolationZones)
        {
            foreach (var cell in zone.SealedCells)
                SealedCorridorCells.Add(cell);
        }
    }

    public void ClearIsolation()
    {
        SealedCorridorCells.Clear();
        IsolationZones.Clear();
        IsolationOriginRoomId = null;
        IsolationFloor = 1;
    }

    /// <summary>
    /// This returns the node to Primary mode and clears every timer, tracker and isolation entry.
    /// </summary>
    public void Reset()
    {
        LoadSheddingActive = false;
        EmergencyPowerBoost = 0;
        EmergencyPowerUntil = 0;
        EmergencyPowerAvailableAfter = 0;
        PowerStableSince = 0;
        NuclearOutageSince.Clear();
        NuclearWarningsSent.Clear();
        StabilizedRooms.Clear();
        ClearIsolation();
        NodeMode = CassieNodeMode.Primary;
        PrimaryOfflineUntil = 0;
        CompromisedReason = null;
        PrimaryRepairQueued = false;
        PrimaryRepairCompleteMinute = 0;
    }
}
