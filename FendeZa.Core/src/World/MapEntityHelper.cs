/*
 * Converts SiteMap grid cells and placed rooms into world positions, picks random points with a
 * caller-supplied Random, and steps positions toward targets. Grid coordinates are scaled by
 * map.CellSize, so cell (gx, gy) spans gx*CellSize to (gx+1)*CellSize. The movement helpers update
 * x and y in place through ref parameters, one call per frame with that frame's delta seconds.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.World;

public static class MapEntityHelper
{
    /// <summary>
    /// Returns the middle of a cell. With CellSize 32, cell (2, 3) gives (80, 112).
    /// </summary>
    public static Vector2F GridCenter(SiteMap map, int gridX, int gridY)
    {
        float cs = map.CellSize;
        return new Vector2F(gridX * cs + cs * 0.5f, gridY * cs + cs * 0.5f);
    }

    /// <summary>
    /// Returns the center of the room's whole footprint. For example, GridX 4, Width 3 and CellSize
    /// 32 give X = (4 + 1.5) * 32 = 176.
    /// </summary>
    public static Vector2F RoomCenter(SiteMap map, PlacedStructure room)
    {
        float cs = map.CellSize;
        return new Vector2F(
            (room.GridX + room.Width * 0.5f) * cs,
            (room.GridY + room.Height * 0.5f) * cs);
    }

    /// <summary>
    /// Lays indexes out on a 3x3 pattern around the origin, wrapping every nine. Index 0 gives
    /// (-14, -14), index 4 gives (0, 0), and index 9 repeats index 0.
    /// </summary>
    public static Vector2F SpreadOffset(int index, float spacing = 14f)
    {
        int col = index % 3 - 1;
        int row = (index / 3) % 3 - 1;
        return new Vector2F(col * spacing, row * spacing);
    }

    public static List<Vector2F> GetCorridorCenters(SiteMap map)
    {
        var centers = new List<Vector2F>();
        foreach (var (gx, gy) in map.GetCorridorCells())
            centers.Add(GridCenter(map, gx, gy));
        return centers;
    }

    public static Vector2F RandomCorridorPoint(SiteMap map, Random rng)
    {
        var corridors = map.GetCorridorCells().ToList();
        if (corridors.Count == 0) return GridCenter(map, 30, 20);
        var (gx, gy) = corridors[rng.Next(corridors.Count)];
        return GridCenter(map, gx, gy);
    }

    public static Vector2F RandomPointInRoom(SiteMap map, PlacedStructure room, Random rng)
    {
        // Keeps picked points a quarter cell away from each wall.
        float inset = map.CellSize * 0.25f;
        float left = room.GridX * map.CellSize + inset;
        float top = room.GridY * map.CellSize + inset;
        float right = (room.GridX + room.Width) * map.CellSize - inset;
        float bottom = (room.GridY + room.Height) * map.CellSize - inset;
        return new Vector2F(
            left + (float)rng.NextDouble() * (right - left),
            top + (float)rng.NextDouble() * (bottom - top));
    }

    public static void MoveToward(ref float x, ref float y, float targetX, float targetY, float speed, float deltaSeconds)
    {
        float dx = targetX - x;
        float dy = targetY - y;
        float dist = MathF.Sqrt(dx * dx + dy * dy);
        // Snaps to the target when within one unit, or when this frame's step would overshoot it.
        // Example: from (0, 0) to (30, 40) the distance is 50, and speed 100 with delta 0.1 gives
        // step 10, so the new position is (6, 8).
        if (dist < 1f)
        {
            x = targetX;
            y = targetY;
            return;
        }
        float step = speed * deltaSeconds;
        if (step >= dist)
        {
            x = targetX;
            y = targetY;
            return;
        }
        x += dx / dist * step;
        y += dy / dist * step;
    }

    public static void MoveTowardWithWander(ref float x, ref float y,
        float targetX, float targetY, float speed, float deltaSeconds,
        float wanderPhase, float wanderAmount)
    {
        // Shifts the target sideways by sin(phase) * amount along (-dy, dx), which is
        // perpendicular to the line toward the target. The distance is clamped to at least 1, so a
        // point already at the target does not divide by zero.
        if (wanderAmount > 0f)
        {
            float dx = targetX - x;
            float dy = targetY - y;
            float dist = MathF.Max(1f, MathF.Sqrt(dx * dx + dy * dy));
            float wander = MathF.Sin(wanderPhase) * wanderAmount;
            // Perpendicular wander
            targetX += -dy / dist * wander;
            targetY += dx / dist * wander;
        }
        MoveToward(ref x, ref y, targetX, targetY, speed, deltaSeconds);
    }

    public static bool HasArrived(float posX, float posY, float targetX, float targetY, float threshold = 20f)
    {
        float dx = targetX - posX;
        float dy = targetY - posY;
        // Compares squared distances so no square root is needed. A point exactly at the threshold
        // counts as arrived.
        return dx * dx + dy * dy <= threshold * threshold;
    }

    public static bool IsPointInRoom(SiteMap map, PlacedStructure room, float x, float y)
    {
        float left = room.GridX * map.CellSize;
        float top = room.GridY * map.CellSize;
        float right = (room.GridX + room.Width) * map.CellSize;
        float bottom = (room.GridY + room.Height) * map.CellSize;
        // The bounds are inclusive and not inset, so a point on a wall shared by two rooms is
        // inside both.
        return x >= left && x <= right && y >= top && y <= bottom;
    }
}

public readonly struct Vector2F
{
    public Vector2F(float x, float y)
    {
        X = x;
        Y = y;
    }

    public float X { get; }
    public float Y { get; }
}
