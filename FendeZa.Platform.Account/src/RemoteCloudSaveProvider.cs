/*
 * Serves cloud save slots through the account service's API client: listing, upload, download,
 * version restore, share codes and conflict checks, each addressed by an integer slot index. The
 * slot list and quota are cached under _cacheLock for 30 seconds. RefreshCache replaces them from
 * the server, or fills placeholder empty slots when the account is logged out or a non-forced
 * fetch fails with nothing cached. Uploads read the local save, may encrypt it with a key derived
 * from the user id, a server salt and a secret, then send it in chunks or as one PUT. Downloads
 * decrypt encrypted payloads. Every successful transfer writes the plaintext to a per-slot cache
 * file and forces a refresh. Calls block on the async API tasks and mostly turn failures into
 * false, empty results or a None conflict.
 */
using System.Text.Json.Serialization;
using FendeZa.Core;
using FendeZa.Core.Platform;
using FendeZa.Core.Save;

namespace FendeZa.Platform.Account;

public sealed class RemoteCloudSaveProvider : ICloudSaveProvider
{
    private readonly FoundationAccountService _account;
    private readonly string _gameRoot;
    /// <summary>
    /// A CloudCache folder under the game root, created by the constructor, where GetCachePath
    /// places one slot_N.json per slot.
    /// </summary>
    private readonly string _cacheRoot;
    /// <summary>
    /// Taken by RefreshCache, Quota and ListRemoteSlots.
    /// </summary>
    private readonly object _cacheLock = new();
    private readonly ChunkedCloudUploader _chunked;
    /// <summary>
    /// RefreshCache replaces this list as a whole. ListRemoteSlots hands out copies taken under the
    /// lock.
    /// </summary>
    private List<CloudSaveMetadata> _cachedSlots = new();
    /// <summary>
    /// Holds DefaultFree until the first refresh. SlotCount, MaxVersions and the upload size check
    /// read it.
    /// </summary>
    private CloudQuotaInfo _cachedQuota = CloudQuotaInfo.DefaultFree;
    /// <summary>
    /// Set only after a successful server fetch. Starting at MinValue makes the first
    /// RefreshCacheIfNeeded fetch. A failed or logged-out refresh leaves it unchanged, so the next
    /// call retries at once.
    /// </summary>
    private DateTime _cacheTime = DateTime.MinValue;
    /// <summary>
    /// Cleared at the start of each TryUpload and set when the upload is refused or throws.
    /// </summary>
    private string? _lastUploadError;
    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Holds 0 or 1. CompareExchange lets only one background refresh task run at a time, and the
    /// task's finally resets it.
    /// </summary>
    private int _backgroundRefreshInFlight;

    /// <summary>
    /// The constructor creates the cache folder, so later writes of cache files need no directory
    /// check.
    /// </summary>
    public RemoteCloudSaveProvider(FoundationAccountService account, string gameRoot, bool encryptionEnabled = true)
    {
        _account = account;
        _gameRoot = gameRoot;
        _cacheRoot = Path.Combine(gameRoot, "CloudCache");
        _chunked = new ChunkedCloudUploader(account, gameRoot);
        EncryptionEnabled = encryptionEnabled;
        Directory.CreateDirectory(_cacheRoot);
    }

    public bool EncryptionEnabled { get; set; }

    public bool IsAvailable => _account.IsLoggedIn;

    public bool RequiresLogin => true;

    /// <summary>
    /// Takes the larger of the quota slot count and the cached list length. For example, MaxSlots 3
    /// with 5 listed slots gives 5.
    /// </summary>
    public int SlotCount => Math.Max(_cachedQuota.MaxSlots, _cachedSlots.Count);

    public CloudQuotaInfo Quota
    {
        get
        {
            lock (_cacheLock)
                return _cachedQuota;
        }
    }

    public string? LastUploadError => _lastUploadError;

    public int MaxVersions => _cachedQuota.MaxVersions;

    /// <summary>
    /// Refreshes when the cache is more than 30 seconds old, then copies the list under the lock,
    /// so a later replacement does not affect the caller.
    /// </summary>
    public IReadOnlyList<CloudSaveMetadata> ListRemoteSlots()
    {
        RefreshCacheIfNeeded();
        lock (_cacheLock)
            return _cachedSlots.ToList();
    }

