/*
 * Tells whether a grid cell holds a corridor that can be walked through or one that blocks
 * movement, using the corridor definition from the registry.
 */
namespace FendeZa.Core.Build;

public static class PowerLineHelper
{
    public static bool IsNonTraversableCorridor(SiteMap map, RoomRegistry registry, int x, int y)
    {
        var structure = map.GetStructureAt(x, y);
        if (structure == null || !structure.IsCorridor)
        {
            return false;
        }

        // A corridor whose id has no definition in the registry counts as not blocking, so
        // IsTraversableCorridor treats it as walkable.
        return registry.GetCorridor(structure.DefinitionId)?.BlocksMovement ?? false;
    }

    public static bool IsTraversableCorridor(SiteMap map, RoomRegistry registry, int x, int y)
    {
        return map.IsCorridorAt(x, y) && !IsNonTraversableCorridor(map, registry, x, y);
    }
}
