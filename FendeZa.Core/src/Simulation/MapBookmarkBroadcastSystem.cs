/*
 * Exposes a static first-save entry point that changes no world state.
 */
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

public static class MapBookmarkBroadcastSystem
{
    public static void TryBroadcastOnFirstSave(GameWorld world)
    {
    }
}
