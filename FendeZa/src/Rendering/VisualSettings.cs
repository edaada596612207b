namespace FendeZa.Rendering;

/// <summary>
/// Per-player display toggles read each frame by the renderers; accessibility options default off,
/// atmosphere on.
/// </summary>
public sealed class VisualSettings
{
    public bool HighContrastAlertsEnabled { get; set; } = false;
    public bool ColorblindZonePatternsEnabled { get; set; } = false;
    public MapDisplayLayer MapLayer { get; set; }
    /// <summary>Master toggle for camera shake, vignettes, scanlines, and other atmospheric UI effects.</summary>
    public bool ScreenEffectsEnabled { get; set; } = true;
    /// <summary>Master toggle for containment-cleanliness surface disturbances (noise, flicker, CCTV effects).</summary>
    public bool CognitiveHazardEffectsEnabled { get; set; } = true;
    /// <summary>Controls whether the map legend row is drawn in the top-right toolbar cluster.</summary>
    public bool MapLegendVisible { get; set; } = true;
}
