/*
 * Keeps player settings as an indented camelCase JSON file in the game root, translating through a
 * private DTO that stores enums as their names. Load returns platform defaults when the file is
 * absent, when it holds null or when reading or parsing throws. Otherwise ToSettings starts from
 * GameSettings.CreateDefault, copies each stored field, and clamps or snaps out-of-range values
 * back onto the preset lists. Save goes the other way through FromSettings and overwrites the file
 * whole. The mobile-specific defaults come only from CreateDefaultForPlatform, which runs only
 * when no stored settings are usable.
 */
using System.Linq;
using System.Text.Json;
using FendeZa.Platform;

namespace FendeZa.Settings;

/// <summary>
/// Stores <see cref="GameSettings"/> at <c>$game/settings.json</c>.
/// Missing or malformed files fall back to defaults.
/// </summary>
public static class GameSettingsStore
{
    /// <summary>
    /// Used for both reading and writing, so camelCase applies in both directions. Matching stays
    /// case-sensitive, so a key written in another casing is ignored and the DTO's initializer
    /// value is used instead.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    /// <summary>
    /// The file sits directly in gameRoot, so the directory that Save creates is gameRoot itself.
    /// </summary>
    public static string GetPath(string gameRoot) =>
        Path.Combine(gameRoot, "settings.json");

    public static GameSettings Load(string gameRoot)
    {
        var path = GetPath(gameRoot);
        // A first run with no file gets platform defaults without touching the disk; nothing is
        // written until Save is called.
        if (!File.Exists(path))
        {
            return CreateDefaultForPlatform();
        }

        // The bare catch turns any failure, whether a read error or malformed JSON, into platform
        // defaults, and the next Save then overwrites the unreadable file.
        try
        {
            var json = File.ReadAllText(path);
            var dto = JsonSerializer.Deserialize<GameSettingsDto>(json, Options);
            // A file holding the JSON literal null deserializes to null rather than throwing.
            if (dto is null)
            {
                return CreateDefaultForPlatform();
            }

            return dto.ToSettings();
        }
        catch
        {
            return CreateDefaultForPlatform();
        }
    }

    /// <summary>
    /// Layers three mobile values on top of GameSettings.CreateDefault: 125% UI scale, no GPU
    /// lighting and 2x MSAA. A file that loads never passes through here, so stored values for
    /// these three are kept as they are.
    /// </summary>
    private static GameSettings CreateDefaultForPlatform()
    {
        var settings = GameSettings.CreateDefault();
        if (GamePlatform.IsMobile)
        {
            settings.UiScalePercent = 125;
            settings.GpuLightingEnabled = false;
            settings.AntiAlias = AntiAliasMode.MSAA2x;
        }

        return settings;
    }

    public static void Save(string gameRoot, GameSettings settings)
    {
        var path = GetPath(gameRoot);
        // Path.GetDirectoryName of the combined path is gameRoot, so this creates the root if it
        // is missing and does nothing if it exists.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        var dto = GameSettingsDto.FromSettings(settings);
        // WriteAllText replaces the whole file, and any I/O exception here reaches the caller,
        // unlike in Load.
        File.WriteAllText(path, JsonSerializer.Serialize(dto, Options));
    }

