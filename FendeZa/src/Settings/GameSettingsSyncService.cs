/*
 * Keeps game settings in step with a per-account cloud record by comparing UTC timestamps.
 * MarkLocalChanged stamps local edits and writes the stamp to a file under the game root, so the
 * comparison survives restarts. Both sync methods return false early when the player is not logged
 * in or cloud sync is off. Otherwise they block the calling thread on the client's async call. The
 * side with the strictly newer stamp wins, and adopted remote settings are saved through
 * GameSettingsStore.
 */
using System.Globalization;
using FendeZa.Core.Simulation;
using FendeZa.Platform.Account;

namespace FendeZa.Settings;

/// <summary>
/// 设置云同步：登录后拉取云端设置；本地变更时 push。
/// </summary>
public sealed class GameSettingsSyncService
{
    private readonly string _gameRoot;
    private readonly Func<bool> _isLoggedIn;
    private readonly Func<GameSettings> _getSettings;
    private readonly Action _applySettings;
    private readonly GameSettingsClient _client;
    /// <summary>
    /// DateTime.MinValue means no local change has been recorded, so any parsed remote stamp counts
    /// as newer.
    /// </summary>
    private DateTime _localSettingsUpdatedUtc = DateTime.MinValue;

    public GameSettingsSyncService(
        string gameRoot,
        Func<bool> isLoggedIn,
        FoundationAccountService account,
        Func<GameSettings> getSettings,
        Action applySettings)
    {
        _gameRoot = gameRoot;
        _isLoggedIn = isLoggedIn;
        _getSettings = getSettings;
        _applySettings = applySettings;
        _client = new GameSettingsClient(account);
        _localSettingsUpdatedUtc = LoadLocalUpdatedUtc();
    }

    public void MarkLocalChanged()
    {
        _localSettingsUpdatedUtc = DateTime.UtcNow;
        SaveLocalUpdatedUtc(_localSettingsUpdatedUtc);
    }

    public bool TryPullRemoteIfNewer()
    {
        if (!_isLoggedIn())
            return false;
        var settings = _getSettings();
        if (!settings.SettingsCloudSyncEnabled)
            return false;

        var (ok, record, _) = _client.GetAsync().GetAwaiter().GetResult();
        if (!ok || record?.SettingsJson == null || record.UpdatedAtUtc == null)
            return false;

        if (!TryParseServerUtc(record.UpdatedAtUtc, out var remoteUpdated))
            return false;
        // Equal stamps are skipped, so a record this client just pushed, whose server stamp
        // TrySyncNow adopted, is not applied again.
        if (remoteUpdated <= _localSettingsUpdatedUtc)
            return false;

        SyncableSettingsSerializer.ApplyFromJson(settings, record.SettingsJson);
        _localSettingsUpdatedUtc = remoteUpdated;
        SaveLocalUpdatedUtc(_localSettingsUpdatedUtc);
        GameSettingsStore.Save(_gameRoot, settings);
        return true;
    }

    public bool TrySyncNow()
    {
        if (!_isLoggedIn())
            return false;
        var settings = _getSettings();
        if (!settings.SettingsCloudSyncEnabled)
            return false;

        var json = SyncableSettingsSerializer.ToJson(settings);
        // With no recorded local change, the push is stamped with the current time instead of
        // MinValue.
        var updatedAt = _localSettingsUpdatedUtc == DateTime.MinValue ? DateTime.UtcNow : _localSettingsUpdatedUtc;
        var (ok, record, conflict) = _client.PutAsync(json, updatedAt).GetAwaiter().GetResult();
        // On conflict the server copy is adopted only when its stamp is newer than the local one.
        // In either case nothing was pushed, so the method returns false.
        if (conflict && record?.SettingsJson != null)
        {
            if (record.UpdatedAtUtc != null && TryParseServerUtc(record.UpdatedAtUtc, out var remote))
            {
                if (remote > _localSettingsUpdatedUtc)
                {
                    SyncableSettingsSerializer.ApplyFromJson(settings, record.SettingsJson);
                    _localSettingsUpdatedUtc = remote;
                    SaveLocalUpdatedUtc(_localSettingsUpdatedUtc);
                    GameSettingsStore.Save(_gameRoot, settings);
                    _applySettings();
                }
            }
            return false;
        }

        if (!ok || record?.UpdatedAtUtc == null)
            return false;
        // Stores the server's stamp for the accepted record, so the next pull sees an equal stamp
        // and skips that record.
        if (TryParseServerUtc(record.UpdatedAtUtc, out var remoteUtc))
        {
            _localSettingsUpdatedUtc = remoteUtc;
            SaveLocalUpdatedUtc(remoteUtc);
        }

        return true;
    }

    /// <summary>The server's stamps are UTC; one without a zone is read as UTC, not local time.</summary>
    private static bool TryParseServerUtc(string? text, out DateTime utc) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out utc);

    private static string LocalUpdatedPath(string gameRoot)
        => Path.Combine(gameRoot, "meta", "settings_sync_updated.txt");

    private DateTime LoadLocalUpdatedUtc()
    {
        var p = LocalUpdatedPath(_gameRoot);
        if (!File.Exists(p))
            return DateTime.MinValue;
        // Parsed with the current culture. The round-trip "o" text written by SaveLocalUpdatedUtc
        // carries its zone, so ToUniversalTime yields the stored UTC instant. An unreadable file
        // falls back to MinValue.
        if (!DateTime.TryParse(File.ReadAllText(p).Trim(), out var dt))
            return DateTime.MinValue;
        return dt.ToUniversalTime();
    }

    private void SaveLocalUpdatedUtc(DateTime utc)
    {
        var p = LocalUpdatedPath(_gameRoot);
        Directory.CreateDirectory(Path.GetDirectoryName(p)!);
        File.WriteAllText(p, utc.ToUniversalTime().ToString("o"));
    }
}