    /// <summary>
    /// 后台刷新云端列表，不阻塞调用线程。With pushPendingFirst, a local manual save newer than its
    /// cloud slot is uploaded before the list is pulled.
    /// </summary>
    public void ScheduleBackgroundRefresh(bool force = true, bool pushPendingFirst = false)
    {
        // When logged out, RefreshCache only builds placeholder slots with no network call, so it
        // runs inline.
        if (!IsAvailable)
        {
            RefreshCache(force);
            return;
        }

        // While another refresh is in flight, this call is dropped rather than queued, even if its
        // force or pushPendingFirst differ.
        if (Interlocked.CompareExchange(ref _backgroundRefreshInFlight, 1, 0) != 0)
            return;

        // The task is discarded. Its errors are swallowed below, and finally clears the flag so a
        // later call can start a new refresh.
        _ = Task.Run(() =>
        {
            try
            {
                // Pushing before the pull lets the refreshed list include the newly uploaded save.
                if (pushPendingFirst)
                    PushPendingLocalSave();
                RefreshCache(force);
            }
            catch
            {
                // 静默失败
            }
            finally
            {
                Interlocked.Exchange(ref _backgroundRefreshInFlight, 0);
            }
        });
    }

    /// <summary>
    /// A pending save is the manual save of the active slot when the server finds it newer than the
    /// slot's cloud copy; any other conflict kind leaves the cloud copy alone.
    /// </summary>
    private void PushPendingLocalSave()
    {
        // The active slot id serves as the cloud slot key, and the manual save file is the local
        // copy compared against it.
        var slotKey = ActiveCloudSlotStore.GetActiveSlotId(_gameRoot);
        var localPath = SavePaths.Manual(_gameRoot);
        // DetectConflict reports None when logged out, on any error, or for an unrecognised server
        // kind. In all of these cases nothing is uploaded.
        if (DetectConflict(slotKey, localPath).Kind == CloudSaveConflictKind.LocalNewer)
            TryUpload(slotKey, localPath);
    }

    public bool TryDownload(string slotKey, string localPath)
    {
        // A non-numeric key or a logged-out account fails before any request is made.
        if (!int.TryParse(slotKey, out var slotIndex) || !IsAvailable)
            return false;

        try
        {
            var response = _account.Api.GetJsonAsync<DownloadResponse>(
                $"/api/game/cloud/slots/{slotIndex}/download").GetAwaiter().GetResult();
            // A missing response or null content counts as failure and leaves the local file
            // untouched.
            if (response?.Content == null)
                return false;

            var payload = response.Content;
            // Only payloads recognised as encrypted envelopes are decrypted. If no secret is
            // available, DecryptContent throws and the catch returns false.
            if (CloudSaveCrypto.IsEncryptedPayload(payload))
                payload = DecryptContent(payload);

            Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
            // The same plaintext goes to the game save and to the slot cache file, matching what
            // TryUpload caches.
            SaveFileWriter.WriteGameSave(localPath, payload);
            File.WriteAllText(GetCachePath(slotIndex), payload);
            RefreshCache(true);
            return true;
        }
        catch
        {
            // Every failure returns false without detail. Unlike TryUpload, no error message is
            // recorded.
            return false;
        }
    }

