/*
 * Second world-snapshot format for co-op. Keys 0–12 carry the same fields as WorldSnapshotV1, and
 * keys 13–17 add role assignments, active locks, pending votes, recent audit entries and a breach
 * count. FromV1 lifts an old snapshot into this shape.
 */
using MessagePack;
using FendeZa.Platform.Multiplayer.Coop;

namespace FendeZa.Platform.Multiplayer.Net;

[MessagePackObject]
public sealed class WorldSnapshotV2
{
    [Key(0)] public long TickId { get; set; }

    [Key(1)] public long GameMinute { get; set; }

    [Key(2)] public int GameDay { get; set; }

    [Key(3)] public int SiteThreatLevel { get; set; }

    [Key(4)] public int SiteAuditRating { get; set; }

    [Key(5)] public decimal Balance { get; set; }

    [Key(6)] public int PowerGenerated { get; set; }

    [Key(7)] public int PowerConsumed { get; set; }

    [Key(8)] public int Outcome { get; set; }

    [Key(9)] public bool IsPaused { get; set; }

    [Key(10)] public float TimeScale { get; set; }

    [Key(11)] public List<SnapshotPlayerState> Players { get; set; } = new();

    [Key(12)] public DateTime ServerTimeUtc { get; set; }

    [Key(13)] public List<CoopPlayerRoleState> CoopRoles { get; set; } = new();

    [Key(14)] public List<CoopLockState> ActiveLocks { get; set; } = new();

    [Key(15)] public List<CoopVoteState> PendingVotes { get; set; } = new();

    /// <summary>
    /// The newest audit entries.
    /// </summary>
    [Key(16)] public List<CoopAuditEntry> AuditTail { get; set; } = new();

    [Key(17)] public int BreachCount { get; set; }

    /// <summary>
    /// Copies each V1 field across; the Players list is assigned by reference, so both snapshots
    /// share one list. The co-op lists start empty and BreachCount stays 0.
    /// </summary>
    public static WorldSnapshotV2 FromV1(WorldSnapshotV1 v1) =>
        new()
        {
            TickId = v1.TickId,
            GameMinute = v1.GameMinute,
            GameDay = v1.GameDay,
            SiteThreatLevel = v1.SiteThreatLevel,
            SiteAuditRating = v1.SiteAuditRating,
            Balance = v1.Balance,
            PowerGenerated = v1.PowerGenerated,
            PowerConsumed = v1.PowerConsumed,
            Outcome = v1.Outcome,
            IsPaused = v1.IsPaused,
            TimeScale = v1.TimeScale,
            Players = v1.Players,
            ServerTimeUtc = v1.ServerTimeUtc
        };
}