    /// <summary>
    /// Mirrors GameSettings, with enums as name strings and bookmarks as their own DTO. Each
    /// initializer is the value used when the key is absent from the file, so files that lack some
    /// keys still load.
    /// </summary>
    private sealed class GameSettingsDto
    {
        public string DisplayMode { get; set; } = "BorderlessFullscreen";
        public int Width { get; set; } = 1920;
        public int Height { get; set; } = 1080;
        public int FpsLimit { get; set; } = 60;
        public int UiScalePercent { get; set; } = 100;
        public bool DesktopLeftTopExpanded { get; set; } = true;
        public bool DesktopLeftBottomExpanded { get; set; } = true;
        public bool DesktopRightTopExpanded { get; set; } = true;
        public bool DesktopRightBottomExpanded { get; set; } = true;
        public bool CassieVoiceEnabled { get; set; } = true;
        public bool CassieSyntheticVoiceEnabled { get; set; }
        public bool CassieVoiceInfoEnabled { get; set; } = true;
        public bool CassieVoiceWarningEnabled { get; set; } = true;
        public bool CassieVoiceCriticalEnabled { get; set; } = true;
        public float CassieVoiceVolume { get; set; } = 0.85f;
        public string CassieVoiceLocale { get; set; } = "zh";
        public string UiLocale { get; set; } = "zh";
        public bool CognitiveHazardEffectsEnabled { get; set; } = true;
        public bool ModDevMode { get; set; }
        public bool HighContrastAlertsEnabled { get; set; } = true;
        public bool CustomAlertRulesEnabled { get; set; } = true;
        public bool ColorblindZonePatternsEnabled { get; set; } = true;
        public int AutosaveRotationCount { get; set; } = 5;
        public bool CassieTwoFingerGestureEnabled { get; set; } = true;
        public float MasterVolume { get; set; } = 1f;
        public float AmbientVolume { get; set; } = 0.85f;
        public bool CassieStereoPositioningEnabled { get; set; } = true;
        public bool Scp096SilenceCueEnabled { get; set; } = true;
        public bool MemeticResearchAudioSafeModeEnabled { get; set; }
        public bool MemeticResearchAudioPromptAcknowledged { get; set; }
        public bool ZoneAmbientEnabled { get; set; } = true;
        public bool GateDoorSfxEnabled { get; set; } = true;
        public bool AlertPriorityMixEnabled { get; set; } = true;
        public bool CloudSyncEnabled { get; set; }
        public bool CloudSyncPromptAcknowledged { get; set; }
        public bool CloudEncryptionEnabled { get; set; } = true;
        public bool SettingsCloudSyncEnabled { get; set; }
        public List<MapBookmarkDto> MapBookmarks { get; set; } = new();

        public KeyBindingMap KeyBindings { get; set; } = KeyBindingMap.CreateDefault();
        public string AntiAlias { get; set; } = nameof(AntiAliasMode.MSAA4x);
        public bool GpuLightingEnabled { get; set; } = true;