    public bool TryUpload(string slotKey, string localPath)
    {
        _lastUploadError = null;
        if (!int.TryParse(slotKey, out var slotIndex) || !IsAvailable || !File.Exists(localPath))
            return false;

        try
        {
            // A forced refresh rethrows fetch errors, so a failed slot list lands in this method's
            // catch with its message. On success, the read-only flag and size limit come from
            // current server data.
            RefreshCacheIfNeeded(force: true);
            var slot = _cachedSlots.FirstOrDefault(s => s.SlotIndex == slotIndex);
            // Slots the server marks read-only are refused before the save file is read.
            if (slot?.ReadOnly == true)
            {
                _lastUploadError = "该槽位超出当前档位配额，仅可下载或删除";
                return false;
            }

            // Encryption happens before the size check, so the limit applies to the bytes actually
            // sent.
            var plaintext = SaveFileWriter.ReadGameSave(localPath);
            var payload = PrepareUploadContent(plaintext);
            // The payload's UTF-8 byte count is compared with the limit. With the default 1572864
            // bytes, the message shows 1572864 / 1024 / 1024.0 = 1.5 MB.
            if (System.Text.Encoding.UTF8.GetByteCount(payload) > _cachedQuota.MaxBytesPerSave)
            {
                _lastUploadError = $"存档超过单档上限 ({_cachedQuota.MaxBytesPerSave / 1024 / 1024.0:0.#} MB)";
                return false;
            }

            // Metadata and mods are read from the local plaintext, so the server receives them
            // even when the content is encrypted.
            var meta = SaveMetadataReader.ReadFromPath(localPath);
            var modList = ReadModList(plaintext);
            var extras = BuildExtras(meta, modList);

            // If the chunked upload fails, control falls through to the single-request PUT below
            // instead of returning.
            if (_chunked.ShouldUseChunked(payload))
            {
                if (_chunked.TryUpload(slotKey, payload, extras))
                {
                    // The cloud copy is cached as the single-request path caches it.
                    File.WriteAllText(GetCachePath(slotIndex), plaintext);
                    RefreshCache(true);
                    return true;
                }
            }

            // The thumbnail comes from the active slot, not from slotIndex. It is sent as base64
            // only when its file exists.
            string? thumbB64 = null;
            var activeSlot = ActiveCloudSlotStore.GetActiveSlotId(_gameRoot);
            var thumbPath = SaveLibrary.GetThumbnailPath(_gameRoot, activeSlot);
            if (File.Exists(thumbPath))
                thumbB64 = Convert.ToBase64String(File.ReadAllBytes(thumbPath));

            // The response body is ignored, and any exception becomes _lastUploadError. Separate
            // metadata is sent only for encrypted payloads; a plaintext payload goes with meta set
            // to null.
            _account.Api.PutJsonAsync<UploadResponse>(
                $"/api/game/cloud/slots/{slotIndex}",
                new
                {
                    content = payload,
                    thumbnailBase64 = thumbB64,
                    displayName = (string?)null,
                    clientPlatform = _account.Config.ClientPlatform,
                    gameVersion = GameMetadata.Version,
                    meta = CloudSaveCrypto.IsEncryptedPayload(payload)
                        ? new
                        {
                            gameDay = meta.GameDay,
                            auditRating = meta.SiteAuditRating,
                            scpCount = meta.ContainedScpCount,
                            saveLabel = meta.SaveLabel,
                            modList,
                            savedAtUtc = meta.SavedAtUtc.ToUniversalTime().ToString("O"),
                        }
                        : null,
                }).GetAwaiter().GetResult();

            // The plaintext is cached, not the possibly encrypted payload, so the cache file holds
            // readable save data.
            File.WriteAllText(GetCachePath(slotIndex), plaintext);
            RefreshCache(true);
            return true;
        }
        catch (Exception ex)
        {
            _lastUploadError = ex.Message;
            return false;
        }
    }

    public List<CloudSaveVersionInfo> ListVersions(int slotIndex)
    {
        try
        {
            var response = _account.Api.GetJsonAsync<VersionsResponse>(
                $"/api/game/cloud/slots/{slotIndex}/versions").GetAwaiter().GetResult();
            // Keeps server order and at most MaxVersions entries. A null list gives an empty
            // result. One unparsable timestamp throws, and the catch then returns an empty list.
            return response?.Versions?
                .Select(v => new CloudSaveVersionInfo
                {
                    Id = v.Id,
                    SavedAtUtc = DateTime.Parse(v.SavedAtUtc).ToUniversalTime(),
                    GameDay = v.GameDay,
                    AuditRating = v.AuditRating,
                    ScpCount = v.ScpCount,
                    IsEncrypted = v.IsEncrypted,
                })
                .Take(_cachedQuota.MaxVersions)
                .ToList() ?? new List<CloudSaveVersionInfo>();
        }
        catch
        {
            return new List<CloudSaveVersionInfo>();
        }
    }

