namespace FendeZa.Platform.Multiplayer;

/// <summary>One row of the master server's list (GET /api/multiplayer/servers).</summary>
public sealed class ServerListEntry
{
    public string ServerId { get; init; } = "";

    public string Name { get; init; } = "";

    public string Host { get; init; } = "";

    public int Port { get; init; }

    public string GameModeId { get; init; } = "";

    public string GameModeDisplayName { get; init; } = "";

    public string? Region { get; init; }

    public int CurrentPlayers { get; init; }

    public int MaxPlayers { get; init; }

    public string? CommunityGroup { get; init; }

    /// <summary>The host's game version; the client must run the same one.</summary>
    public string GameVersion { get; init; } = "";

    /// <summary>The host's enabled mods, as sent when the server registered.</summary>
    public List<EnabledModEntry> EnabledMods { get; init; } = new();
}

/// <summary>A mod that a host runs, with the SHA-256 of its entry assembly.</summary>
public sealed class EnabledModEntry
{
    public string Id { get; init; } = "";

    public string Version { get; init; } = "";

    public string Hash { get; init; } = "";

    /// <summary>"Server", "Client" or "Both"; null when the mod has no multiplayer section.</summary>
    public string? Deployment { get; init; }
}

/// <summary>Body of POST /api/multiplayer/servers/register.</summary>
public sealed class RegisterServerRequest
{
    public string Name { get; init; } = "";

    public string Host { get; init; } = "";

    public int Port { get; init; }

    public string GameModeId { get; init; } = "";

    public string? Region { get; init; }

    public int MaxPlayers { get; init; }

    public string? CommunityGroup { get; init; }

    public string GameVersion { get; init; } = "";

    public List<EnabledModEntry> EnabledMods { get; init; } = new();
}

/// <summary>The id the master server gave the registration, and the secret that signs its heartbeats.</summary>
public sealed class RegisterServerResponse
{
    public string ServerId { get; init; } = "";

    public string ServerSecret { get; init; } = "";
}

/// <summary>Body of POST /api/multiplayer/servers/heartbeat before it is signed.</summary>
public sealed class HeartbeatRequest
{
    public string ServerId { get; init; } = "";

    public int CurrentPlayers { get; init; }
}

public sealed class RegionEntry
{
    public string Id { get; init; } = "";

    public string DisplayName { get; init; } = "";
}

/// <summary>
/// A game mode's manifest: the lowest client version it accepts, and whether a client may join
/// it only to watch.
/// </summary>
public sealed class ModeManifest
{
    public string ModeId { get; init; } = "";

    public string? MinClientVersion { get; init; }

    public bool AllowSpectators { get; init; } = true;
}

public sealed class LauncherLatestInfo
{
    public string Version { get; init; } = "";

    public string? DownloadUrl { get; init; }

    public string? Sha256 { get; init; }
}
