/*
 * Installs a difficulty profile when a new game starts and turns its sliders into the multipliers
 * that other systems read. ApplyNewGamePreset must run first: it stores a copy of the profile on
 * the world, seeds the world RNG and applies one-off preset changes to threat and income. The Get*
 * methods read world.Difficulty and pass each slider through DifficultyProfile.ClampSlider, with
 * extra scaling for the Archivist preset. The remaining helpers decide whether manual loading is
 * allowed and which tags label a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Applies difficulty presets at new game and exposes global difficulty multipliers.
/// </summary>
public static class DifficultyModifierSystem
{
    public static readonly decimal KeterGrantMultiplier = 0.85m;
    public const int KeterThreatBaselineBonus = 2;

    public static void ApplyNewGamePreset(GameWorld world, DifficultyProfile profile)
    {
        // Works on a copy so the caller's profile object is not changed; a seed of 0 is replaced
        // by the tick count, so 0 means "pick one".
        var normalized = profile.Clone();
        if (normalized.GameSeed == 0)
            normalized.GameSeed = Environment.TickCount;

        world.Difficulty = normalized;
        // Seeding from the stored GameSeed makes a run reproducible from the saved profile.
        world.Rng = new Random(normalized.GameSeed);
        world.DailyChallengeBreachCount = 0;

        switch (normalized.Preset)
        {
            case DifficultyPreset.KeterDirector:
                // These adjust the world's existing values rather than setting them, so they
                // compound if this runs twice on the same world.
                world.SiteThreatBonus += KeterThreatBaselineBonus;
                world.MonthlyGrant *= KeterGrantMultiplier;
                world.MonthlyIncome *= KeterGrantMultiplier;
                world.WeeklyIncome *= KeterGrantMultiplier;
                break;
            case DifficultyPreset.Archivist:
                ArchivistModeSystem.ApplyNewGame(world);
                break;
        }
    }

    /// <summary>
    /// Example: Archivist with ThreatIntensity 0.75 yields 0.75 × 0.70 = 0.525.
    /// </summary>
    public static float GetThreatChanceMultiplier(GameWorld world)
    {
        var mult = DifficultyProfile.ClampSlider(world.Difficulty.ThreatIntensity);
        if (world.Difficulty.Preset == DifficultyPreset.Archivist)
            mult *= 0.70f;
        return mult;
    }

    public static float GetEffectiveCiThreshold(GameWorld world, float baseThreshold)
    {
        // Higher threat lowers the threshold, e.g. base 50 with a combined scale of 1.25 gives 40;
        // the 0.01 floor prevents division by zero.
        var scale = Math.Max(0.01f, GetThreatChanceMultiplier(world) * ArchivistModeSystem.GetCiThresholdScale(world));
        return baseThreshold / scale;
    }

    public static float GetFinanceIncomeMultiplier(GameWorld world)
    {
        // Income is the inverse of finance pressure, e.g. pressure 2.0 gives income × 0.5, while
        // expenses use pressure directly.
        return 1f / Math.Max(0.01f, DifficultyProfile.ClampSlider(world.Difficulty.FinancePressure));
    }

    public static float GetFinanceExpenseMultiplier(GameWorld world)
    {
        return DifficultyProfile.ClampSlider(world.Difficulty.FinancePressure);
    }

    public static float GetEthicsFrequencyMultiplier(GameWorld world)
    {
        return DifficultyProfile.ClampSlider(world.Difficulty.EthicsFrequency);
    }

    public static float GetBreachEscalationMultiplier(GameWorld world)
    {
        var mult = GetThreatChanceMultiplier(world);
        // Archivist breach escalation stacks this 0.80 on top of the 0.70 already applied inside
        // GetThreatChanceMultiplier.
        if (world.Difficulty.Preset == DifficultyPreset.Archivist)
            mult *= 0.80f;
        return mult;
    }

    public static bool CanManualLoad(GameWorld world)
    {
        return !world.Difficulty.IronmanEnabled;
    }

    public static bool CanManualLoadFromPath(string? activeSavePath, string targetPath)
    {
        // Paths are compared case-insensitively; a match returns false unless the active path is
        // null, so the save that is currently active cannot be reloaded by path.
        if (string.Equals(activeSavePath, targetPath, StringComparison.OrdinalIgnoreCase))
            return activeSavePath is null;
        return true;
    }

    public static string GetPresetDisplayName(DifficultyPreset preset) => preset switch
    {
        DifficultyPreset.KeterDirector => "Keter 主管",
        DifficultyPreset.Custom => "自定义",
        DifficultyPreset.Archivist => "档案员",
        _ => "标准"
    };

    /// <summary>
    /// Yields tags in a fixed order: Ironman, DailyChallenge, then the preset display name unless
    /// the preset is Standard.
    /// </summary>
    public static IEnumerable<string> GetSaveTags(DifficultyProfile profile)
    {
        if (profile.IronmanEnabled)
            yield return "Ironman";
        if (profile.DailyChallengeEnabled)
            yield return "DailyChallenge";
        if (profile.Preset != DifficultyPreset.Standard)
            yield return GetPresetDisplayName(profile.Preset);
    }
}
