/*
 * Sets the back-to-front order of the world's render passes as a list of (layer, sub-index) pairs,
 * where earlier entries are painted first and sit beneath later ones. Each sub-index constant only
 * means something together with the layer it is paired with in Sequence, so several constants
 * share the value 0. Adding a pass takes both a constant and an entry in Sequence: the constant
 * alone does not change the draw order.
 */
using FendeZa.UI;

namespace FendeZa.Rendering;

/// <summary>Explicit z-order sequence for map/world rendering (back → front).</summary>
public static class MapRenderOrder
{
    /// <summary>Documented sub-indices when multiple passes share one <see cref="RenderLayer"/>.</summary>
    public const int Floor = 0;
    /// <summary>
    /// ZoneOverlay and ZoneCompliance share the ZoneOverlay layer, so compliance (1) is drawn over
    /// the zone tint (0).
    /// </summary>
    public const int ZoneOverlay = 0;
    public const int ZoneCompliance = 1;
    public const int Corridors = 0;
    public const int TopologyHighlights = 1;
    /// <summary>
    /// Hazard overlays are numbered 0 to 10 within HazardOverlay, so a higher value such as Fire
    /// (3) paints over Pollution (0).
    /// </summary>
    public const int Pollution = 0;
    public const int Isolation = 1;
    public const int Crystallization = 2;
    public const int Fire = 3;
    public const int Flesh = 4;
    public const int Scent = 5;
    public const int SleepDeprivation = 6;
    public const int CorrosionTrail = 7;
    public const int RealityWeakened = 8;
    public const int TerrainAnomaly = 9;
    public const int SealedCorridors = 10;
    public const int GateDoors = 0;
    public const int Rooms = 0;
    public const int UpgradeOverlays = 1;
    public const int CheckpointDoors = 0;
    public const int StatusOverlay = 0;
    public const int Entities = 0;
    public const int BuildPreview = 0;
    public const int ZoneBrushPreview = 1;

    /// <summary>
    /// Position in this array sets the draw order, not the numeric values; two equal sub-indices on
    /// different layers do not collide.
    /// </summary>
    public static readonly (RenderLayer Layer, int SubIndex)[] Sequence =
    [
        (RenderLayer.Floor, Floor),
        (RenderLayer.ZoneOverlay, ZoneOverlay),
        (RenderLayer.ZoneOverlay, ZoneCompliance),
        (RenderLayer.Corridors, Corridors),
        (RenderLayer.Corridors, TopologyHighlights),
        (RenderLayer.HazardOverlay, Pollution),
        (RenderLayer.HazardOverlay, Isolation),
        (RenderLayer.HazardOverlay, Crystallization),
        (RenderLayer.HazardOverlay, Fire),
        (RenderLayer.HazardOverlay, Flesh),
        (RenderLayer.HazardOverlay, Scent),
        (RenderLayer.HazardOverlay, SleepDeprivation),
        (RenderLayer.HazardOverlay, CorrosionTrail),
        (RenderLayer.HazardOverlay, RealityWeakened),
        (RenderLayer.HazardOverlay, TerrainAnomaly),
        (RenderLayer.HazardOverlay, SealedCorridors),
        (RenderLayer.GateDoors, GateDoors),
        (RenderLayer.Structures, Rooms),
        (RenderLayer.Structures, UpgradeOverlays),
        (RenderLayer.CheckpointDoors, CheckpointDoors),
        (RenderLayer.StatusOverlay, StatusOverlay),
        (RenderLayer.Entities, Entities),
        (RenderLayer.Preview, BuildPreview),
        (RenderLayer.Preview, ZoneBrushPreview),
    ];
}
