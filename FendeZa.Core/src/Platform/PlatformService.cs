namespace FendeZa.Core.Platform;

/// <summary>
/// None is 0, meaning no conflict; the other kinds are 1 to 3 by declaration order.
/// </summary>
public enum CloudSaveConflictKind
{
    None = 0,

    /// <summary>Remote slot is newer and its simulation signature differs.</summary>
    RemoteNewer,

    /// <summary>Local slot is newer and its simulation signature differs.</summary>
    LocalNewer,

    /// <summary>Same timestamp but simulation signatures disagree (divergent branches).</summary>
    Diverged,

    /// <summary>Only the remote slot holds a save; there is no local file to compare.</summary>
    RemoteOnly,
}

public enum CloudSyncState
{
    Idle = 0,
    Syncing,
    Synced,
    Failed,
}
