/*
 * Uploads the local manual save to the active cloud slot, either on demand or after every thirty
 * minutes of accumulated tick time. Each attempt needs login, cloud enabled, a registered and
 * available provider, and an existing manual save file. State, LastError and LastSyncUtc record
 * the outcome.
 */
using FendeZa.Core.Save;

namespace FendeZa.Core.Platform;

/// <summary>
/// 云存档自动同步（T12）：游戏运行时定期 + 手动存档/退出时上传到云端。
/// </summary>
public sealed class CloudSyncService
{
    public enum SyncReason { Manual, Save, Exit, Periodic }

    public static readonly TimeSpan DefaultInterval = TimeSpan.FromMinutes(30);

    private readonly string _gameRoot;
    private readonly Func<bool> _isCloudEnabled;
    private readonly Func<bool> _isLoggedIn;
    private readonly Action? _onSyncComplete;
    /// <summary>
    /// Counts time toward the next periodic sync; it does not grow while the player is logged out
    /// or cloud is disabled.
    /// </summary>
    private TimeSpan _periodicAccumulator;

    public CloudSyncState State { get; private set; } = CloudSyncState.Idle;
    public string? LastError { get; private set; }
    public DateTime LastSyncUtc { get; private set; } = DateTime.MinValue;

    public CloudSyncService(
        string gameRoot,
        Func<bool> isLoggedIn,
        Func<bool> isCloudEnabled,
        Action? onSyncComplete = null)
    {
        _gameRoot = gameRoot;
        _isLoggedIn = isLoggedIn;
        _isCloudEnabled = isCloudEnabled;
        _onSyncComplete = onSyncComplete;
    }

    /// <summary>每帧调用，按 <see cref="DefaultInterval"/> 触发定期同步。</summary>
    public void Tick(TimeSpan elapsed)
    {
        if (!_isLoggedIn() || !_isCloudEnabled())
            return;

        _periodicAccumulator += elapsed;
        if (_periodicAccumulator < DefaultInterval)
            return;

        // The accumulator resets before the attempt, so a failed periodic upload waits a full
        // interval. Any overshoot is dropped: 29 min plus a 2 min tick triggers a sync and
        // restarts from zero.
        _periodicAccumulator = TimeSpan.Zero;
        TrySyncNow(SyncReason.Periodic);
    }

    /// <summary>立即尝试上传（手动存档 / 退出）。上传成功后写时间戳并通知 UI 刷新。</summary>
    public bool TrySyncNow(SyncReason reason = SyncReason.Manual)
    {
        if (!_isLoggedIn() || !_isCloudEnabled())
            return false;

        var provider = CloudSaveProviderRegistry.Current;
        if (provider is null || !provider.IsAvailable)
            return false;

        var manualPath = SavePaths.Manual(_gameRoot);
        if (!File.Exists(manualPath))
            return false;

        State = CloudSyncState.Syncing;
        LastError = null;

        // Exceptions from the provider end in Failed with the exception message, instead of
        // propagating to the caller.
        try
        {
            var slotId = ActiveCloudSlotStore.GetActiveSlotId(_gameRoot);
            if (!provider.TryUpload(slotId, manualPath))
            {
                State = CloudSyncState.Failed;
                LastError = "上传失败";
                return false;
            }

            State = CloudSyncState.Synced;
            LastSyncUtc = DateTime.UtcNow;
            _onSyncComplete?.Invoke();
            return true;
        }
        catch (Exception ex)
        {
            State = CloudSyncState.Failed;
            LastError = ex.Message;
            return false;
        }
    }
}
