/*
 * Draws a scaled-down, camera-style view of one containment room, plus its observation room when
 * one is found, into a screen rectangle. DrawFeed crops the floor map to the rooms' grid bounds
 * with a one-cell margin. It fits that crop into the rectangle at one uniform scale, then layers a
 * checkerboard floor, the rooms, personnel dots, the contained entity's dot and finally the HUD
 * text. The pulsing border for a breach risk reads a timer that moves only when Update is called.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;
using FendeZa.UI;

namespace FendeZa.Rendering;

public sealed class CctvFeedRenderer
{
    private readonly Texture2D _pixel;
    /// <summary>
    /// Seconds accumulated by Update; only the breach-risk border pulse reads it.
    /// </summary>
    private float _pulseTimer;

    public CctvFeedRenderer(Texture2D pixel)
    {
        _pixel = pixel;
    }

    public void Update(float deltaSeconds)
    {
        _pulseTimer += deltaSeconds;
    }

    public void DrawFeed(SpriteBatch sb, FontSet fonts, GameWorld world, CctvFeedDescriptor feed, Rectangle destRect, bool selected)
    {
        if (destRect.Width <= 0 || destRect.Height <= 0)
        {
            return;
        }

        // Breach risk outranks the vacant alert, which outranks selection. The lerp amount swings
        // between 0 and 0.5 with a period of about 1.57 seconds, so the red border brightens
        // toward white and back.
        var borderColor = feed.IsVacancyBreachRisk
            ? Color.Lerp(UiTheme.AccentRed, Color.White, 0.25f + 0.25f * MathF.Sin(_pulseTimer * 4f))
            : feed.IsVacantAlert
                ? UiTheme.AccentAmber
                : selected ? UiTheme.AccentBlue : UiTheme.Border;

        Fill(sb, destRect, new Color(6, 8, 12, 240));
        DrawBorder(sb, destRect, borderColor, selected ? 2 : 1);

        var map = world.Site.GetMap(feed.Floor);
        int cell = map.CellSize;
        var centerRoom = world.FindStructure(feed.ContainmentRoomId);
        // If the containment room is not found, only the background and border are drawn, and the
        // HUD chrome is skipped too.
        if (centerRoom is null)
        {
            return;
        }

        var relatedRooms = new List<PlacedStructure> { centerRoom };
        if (feed.ObservationRoomId is { } obsId)
        {
            var obsRoom = world.FindStructure(obsId);
            if (obsRoom is not null)
            {
                relatedRooms.Add(obsRoom);
            }
        }

        // The maxima add Width and Height, so the bounds exclude the right and bottom edges, which
        // matches the < maxX and < maxY loops below.
        int minX = relatedRooms.Min(r => r.GridX);
        int minY = relatedRooms.Min(r => r.GridY);
        int maxX = relatedRooms.Max(r => r.GridX + r.Width);
        int maxY = relatedRooms.Max(r => r.GridY + r.Height);

        const int cropMargin = 1;
        // The margin is clamped so the crop never reaches outside the map.
        minX = Math.Max(0, minX - cropMargin);
        minY = Math.Max(0, minY - cropMargin);
        maxX = Math.Min(map.Width, maxX + cropMargin);
        maxY = Math.Min(map.Height, maxY + cropMargin);

        int cropW = maxX - minX;
        int cropH = maxY - minY;
        if (cropW <= 0 || cropH <= 0)
        {
            return;
        }

        var inner = new Rectangle(
            destRect.X + 2,
            destRect.Y + 2,
            destRect.Width - 4,
            destRect.Height - 4);

        // Taking the smaller ratio fits the whole crop without stretching, and the leftover space
        // is split evenly to center it. Example: a 200x150 destRect gives a 196x146 inner area; a
        // 10x6 crop of 16-pixel cells is 160x96, so scale is min(1.225, 1.52) = 1.225, drawH is
        // 117 and originY sits 14 pixels below inner.Y.
        float scale = MathF.Min((float)inner.Width / (cropW * cell), (float)inner.Height / (cropH * cell));
        int drawW = (int)(cropW * cell * scale);
        int drawH = (int)(cropH * cell * scale);
        int originX = inner.X + (inner.Width - drawW) / 2;
        int originY = inner.Y + (inner.Height - drawH) / 2;

        for (int gy = minY; gy < maxY; gy++)
        {
            for (int gx = minX; gx < maxX; gx++)
            {
                var floor = (gx + gy) % 2 == 0 ? MapVisualStyle.FloorDark : MapVisualStyle.FloorLight;
                int px = originX + (int)((gx - minX) * cell * scale);
                int py = originY + (int)((gy - minY) * cell * scale);
                // Tile size is rounded up while positions are truncated, so neighboring tiles
                // overlap by up to a pixel instead of leaving gaps.
                int w = Math.Max(1, (int)MathF.Ceiling(cell * scale));
                int h = Math.Max(1, (int)MathF.Ceiling(cell * scale));
                Fill(sb, new Rectangle(px, py, w, h), floor);
            }
        }

        foreach (var room in relatedRooms)
        {
            var roomColor = MapVisualStyle.GetRoomBorderColor(world.RoomRegistry.GetRoom(room.DefinitionId));
            int px = originX + (int)((room.GridX - minX) * cell * scale);
            int py = originY + (int)((room.GridY - minY) * cell * scale);
            // A floor of 2 pixels keeps every room and its border visible even on a tiny feed.
            int w = Math.Max(2, (int)MathF.Ceiling(room.Width * cell * scale));
            int h = Math.Max(2, (int)MathF.Ceiling(room.Height * cell * scale));
            Fill(sb, new Rectangle(px, py, w, h), room.Powered ? MapVisualStyle.RoomFillPowered : MapVisualStyle.RoomFill);
            DrawBorder(sb, new Rectangle(px, py, w, h), roomColor, 1);
        }

        // World pixel position of the containment room center, the reference point for the
        // distance cut-off below.
        var woldPos = MapEntityHelper.RoomCenter(map, centerRoom);
        foreach (var person in world.Personnel)
        {
            // Evacuated people and anyone on another floor are never shown.
            if (person.Floor != feed.Floor || person.Evacuated)
            {
                continue;
            }

            // Anyone 220 world pixels or more from the room center is left off the feed even if
            // inside the crop, and anyone outside the crop is left off too.
            if (Distance(person.PosX, person.PosY, woldPos.X, woldPos.Y) >= 220
                || person.PosX / cell < minX || person.PosX / cell >= maxX
                || person.PosY / cell < minY || person.PosY / cell >= maxY)
            {
                continue;
            }

            // The position is converted from world units to crop-relative cells and then to feed
            // pixels. The dot's top-left corner sits on that point, unlike the entity dot below,
            // which is centered.
            int personPx = originX + (int)((person.PosX / cell - minX) * cell * scale);
            int personPy = originY + (int)((person.PosY / cell - minY) * cell * scale);
            int dot = Math.Max(2, UiScale.S(3));
            Fill(sb, new Rectangle(personPx, personPy, dot, dot),
                person.Type == Core.Personnel.PersonnelType.DClass ? UiTheme.AccentPurple : UiTheme.AccentBlue);
        }

        // Only the first non-loose entity assigned to this containment room is drawn; a loose
        // entity is left off even if it stands in the room.
        var scp = world.ScpEntities.FirstOrDefault(e => !e.IsLoose && e.ContainmentRoomId == feed.ContainmentRoomId);
        if (scp is not null)
        {
            int scpPx = originX + (int)((scp.PosX / cell - minX) * cell * scale);
            int scpPy = originY + (int)((scp.PosY / cell - minY) * cell * scale);
            int scpDot = Math.Max(3, UiScale.S(5));
            Fill(sb, new Rectangle(scpPx - scpDot / 2, scpPy - scpDot / 2, scpDot, scpDot), UiTheme.AccentRed);
        }

        // Chrome is drawn last so it sits on top of the map.
        DrawHudChrome(sb, fonts, feed, destRect);
    }

    /// <summary>
    /// Puts the recording dot in the top-right corner, green normally and red during a vacant
    /// alert, a REC label at top-left and the feed name along the bottom edge, with a fixed suffix
    /// for the primary feed.
    /// </summary>
    private void DrawHudChrome(SpriteBatch sb, FontSet fonts, CctvFeedDescriptor feed, Rectangle destRect)
    {
        int recDot = Math.Max(4, UiScale.S(6));
        Fill(sb, new Rectangle(destRect.Right - recDot - 4, destRect.Y + 4, recDot, recDot),
            feed.IsVacantAlert ? UiTheme.AccentRed : UiTheme.AccentGreen);

        // When fonts or its Tiny font is null, the text is skipped and only the dot is drawn.
        fonts?.Tiny?.DrawText(sb, "REC", new Vector2(destRect.X + 4, destRect.Y + 3), UiTheme.AccentRed);

        string footer = feed.DisplayName;
        if (feed.IsPrimary)
        {
            footer += " · 主画面";
        }

        fonts?.Tiny?.DrawText(sb, footer, new Vector2(destRect.X + 4, destRect.Bottom - UiScale.S(14)), UiTheme.TextPrimary);
    }

    private static float Distance(float x1, float y1, float x2, float y2)
    {
        float dx = x1 - x2;
        float dy = y1 - y2;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Stretches the pixel texture over the rectangle; zero or negative sizes draw nothing.
    /// </summary>
    private void Fill(SpriteBatch sb, Rectangle rect, Color color)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            return;
        }

        sb.Draw(_pixel, rect, color);
    }

    /// <summary>
    /// Four strips of the given thickness along the inside of rect; the corners are painted twice.
    /// </summary>
    private void DrawBorder(SpriteBatch sb, Rectangle rect, Color color, int thickness)
    {
        if (thickness <= 0)
        {
            return;
        }

        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        Fill(sb, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }
}
