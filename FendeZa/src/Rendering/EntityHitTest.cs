/*
 * Maps pointer positions to game objects on the map and converts between screen and world
 * coordinates. Point picks for staff and SCP entities look only at the floor currently viewed,
 * compare the distance from each marker centre against half the marker size plus a fixed padding,
 * and return the nearest hit. Box selection instead projects each staff position to screen space
 * with WorldToScreen. ScreenToWorld undoes that projection, so both must be given the same
 * viewport and transform.
 */
using Microsoft.Xna.Framework;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Rendering;

public static class EntityHitTest
{
    public const int StaffMarkerSize = 12;
    public const int ScpMarkerSize = 14;
    public const int LooseScpMarkerSize = 16;
    private const float ClickPadding = 6f;

    public static StaffMember? FindStaff(GameWorld world, float worldX, float worldY)
    {
        StaffMember? best = null;
        var bestDist = float.MaxValue;
        // The hit radius is 12/2 + 6 = 12 world units, and on equal distances the first candidate
        // found is kept because the distance test is strict.
        var hit = StaffMarkerSize / 2f + ClickPadding;

        var viewFloor = world.Site.ViewFloor;
        foreach (var s in world.Personnel.Where(p => p.Floor == viewFloor))
        {
            var dist = Distance(worldX, worldY, s.PosX, s.PosY);
            if (dist <= hit && dist < bestDist)
            {
                bestDist = dist;
                best = s;
            }
        }

        return best;
    }

    public static ScpMapEntity? FindScp(GameWorld world, float worldX, float worldY)
    {
        ScpMapEntity? best = null;
        var bestDist = float.MaxValue;

        var viewFloor = world.Site.ViewFloor;
        foreach (var scp in world.ScpEntities.Where(e => e.Floor == viewFloor))
        {
            // Loose entities get a larger radius: 16/2 + 6 = 14, against 14/2 + 6 = 13 when
            // contained.
            var size = scp.IsLoose ? LooseScpMarkerSize : ScpMarkerSize;
            var hit = size / 2f + ClickPadding;
            var dist = Distance(worldX, worldY, scp.PosX, scp.PosY);
            if (dist <= hit && dist < bestDist)
            {
                bestDist = dist;
                best = scp;
            }
        }

        return best;
    }

    /// <summary>
    /// This is evaluated lazily by yield, so the floor and the positions are read when the result
    /// is enumerated, not when this is called. Rectangle.Contains includes the left and top edges
    /// but not the right and bottom ones.
    /// </summary>
    public static IEnumerable<StaffMember> FindStaffInScreenRect(
        GameWorld world,
        Rectangle screenRect,
        Rectangle mapViewport,
        Matrix mapTransform)
    {
        var viewFloor = world.Site.ViewFloor;
        foreach (var staff in world.Personnel.Where(p => p.Floor == viewFloor))
        {
            var screen = WorldToScreen(staff.PosX, staff.PosY, mapViewport, mapTransform);
            if (screenRect.Contains(screen))
                yield return staff;
        }
    }

    public static PlacedStructure? FindRoom(GameWorld world, int gridX, int gridY)
    {
        var atCell = world.Map.GetStructureAt(gridX, gridY);
        // A corridor with pending work is picked at once, while a finished corridor falls through
        // so that a room whose footprint covers the cell can win.
        if (atCell is { IsCorridor: true, HasPendingWork: true })
            return atCell;

        if (atCell is { IsCorridor: false })
            return atCell;

        foreach (var room in world.Map.GetRooms())
        {
            if (gridX >= room.GridX && gridX < room.GridX + room.Width &&
                gridY >= room.GridY && gridY < room.GridY + room.Height)
                return room;
        }

        // Reached only when no room covers the cell, and returns the finished corridor or null.
        return atCell;
    }

    public static Vector2 ScreenToWorld(Point screenMouse, Rectangle mapViewport, Matrix mapTransform)
    {
        // Reverses WorldToScreen by removing the viewport origin first and then applying the
        // inverse of the map transform.
        var local = new Vector2(screenMouse.X - mapViewport.X, screenMouse.Y - mapViewport.Y);
        return Vector2.Transform(local, Matrix.Invert(mapTransform));
    }

    public static Point WorldToScreen(float worldX, float worldY, Rectangle mapViewport, Matrix mapTransform)
    {
        var full = mapTransform * Matrix.CreateTranslation(mapViewport.X, mapViewport.Y, 0);
        var p = Vector2.Transform(new Vector2(worldX, worldY), full);
        // The cast truncates toward zero rather than rounding.
        return new Point((int)p.X, (int)p.Y);
    }

    private static float Distance(float x1, float y1, float x2, float y2)
    {
        var dx = x1 - x2;
        var dy = y1 - y2;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
