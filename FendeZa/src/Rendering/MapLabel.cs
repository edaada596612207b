using Microsoft.Xna.Framework;

namespace FendeZa.Rendering;

/// <summary>Text label to draw after entities/weather (screen-facing).</summary>
public readonly record struct MapLabel(
    string Text,
    float WorldX,
    float WorldY,
    float WorldW,
    float WorldH,
    Color Color,
    MapLabelKind Kind,
    bool Shadow = true);
