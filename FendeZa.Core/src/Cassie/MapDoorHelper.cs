/*
 * Finds the corridor tiles that touch a room's edges, used as its door cells. Every tile of the
 * room is checked against its four orthogonal neighbours, and any corridor tile found is collected
 * once.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Cassie;

/// <summary>BF-032 房间边缘门口格（相邻走廊格）。</summary>
public static class MapDoorHelper
{
    public static IEnumerable<(int X, int Y)> GetDoorCells(SiteMap map, PlacedStructure room)
    {
        var doors = new HashSet<(int X, int Y)>();
        for (int dy = 0; dy < room.Height; dy++)
        {
            for (int dx = 0; dx < room.Width; dx++)
            {
                int x = room.GridX + dx;
                int y = room.GridY + dy;
                foreach (var (nx, ny) in Neighbors(x, y))
                {
                    // Diagonal contact does not count, and the HashSet removes duplicates where
                    // two room tiles share a corridor neighbour.
                    if (map.IsCorridorAt(nx, ny))
                        doors.Add((nx, ny));
                }
            }
        }

        return doors;
    }

    private static IEnumerable<(int X, int Y)> Neighbors(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
