/*
 * Runs a once-per-UTC-day challenge with a fixed Standard profile, a seed derived from the date
 * and Ironman disabled. It scores a run from audit rating, days survived and breaches recorded
 * through OnBreachRecorded. Completion requires day 30, audit 55 and a game still in progress.
 * RecordResult merges the run into the stored record for today.
 */
using System;
using System.Text.Json;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Platform;

namespace FendeZa.Core.Simulation;

public static class DailyChallengeSystem
{
    /// <summary>
    /// DayNumber counts days from 0001-01-01, so every player sharing a UTC date gets the same
    /// seed.
    /// </summary>
    public static int GetTodaySeed() =>
        DateOnly.FromDateTime(DateTime.UtcNow).DayNumber;

    public static string GetTodayKey() =>
        DateOnly.FromDateTime(DateTime.UtcNow).ToString("yyyy-MM-dd");

    /// <summary>每日挑战专用：Standard + 固定种子 + 禁铁人。</summary>
    public static DifficultyProfile CreateTodayProfile()
    {
        var profile = DifficultyProfile.ForPreset(DifficultyPreset.Standard);
        profile.DailyChallengeEnabled = true;
        profile.GameSeed = GetTodaySeed();
        profile.IronmanEnabled = false;
        return profile;
    }

    public static DailyChallengeRecord? GetTodayRecord(string gameRoot)
    {
        var store = DailyChallengeStore.Load(gameRoot);
        return store.ByDate.TryGetValue(GetTodayKey(), out var rec) ? rec : null;
    }

    /// <summary>
    /// For example, audit 60, day 30 and 2 breaches give 600 + 150 − 40 = 710.
    /// </summary>
    public static int ComputeScore(GameWorld world) =>
        world.SiteAuditRating * 10 + world.GameDay * 5 - world.DailyChallengeBreachCount * 20;

    public static bool IsComplete(GameWorld world) =>
        world.Difficulty.DailyChallengeEnabled
        && world.GameDay >= 30
        && world.SiteAuditRating >= 55
        && world.Outcome == GameOutcome.Playing;

    public static void Update(GameWorld world)
    {
        if (!world.Difficulty.DailyChallengeEnabled) return;
        if (!IsComplete(world)) return;
        // This notifies on every Update while the run meets the completion conditions, not only
        // the first time.
        SteamAchievementTracker.Notify(world, AchievementEventKind.DailyChallengeComplete, 0);
    }

    public static void RecordResult(string gameRoot, GameWorld world)
    {
        if (!world.Difficulty.DailyChallengeEnabled) return;
        var key = GetTodayKey();
        var store = DailyChallengeStore.Load(gameRoot);
        if (!store.ByDate.TryGetValue(key, out var rec))
        {
            rec = new DailyChallengeRecord { Seed = world.Difficulty.GameSeed };
            store.ByDate[key] = rec;
        }

        var score = ComputeScore(world);
        // The best score only replaces on a strictly higher score, so ties keep the earlier run.
        // Because a new record starts at 0, a negative score never becomes the best.
        if (score > rec.BestScore)
        {
            rec.BestScore = score;
            rec.BestGameDay = world.GameDay;
            rec.BestAudit = world.SiteAuditRating;
        }

        // Completion is sticky: a later failed attempt on the same date does not clear it.
        rec.Completed = rec.Completed || IsComplete(world);
        rec.LastAttemptUtc = DateTime.UtcNow;
        DailyChallengeStore.Save(gameRoot, store);
    }

    public static void OnBreachRecorded(GameWorld world)
    {
        if (world.Difficulty.DailyChallengeEnabled)
            world.DailyChallengeBreachCount++;
    }
}
