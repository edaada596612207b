/*
 * Static holder for the finance waterfall broadcast hook, which takes the world and changes
 * nothing in it.
 */
namespace FendeZa.Core.Simulation;

public static class FinanceWaterfallBroadcastSystem
{
    public static void TryBroadcastOnFirstExpand(GameWorld world)
    {
    }
}
