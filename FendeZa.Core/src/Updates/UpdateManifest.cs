namespace FendeZa.Core.Updates;

/// <summary>The newest release as the site describes it.</summary>
public sealed class UpdateManifest
{
    public string Version { get; init; } = "";

    /// <summary>The release archive that the updater downloads.</summary>
    public string DownloadUrl { get; init; } = "";

    /// <summary>SHA-256 of the archive, in hex.</summary>
    public string Sha256 { get; init; } = "";

    /// <summary>A full installer, offered when the updater is missing.</summary>
    public string? InstallerUrl { get; init; }
}

public abstract record UpdateCheckResult
{
    /// <summary>The manifest could not be fetched or read; the game starts as it is.</summary>
    public sealed record OfflineOrUnavailable : UpdateCheckResult;

    public sealed record UpToDate : UpdateCheckResult;

    public sealed record UpdateRequired(UpdateManifest Manifest) : UpdateCheckResult;
}
