/*
 * Defines the difficulty presets and the profile object that holds a preset, three float sliders,
 * ironman and daily-challenge flags, and the game seed. ForPreset builds the starting slider
 * values for each preset. ClampSlider limits any slider to 0.5–2.0 and snaps it to 0.05 steps. The
 * difficulty modifier code and the save loader both route every slider through ClampSlider before
 * use.
 */
namespace FendeZa.Core.Simulation;

/// <summary>Player-selected global difficulty preset.</summary>
public enum DifficultyPreset
{
    /// <summary>Lower threat pressure; richer funding baseline.</summary>
    Standard = 0,
    /// <summary>Foundation-manager tier: tighter budget, hotter threat tables.</summary>
    KeterDirector = 1,
    /// <summary>
    /// ForPreset sets every slider to 1, the same values as Standard.
    /// </summary>
    Custom = 2,
    /// <summary>
    /// ForPreset lowers all three sliders, and the modifier code reduces threat and breach
    /// escalation further for this preset.
    /// </summary>
    Archivist = 3,
}

/// <summary>
/// Global difficulty settings: preset, slider multipliers, ironman / daily challenge flags and the game seed.
/// </summary>
public sealed class DifficultyProfile
{
    /// <summary>
    /// Bounds and step size used by ClampSlider for every slider.
    /// </summary>
    public const float SliderMin = 0.5f;
    public const float SliderMax = 2f;
    public const float SliderStep = 0.05f;

    public DifficultyPreset Preset { get; set; } = DifficultyPreset.Standard;

    public float ThreatIntensity { get; set; } = 1f;

    public float FinancePressure { get; set; } = 1f;

    public float EthicsFrequency { get; set; } = 1f;

    public bool IronmanEnabled { get; set; }

    public bool DailyChallengeEnabled { get; set; }

    /// <summary>
    /// 0 is treated as unset and replaced with a tick-count seed by ApplyNewGamePreset.
    /// </summary>
    public int GameSeed { get; set; }

    /// <summary>
    /// Copies all seven settings into a new instance, so changes to the copy leave this profile
    /// unchanged.
    /// </summary>
    public DifficultyProfile Clone() => new()
    {
        Preset = Preset,
        ThreatIntensity = ThreatIntensity,
        FinancePressure = FinancePressure,
        EthicsFrequency = EthicsFrequency,
        IronmanEnabled = IronmanEnabled,
        DailyChallengeEnabled = DailyChallengeEnabled,
        GameSeed = GameSeed,
    };

    public static DifficultyProfile CreateDefault() => new();

    /// <summary>
    /// Standard and any value not listed fall back to the default profile, with all sliders at 1.
    /// </summary>
    public static DifficultyProfile ForPreset(DifficultyPreset preset) => preset switch
    {
        DifficultyPreset.KeterDirector => new DifficultyProfile
        {
            Preset = DifficultyPreset.KeterDirector,
            ThreatIntensity = 1.15f,
            FinancePressure = 1.15f,
            EthicsFrequency = 1.05f,
        },
        DifficultyPreset.Custom => new DifficultyProfile
        {
            Preset = DifficultyPreset.Custom,
            ThreatIntensity = 1f,
            FinancePressure = 1f,
            EthicsFrequency = 1f,
        },
        DifficultyPreset.Archivist => new DifficultyProfile
        {
            Preset = DifficultyPreset.Archivist,
            ThreatIntensity = 0.75f,
            FinancePressure = 0.85f,
            EthicsFrequency = 0.9f,
        },
        _ => CreateDefault(),
    };

    /// <summary>
    /// Clamps first, then snaps to the nearest step, e.g. 1.17 → 23.4 steps → 23 → 1.15; 3.0
    /// becomes 2.0 and 0.1 becomes 0.5.
    /// </summary>
    public static float ClampSlider(float value) =>
        MathF.Round(System.Math.Clamp(value, SliderMin, SliderMax) / SliderStep) * SliderStep;
}
