/*
 * Simulates cloud storage by copying save files into a CloudStub folder under the game root, one
 * file per slot named slotKey.json. Upload and download are plain copies that overwrite, and
 * listing reads metadata from each file. Conflict detection compares the local and remote saves by
 * content differences and save timestamps.
 */
using FendeZa.Core.Save;

namespace FendeZa.Core.Platform;

/// <summary>本地目录模拟云存档；游戏根目录下 CloudStub。</summary>
public sealed class LocalFolderCloudProvider : ICloudSaveProvider
{
    private readonly string _gameRoot;
    private readonly string _cloudRoot;

    public LocalFolderCloudProvider(string gameRoot)
    {
        _gameRoot = gameRoot;
        _cloudRoot = Path.Combine(gameRoot, "CloudStub");
        // The folder is created here, so IsAvailable stays true unless the folder is removed
        // afterwards.
        Directory.CreateDirectory(_cloudRoot);
    }

    public bool IsAvailable => Directory.Exists(_cloudRoot);

    public IReadOnlyList<CloudSaveMetadata> ListRemoteSlots()
    {
        if (!IsAvailable)
            return Array.Empty<CloudSaveMetadata>();

        // Each top-level .json file is one slot, keyed by its file name without extension. A file
        // whose metadata cannot be read is left out instead of failing the whole list.
        return Directory.GetFiles(_cloudRoot, "*.json", SearchOption.TopDirectoryOnly)
            .Select(path =>
            {
                try
                {
                    var meta = SaveMetadataReader.ReadFromPath(path);
                    var name = Path.GetFileNameWithoutExtension(path);
                    return new CloudSaveMetadata
                    {
                        SlotKey = name,
                        SavedAtUtc = meta.SavedAtUtc,
                        GameDay = meta.GameDay,
                        DisplayName = meta.SaveLabel,
                        RemotePath = path
                    };
                }
                catch
                {
                    return null;
                }
            })
            .Where(m => m is not null)
            .Cast<CloudSaveMetadata>()
            .ToList();
    }

    public bool TryDownload(string slotKey, string localPath)
    {
        var remote = Path.Combine(_cloudRoot, slotKey + ".json");
        if (!File.Exists(remote))
            return false;

        Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
        // Replaces any existing local file. The target folder is created first, so a download
        // works even before any local save exists.
        File.Copy(remote, localPath, overwrite: true);
        return true;
    }

    public bool TryUpload(string slotKey, string localPath)
    {
        if (!File.Exists(localPath))
            return false;

        var remote = Path.Combine(_cloudRoot, slotKey + ".json");
        // Replaces the slot file, so the last upload to a key wins.
        File.Copy(localPath, remote, overwrite: true);
        return true;
    }

    /// <summary>
    /// No remote file means no conflict, and a remote file with no local save counts as
    /// RemoteNewer. Otherwise identical content is None whatever the timestamps. Differing content
    /// goes to whichever side has the later SavedAtUtc, and equal timestamps with different content
    /// are Diverged.
    /// </summary>
    public CloudSaveConflict DetectConflict(string slotKey, string localPath)
    {
        var remote = Path.Combine(_cloudRoot, slotKey + ".json");
        if (!File.Exists(remote))
            return new CloudSaveConflict { Kind = CloudSaveConflictKind.None, LocalPath = localPath, RemotePath = remote };

        if (!File.Exists(localPath))
        {
            return new CloudSaveConflict
            {
                Kind = CloudSaveConflictKind.RemoteNewer,
                LocalPath = localPath,
                RemotePath = remote,
                Remote = BuildMeta(slotKey, remote)
            };
        }

        var local = SaveMetadataReader.ReadFromPath(localPath);
        var remoteMeta = SaveMetadataReader.ReadFromPath(remote);
        var diff = SaveConflictDiffBuilder.Build(local, remoteMeta);

        CloudSaveConflictKind kind;
        if (diff.Differences.Count == 0)
            kind = CloudSaveConflictKind.None;
        else if (local.SavedAtUtc > remoteMeta.SavedAtUtc)
            kind = CloudSaveConflictKind.LocalNewer;
        else if (remoteMeta.SavedAtUtc > local.SavedAtUtc)
            kind = CloudSaveConflictKind.RemoteNewer;
        else
            kind = CloudSaveConflictKind.Diverged;

        return new CloudSaveConflict
        {
            Kind = kind,
            LocalPath = localPath,
            RemotePath = remote,
            Local = new CloudSaveMetadata
            {
                SlotKey = slotKey,
                SavedAtUtc = local.SavedAtUtc,
                GameDay = local.GameDay,
                DisplayName = local.SaveLabel,
                RemotePath = localPath
            },
            Remote = new CloudSaveMetadata
            {
                SlotKey = slotKey,
                SavedAtUtc = remoteMeta.SavedAtUtc,
                GameDay = remoteMeta.GameDay,
                DisplayName = remoteMeta.SaveLabel,
                RemotePath = remote
            }
        };
    }

    /// <summary>
    /// Used only when the local save is missing, so only the remote side is described.
    /// </summary>
    private static CloudSaveMetadata BuildMeta(string slotKey, string path)
    {
        var meta = SaveMetadataReader.ReadFromPath(path);
        return new CloudSaveMetadata
        {
            SlotKey = slotKey,
            SavedAtUtc = meta.SavedAtUtc,
            GameDay = meta.GameDay,
            DisplayName = meta.SaveLabel,
            RemotePath = path
        };
    }
}
