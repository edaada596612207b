/*
 * Applies multiplayer session data to the local GameWorld. A full world sync arrives as a gzip
 * save payload that is loaded into the world, while tick-stamped snapshots overwrite a fixed set
 * of scalar fields. Session handlers are subscribed in the constructor and stay attached until
 * Detach is called. Poll forwards to the session.
 */
using FendeZa.Core.Simulation;
using FendeZa.Platform.Multiplayer.Coop;
using FendeZa.Platform.Multiplayer.Net;

namespace FendeZa.Multiplayer;

public sealed class MultiplayerWorldBridge
{
    private readonly GameWorld          _world;
    private readonly MultiplayerSession _session;
    /// <summary>
    /// Starting at -1 lets a first snapshot with tick 0 apply.
    /// </summary>
    private long _lastAppliedTick = -1;

    public MultiplayerWorldBridge(GameWorld world, MultiplayerSession session)
    {
        _world   = world;
        _session = session;
        _session.WorldSyncCompleted += OnWorldSyncCompleted;
        _session.SnapshotV2Received += OnSnapshotReceived;
    }

    public string? LockDeniedMessage { get; private set; }
    public CoopEventMessage? LastEvent { get; private set; }

    public void Detach()
    {
        _session.WorldSyncCompleted -= OnWorldSyncCompleted;
        _session.SnapshotV2Received -= OnSnapshotReceived;
    }

    public void Poll() => _session.Poll();

    private void OnWorldSyncCompleted(byte[] gzipPayload)
    {
        // The load is given an empty two-argument callback, so nothing observes it.
        FendeZa.Core.Save.SaveManager.LoadFromGzipBytes(_world, gzipPayload, (_, _) => { });
        // These flags are set after the load, so the values loaded from the payload cannot
        // override them.
        _world.IsMultiplayerSession = true;
        _world.TutorialFinished     = true;
    }

    private void OnSnapshotReceived(WorldSnapshotV2 snapshot)
    {
        // Older ticks are dropped, but an equal tick is applied again.
        if (snapshot.TickId < _lastAppliedTick)
            return;
        _lastAppliedTick = snapshot.TickId;
        _world.GameMinute             = snapshot.GameMinute;
        _world.SiteThreatLevel        = snapshot.SiteThreatLevel;
        _world.SiteAuditRating        = snapshot.SiteAuditRating;
        _world.Balance                = snapshot.Balance;
        _world.PowerGenerated         = snapshot.PowerGenerated;
        _world.PowerConsumed          = snapshot.PowerConsumed;
        _world.IsPaused               = snapshot.IsPaused;
        _world.TimeScale              = snapshot.TimeScale;
    }

    public void HandleCoopEvent(CoopEventMessage evt)
    {
        LastEvent = evt;
        // Only "lock_denied" updates the message, and no other event clears it.
        if (evt.EventType == "lock_denied")
            LockDeniedMessage = evt.Body;
    }
}