    public bool TryRestoreVersion(int slotIndex, string versionId)
    {
        try
        {
            // The restore response is ignored. An exception from the request or from the forced
            // refresh after it returns false.
            _account.Api.PostJsonAsync<object>(
                $"/api/game/cloud/slots/{slotIndex}/versions/{versionId}/restore",
                new { }).GetAwaiter().GetResult();
            RefreshCache(true);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public (bool Success, string? ShareCode, string? ExpiresAt, string? Error) TryCreateShareCode(int slotIndex)
    {
        try
        {
            // Asks for a code valid for 30 minutes. Only SiteApiException is caught; other
            // exceptions reach the caller.
            var response = _account.Api.PostJsonAsync<ShareResponse>(
                $"/api/game/cloud/slots/{slotIndex}/share",
                new { ttlMinutes = 30 }).GetAwaiter().GetResult();
            // A null response still counts as success, with a null code and expiry.
            return (true, response?.ShareCode, response?.ExpiresAt, null);
        }
        catch (SiteApiException ex)
        {
            return (false, null, null, ex.Message);
        }
    }

    public CloudSaveConflict? DetectConflict(string slotKey, string localPath)
    {
        // A non-numeric key or a logged-out account reports None with an empty remote path.
        if (!int.TryParse(slotKey, out var slotIndex) || !IsAvailable)
        {
            return new CloudSaveConflict
            {
                Kind = CloudSaveConflictKind.None,
                LocalPath = localPath,
                RemotePath = "",
            };
        }

        try
        {
            // Without a local file, the cached slot list decides and no conflict-check request is
            // sent. An occupied cloud slot gives RemoteOnly; anything else gives None.
            if (!File.Exists(localPath))
            {
                var remoteOnly = FindSlot(slotIndex);
                if (remoteOnly == null || !remoteOnly.Occupied)
                {
                    return new CloudSaveConflict
                    {
                        Kind = CloudSaveConflictKind.None,
                        LocalPath = localPath,
                        RemotePath = GetCachePath(slotIndex),
                    };
                }

                return new CloudSaveConflict
                {
                    Kind = CloudSaveConflictKind.RemoteOnly,
                    LocalPath = localPath,
                    RemotePath = GetCachePath(slotIndex),
                    Remote = remoteOnly,
                };
            }

            // The hash covers the plaintext save. The server compares it and the local save time
            // with its own copy.
            var localMeta = SaveMetadataReader.ReadFromPath(localPath);
            var localContent = SaveFileWriter.ReadGameSave(localPath);
            var localHash = SaveFileWriter.ComputeSha256(localContent);
            var response = _account.Api.PostJsonAsync<ConflictCheckResponse>(
                $"/api/game/cloud/slots/{slotIndex}/conflict-check",
                new
                {
                    localHash,
                    localSavedAtUtc = localMeta.SavedAtUtc.ToUniversalTime().ToString("O"),
                }).GetAwaiter().GetResult();

            // A null response or an unknown kind string maps to None.
            var kind = response?.Kind switch
            {
                "localNewer" => CloudSaveConflictKind.LocalNewer,
                "remoteNewer" => CloudSaveConflictKind.RemoteNewer,
                "diverged" => CloudSaveConflictKind.Diverged,
                _ => CloudSaveConflictKind.None,
            };

            // Stays null when the server returns no remote copy, for example when the slot is
            // empty.
            CloudSaveMetadata? remote = null;
            if (response?.Remote != null)
            {
                remote = new CloudSaveMetadata
                {
                    SlotKey = slotKey,
                    SlotIndex = slotIndex,
                    SavedAtUtc = DateTime.Parse(response.Remote.SavedAtUtc).ToUniversalTime(),
                    GameDay = response.Remote.GameDay,
                    AuditRating = response.Remote.AuditRating,
                    ScpCount = response.Remote.ScpCount,
                    DisplayName = response.Remote.DisplayName,
                    ContentHash = response.Remote.ContentHash,
                    RemotePath = GetCachePath(slotIndex),
                    Occupied = true,
                };
            }

            // The local side reports the local file in its RemotePath and the save label as its
            // display name.
            return new CloudSaveConflict
            {
                Kind = kind,
                LocalPath = localPath,
                RemotePath = GetCachePath(slotIndex),
                Local = new CloudSaveMetadata
                {
                    SlotKey = slotKey,
                    SlotIndex = slotIndex,
                    SavedAtUtc = localMeta.SavedAtUtc,
                    GameDay = localMeta.GameDay,
                    AuditRating = localMeta.SiteAuditRating,
                    ScpCount = localMeta.ContainedScpCount,
                    DisplayName = localMeta.SaveLabel,
                    ContentHash = localHash,
                    ModSummary = localMeta.ModSummary,
                    RemotePath = localPath,
                    Occupied = true,
                },
                Remote = remote,
            };
        }
        catch
        {
            // Network errors, unreadable saves and bad timestamps all report None rather than a
            // conflict.
            return new CloudSaveConflict
            {
                Kind = CloudSaveConflictKind.None,
                LocalPath = localPath,
                RemotePath = GetCachePath(slotIndex),
            };
        }
    }

    /// <summary>
    /// Falls back to plaintext when encryption is off, no secret exists, or the salt or session is
    /// still missing after asking the account service for the salt.
    /// </summary>
    private string PrepareUploadContent(string plaintext)
    {
        if (!EncryptionEnabled || !TryGetEncryptionSecret(out var secret))
            return plaintext;

        // CloudKeySalt is checked again after the fetch. A value that is still null means no key
        // can be derived.
        if (_account.CloudKeySalt == null)
            _account.EnsureCloudKeySaltAsync().GetAwaiter().GetResult();

        if (_account.CloudKeySalt == null || _account.CurrentSession == null)
            return plaintext;

        // The key depends on the user id, the salt and the secret, so decrypting a later download
        // needs the same three values.
        var key = CloudSaveCrypto.DeriveKey(_account.CurrentSession.UserId, _account.CloudKeySalt, secret);
        return CloudSaveCrypto.Encrypt(plaintext, key);
    }

    /// <summary>
    /// Follows the same steps as PrepareUploadContent but throws instead of falling back, because
    /// an encrypted envelope cannot be written as a save. TryDownload's catch turns the throw into
    /// false.
    /// </summary>
    private string DecryptContent(string envelope)
    {
        if (!TryGetEncryptionSecret(out var secret))
            throw new InvalidOperationException("缺少解密口令");

        if (_account.CloudKeySalt == null)
            _account.EnsureCloudKeySaltAsync().GetAwaiter().GetResult();

        if (_account.CloudKeySalt == null || _account.CurrentSession == null)
            throw new InvalidOperationException("无法解密");

        var key = CloudSaveCrypto.DeriveKey(_account.CurrentSession.UserId, _account.CloudKeySalt, secret);
        return CloudSaveCrypto.Decrypt(envelope, key);
    }

    /// <summary>
    /// Prefers the password from the current login, then a passphrase stored under the game root.
    /// Null, empty or whitespace-only values count as missing. On false, secret is an empty string.
    /// </summary>
    private bool TryGetEncryptionSecret(out string secret)
    {
        if (!string.IsNullOrWhiteSpace(_account.LastPassword))
        {
            secret = _account.LastPassword!;
            return true;
        }

        var stored = CloudEncryptionStore.Load(_gameRoot).TryGetPassphrase();
        if (!string.IsNullOrWhiteSpace(stored))
        {
            secret = stored!;
            return true;
        }

        secret = "";
        return false;
    }

    /// <summary>
    /// Carries the same metadata as the single-request body for the chunked uploader, but here it
    /// is built whether or not the payload is encrypted.
    /// </summary>
    private UploadExtras BuildExtras(SaveMetadataSummary meta, List<string> modList) => new()
    {
        ClientPlatform = _account.Config.ClientPlatform,
        GameVersion = GameMetadata.Version,
        Meta = new UploadMeta
        {
            GameDay = meta.GameDay,
            AuditRating = meta.SiteAuditRating,
            ScpCount = meta.ContainedScpCount,
            SaveLabel = meta.SaveLabel,
            ModList = modList,
            SavedAtUtc = meta.SavedAtUtc.ToUniversalTime().ToString("O"),
        },
    };

    private static List<string> ReadModList(string content)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(content);
            if (!doc.RootElement.TryGetProperty("loadedMods", out var mods))
                return new List<string>();

            var list = new List<string>();
            foreach (var m in mods.EnumerateArray())
            {
                var id = m.TryGetProperty("id", out var idEl) ? idEl.GetString() ?? "unknown" : "unknown";
                var ver = m.TryGetProperty("version", out var verEl) ? verEl.GetString() ?? "?" : "?";
                var name = m.TryGetProperty("name", out var nameEl) ? nameEl.GetString() ?? id : id;
                list.Add($"{name}@{ver}");
            }
            return list;
        }
        catch
        {
            return new List<string>();
        }
    }

