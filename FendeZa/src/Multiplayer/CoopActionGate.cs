/*
 * Gates local co-op actions: outside multiplayer every check passes and lock calls do nothing,
 * while a connected client checks its coop role for permissions and sends lock, vote and other
 * commands through the session. TryAcquireLock sends the acquire request first and then answers
 * from the client's current copy of the active locks, so its result reflects state before any
 * reply to that request.
 */
using FendeZa.Core.Simulation;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Multiplayer.Coop;

namespace FendeZa.Multiplayer;

/// <summary>
/// Client helper: role checks + explicit lock acquire/release before local actions.
/// </summary>
public sealed class CoopActionGate
{
    private readonly MultiplayerSession _session;
    /// <summary>
    /// A delegate, so the local id is read on each lock check rather than fixed at construction.
    /// </summary>
    private readonly Func<string> _localPlayerId;

    public CoopActionGate(MultiplayerSession session, Func<string> localPlayerId)
    {
        _session = session;
        _localPlayerId = localPlayerId;
    }

    public bool IsMultiplayer => _session.IsConnected;
    public CoopRole LocalRole => _session.LocalCoopRole;

    /// <summary>
    /// Single-player always allows; otherwise the role permission table decides.
    /// </summary>
    public bool CanPerform(CoopActionKind action)
        => !IsMultiplayer || CoopPermissions.CanPerform(LocalRole, action);

    public bool TryAcquireLock(CoopLockTargetType type, string targetId, out string? deniedMessage)
    {
        deniedMessage = null;
        if (!IsMultiplayer)
        {
            return true;
        }

        // The request is sent even when the local check below then reports a conflict.
        _session.SendCoopCommand("lock_acquire", new { type = (int)type, id = targetId });
        // Optimistic local check; host is authoritative and will reject if needed.
        var key = CoopLockManager.MakeKey(type, targetId);
        var me = _localPlayerId();
        // Both sides are compared as MakeKey results, so a lock matches only when its target type
        // and id both match.
        var held = _session.State.ActiveLocks.FirstOrDefault(l =>
            CoopLockManager.MakeKey((CoopLockTargetType)l.TargetType, l.TargetId) == key);
        // A free target or one held by this player succeeds; a lock held by "p2" when the local id
        // is "p1" is denied.
        if (held is null || held.HolderPlayerId == me)
        {
            return true;
        }

        // The message names the current holder by display name.
        deniedMessage = $"{held.HolderDisplayName} 正在操作";
        return false;
    }

    public void ReleaseLock(CoopLockTargetType type, string targetId)
    {
        if (!IsMultiplayer)
        {
            return;
        }

        _session.SendCoopCommand("lock_release", new { type = (int)type, id = targetId });
    }

    /// <summary>
    /// Unlike the lock methods, this and CastVote send without checking IsMultiplayer.
    /// </summary>
    public void SubmitCommand(string action, object? payload = null)
    {
        _session.SendCoopCommand(action, payload);
    }

    public void CastVote(string voteId, bool yes)
    {
        _session.SendCoopCommand("vote_cast", new { voteId, yes });
    }
}
