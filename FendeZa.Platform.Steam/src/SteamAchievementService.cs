/*
 * Routes achievement and stat calls to the Steam client, and an instance exists only once
 * TryInitialize has started that client. Every method does nothing when the client is not
 * initialized or the instance has been disposed. Callbacks are not dispatched automatically
 * (asyncCallbacks is false), so the owner has to call RunCallbacks regularly, and stat changes are
 * sent to Steam only on Flush.
 */
using System;
using FendeZa.Core.Platform;
using Steamworks;
using Steamworks.Data;

namespace FendeZa.Platform.Steam;

public sealed class SteamAchievementService : IPlatformAchievementService, IDisposable
{
    private bool _initialized;

    public bool IsAvailable => _initialized;

    /// <summary>
    /// Returns null when Init throws, so callers can fall back to another service.
    /// </summary>
    public static SteamAchievementService? TryInitialize(uint appId = 480)
    {
        try
        {
            SteamClient.Init(appId, asyncCallbacks: false);
            var svc = new SteamAchievementService { _initialized = true };
            SteamUserStats.RequestCurrentStats();
            return svc;
        }
        catch
        {
            return null;
        }
    }

    public void Unlock(string apiName)
    {
        if (!_initialized) return;
        var ach = new Achievement(apiName);
        ach.Trigger(true);
    }

    public void SetProgress(string apiName, int current, int max)
    {
        if (!_initialized || max <= 0) return;
        // Progress is clamped into range: current 12 with max 10 reports 10/10, and current -3
        // reports 0/10.
        SteamUserStats.IndicateAchievementProgress(apiName, Math.Clamp(current, 0, max), max);
    }

    public void SetStat(string statName, int value)
    {
        if (!_initialized) return;
        SteamUserStats.SetStat(statName, value);
    }

    public void AddStat(string statName, int delta)
    {
        if (!_initialized || delta == 0) return;
        SteamUserStats.AddStat(statName, delta);
    }

    public void Flush()
    {
        if (!_initialized) return;
        SteamUserStats.StoreStats();
    }

    public void RunCallbacks()
    {
        if (_initialized) SteamClient.RunCallbacks();
    }

    public void Dispose()
    {
        if (_initialized)
        {
            SteamClient.Shutdown();
            // Clearing the flag makes a second Dispose skip Shutdown.
            _initialized = false;
        }
    }
}