    private void RefreshCacheIfNeeded(bool force = false)
    {
        // Within 30 seconds of the last successful fetch, non-forced calls reuse the cache.
        if (!force && DateTime.UtcNow - _cacheTime < CacheTtl)
            return;
        RefreshCache(force);
    }

    /// <summary>
    /// Runs entirely under _cacheLock, so concurrent refreshes wait for each other instead of
    /// fetching at the same time.
    /// </summary>
    public void RefreshCache(bool force)
    {
        lock (_cacheLock)
        {
            if (!IsAvailable)
            {
                // When logged out, at least three placeholders are built from the account's own
                // quota. For example, MaxSlots 1 gives slots 0 to 2. _cacheTime stays unchanged.
                var fallbackCount = Math.Max(_account.Quota.MaxSlots, 3);
                _cachedSlots = Enumerable.Range(0, fallbackCount).Select(EmptySlot).ToList();
                _cachedQuota = _account.Quota;
                return;
            }

            // Only non-forced refreshes swallow fetch errors. A forced refresh rethrows to its
            // caller.
            try
            {
                var response = _account.Api.GetJsonAsync<SlotsResponse>("/api/game/cloud/slots").GetAwaiter().GetResult();
                ApplySlotsResponse(response);
                _cacheTime = DateTime.UtcNow;
            }
            catch when (!force)
            {
                // After a swallowed error, existing slots are kept. Placeholders appear only when
                // nothing is cached yet.
                if (_cachedSlots.Count == 0)
                {
                    var fallbackCount = Math.Max(_account.Quota.MaxSlots, 3);
                    _cachedSlots = Enumerable.Range(0, fallbackCount).Select(EmptySlot).ToList();
                    _cachedQuota = _account.Quota;
                }
            }
        }
    }

