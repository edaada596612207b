/*
 * Bundles what a map draw pass needs into one init-only object. The world and the label collector
 * are required, while the preview, texture caches, settings, selections and zone-paint brush state
 * are optional.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Modding;

namespace FendeZa.Rendering;

public sealed class MapDrawContext
{
    public required GameWorld World { get; init; }
    public BuildPreview? Preview { get; init; }
    public required MapLabelCollector Labels { get; init; }
    public ModTextureCache? ModTextures { get; init; }
    public MarkerTextureCache? Markers { get; init; }
    public VisualSettings? VisualSettings { get; init; }
    public Guid? SelectedStaffId { get; init; }
    public string? SelectedScpId { get; init; }
    public Guid? SelectedRoomId { get; init; }
    public IReadOnlyCollection<Guid> SelectedStaffIds { get; init; }
    public bool ZonePaintActive { get; init; }
    public SiteZone PaintZone { get; init; }
    public int BrushSize { get; init; }
    public int BrushGridX { get; init; }
    public int BrushGridY { get; init; }
}
