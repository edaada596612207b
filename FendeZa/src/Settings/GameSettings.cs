using FendeZa.Core.Cassie;
using FendeZa.Platform;

namespace FendeZa.Settings;

/// <summary>
/// Player-adjustable settings stored under the writable game root.
/// </summary>
public sealed class GameSettings
{
    /// <summary>
    /// Resolution pickers work by index into this table, and index 0 is the fallback for any size
    /// not listed, so keep the smallest entry first.
    /// </summary>
    public static readonly (int Width, int Height)[] ResolutionPresets =
    {
        (1280, 720),
        (1366, 768),
        (1600, 900),
        (1920, 1080),
        (2560, 1440),
    };

    /// <summary>
    /// 0 means no frame cap. Index 2 (60) is the fallback used by the loader and by
    /// FpsLimitPresetIndex.
    /// </summary>
    public static readonly int[] FpsLimitPresets = { 0, 30, 60, 120, 144 };
    public static readonly int[] UiScalePresets = { 100, 125, 150 };

    public DisplayMode DisplayMode { get; set; } = DisplayMode.BorderlessFullscreen;
    public int Width { get; set; } = 1920;
    public int Height { get; set; } = 1080;
    public int FpsLimit { get; set; } = 60;
    /// <summary>UI chrome scale in percent (100 / 125 / 150).</summary>
    public int UiScalePercent { get; set; } = 100;
    public bool CassieVoiceEnabled { get; set; } = true;
    public bool CassieSyntheticVoiceEnabled { get; set; }
    public bool CassieVoiceInfoEnabled { get; set; } = true;
    public bool CassieVoiceWarningEnabled { get; set; } = true;
    public bool CassieVoiceCriticalEnabled { get; set; } = true;
    /// <summary>
    /// CASSIE voice mix, multiplied with master volume.
    /// </summary>
    public float CassieVoiceVolume { get; set; } = 0.85f;

    /// <summary>CASSIE restricted voice locale (zh / en).</summary>
    public string CassieVoiceLocale { get; set; } = "zh";

    /// <summary>UI language (zh / en).</summary>
    public string UiLocale { get; set; } = "zh";
    public bool CognitiveHazardEffectsEnabled { get; set; } = true;
    /// <summary>Flashing cognitive-hazard badge (propaganda / hallucination). Layout-stable neutral text when off.</summary>
    public bool HighContrastAlertsEnabled { get; set; } = true;

    /// <summary>Show custom alert-rule flashes on zone markers (floor marker escalation).</summary>
    public bool CustomAlertRulesEnabled { get; set; } = true;
    /// <summary>Shape icons + outline rings alongside zone-status colors for colorblind accessibility.</summary>
    public bool ColorblindZonePatternsEnabled { get; set; } = true;

    /// <summary>
    /// Mod developer mode: confirmation dialog, banner, permission checklist, StreamingAssets/Mods hot-reload
    /// for packages with <c>DevelopmentForceReload</c>, <c>--force-reload</c> on launch, and optional build/embed skips.
    /// Persists across sessions until turned off.
    /// </summary>
    public bool ModDevMode { get; set; }

    /// <summary>Autosave slots to keep (3-10).</summary>
    public int AutosaveRotationCount { get; set; } = 5;

    /// <summary>Two-finger tap repeats last CASSIE announcement (mobile playback style).</summary>
    public bool CassieTwoFingerGestureEnabled { get; set; } = true;

    public float MasterVolume { get; set; } = 1f;
    public float AmbientVolume { get; set; } = 0.85f;

    /// <summary>Pan CASSIE announcements by nearest zone sound source (disable for a centered mix).</summary>
    public bool CassieStereoPositioningEnabled { get; set; } = true;

    public bool Scp096SilenceCueEnabled { get; set; } = true;

    public bool MemeticResearchAudioSafeModeEnabled { get; set; }

    /// <summary>Player acknowledged the memetic/audio accessibility prompt.</summary>
    public bool MemeticResearchAudioPromptAcknowledged { get; set; }
    public bool ZoneAmbientEnabled { get; set; } = true;
    public bool GateDoorSfxEnabled { get; set; } = true;
    public bool AlertPriorityMixEnabled { get; set; } = true;

    /// <summary>Player acknowledged the internet chain / save-path disclosure.</summary>
    public bool CloudSyncPromptAcknowledged { get; set; }

    public bool CloudSyncEnabled { get; set; }

    /// <summary>PBKDF2-AES-GCM encryption for cloud save uploads (requires passphrase).</summary>
    public bool CloudEncryptionEnabled { get; set; } = true;

    /// <summary>Opt-in personal settings sync (display, volumes, CASSIE, language). Profiles stay local.</summary>
    public bool SettingsCloudSyncEnabled { get; set; }

    /// <summary>Rebindable keyboard combos (Ctrl+Alt+key) for common actions.</summary>
    public KeyBindingMap KeyBindings { get; set; } = KeyBindingMap.CreateDefault();

    public AntiAliasMode AntiAlias { get; set; } = AntiAliasMode.MSAA4x;

    /// <summary>When false, zone tile colors skip shader lighting (ambient / zone phase paths).</summary>
    public bool GpuLightingEnabled { get; set; } = true;

    public List<MapBookmark> MapBookmarks { get; } = new();

    /// <summary>
    /// Mobile starts with shader lighting off. The store's platform defaults also lower the UI
    /// scale and anti-aliasing there.
    /// </summary>
    public static GameSettings CreateDefault() => new()
    {
        GpuLightingEnabled = !GamePlatform.IsMobile,
    };

    /// <summary>Left column: device status + reminders (expanded by default).</summary>
    public bool DesktopLeftTopExpanded { get; set; } = true;

