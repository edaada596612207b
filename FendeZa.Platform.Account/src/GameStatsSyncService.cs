/*
 * Keeps local play statistics in the game folder and reconciles them with the account server while
 * a user is logged in. Tick adds session time to the local store and saves it. TrySyncNow merges
 * offline achievements and uploads the totals; on success it keeps the larger of each local and
 * server total and clears session time. FormatSummary reads the same stores without writing. Each
 * of the three methods reloads the store from disk, so no statistics are held between calls.
 */
using System;
using System.Linq;
using FendeZa.Core.Platform;

namespace FendeZa.Platform.Account;

public sealed class GameStatsSyncService
{
    private readonly string _gameRoot;
    private readonly Func<bool> _isLoggedIn;
    private readonly GameStatsClient _client;

    public GameStatsSyncService(string gameRoot, Func<bool> isLoggedIn, FoundationAccountService account)
    {
        _gameRoot = gameRoot;
        _isLoggedIn = isLoggedIn;
        _client = new GameStatsClient(account);
    }

    public void Tick(TimeSpan elapsed)
    {
        if (!_isLoggedIn())
            return;
        var local = GameStatsLocalStore.Load(_gameRoot);
        local.AccumulateSessionTime();
        local.Save(_gameRoot);
    }

    /// <summary>登录后立即合并本机与云端。</summary>
    public bool TrySyncNow()
    {
        if (!_isLoggedIn())
            return false;
        var local = GameStatsLocalStore.Load(_gameRoot);
        local.MergeFromProfile(OfflineAchievementStore.Load(_gameRoot));
        local.AccumulateSessionTime();
        // This blocks the calling thread until the upload finishes.
        var (ok, remote) = _client.PutAsync(new GameStatsClient.GameStatsPayload
        {
            TotalPlayTimeSec = local.TotalPlayTimeSec,
            TotalContainedScps = local.TotalContainedScps,
            TotalContractsCompleted = local.TotalContractsCompleted,
            TotalEthicsReprimands = local.TotalEthicsReprimands,
            SessionPlayTimeSec = local.SessionPlayTimeSec,
            StatsJson = new { unlockedAchievements = local.UnlockedAchievements.ToList() },
        }).GetAwaiter().GetResult();
        // On failure nothing is saved, so the achievement merge and session time from this call
        // are not written to disk.
        if (!ok || remote is null)
            return false;
        // Each total takes the larger of the two values, so 120 local play seconds against 300 on
        // the server leaves 300.
        local.TotalPlayTimeSec = Math.Max(local.TotalPlayTimeSec, remote.TotalPlayTimeSec);
        local.TotalContainedScps = Math.Max(local.TotalContainedScps, remote.TotalContainedScps);
        local.TotalContractsCompleted = Math.Max(local.TotalContractsCompleted, remote.TotalContractsCompleted);
        local.TotalEthicsReprimands = Math.Max(local.TotalEthicsReprimands, remote.TotalEthicsReprimands);
        // The session time has now been uploaded, so it is cleared before saving.
        local.SessionPlayTimeSec = 0;
        local.LastSyncUtc = DateTime.UtcNow;
        local.Save(_gameRoot);
        return true;
    }

    public string FormatSummary()
    {
        var local = GameStatsLocalStore.Load(_gameRoot);
        local.MergeFromProfile(OfflineAchievementStore.Load(_gameRoot));
        // For example, 7384 s gives 2 whole hours with 184 s left over, which is shown as 2h3m.
        var hours = local.TotalPlayTimeSec / 3600;
        var mins = (local.TotalPlayTimeSec % 3600) / 60;
        return $"累计 {hours}h{mins}m · 收容 {local.TotalContainedScps} · 合同 {local.TotalContractsCompleted}";
    }
}
