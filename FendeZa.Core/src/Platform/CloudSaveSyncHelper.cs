/*
 * At startup, checks whether the active cloud slot differs from the local manual save. Returns
 * null when no provider is registered, when the provider is unavailable, or when the provider
 * reports no conflict.
 */
using FendeZa.Core.Save;

namespace FendeZa.Core.Platform;

/// <summary>启动与手动存档时的云同步辅助。</summary>
public static class CloudSaveSyncHelper
{
    public const string DefaultSlotKey = "primary";

    public static CloudSaveConflict? TryDetectStartupConflict(string gameRoot)
    {
        var provider = CloudSaveProviderRegistry.Current;
        if (provider is null || !provider.IsAvailable)
            return null;

        var localManual = SavePaths.Manual(gameRoot);
        var slotKey = ActiveCloudSlotStore.GetActiveSlotId(gameRoot);
        var conflict = provider.DetectConflict(slotKey, localManual);
        return conflict.Kind == CloudSaveConflictKind.None ? null : conflict;
    }
}
