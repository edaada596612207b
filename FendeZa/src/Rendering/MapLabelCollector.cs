/*
 * Gathers text labels in world coordinates in the order they are added. Each label is tagged with
 * how it should be placed relative to its point or bounds, and labels stay until Clear is called.
 */
using Microsoft.Xna.Framework;

namespace FendeZa.Rendering;

public sealed class MapLabelCollector
{
    private readonly List<MapLabel> _labels = new();

    /// <summary>
    /// Exposes the live list, so later adds or a Clear are seen by anyone holding it.
    /// </summary>
    public IReadOnlyList<MapLabel> Labels => _labels;

    public void Clear() => _labels.Clear();

    public void AddTopLeft(string text, float worldX, float worldY, Color color)
        => _labels.Add(new MapLabel(text, worldX, worldY, 0, 0, color, MapLabelKind.TopLeft));

    public void AddCenteredInBounds(string text, Rectangle worldBounds, Color color)
        => _labels.Add(new MapLabel(text, worldBounds.X, worldBounds.Y, worldBounds.Width, worldBounds.Height,
            color, MapLabelKind.CenteredInBounds));

    public void AddAboveCenter(string text, float centerX, float centerY, float offsetY, Color color)
        => _labels.Add(new MapLabel(text, centerX, centerY, 0, offsetY, color, MapLabelKind.AboveCenter));

    public void AddBelowLeft(string text, float worldX, float worldY, Color color)
        => _labels.Add(new MapLabel(text, worldX, worldY, 0, 0, color, MapLabelKind.BelowLeft));

    public void AddPreviewBelow(string text, float worldX, float worldY, float worldW, float worldH, Color color)
        => _labels.Add(new MapLabel(text, worldX, worldY, worldW, worldH, color, MapLabelKind.PreviewBelow));
}