    /// <summary>
    /// Uses the account quota when the response has none. Slots are sorted by index, then padded
    /// with empty slots numbered by list position up to MaxSlots. For example, server slots 0 and 1
    /// with MaxSlots 3 add slot 2.
    /// </summary>
    private void ApplySlotsResponse(SlotsResponse? response)
    {
        if (response?.Quota != null)
            _cachedQuota = MapQuota(response.Quota);
        else
            _cachedQuota = _account.Quota;

        _cachedSlots = (response?.Slots ?? new List<RemoteSlotDto>())
            .OrderBy(s => s.SlotIndex)
            .Select(MapSlot)
            .ToList();

        var targetCount = Math.Max(_cachedQuota.MaxSlots, _cachedSlots.Count);
        while (_cachedSlots.Count < targetCount)
            _cachedSlots.Add(EmptySlot(_cachedSlots.Count));
    }

    /// <summary>
    /// Reads the cache, refreshing it if stale, and returns null when no cached slot has that
    /// index.
    /// </summary>
    private CloudSaveMetadata? FindSlot(int slotIndex)
    {
        RefreshCacheIfNeeded();
        return _cachedSlots.FirstOrDefault(s => s.SlotIndex == slotIndex);
    }

    /// <summary>
    /// DisplayName falls back to the save label, and a missing timestamp becomes DateTime.MinValue.
    /// RemotePath stays empty for listed slots.
    /// </summary>
    private static CloudSaveMetadata MapSlot(RemoteSlotDto dto) => new()
    {
        SlotKey = dto.SlotIndex.ToString(),
        SlotIndex = dto.SlotIndex,
        SavedAtUtc = dto.SavedAtUtc != null
            ? DateTime.Parse(dto.SavedAtUtc).ToUniversalTime()
            : DateTime.MinValue,
        GameDay = dto.GameDay,
        AuditRating = dto.AuditRating,
        ScpCount = dto.ScpCount,
        DisplayName = dto.DisplayName ?? dto.SaveLabel,
        ContentHash = dto.ContentHash,
        ModSummary = dto.ModList ?? new List<string>(),
        ClientPlatform = dto.ClientPlatform,
        ThumbnailUrl = dto.ThumbnailUrl,
        RemotePath = "",
        Occupied = dto.Occupied,
        ReadOnly = dto.ReadOnly,
    };

