namespace FendeZa.Rendering;

/// <summary>Ordered draw stack; lower values render first (under later layers).</summary>
public enum RenderLayer
{
    /// <summary>
    /// Values are spaced by 10 so new layers can slot between existing ones. Draw order follows the
    /// numeric value, not declaration order.
    /// </summary>
    Floor = 0,
    ZoneOverlay = 10,
    Corridors = 20,
    /// <summary>SDSCP contamination, breach, and smoke bands on the floor plane.</summary>
    HazardOverlay = 30,
    /// <summary>Heavy gates and bulkheads below switchable panel doors.</summary>
    GateDoors = 35,
    Structures = 40,
    CheckpointDoors = 45,
    StatusOverlay = 60,
    Entities = 70,
    Preview = 80,
    /// <summary>Room name and visitor hologram labels (above decals).</summary>
    MapLabels = 100,
    UiChrome = 110,
    UiPanels = 120,
    UiForeground = 130,
    /// <summary>
    /// Screen effects start at 200, above every UI layer.
    /// </summary>
    ScreenEffects = 200,
    Interaction = 210,
    Tutorial = 220,
    Modal = 230
}
