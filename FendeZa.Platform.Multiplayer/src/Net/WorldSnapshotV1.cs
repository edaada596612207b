/*
 * MessagePack form of a world snapshot. It holds the tick, game time, site threat and audit level,
 * money, power figures, outcome, pause state, time scale, the player list and server time, each at
 * a fixed integer key.
 */
using MessagePack;

namespace FendeZa.Platform.Multiplayer.Net;

[MessagePackObject]
public sealed class WorldSnapshotV1
{
    [Key(0)] public long TickId { get; set; }

    [Key(1)] public long GameMinute { get; set; }

    [Key(2)] public int GameDay { get; set; }

    [Key(3)] public int SiteThreatLevel { get; set; }

    [Key(4)] public int SiteAuditRating { get; set; }

    [Key(5)] public decimal Balance { get; set; }

    [Key(6)] public int PowerGenerated { get; set; }

    [Key(7)] public int PowerConsumed { get; set; }

    /// <summary>
    /// Outcome is carried as a plain int.
    /// </summary>
    [Key(8)] public int Outcome { get; set; }

    [Key(9)] public bool IsPaused { get; set; }

    [Key(10)] public float TimeScale { get; set; }

    [Key(11)] public List<SnapshotPlayerState> Players { get; set; } = new();

    [Key(12)] public DateTime ServerTimeUtc { get; set; }
}

[MessagePackObject]
public sealed class SnapshotPlayerState
{
    [Key(0)] public required string PlayerId { get; set; }

    [Key(1)] public required string DisplayName { get; set; }

    [Key(2)] public int Slot { get; set; }

    /// <summary>
    /// The tick of the player's most recent input.
    /// </summary>
    [Key(3)] public long LastInputTick { get; set; }

    [Key(4)] public bool IsSpectator { get; set; }
}