        /// <summary>
        /// Starts from GameSettings.CreateDefault, so a field that fails to parse keeps its code
        /// default. GpuLightingEnabled is always overwritten below, so on mobile a file without
        /// that key reads as true from the DTO initializer.
        /// </summary>
        public GameSettings ToSettings()
        {
            var settings = GameSettings.CreateDefault();
            // An unknown enum name leaves the CreateDefault value, BorderlessFullscreen, instead
            // of failing the load.
            if (Enum.TryParse<DisplayMode>(DisplayMode, out var mode))
            {
                settings.DisplayMode = mode;
            }

            settings.Width = Width;
            settings.Height = Height;
            settings.FpsLimit = FpsLimit;
            // This range check runs first, and an in-range value that is off the preset list is
            // corrected further down. For example, 175 passes here and becomes 100 (125 on mobile)
            // at the preset check, while 0 becomes 100 here and stays 100 even on mobile.
            settings.UiScalePercent = UiScalePercent is > 0 and <= 200 ? UiScalePercent : 100;
            settings.DesktopLeftTopExpanded = DesktopLeftTopExpanded;
            settings.DesktopLeftBottomExpanded = DesktopLeftBottomExpanded;
            settings.DesktopRightTopExpanded = DesktopRightTopExpanded;
            settings.DesktopRightBottomExpanded = DesktopRightBottomExpanded;
            settings.CassieVoiceEnabled = CassieVoiceEnabled;
            settings.CassieSyntheticVoiceEnabled = CassieSyntheticVoiceEnabled;
            settings.CassieVoiceInfoEnabled = CassieVoiceInfoEnabled;
            settings.CassieVoiceWarningEnabled = CassieVoiceWarningEnabled;
            settings.CassieVoiceCriticalEnabled = CassieVoiceCriticalEnabled;
            // Volumes are clamped to 0..1, so a stored 1.5 loads as 1.
            settings.CassieVoiceVolume = Math.Clamp(CassieVoiceVolume, 0f, 1f);
            // Blank locales fall back to zh and any other string is kept as is. The Cycle locale
            // methods then turn anything that is not zh into zh.
            settings.CassieVoiceLocale = string.IsNullOrWhiteSpace(CassieVoiceLocale) ? "zh" : CassieVoiceLocale;
            settings.UiLocale = string.IsNullOrWhiteSpace(UiLocale) ? "zh" : UiLocale;
            settings.ModDevMode = ModDevMode;
            settings.CognitiveHazardEffectsEnabled = CognitiveHazardEffectsEnabled;
            settings.HighContrastAlertsEnabled = HighContrastAlertsEnabled;
            settings.CustomAlertRulesEnabled = CustomAlertRulesEnabled;
            settings.ColorblindZonePatternsEnabled = ColorblindZonePatternsEnabled;
            // Enforces the 3-10 autosave range, so 20 loads as 10 and 0 loads as 3.
            settings.AutosaveRotationCount = Math.Clamp(AutosaveRotationCount, 3, 10);
            settings.CassieTwoFingerGestureEnabled = CassieTwoFingerGestureEnabled;
            settings.MasterVolume = Math.Clamp(MasterVolume, 0f, 1f);
            settings.AmbientVolume = Math.Clamp(AmbientVolume, 0f, 1f);
            settings.CassieStereoPositioningEnabled = CassieStereoPositioningEnabled;
            settings.Scp096SilenceCueEnabled = Scp096SilenceCueEnabled;
            settings.MemeticResearchAudioSafeModeEnabled = MemeticResearchAudioSafeModeEnabled;
            settings.MemeticResearchAudioPromptAcknowledged = MemeticResearchAudioPromptAcknowledged;
            settings.ZoneAmbientEnabled = ZoneAmbientEnabled;
            settings.GateDoorSfxEnabled = GateDoorSfxEnabled;
            settings.AlertPriorityMixEnabled = AlertPriorityMixEnabled;
            settings.CloudSyncEnabled = CloudSyncEnabled;
            settings.CloudSyncPromptAcknowledged = CloudSyncPromptAcknowledged;
            settings.CloudEncryptionEnabled = CloudEncryptionEnabled;
            settings.SettingsCloudSyncEnabled = SettingsCloudSyncEnabled;
            // A null keyBindings entry in the file yields the default map.
            settings.KeyBindings = KeyBindings ?? KeyBindingMap.CreateDefault();
            // A name that does not parse keeps the CreateDefault value, MSAA4x.
            if (Enum.TryParse<AntiAliasMode>(AntiAlias, out var aa))
            {
                settings.AntiAlias = aa;
            }

            settings.GpuLightingEnabled = GpuLightingEnabled;
            settings.MapBookmarks.Clear();
            // Each bookmark whose floor string does not parse as a SiteFloor is dropped rather
            // than failing the load.
            foreach (var b in MapBookmarks)
            {
                if (Enum.TryParse<FendeZa.Core.Build.SiteFloor>(b.Floor, out var f))
                {
                    settings.MapBookmarks.Add(new MapBookmark
                    {
                        Name = b.Name,
                        Floor = f,
                        GridX = b.GridX,
                        GridY = b.GridY,
                    });
                }
            }

            // Width and Height are checked as a pair, so any size not in ResolutionPresets resets
            // to index 0. For example, 1920x1200 and 1920x720 both load as 1280x720.
            if (!GameSettings.ResolutionPresets.Any(p => p.Width == settings.Width && p.Height == settings.Height))
            {
                settings.SetResolutionPreset(0);
            }

            // An FPS value off the list goes to index 2, which is 60 in FpsLimitPresets, so 90
            // loads as 60.
            if (!GameSettings.FpsLimitPresets.Contains(settings.FpsLimit))
            {
                settings.SetFpsLimitPreset(2);
            }

            // Runs after the 0..200 range check above, so only in-range values such as 110 or 175
            // reach this platform fallback.
            if (!GameSettings.UiScalePresets.Contains(settings.UiScalePercent))
            {
                settings.UiScalePercent = GamePlatform.IsMobile ? 125 : 100;
            }

            return settings;
        }

