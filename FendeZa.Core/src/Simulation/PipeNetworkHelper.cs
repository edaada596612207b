/*
 * Walks outward from the centre tile of a room, breadth-first, to find the tiles linked to it
 * through utility pipe corridors on the same floor. Tiles are produced lazily, so the search only
 * advances as the caller enumerates the results. The walk stops expanding at maxDepth steps.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>BF-034 管道网络连通判定（走廊 tag / 定义 id）。</summary>
public static class PipeNetworkHelper
{
    public const string PipeCorridorId = "corridor.utility.pipe";

    /// <summary>
    /// A corridor counts as a pipe when it has the pipe definition id or carries the UtilityPipe
    /// tag. A null definition is never a pipe.
    /// </summary>
    public static bool IsPipeCorridor(CorridorDefinition? def) =>
        def?.Id == PipeCorridorId
        || (def is not null && def.Tags.HasFlag(RoomTags.UtilityPipe));

    public static IEnumerable<(SiteFloor Floor, int X, int Y)> GetConnectedTileKeys(
        GameWorld world,
        PlacedStructure originRoom,
        int maxDepth = 12)
    {
        var originFloor = world.GetStructureFloor(originRoom.InstanceId);
        int startX = originRoom.GridX + originRoom.Width / 2;
        int startY = originRoom.GridY + originRoom.Height / 2;
        string startKey = TopologyHelper.BuildPollutionCellKey(originFloor, startX, startY);

        // Visited tiles are tracked by their pollution cell key, which includes the floor. A tile
        // is marked before its structure is checked, so a tile rejected once is never queued
        // later.
        var visited = new HashSet<string> { startKey };
        var queue = new Queue<(SiteFloor Floor, int X, int Y, int Depth)>();
        queue.Enqueue((originFloor, startX, startY, 0));

        while (queue.Count > 0)
        {
            var (floor, x, y, depth) = queue.Dequeue();
            // Each tile is yielded before the depth check, so tiles exactly maxDepth steps away
            // are still returned but not expanded.
            yield return (floor, x, y);

            if (depth >= maxDepth)
                continue;

            // Only tiles on the same floor are visited; the floor never changes during the walk.
            var map = world.Site.GetMap(floor);
            foreach (var (nx, ny) in GetAdjacentTiles(map, x, y))
            {
                string key = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
                if (!visited.Add(key))
                    continue;

                var structure = map.GetStructureAt(nx, ny);
                // Empty tiles end the path.
                if (structure == null)
                    continue;

                // The tiles right next to the start tile accept any corridor and any structure,
                // which lets the walk leave the origin room through an ordinary doorway. From
                // depth 1 on, only pipe corridors and tiles of the origin room are followed.
                if (structure.IsCorridor)
                {
                    var def = world.RoomRegistry.GetCorridor(structure.DefinitionId);
                    if (!IsPipeCorridor(def) && depth > 0)
                        continue;
                }
                else if (structure.InstanceId != originRoom.InstanceId && depth > 0)
                {
                    continue;
                }

                queue.Enqueue((floor, nx, ny, depth + 1));
            }
        }
    }

    private static IEnumerable<(int X, int Y)> GetAdjacentTiles(SiteMap map, int x, int y)
    {
        yield return (x + 1, y);
        yield return (x - 1, y);
        yield return (x, y + 1);
        yield return (x, y - 1);
    }
}
