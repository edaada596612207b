/*
 * Draws the gate door panels on the viewed floor, one for each door slot whose gate structure and
 * runtime state can both be found. Update advances a shared timer that drives a sine pulse for
 * moving doors. Each panel is coloured by power and door phase and retracts toward one cell edge
 * as the door opens. A border goes on top, along with a sealed cross or a moving-door stripe. All
 * shapes are drawn by stretching the single pixel texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.UI;

namespace FendeZa.Rendering;

public sealed class GateDoorRenderer(Texture2D pixel)
{
    private float _pulseTimer;

    public void Update(float deltaSeconds)
    {
        _pulseTimer += deltaSeconds;
    }

    public void Draw(SpriteBatch sb, GameWorld world, int cell)
    {
        foreach (var slot in GateDoorSystem.GetDoorSlots(world.Site.ViewFloor))
        {
            var room = world.FindStructure(slot.GateInstanceId);
            if (room is null)
                continue;

            var state = GateDoorSystem.GetRuntime(slot.GateInstanceId);
            if (state is null)
                continue;

            DrawDoorPanel(sb, slot, room, state, cell);
        }
    }

    private void DrawDoorPanel(SpriteBatch sb, GateDoorSlot slot, PlacedStructure room, GateDoorRuntime state, int cell)
    {
        var x = slot.DoorX * cell;
        var y = slot.DoorY * cell;
        var open = state.OpenProgress;
        var powered = room.Powered;
        // The pulse swings between 0.3 and 1.0 at 5 radians per second of accumulated time.
        var pulse = 0.65f + 0.35f * MathF.Sin(_pulseTimer * 5f);

        Color panelColor;
        // Lack of power overrides every phase colour.
        if (!powered)
            panelColor = new Color(55, 58, 66);
        else if (state.Phase is GateDoorPhase.Sealed)
            panelColor = new Color(90, 30, 30);
        else if (state.Phase is GateDoorPhase.Closing or GateDoorPhase.Opening)
            panelColor = Color.Lerp(new Color(160, 55, 55), new Color(220, 170, 60), pulse * 0.55f);
        else
            panelColor = new Color(130, 42, 42);

        const int thickness = 4;
        // Opening shrinks the panel by up to cell - 6 pixels. With cell 32 and open 0.5, shrink is
        // (int)13.0 = 13, which leaves 13 of 26 pixels, and at open 1 the panel reaches zero size
        // and is skipped.
        var shrink = (int)(open * (cell - thickness - 2));

        // The edge decides which side the panel retracts to: North moves its top down and East
        // moves its left edge right, while South and West keep their origin and shrink their far
        // side.
        var panelRect = slot.Edge switch
        {
            GateDoorEdge.North => new Rectangle(x + 3, y + 3 + shrink, cell - 6, cell - 6 - shrink),
            GateDoorEdge.South => new Rectangle(x + 3, y + 3, cell - 6, cell - 6 - shrink),
            GateDoorEdge.East => new Rectangle(x + 3 + shrink, y + 3, cell - 6 - shrink, cell - 6),
            GateDoorEdge.West => new Rectangle(x + 3, y + 3, cell - 6 - shrink, cell - 6),
            _ => new Rectangle(x + 3, y + 3, cell - 6, cell - 6)
        };

        if (panelRect.Width > 0 && panelRect.Height > 0)
            Fill(sb, panelRect, panelColor);

        var border = new Rectangle(x + 1, y + 1, cell - 2, cell - 2);
        DrawBorder(sb, border, powered ? new Color(200, 70, 70) : UiTheme.TextMuted, 2);

        // The sealed cross is drawn whether or not the gate has power, unlike the moving-door
        // stripe below.
        if (state.Phase is GateDoorPhase.Sealed)
        {
            var cx = x + cell / 2 - 4;
            var cy = y + cell / 2 - 4;
            Fill(sb, new Rectangle(cx, cy, 8, 2), UiTheme.AccentRed);
            Fill(sb, new Rectangle(cx, cy, 2, 8), UiTheme.AccentRed);
        }
        else if (powered && state.Phase is GateDoorPhase.Opening or GateDoorPhase.Closing)
        {
            var cx = x + cell / 2;
            Fill(sb, new Rectangle(cx, y + 4, 2, cell - 8), new Color(255, 210, 80, (int)(180 * pulse)));
        }
    }

    private void Fill(SpriteBatch sb, Rectangle rect, Color color)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
            return;

        // Scales the pixel texture up to the rectangle size instead of passing a destination
        // rectangle.
        sb.Draw(pixel, new Vector2(rect.X, rect.Y), null, color, 0f, Vector2.Zero,
            new Vector2(rect.Width, rect.Height), SpriteEffects.None, 0f);
    }

    private void DrawBorder(SpriteBatch sb, Rectangle rect, Color color, int thickness)
    {
        // Draws four strips, so each corner is painted twice.
        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        Fill(sb, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }
}
