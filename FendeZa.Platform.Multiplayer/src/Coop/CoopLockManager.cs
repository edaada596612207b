/*
 * Tracks which player holds an exclusive lock on each target, using a string key built by MakeKey.
 * TryAcquire and Release change single locks. MarkDisconnected and MarkReconnected record when a
 * holder left. PruneExpired removes locks in two ways: by game-tick age, and by wall-clock time
 * since the holder disconnected. CoopLockState is the serializable form of one lock.
 */
using MessagePack;

namespace FendeZa.Platform.Multiplayer.Coop;

[MessagePackObject]
public sealed class CoopLockState
{
    /// <summary>
    /// TargetType stores the numeric value of CoopLockTargetType as an int.
    /// </summary>
    [Key(0)] public int TargetType { get; set; }

    [Key(1)] public required string TargetId { get; set; }

    [Key(2)] public required string HolderPlayerId { get; set; }

    [Key(3)] public required string HolderDisplayName { get; set; }

    [Key(4)] public long AcquiredTick { get; set; }
}

public sealed class CoopLockManager
{
    public static readonly TimeSpan LockTimeout = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan DisconnectGrace = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Lock map keyed by the composite target key, compared ordinally.
    /// </summary>
    private readonly Dictionary<string, CoopLockState> _locks = new(StringComparer.Ordinal);
    /// <summary>
    /// Records the UTC time each player was marked disconnected. Only MarkReconnected removes an
    /// entry; pruning locks leaves this map unchanged.
    /// </summary>
    private readonly Dictionary<string, DateTime> _disconnectedHolders = new(StringComparer.Ordinal);

    public IReadOnlyCollection<CoopLockState> ActiveLocks => _locks.Values;

    public bool TryAcquire(string targetKey, CoopLockTargetType type, string targetId, string playerId, string displayName,
        long tick, out string? holderName)
    {
        holderName = null;
        // A player who already holds the lock gets true back without a rewrite. AcquiredTick keeps
        // its first value, so the timeout still counts from the original acquisition.
        if (_locks.TryGetValue(targetKey, out var existing))
        {
            if (existing.HolderPlayerId == playerId)
                return true;
            holderName = existing.HolderDisplayName;
            return false;
        }

        _locks[targetKey] = new CoopLockState
        {
            TargetType = (int)type,
            TargetId = targetId,
            HolderPlayerId = playerId,
            HolderDisplayName = displayName,
            AcquiredTick = tick
        };
        return true;
    }

    public bool Release(string targetKey, string playerId)
    {
        if (!_locks.TryGetValue(targetKey, out var existing))
            return false;
        if (existing.HolderPlayerId != playerId)
            return false;
        return _locks.Remove(targetKey);
    }

    public void ReleaseAllForPlayer(string playerId)
    {
        // The matching keys are copied to a list first, because removing from a dictionary while
        // enumerating it throws.
        foreach (var key in _locks.Where(kv => kv.Value.HolderPlayerId == playerId).Select(kv => kv.Key).ToList())
            _locks.Remove(key);
    }

    public void MarkDisconnected(string playerId) =>
        _disconnectedHolders[playerId] = DateTime.UtcNow;

    public void MarkReconnected(string playerId) =>
        _disconnectedHolders.Remove(playerId);

    public void PruneExpired(long currentTick, int ticksPerSecond)
    {
        // Worked example: at 20 ticks per second, the 300-second timeout is 6000 ticks. With
        // currentTick 10000 the cutoff is 4000, so a lock acquired at tick 3999 is dropped and one
        // acquired at tick 4000 stays.
        var lockCutoffTick = currentTick - (long)(LockTimeout.TotalSeconds * ticksPerSecond);
        foreach (var key in _locks.Where(kv => kv.Value.AcquiredTick < lockCutoffTick).Select(kv => kv.Key).ToList())
            _locks.Remove(key);

        var graceCutoff = DateTime.UtcNow - DisconnectGrace;
        // Removes every lock whose holder has been marked disconnected for longer than the
        // ten-minute grace period, however recently the lock was taken.
        foreach (var key in _locks
                     .Where(kv => _disconnectedHolders.TryGetValue(kv.Value.HolderPlayerId, out var t) && t < graceCutoff)
                     .Select(kv => kv.Key)
                     .ToList())
            _locks.Remove(key);
    }

    /// <summary>
    /// Builds keys such as "2:A" for a type whose numeric value is 2 and target "A".
    /// </summary>
    public static string MakeKey(CoopLockTargetType type, string targetId) => $"{(int)type}:{targetId}";
}
