/*
 * Serializable copy of a difficulty profile, with the preset stored as its enum name. FromProfile
 * copies values as they are, and ToProfile rebuilds a profile, so a profile survives a save and
 * load round trip. Loading also normalizes sliders through ClampSlider and replaces an unreadable
 * preset with Standard.
 */
using System;

namespace FendeZa.Core.Simulation;

/// <summary>Save payload for difficulty settings (separate from <see cref="GameWorld"/>).</summary>
public sealed class DifficultyProfileSave
{
    public string Preset { get; set; } = global::FendeZa.Core.Simulation.DifficultyPreset.Standard.ToString();
    public float ThreatIntensity { get; set; } = 1f;
    public float FinancePressure { get; set; } = 1f;
    public float EthicsFrequency { get; set; } = 1f;
    public bool IronmanEnabled { get; set; }
    public bool DailyChallengeEnabled { get; set; }
    public int GameSeed { get; set; }

    /// <summary>
    /// Slider values are written unclamped; normalization happens only when loading.
    /// </summary>
    public static DifficultyProfileSave FromProfile(DifficultyProfile profile) => new()
    {
        Preset = profile.Preset.ToString(),
        ThreatIntensity = profile.ThreatIntensity,
        FinancePressure = profile.FinancePressure,
        EthicsFrequency = profile.EthicsFrequency,
        IronmanEnabled = profile.IronmanEnabled,
        DailyChallengeEnabled = profile.DailyChallengeEnabled,
        GameSeed = profile.GameSeed,
    };

    public DifficultyProfile ToProfile()
    {
        // Enum.TryParse here is case-sensitive and also accepts numeric strings; any text it
        // cannot parse becomes Standard.
        var preset = Enum.TryParse<global::FendeZa.Core.Simulation.DifficultyPreset>(Preset, out var parsed)
            ? parsed
            : global::FendeZa.Core.Simulation.DifficultyPreset.Standard;

        return new DifficultyProfile
        {
            Preset = preset,
            ThreatIntensity = DifficultyProfile.ClampSlider(ThreatIntensity),
            FinancePressure = DifficultyProfile.ClampSlider(FinancePressure),
            EthicsFrequency = DifficultyProfile.ClampSlider(EthicsFrequency),
            IronmanEnabled = IronmanEnabled,
            DailyChallengeEnabled = DailyChallengeEnabled,
            GameSeed = GameSeed,
        };
    }
}