    /// <summary>
    /// The display name counts from 1, so index 0 shows as slot 1.
    /// </summary>
    private static CloudSaveMetadata EmptySlot(int index) => new()
    {
        SlotKey = index.ToString(),
        SlotIndex = index,
        SavedAtUtc = DateTime.MinValue,
        GameDay = 0,
        DisplayName = $"云槽 {index + 1}",
        Occupied = false,
    };

    private string GetCachePath(int slotIndex) =>
        Path.Combine(_cacheRoot, $"slot_{slotIndex}.json");

    /// <summary>
    /// Non-positive server limits are replaced with 3 slots, 3 versions and 1572864 bytes (1.5 MB)
    /// per save. A missing tier name also gets a default label.
    /// </summary>
    private static CloudQuotaInfo MapQuota(QuotaDto quota) => new()
    {
        TierLevel = quota.TierLevel,
        TierName = quota.TierName ?? "免费",
        MaxSlots = quota.MaxSlots > 0 ? quota.MaxSlots : 3,
        MaxVersions = quota.MaxVersions > 0 ? quota.MaxVersions : 3,
        MaxBytesPerSave = quota.MaxBytesPerSave > 0 ? quota.MaxBytesPerSave : 1572864,
        SlotsUsed = quota.SlotsUsed,
        BytesUsed = quota.BytesUsed,
    };

    private sealed class SlotsResponse
    {
        public List<RemoteSlotDto>? Slots { get; set; }
        public QuotaDto? Quota { get; set; }
    }

    private sealed class QuotaDto
    {
        public int TierLevel { get; set; }
        public string? TierName { get; set; }
        public int MaxSlots { get; set; }
        public int MaxVersions { get; set; }
        public long MaxBytesPerSave { get; set; }
        public int SlotsUsed { get; set; }
        public long BytesUsed { get; set; }
    }

    private sealed class RemoteSlotDto
    {
        public int SlotIndex { get; set; }
        public bool Occupied { get; set; }
        public bool ReadOnly { get; set; }
        public string? DisplayName { get; set; }
        public string? SaveLabel { get; set; }
        public int GameDay { get; set; }
        public int AuditRating { get; set; }
        public int ScpCount { get; set; }
        public string? ContentHash { get; set; }
        public string? SavedAtUtc { get; set; }
        public List<string>? ModList { get; set; }
        public string? ClientPlatform { get; set; }
        public string? ThumbnailUrl { get; set; }
    }

    private sealed class DownloadResponse
    {
        public string? Content { get; set; }
    }

    private sealed class UploadResponse
    {
        public RemoteSlotDto? Slot { get; set; }
    }

    private sealed class ConflictCheckResponse
    {
        public string? Kind { get; set; }
        public RemoteConflict? Remote { get; set; }
    }

    private sealed class RemoteConflict
    {
        public int GameDay { get; set; }
        public int AuditRating { get; set; }
        public int ScpCount { get; set; }
        public string? DisplayName { get; set; }
        public string? ModListJson { get; set; }
        public string ContentHash { get; set; } = "";
        public string SavedAtUtc { get; set; } = "";
    }

    private sealed class VersionsResponse
    {
        public List<VersionDto>? Versions { get; set; }
    }

    private sealed class VersionDto
    {
        public string Id { get; set; } = "";
        public string SavedAtUtc { get; set; } = "";
        public int GameDay { get; set; }
        public int AuditRating { get; set; }
        public int ScpCount { get; set; }
        public bool IsEncrypted { get; set; }
    }

    private sealed class ShareResponse
    {
        public string? ShareCode { get; set; }
        public string? ExpiresAt { get; set; }
    }
}
