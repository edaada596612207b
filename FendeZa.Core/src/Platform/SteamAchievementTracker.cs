/*
 * Turns game events into achievement unlocks, progress and stats. Every public entry point loads
 * the profile from disk, changes it, saves it, and then forwards to the platform service if one is
 * set. Everything does nothing until Initialize gives a non-empty game root. Achievements gated by
 * the tutorial are held in PendingUnlocks and unlocked once OnTutorialCompleted runs.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Platform;

public static class SteamAchievementTracker
{
    private static IPlatformAchievementService? _service;
    private static string? _gameRoot;

    public static readonly string[] StatNames =
    [
        "STAT_TOTAL_CONTAINED",
        "STAT_ETHICS_CENSURES",
        "STAT_CONTRACTS_COMPLETE",
        "STAT_BREACHES_SURVIVED",
        "STAT_PLAYTIME_MINUTES",
        "STAT_MTF_RECALLS",
    ];

    /// <summary>
    /// This must run before the other calls. A null or empty root keeps every entry point a no-op,
    /// and a null service still allows local saving.
    /// </summary>
    public static void Initialize(string gameRoot, IPlatformAchievementService service)
    {
        _gameRoot = gameRoot;
        _service = service;
    }

    public static bool IsTutorialGated(string apiName)
        => AchievementCatalog.TutorialGatedAchievementIds.Contains(apiName);

    /// <summary>
    /// Locked only if the name is gated, the profile's tutorial flag is unset, and it is not
    /// already unlocked. So ACH_VICTORY before the tutorial returns true, and ACH_CONTAIN_FIRST
    /// never does.
    /// </summary>
    public static bool IsAchievementLocked(string apiName, OfflineAchievementProfile profile)
        => IsTutorialGated(apiName)
           && !profile.TutorialCompleted
           && !profile.Unlocked.Contains(apiName);

    public static void Notify(GameWorld world, AchievementEventKind kind, int progressValue = 0)
    {
        if (string.IsNullOrEmpty(_gameRoot)) return;
        var profile = OfflineAchievementStore.Load(_gameRoot);

        foreach (var def in AchievementCatalog.All.Where(d => d.Trigger == kind))
        {
            if (def.IsProgress)
            {
                // A positive progressValue takes precedence. For example, a ZeroBreach60 event
                // with value 0 reads days since the last breach: 45 stores and reports 45 of 60
                // without unlocking, and 60 unlocks.
                var current = progressValue > 0 ? progressValue : GetProgressValue(world, kind, profile);
                profile.Progress[def.ApiName] = current;
                _service?.SetProgress(def.ApiName, current, def.ProgressMax);
                if (current >= def.ProgressMax)
                    TryUnlock(world, profile, def.ApiName);
            }
            else
            {
                TryUnlock(world, profile, def.ApiName);
            }
        }

        // Ironman completion is unlocked here as well, through the Victory event with Ironman
        // enabled.
        if (kind == AchievementEventKind.Victory && world.Difficulty.IronmanEnabled)
            TryUnlock(world, profile, "ACH_IRONMAN_COMPLETE");

        OfflineAchievementStore.Save(_gameRoot, profile);
        _service?.Flush();
    }

    public static void OnTutorialCompleted(GameWorld world)
    {
        if (string.IsNullOrEmpty(_gameRoot)) return;
        var profile = OfflineAchievementStore.Load(_gameRoot);
        // The flag is saved before Notify because Notify loads its own copy from disk and must see
        // the tutorial as done.
        profile.TutorialCompleted = true;
        OfflineAchievementStore.Save(_gameRoot, profile);

        Notify(world, AchievementEventKind.TutorialComplete);

        // 补充解锁教程期间被门控的成就
        profile = OfflineAchievementStore.Load(_gameRoot);
        // The pending set is copied before being cleared, since TryUnlock removes entries from it.
        // Nothing is held again, because the tutorial flag is now set.
        var pending = profile.PendingUnlocks.ToList();
        profile.PendingUnlocks.Clear();
        foreach (var apiName in pending)
            TryUnlock(world, profile, apiName);

        OfflineAchievementStore.Save(_gameRoot, profile);
        _service?.Flush();
    }

    public static void AddStat(string statName, int delta)
    {
        if (string.IsNullOrEmpty(_gameRoot)) return;
        var profile = OfflineAchievementStore.Load(_gameRoot);
        // An unknown stat starts at 0. The local file stores the running total, while the platform
        // receives only the delta.
        profile.Stats.TryGetValue(statName, out var cur);
        var next = cur + delta;
        profile.Stats[statName] = next;
        OfflineAchievementStore.Save(_gameRoot, profile);
        if (_service?.IsAvailable ?? false)
        {
            _service!.AddStat(statName, delta);
            _service.Flush();
        }
    }

    public static void SyncPlaytime(GameWorld world, int deltaMinutes)
    {
        // Zero or negative minutes are ignored, so playtime never decreases.
        if (deltaMinutes <= 0) return;
        AddStat("STAT_PLAYTIME_MINUTES", deltaMinutes);
    }

    /// <summary>
    /// The unlock changes only the in-memory profile, and each caller saves afterwards. Either the
    /// profile flag or the world's tutorial flag counts as the tutorial being done.
    /// </summary>
    private static void TryUnlock(GameWorld world, OfflineAchievementProfile profile, string apiName)
    {
        if (profile.Unlocked.Contains(apiName)) return;

        var tutorialDone = profile.TutorialCompleted || world.TutorialFinished;
        if (IsTutorialGated(apiName) && !tutorialDone)
        {
            profile.PendingUnlocks.Add(apiName);
            return;
        }

        profile.Unlocked.Add(apiName);
        profile.PendingUnlocks.Remove(apiName);
        _service?.Unlock(apiName);
    }

    private static int GetProgressValue(GameWorld world, AchievementEventKind kind, OfflineAchievementProfile profile)
    {
        // The three breach-based kinds share one day count. MTF recalls read the local
        // STAT_MTF_RECALLS total, which defaults to 0. Any other kind gives 0.
        return kind switch
        {
            AchievementEventKind.RenewalMilestone2 => MissionSystem.GetDaysSinceLastBreach(),
            AchievementEventKind.ZeroBreach60 => MissionSystem.GetDaysSinceLastBreach(),
            AchievementEventKind.ZeroBreach90 => MissionSystem.GetDaysSinceLastBreach(),
            AchievementEventKind.MtfRecallSuccess => profile.Stats.GetValueOrDefault("STAT_MTF_RECALLS"),
            _ => 0,
        };
    }
}
