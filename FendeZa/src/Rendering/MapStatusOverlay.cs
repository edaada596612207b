/*
 * Draws status overlays on the map for the floor being viewed: one of the Power, Threat or
 * Personnel Vitals layers, or, on the Default layer, room tints for lost power, breach pulses,
 * sealed-corridor outlines, roaming-SCP room outlines and top-risk badges. Update adds frame time
 * to one pulse timer that every sine-based animation in Draw reads, so Update must run each frame
 * for the pulses to move. All drawing goes through Fill, which stretches the given texture by the
 * rectangle's size (with a 1×1 texture the scale equals the rectangle in pixels), and DrawBorder
 * builds outlines from four Fill strips.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.UI;

namespace FendeZa.Rendering;

/// <summary>Derived map layers (power, containment tint). Spec §14.9.</summary>
public sealed class MapStatusOverlay
{
    private readonly Texture2D _pixel;
    /// <summary>
    /// Seconds since construction; grows without reset and is only used as the argument of sine
    /// functions.
    /// </summary>
    private float _pulseTimer;

    public MapStatusOverlay(Texture2D pixel) => _pixel = pixel;

    public void Update(float deltaSeconds) => _pulseTimer += deltaSeconds;

    public void Draw(SpriteBatch sb, GameWorld world, VisualSettings settings, FontStashSharp.SpriteFontBase font)
    {
        int cell = world.Map.CellSize;
        var viewFloor = world.Site.ViewFloor;
        // Sealed cells are used only when Cassie is enabled and its isolation floor equals the
        // viewed floor; otherwise this stays null and no sealed outline is drawn.
        var sealed_ = world.Cassie.Enabled && world.Cassie.ResponseState.IsolationFloor == (int)viewFloor
            ? world.Cassie.ResponseState.SealedCorridorCells : null;

        // At most one of these alternative layers draws; the Default layer draws none of them.
        if (settings.MapLayer == MapDisplayLayer.Power)
            DrawPowerLayer(sb, world, cell);
        else if (settings.MapLayer == MapDisplayLayer.Threat)
            DrawThreatLayer(sb, world, cell);
        else if (settings.MapLayer == MapDisplayLayer.PersonnelVitals)
            DrawPersonnelVitalsLayer(sb, world, cell);

        // Room tints, loose-SCP outlines and risk badges are only drawn on the Default layer, so
        // they don't clutter the alternative layers.
        bool showComplianceTints = settings.MapLayer == MapDisplayLayer.Default;
        if (showComplianceTints)
        {
        foreach (var s in world.Map.GetRooms())
        {
            int gx = s.GridX * cell;
            int gy = s.GridY * cell;
            int w = s.Width * cell;
            int h = s.Height * cell;
            var rect = new Rectangle(gx, gy, w, h);
            if (!s.Powered)
            {
                // Dark fill at alpha 110 of 255 dims the room but keeps what is under it visible.
                Fill(sb, rect, new Color(40, 44, 52, 110));
                DrawPowerOffBadge(sb, rect);
            }

            if (s.ContainmentStatus == ContainmentStatus.Breach)
            {
                // pulse = 0.45 + 0.55·sin(4t) spans −0.1 to 1.0; at its peak the border reaches
                // the brighter red and the fill alpha is 35.
                float pulse = 0.45f + 0.55f * MathF.Sin(_pulseTimer * 4f);
                var lockdown = Color.Lerp(new Color(180, 30, 30), new Color(255, 80, 80), pulse);
                DrawBorder(sb, rect, lockdown * 0.85f, 2);
                Fill(sb, rect, new Color(200, 40, 40, (int)(35 * pulse)));
            }

            // Checks the room's cells one by one against the sealed set, so a room touching even
            // one sealed cell is outlined.
            if (sealed_ != null && RoomOverlapsSealed(s, sealed_))
                DrawSealedRoomOverlay(sb, rect);
        }
        }

        if (showComplianceTints)
            DrawLooseScpRoomHighlights(sb, world, cell);

        if (settings.MapLayer == MapDisplayLayer.Default)
            DrawRoomRiskBadges(sb, world, cell, font);
    }

    private void DrawThreatLayer(SpriteBatch sb, GameWorld world, int cell)
    {
        var floor = world.Site.ViewFloor;
        foreach (var cell2 in ThreatRadarQuery.GetHeatCells(world, floor))
        {
            var rect = new Rectangle(cell2.X * cell, cell2.Y * cell, cell, cell);
            // Intensity is scaled onto 0..1 over 0..10; e.g. intensity 5 gives t = 0.5, halfway
            // from faint orange (alpha 40) to red (alpha 140), about alpha 90.
            float t = Math.Clamp(cell2.Intensity / 10f, 0f, 1f);
            var heat = Color.Lerp(new Color(255, 120, 40, 40), new Color(255, 40, 40, 140), t);
            Fill(sb, rect, heat);
        }

        foreach (var e in ScpBreachQuery.GetRoamingEntities(world).Where(e => e.Floor == floor))
        {
            // pulse spans 0.1 to 1.0, so with a 32-pixel cell the radius peaks at 11 and the
            // marker is a 22-pixel square centred on the entity's pixel position.
            float pulse = 0.55f + 0.45f * MathF.Sin(_pulseTimer * 5f);
            int r = (int)(cell * 0.35f * pulse);
            int cx = (int)e.PosX;
            int cy = (int)e.PosY;
            Fill(sb, new Rectangle(cx - r, cy - r, r * 2, r * 2), new Color(255, 60, 60, (int)(200 * pulse)));
        }
    }

    private void DrawPersonnelVitalsLayer(SpriteBatch sb, GameWorld world, int cell)
    {
        foreach (var c in PersonnelVitalsMapQuery.GetCells(world, world.Site.ViewFloor))
        {
            var rect = new Rectangle(c.X * cell, c.Y * cell, cell, cell);
            // Injury takes priority over mental state: MaxInjury 2 or more is red whatever
            // AvgMental is; otherwise below 30 is blue, below 50 amber, else a faint green. E.g.
            // injury 1 with mental 40 gives amber.
            Color tint = (int)c.MaxInjury >= 2
                ? new Color(220, 40, 40, 120)
                : c.AvgMental < 30f
                    ? new Color(60, 100, 220, 110)
                    : c.AvgMental < 50f
                        ? new Color(220, 160, 40, 90)
                        : new Color(40, 120, 80, 50);
            Fill(sb, rect, tint);
        }
    }

    private void DrawRoomRiskBadges(SpriteBatch sb, GameWorld world, int cell, FontStashSharp.SpriteFontBase font)
    {
        // Takes the top five entries and then drops those whose room is missing or on another
        // floor, so fewer than five badges can show; dropped entries are not replaced by
        // lower-ranked rooms.
        foreach (var entry in RoomRiskRankingQuery.GetTopForMapBadges(world, 5))
        {
            var room = world.FindStructure(entry.RoomId);
            if (room == null)
                continue;
            if (world.GetStructureFloor(entry.RoomId) != world.Site.ViewFloor)
                continue;

            Color badge = entry.Tier switch
            {
                RoomRiskTier.Critical => UiTheme.AccentRed,
                RoomRiskTier.High => new Color(255, 120, 40),
                _ => UiTheme.AccentAmber,
            };
            // Puts a 6×6 scaled square near the room's top-right corner: S(8) in from the right
            // edge leaves S(2) of margin, and S(2) down from the top.
            int x = room.GridX * cell + room.Width * cell - UiScale.S(8);
            int y = room.GridY * cell + UiScale.S(2);
            Fill(sb, new Rectangle(x, y, UiScale.S(6), UiScale.S(6)), badge);
        }
    }

    private void DrawPowerLayer(SpriteBatch sb, GameWorld world, int cell)
    {
        var powered = new Color(40, 180, 90, 70);
        var poweredLine = new Color(40, 180, 90, 18);
        var depowered = new Color(80, 85, 95, 105);

        // The set removes duplicate cells where corridors overlap, so each cell is tinted once and
        // translucent fills don't stack.
        var corridorCells = new HashSet<(int x, int y)>();
        foreach (var corridor in world.Map.Structures.Where(s => s.IsCorridor))
        {
            for (int dy = 0; dy < corridor.Height; dy++)
            for (int dx = 0; dx < corridor.Width; dx++)
                corridorCells.Add((corridor.GridX + dx, corridor.GridY + dy));
        }

        foreach (var (cx, cy) in corridorCells)
        {
            // Power state comes from whatever structure GetStructureAt reports for the cell, not
            // from the corridor loop variable; cells where it reports none are skipped.
            var inst = world.Map.GetStructureAt(cx, cy);
            if (inst == null)
                continue;
            var rect = new Rectangle(cx * cell, cy * cell, cell, cell);
            if (inst.Powered)
            {
                Fill(sb, rect, poweredLine);
                DrawBorder(sb, rect, powered, 1);
            }
            else
            {
                Fill(sb, rect, depowered);
            }
        }

        // Rooms are drawn after corridors so their fills and thicker 2-pixel powered borders sit
        // over corridor tints.
        foreach (var s in world.Map.GetRooms())
        {
            var rect = new Rectangle(s.GridX * cell, s.GridY * cell, s.Width * cell, s.Height * cell);
            if (s.Powered)
            {
                Fill(sb, rect, poweredLine);
                DrawBorder(sb, rect, powered, 2);
            }
            else
            {
                Fill(sb, rect, depowered);
                DrawBorder(sb, rect, new Color(120, 125, 135, 90), 1);
            }
        }
    }

    private void DrawLooseScpRoomHighlights(SpriteBatch sb, GameWorld world, int cell)
    {
        foreach (var e in ScpBreachQuery.GetRoamingEntities(world).Where(e => e.Floor == world.Site.ViewFloor))
        {
            // Entity positions are in world pixels, so dividing by the cell size gives the grid
            // cell; e.g. PosX 100 with cell 32 gives column 3.
            int gx = (int)(e.PosX / cell);
            int gy = (int)(e.PosY / cell);
            var room = world.Map.GetStructureAt(gx, gy);
            // Only non-corridor structures are outlined; a room holding two roaming entities gets
            // the same outline drawn twice.
            if (room == null || room.IsCorridor)
                continue;

            var rect = new Rectangle(room.GridX * cell, room.GridY * cell, room.Width * cell, room.Height * cell);
            DrawBorder(sb, rect, new Color(255, 50, 50, 140), 2);
        }
    }

    private static bool RoomOverlapsSealed(PlacedStructure room, IReadOnlyCollection<(int X, int Y)> sealedCells)
    {
        // Returns on the first sealed cell found; in the worst case it tests Width × Height cells.
        for (int dy = 0; dy < room.Height; dy++)
            for (int dx = 0; dx < room.Width; dx++)
                if (sealedCells.Contains((room.GridX + dx, room.GridY + dy)))
                    return true;

        return false;
    }

    private void DrawSealedRoomOverlay(SpriteBatch sb, Rectangle rect)
    {
        DrawBorder(sb, rect, UiTheme.AccentRed, 2);
    }

    private void DrawPowerOffBadge(SpriteBatch sb, Rectangle rect)
    {
        int s = UiScale.S(10);
        // pulse spans 0.3 to 1.0, so the border's alpha factor 0.65 + 0.35·pulse stays between
        // about 0.76 and 1.0 and the badge never fully fades.
        float pulse = 0.65f + 0.35f * MathF.Sin(_pulseTimer * 3f);
        var b = new Rectangle(rect.X + UiScale.S(3), rect.Y + UiScale.S(3), s, s);
        Fill(sb, b, new Color(20, 22, 28, 200));
        DrawBorder(sb, b, UiTheme.AccentAmber * (0.65f + 0.35f * pulse), 1);
        // A horizontal bar inset S(2) from each side and S(4) from the top; Math.Max keeps it at
        // least one pixel tall when scaling rounds S(2) down to zero.
        Fill(sb, new Rectangle(b.X + UiScale.S(2), b.Y + UiScale.S(4), b.Width - UiScale.S(4),
            Math.Max(1, UiScale.S(2))), UiTheme.AccentAmber * pulse);
    }

    private void Fill(SpriteBatch sb, Rectangle rect, Color color)
    {
        // Zero or negative sizes are skipped, which also covers a bar narrower than its insets or
        // a degenerate rectangle.
        if (rect.Width <= 0 || rect.Height <= 0)
            return;
        sb.Draw(_pixel, new Vector2(rect.X, rect.Y), null, color, 0f, Vector2.Zero,
            new Vector2(rect.Width, rect.Height), SpriteEffects.None, 0f);
    }

    private void DrawBorder(SpriteBatch sb, Rectangle rect, Color color, int thickness)
    {
        // Top and bottom strips run the full width and side strips the full height, so the corners
        // are painted twice and look denser with translucent colours.
        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        Fill(sb, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }
}