    /// <summary>Left column: floor tabs + CASSIE transcript (expanded by default).</summary>
    public bool DesktopLeftBottomExpanded { get; set; } = true;

    /// <summary>Right column: mode strip + event log (expanded by default).</summary>
    public bool DesktopRightTopExpanded { get; set; } = true;

    /// <summary>Right column: context detail panel (expanded by default).</summary>
    public bool DesktopRightBottomExpanded { get; set; } = true;

    /// <summary>
    /// Any tier other than Warning or Critical, including values added later, is governed by the
    /// Info toggle.
    /// </summary>
    public bool IsVoiceTierEnabled(CassieVoiceTier tier) => tier switch
    {
        CassieVoiceTier.Warning => CassieVoiceWarningEnabled,
        CassieVoiceTier.Critical => CassieVoiceCriticalEnabled,
        _ => CassieVoiceInfoEnabled,
    };

    /// <summary>Effective CASSIE playback volume (master x voice mix).</summary>
    public float EffectiveCassieVolume =>
        Math.Clamp(MasterVolume, 0f, 1f) * Math.Clamp(CassieVoiceVolume, 0f, 1f);

    /// <summary>Switch CASSIE terminal language (CN &lt;-&gt; EN restricted Cronian).</summary>
    public void CycleCassieVoiceLocale()
    {
        // Any value other than "zh", including "en" or an unknown code, switches to "zh".
        CassieVoiceLocale = CassieVoiceLocale == "zh" ? "en" : "zh";
    }

    /// <summary>Switch UI chrome language (CN &lt;-&gt; EN).</summary>
    public void CycleUiLocale()
    {
        UiLocale = UiLocale == "zh" ? "en" : "zh";
    }

    /// <summary>
    /// A custom size not in the table reports index 0, so the next cycle steps relative to the
    /// first preset.
    /// </summary>
    public int ResolutionPresetIndex
    {
        get
        {
            for (var i = 0; i < ResolutionPresets.Length; i++)
            {
                var (w, h) = ResolutionPresets[i];
                if (w == Width && h == Height)
                {
                    return i;
                }
            }

            return 0;
        }
    }

    public void SetResolutionPreset(int index)
    {
        // Out-of-range indexes are clamped rather than wrapped, so -1 gives the first preset and
        // 99 gives the last.
        index = Math.Clamp(index, 0, ResolutionPresets.Length - 1);
        (Width, Height) = ResolutionPresets[index];
    }

    public int FpsLimitPresetIndex
    {
        get
        {
            for (var i = 0; i < FpsLimitPresets.Length; i++)
            {
                if (FpsLimitPresets[i] == FpsLimit)
                {
                    return i;
                }
            }

            // An unlisted cap reports the 60 fps slot, so cycling continues from there.
            return Array.IndexOf(FpsLimitPresets, 60);
        }
    }

    public void SetFpsLimitPreset(int index)
    {
        index = Math.Clamp(index, 0, FpsLimitPresets.Length - 1);
        FpsLimit = FpsLimitPresets[index];
    }

    public void CycleDisplayMode()
    {
        var count = Enum.GetValues<DisplayMode>().Length;
        // This assumes the DisplayMode values run 0..count-1 with no gaps, so that the wrap lands
        // on a defined member.
        DisplayMode = (DisplayMode)(((int)DisplayMode + 1) % count);
    }

    public void CycleResolution(int delta)
    {
        // C# % keeps the sign of the dividend, so a negative delta can give a negative remainder.
        // It is shifted back into range below. For example, (0 - 1) % 5 = -1, which becomes 4.
        var index = (ResolutionPresetIndex + delta) % ResolutionPresets.Length;
        if (index < 0)
        {
            index += ResolutionPresets.Length;
        }

        SetResolutionPreset(index);
    }

    public void CycleFpsLimit(int delta)
    {
        var index = (FpsLimitPresetIndex + delta) % FpsLimitPresets.Length;
        if (index < 0)
        {
            index += FpsLimitPresets.Length;
        }

        SetFpsLimitPreset(index);
    }

    public int UiScalePresetIndex
    {
        get
        {
            for (var i = 0; i < UiScalePresets.Length; i++)
            {
                if (UiScalePresets[i] == UiScalePercent)
                {
                    return i;
                }
            }

            // An unlisted scale reports index 0 (100%).
            return 0;
        }
    }

    public void CycleUiScale(int delta)
    {
        var index = (UiScalePresetIndex + delta) % UiScalePresets.Length;
        if (index < 0)
        {
            index += UiScalePresets.Length;
        }

        UiScalePercent = UiScalePresets[index];
    }

    public void CycleAntiAlias(int delta)
    {
        var modes = Enum.GetValues<AntiAliasMode>();
        // An undefined stored value is treated as the first mode before stepping.
        var index = Array.IndexOf(modes, AntiAlias);
        if (index < 0)
        {
            index = 0;
        }

        index = (index + delta) % modes.Length;
        if (index < 0)
        {
            index += modes.Length;
        }

        // Mobile never keeps 4x MSAA, so a step that lands on it moves one further in the same direction.
        if (GamePlatform.IsMobile && delta != 0 && modes[index] == AntiAliasMode.MSAA4x)
        {
            index = ((index + Math.Sign(delta)) % modes.Length + modes.Length) % modes.Length;
        }

        AntiAlias = modes[index];
        // A zero step that leaves 4x in place on mobile still gives 2x.
        if (GamePlatform.IsMobile && AntiAlias == AntiAliasMode.MSAA4x)
        {
            AntiAlias = AntiAliasMode.MSAA2x;
        }
    }
}
