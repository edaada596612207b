/*
 * Turns gate door phase changes into start-of-open and start-of-close cues, alongside a per-gate
 * weight and a test for whether a gate is near the camera view.
 */
using FendeZa.Core.Build;
namespace FendeZa.Core.Simulation;
public sealed record GateDoorAudioCue(Guid GateId, SiteFloor Floor, string GateDefinitionId, GateDoorAudioCueKind CueKind);
public static class GateDoorAudioCueQuery
{
    public static bool IsGateRoom(string definitionId) =>
        !string.IsNullOrEmpty(definitionId) && definitionId.StartsWith("room.gate.", StringComparison.Ordinal);
    /// <summary>
    /// A move into Opening from Closed or Closing gives OpenStart, and a move into Closing from
    /// Opening or Open gives CloseStart. Any transition into or out of Sealed gives null, as does
    /// an unchanged phase.
    /// </summary>
    public static GateDoorAudioCueKind? TryGetCueFromTransition(GateDoorPhase previous, GateDoorPhase current)
    {
        if (current == GateDoorPhase.Sealed || previous == GateDoorPhase.Sealed)
            return null;
        if (current == GateDoorPhase.Opening && previous is GateDoorPhase.Closed or GateDoorPhase.Closing)
            return GateDoorAudioCueKind.OpenStart;
        if (current == GateDoorPhase.Closing && previous is GateDoorPhase.Opening or GateDoorPhase.Open)
            return GateDoorAudioCueKind.CloseStart;
        return null;
    }
    public static float GetGateWeight(string definitionId) => definitionId switch
    {
        "room.gate.a" => 0.75f,
        "room.gate.b" => 0.9f,
        "room.gate.c" => 1.0f,
        "room.gate.d" => 1.05f,
        _ => 0.85f
    };
    public static bool IsWithinViewport(float gateWorldX, float gateWorldY, float cameraCenterWorldX, float cameraCenterWorldY,
        float zoom, int viewportWidth, int viewportHeight, int cellSize)
    {
        // Zoom is floored at 0.3 so small values can't inflate the bounds without limit. The half
        // extents are in world units plus one cell of slack. Example: width 1280, zoom 2 and cell
        // 32 give a halfWidth of 1280/4 + 32 = 352.
        var safeZoom = Math.Max(0.3f, zoom);
        var halfWidth = viewportWidth / (2f * safeZoom) + cellSize;
        var halfHeight = viewportHeight / (2f * safeZoom) + cellSize;
        return Math.Abs(gateWorldX - cameraCenterWorldX) <= halfWidth
            && Math.Abs(gateWorldY - cameraCenterWorldY) <= halfHeight;
    }
}
