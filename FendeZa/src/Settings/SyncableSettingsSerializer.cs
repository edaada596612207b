/*
 * Converts a GameSettings into a single-line camelCase JSON payload for cloud sync and applies
 * such a payload back onto an existing instance. BuildPayload copies a fixed subset of fields and
 * ToJson serializes it. ApplyFromJson deserializes incoming JSON and hands the result to
 * ApplyPayload, which overwrites those same fields in place and leaves every other property of the
 * target as it was. Unlike GameSettingsStore, incoming values are copied as they arrive; only the
 * enum names and key bindings are checked before use.
 */
using System.Text.Json;

namespace FendeZa.Settings;

/// <summary>
/// Portable subset of <see cref="GameSettings"/> for optional cloud sync (no profile fingerprints or CloudSync secrets).
/// </summary>
public static class SyncableSettingsSerializer
{
    /// <summary>
    /// Produces unindented JSON, with camelCase names applied both when writing and when reading.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false,
    };

    /// <summary>
    /// Leaves out the cloud-sync flags, prompt acknowledgements, ModDevMode, autosave count,
    /// two-finger gesture, desktop panel flags and map bookmarks, so applying a payload never
    /// changes them. Most initializers here are zero or false, so a key missing from incoming JSON
    /// sets the matching setting to 0 or false.
    /// </summary>
    public sealed class SyncableSettingsPayload
    {
        /// <summary>
        /// BuildPayload writes 1 here, and ApplyPayload does not read it.
        /// </summary>
        public int SchemaVersion { get; set; } = 1;
        public string DisplayMode { get; set; } = "BorderlessFullscreen";
        public int Width { get; set; }
        public int Height { get; set; }
        public int FpsLimit { get; set; }
        public int UiScalePercent { get; set; }
        public bool CassieVoiceEnabled { get; set; }
        public bool CassieSyntheticVoiceEnabled { get; set; }
        public bool CassieVoiceInfoEnabled { get; set; }
        public bool CassieVoiceWarningEnabled { get; set; }
        public bool CassieVoiceCriticalEnabled { get; set; }
        public float CassieVoiceVolume { get; set; }
        public string CassieVoiceLocale { get; set; } = "zh";
        public string UiLocale { get; set; } = "zh";
        public bool CognitiveHazardEffectsEnabled { get; set; }
        public bool HighContrastAlertsEnabled { get; set; }
        public bool CustomAlertRulesEnabled { get; set; }
        public bool ColorblindZonePatternsEnabled { get; set; }
        public float MasterVolume { get; set; }
        public float AmbientVolume { get; set; }
        public bool CassieStereoPositioningEnabled { get; set; }
        public bool Scp096SilenceCueEnabled { get; set; }
        public bool MemeticResearchAudioSafeModeEnabled { get; set; }
        public bool ZoneAmbientEnabled { get; set; }
        public bool GateDoorSfxEnabled { get; set; }
        public bool AlertPriorityMixEnabled { get; set; }
        public string AntiAlias { get; set; } = nameof(AntiAliasMode.MSAA4x);
        public bool GpuLightingEnabled { get; set; }
        public KeyBindingMap? KeyBindings { get; set; }
    }

    public static string ToJson(GameSettings settings)
    {
        var payload = BuildPayload(settings);
        return JsonSerializer.Serialize(payload, Options);
    }

    /// <summary>
    /// Malformed JSON throws from JsonSerializer.Deserialize and reaches the caller with settings
    /// untouched, while the literal null is treated as nothing to apply.
    /// </summary>
    public static void ApplyFromJson(GameSettings settings, string json)
    {
        var payload = JsonSerializer.Deserialize<SyncableSettingsPayload>(json, Options);
        if (payload is null)
        {
            return;
        }

        ApplyPayload(settings, payload);
    }

    /// <summary>
    /// Enums are written by name so that ApplyPayload can parse them back with Enum.TryParse. If a
    /// receiver does not know a name, that field keeps its local value there.
    /// </summary>
    public static SyncableSettingsPayload BuildPayload(GameSettings settings) => new()
    {
        SchemaVersion = 1,
        DisplayMode = settings.DisplayMode.ToString(),
        Width = settings.Width,
        Height = settings.Height,
        FpsLimit = settings.FpsLimit,
        UiScalePercent = settings.UiScalePercent,
        CassieVoiceEnabled = settings.CassieVoiceEnabled,
        CassieSyntheticVoiceEnabled = settings.CassieSyntheticVoiceEnabled,
        CassieVoiceInfoEnabled = settings.CassieVoiceInfoEnabled,
        CassieVoiceWarningEnabled = settings.CassieVoiceWarningEnabled,
        CassieVoiceCriticalEnabled = settings.CassieVoiceCriticalEnabled,
        CassieVoiceVolume = settings.CassieVoiceVolume,
        CassieVoiceLocale = settings.CassieVoiceLocale,
        UiLocale = settings.UiLocale,
        CognitiveHazardEffectsEnabled = settings.CognitiveHazardEffectsEnabled,
        HighContrastAlertsEnabled = settings.HighContrastAlertsEnabled,
        CustomAlertRulesEnabled = settings.CustomAlertRulesEnabled,
        ColorblindZonePatternsEnabled = settings.ColorblindZonePatternsEnabled,
        MasterVolume = settings.MasterVolume,
        AmbientVolume = settings.AmbientVolume,
        CassieStereoPositioningEnabled = settings.CassieStereoPositioningEnabled,
        Scp096SilenceCueEnabled = settings.Scp096SilenceCueEnabled,
        MemeticResearchAudioSafeModeEnabled = settings.MemeticResearchAudioSafeModeEnabled,
        ZoneAmbientEnabled = settings.ZoneAmbientEnabled,
        GateDoorSfxEnabled = settings.GateDoorSfxEnabled,
        AlertPriorityMixEnabled = settings.AlertPriorityMixEnabled,
        AntiAlias = settings.AntiAlias.ToString(),
        GpuLightingEnabled = settings.GpuLightingEnabled,
        KeyBindings = settings.KeyBindings,
    };

    /// <summary>
    /// Writes fields in place on the caller's instance without snapping to presets. For example, a
    /// payload with width 1920 and height 1200 is kept as is, and ResolutionPresetIndex then
    /// reports 0 because no preset matches.
    /// </summary>
    private static void ApplyPayload(GameSettings settings, SyncableSettingsPayload payload)
    {
        // An unknown DisplayMode name keeps the current local mode.
        if (Enum.TryParse<DisplayMode>(payload.DisplayMode, out var mode))
        {
            settings.DisplayMode = mode;
        }

        settings.Width = payload.Width;
        settings.Height = payload.Height;
        settings.FpsLimit = payload.FpsLimit;
        settings.UiScalePercent = payload.UiScalePercent;
        settings.CassieVoiceEnabled = payload.CassieVoiceEnabled;
        settings.CassieSyntheticVoiceEnabled = payload.CassieSyntheticVoiceEnabled;
        settings.CassieVoiceInfoEnabled = payload.CassieVoiceInfoEnabled;
        settings.CassieVoiceWarningEnabled = payload.CassieVoiceWarningEnabled;
        settings.CassieVoiceCriticalEnabled = payload.CassieVoiceCriticalEnabled;
        // Volumes and locales arrive unclamped. EffectiveCassieVolume still clamps both factors
        // when read, so a master of 1.4 with a voice mix of 0.5 plays at 0.5.
        settings.CassieVoiceVolume = payload.CassieVoiceVolume;
        settings.CassieVoiceLocale = payload.CassieVoiceLocale;
        settings.UiLocale = payload.UiLocale;
        settings.CognitiveHazardEffectsEnabled = payload.CognitiveHazardEffectsEnabled;
        settings.HighContrastAlertsEnabled = payload.HighContrastAlertsEnabled;
        settings.CustomAlertRulesEnabled = payload.CustomAlertRulesEnabled;
        settings.ColorblindZonePatternsEnabled = payload.ColorblindZonePatternsEnabled;
        settings.MasterVolume = payload.MasterVolume;
        settings.AmbientVolume = payload.AmbientVolume;
        settings.CassieStereoPositioningEnabled = payload.CassieStereoPositioningEnabled;
        settings.Scp096SilenceCueEnabled = payload.Scp096SilenceCueEnabled;
        settings.MemeticResearchAudioSafeModeEnabled = payload.MemeticResearchAudioSafeModeEnabled;
        settings.ZoneAmbientEnabled = payload.ZoneAmbientEnabled;
        settings.GateDoorSfxEnabled = payload.GateDoorSfxEnabled;
        settings.AlertPriorityMixEnabled = payload.AlertPriorityMixEnabled;
        // An unknown AntiAlias name keeps the current local mode, with no mobile adjustment
        // applied here.
        if (Enum.TryParse<AntiAliasMode>(payload.AntiAlias, out var aa))
        {
            settings.AntiAlias = aa;
        }

        settings.GpuLightingEnabled = payload.GpuLightingEnabled;
        // A payload without key bindings keeps the local map instead of clearing it.
        if (payload.KeyBindings is not null)
        {
            settings.KeyBindings = payload.KeyBindings;
        }
    }
}