        /// <summary>
        /// Enums are written by name, so renaming an enum member makes older files fall back to the
        /// default for that field on load. Values are written unclamped because ToSettings clamps
        /// them on read.
        /// </summary>
        public static GameSettingsDto FromSettings(GameSettings settings) => new()
        {
            DisplayMode = settings.DisplayMode.ToString(),
            Width = settings.Width,
            Height = settings.Height,
            FpsLimit = settings.FpsLimit,
            UiScalePercent = settings.UiScalePercent,
            DesktopLeftTopExpanded = settings.DesktopLeftTopExpanded,
            DesktopLeftBottomExpanded = settings.DesktopLeftBottomExpanded,
            DesktopRightTopExpanded = settings.DesktopRightTopExpanded,
            DesktopRightBottomExpanded = settings.DesktopRightBottomExpanded,
            CassieVoiceEnabled = settings.CassieVoiceEnabled,
            CassieSyntheticVoiceEnabled = settings.CassieSyntheticVoiceEnabled,
            CassieVoiceInfoEnabled = settings.CassieVoiceInfoEnabled,
            CassieVoiceWarningEnabled = settings.CassieVoiceWarningEnabled,
            CassieVoiceCriticalEnabled = settings.CassieVoiceCriticalEnabled,
            CassieVoiceVolume = settings.CassieVoiceVolume,
            CassieVoiceLocale = settings.CassieVoiceLocale,
            UiLocale = settings.UiLocale,
            ModDevMode = settings.ModDevMode,
            CognitiveHazardEffectsEnabled = settings.CognitiveHazardEffectsEnabled,
            HighContrastAlertsEnabled = settings.HighContrastAlertsEnabled,
            CustomAlertRulesEnabled = settings.CustomAlertRulesEnabled,
            ColorblindZonePatternsEnabled = settings.ColorblindZonePatternsEnabled,
            AutosaveRotationCount = settings.AutosaveRotationCount,
            CassieTwoFingerGestureEnabled = settings.CassieTwoFingerGestureEnabled,
            MasterVolume = settings.MasterVolume,
            AmbientVolume = settings.AmbientVolume,
            CassieStereoPositioningEnabled = settings.CassieStereoPositioningEnabled,
            Scp096SilenceCueEnabled = settings.Scp096SilenceCueEnabled,
            MemeticResearchAudioSafeModeEnabled = settings.MemeticResearchAudioSafeModeEnabled,
            MemeticResearchAudioPromptAcknowledged = settings.MemeticResearchAudioPromptAcknowledged,
            ZoneAmbientEnabled = settings.ZoneAmbientEnabled,
            GateDoorSfxEnabled = settings.GateDoorSfxEnabled,
            AlertPriorityMixEnabled = settings.AlertPriorityMixEnabled,
            CloudSyncEnabled = settings.CloudSyncEnabled,
            CloudSyncPromptAcknowledged = settings.CloudSyncPromptAcknowledged,
            CloudEncryptionEnabled = settings.CloudEncryptionEnabled,
            SettingsCloudSyncEnabled = settings.SettingsCloudSyncEnabled,
            KeyBindings = settings.KeyBindings,
            AntiAlias = settings.AntiAlias.ToString(),
            GpuLightingEnabled = settings.GpuLightingEnabled,
            MapBookmarks = settings.MapBookmarks.Select(b => new MapBookmarkDto
            {
                Name = b.Name,
                Floor = b.Floor.ToString(),
                GridX = b.GridX,
                GridY = b.GridY,
            }).ToList(),
        };

        /// <summary>
        /// Floor holds a SiteFloor name, and reads as Middle when the key is missing.
        /// </summary>
        public sealed class MapBookmarkDto
        {
            public string Name { get; set; } = "";
            public string Floor { get; set; } = nameof(FendeZa.Core.Build.SiteFloor.Middle);
            public int GridX { get; set; }
            public int GridY { get; set; }
        }
    }
}
