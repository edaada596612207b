/*
 * Defines the contract a cloud save backend implements, the metadata it reports for each slot, and
 * the result of comparing a local save with a remote one. CloudSaveProviderRegistry holds one
 * process-wide provider that the sync code reads through Current.
 */
namespace FendeZa.Core.Platform;

public sealed class CloudSaveMetadata
{
    public required string SlotKey { get; init; }

    public int SlotIndex { get; init; }

    public DateTime SavedAtUtc { get; init; }
    public int GameDay { get; init; }
    public int AuditRating { get; init; }
    public int ScpCount { get; init; }
    public string DisplayName { get; init; }
    public string RemotePath { get; init; } = "";
    public bool Occupied { get; init; } = true;

    public string ContentHash { get; init; }
    public IReadOnlyList<string> ModSummary { get; init; } = Array.Empty<string>();
    public string ClientPlatform { get; init; }
    public string ThumbnailUrl { get; init; }
    public bool ReadOnly { get; init; }
}

public sealed class CloudSaveConflict
{
    public CloudSaveConflictKind Kind { get; init; }
    public CloudSaveMetadata? Local { get; init; }
    public CloudSaveMetadata? Remote { get; init; }
    public string LocalPath { get; init; } = "";
    public string RemotePath { get; init; } = "";
}

public interface ICloudSaveProvider
{
    bool IsAvailable { get; }
    /// <summary>
    /// Default members: a provider needs no login and offers five slots unless it overrides them.
    /// </summary>
    bool RequiresLogin => false;
    int SlotCount => 5;

    IReadOnlyList<CloudSaveMetadata> ListRemoteSlots();
    bool TryDownload(string slotKey, string localPath);
    bool TryUpload(string slotKey, string localPath);
    CloudSaveConflict DetectConflict(string slotKey, string localPath);
}

public static class CloudSaveProviderRegistry
{
    private static ICloudSaveProvider? _current;
    public static ICloudSaveProvider? Current => _current;

    /// <summary>
    /// Registering replaces any earlier provider. Until the first call, Current is null and callers
    /// treat cloud as unavailable.
    /// </summary>
    public static void Register(ICloudSaveProvider provider) => _current = provider;
}
