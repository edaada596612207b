/*
 * Draws zone map cells and legend swatches either as a plain fill or, with patterns on, as a faint
 * fill of the zone color topped by a pattern that ZonePatternQuery picks per zone, drawn in a
 * stronger alpha of that same color. Patterns are thin lines, dots or a cross whose spacing
 * follows UiScale. All drawing goes through Fill, which stretches the one-pixel texture to the
 * rectangle and skips empty ones.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using System;
using FendeZa.UI;

namespace FendeZa.Rendering;

public static class ZonePatternRenderer
{
    public static void DrawZoneCell(SpriteBatch sb, Texture2D pixel, Rectangle cellRect, SiteZone zone, Color baseColor, bool patternsEnabled)
    {
        // An empty cell draws nothing, not even the plain fill.
        if (cellRect.Width <= 0 || cellRect.Height <= 0)
        {
            return;
        }

        if (!patternsEnabled)
        {
            Fill(sb, pixel, cellRect, baseColor);
            return;
        }

        // Background fill owned by the render layer (not the descriptor), so
        // patterns stay readable against the site's static ground texture.
        var background = new Color(baseColor.R, baseColor.G, baseColor.B, (byte)Math.Min(255, baseColor.A / 4 + 10));
        // Background alpha is A/4 + 10; base alpha 160 gives 50.
        Fill(sb, pixel, cellRect, background);

        var pattern = ZonePatternQuery.GetPatternForZone(zone);
        // Pattern alpha is A + 40 capped at 255: 160 gives 200, 230 gives 255.
        DrawPattern(sb, pixel, cellRect, pattern, new Color(baseColor.R, baseColor.G, baseColor.B, (byte)Math.Min(255, baseColor.A + 40)));
    }

    public static void DrawLegendSwatch(SpriteBatch sb, Texture2D pixel, Rectangle rect, SiteZone zone, Color baseColor, bool patternsEnabled)
    {
        if (!patternsEnabled)
        {
            // The swatch uses a fixed alpha of 200 whatever the base alpha is.
            Fill(sb, pixel, rect, baseColor with { A = 200 });
            return;
        }

        // Swatches use fixed alphas, 80 background and 220 pattern, unlike cells, which derive
        // theirs from the base alpha.
        var background = new Color(baseColor.R, baseColor.G, baseColor.B, (byte)80);
        Fill(sb, pixel, rect, background);

        var pattern = ZonePatternQuery.GetPatternForZone(zone);
        DrawPattern(sb, pixel, rect, pattern, new Color(baseColor.R, baseColor.G, baseColor.B, (byte)220));
    }

    private static void DrawPattern(SpriteBatch sb, Texture2D pixel, Rectangle rect, ZonePatternKind kind, Color color)
    {
        // Pattern glyphs are thin lines ON TOP of the owner-drawn background. A
        // luminance change would vanish on dark maps, so patterns must stay pure
        // hue/alpha — hence the geometric (non-luminance) cue families chosen for
        // Light/Checkpoint/Gate in ZonePatternQuery.
        // Spacing flexes with UI scale so the 1px strokes stay readable at 1080p.
        var step = Math.Max(3, UiScale.S(4));
        // Step is at least 3 pixels, whatever UiScale returns.
        switch (kind)
        {
            case ZonePatternKind.Horizontal:
                // Lines start half a step in; with step 4, Y 100 and height 12, rows fall at 102,
                // 106 and 110.
                for (var y = rect.Y + step / 2; y < rect.Bottom; y += step)
                {
                    Fill(sb, pixel, new Rectangle(rect.X, y, rect.Width, 1), color);
                }

                break;
            case ZonePatternKind.Vertical:
                for (var x = rect.X + step / 2; x < rect.Right; x += step)
                {
                    Fill(sb, pixel, new Rectangle(x, rect.Y, 1, rect.Height), color);
                }

                break;
            case ZonePatternKind.Diagonal:
                // Negative offsets start on the left edge shifted down, positive ones on the top
                // edge shifted right, and length clips the run to the rect. Only every step-th
                // pixel is drawn, so lines are dotted: a 10x10 rect at the origin with step 4
                // gives offsets -10, -6, -2, 2, 6, and offset -2 starts at (0,2), length 8, with
                // pixels at (0,2) and (4,6).
                for (var offset = -rect.Height; offset < rect.Width; offset += step)
                {
                    var startX = rect.X + Math.Max(0, offset);
                    var startY = rect.Y + Math.Max(0, -offset);
                    var length = Math.Min(rect.Width - Math.Max(0, offset), rect.Height - Math.Max(0, -offset));
                    if (length > 0)
                    {
                        for (var i = 0; i < length; i += step)
                        {
                            Fill(sb, pixel, new Rectangle(startX + i, startY + i, 1, 1), color);
                        }
                    }
                }

                break;
            case ZonePatternKind.Dots:
                for (var y = rect.Y + step / 2; y < rect.Bottom; y += step)
                {
                    for (var x = rect.X + step / 2; x < rect.Right; x += step)
                    {
                        // 2x2 dots on the same half-step lattice as the line patterns.
                        Fill(sb, pixel, new Rectangle(x, y, 2, 2), color);
                    }
                }

                break;
            case ZonePatternKind.Cross:
                // A single centered cross glyph per cell.
                var centerX = rect.X + rect.Width / 2;
                var centerY = rect.Y + rect.Height / 2;
                // Bars are 4 pixels thick and inset 1 pixel at each end; a rect under 3 pixels
                // high or wide loses that bar because Fill skips it.
                Fill(sb, pixel, new Rectangle(centerX - 2, rect.Y + 1, 4, rect.Height - 2), color);
                Fill(sb, pixel, new Rectangle(rect.X + 1, centerY - 2, rect.Width - 2, 4), color);
                break;
            // Any other kind draws a grid that starts at the rect's top-left with no half-step
            // inset, so lines lie on the top and left edges.
            default:
                // Grid: horizontal lines + vertical lines.
                for (var y = rect.Y; y < rect.Bottom; y += step)
                {
                    Fill(sb, pixel, new Rectangle(rect.X, y, rect.Width, 1), color);
                }

                for (var x = rect.X; x < rect.Right; x += step)
                {
                    Fill(sb, pixel, new Rectangle(x, rect.Y, 1, rect.Height), color);
                }

                break;
        }
    }

    private static void Fill(SpriteBatch sb, Texture2D pixel, Rectangle rect, Color color)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            return;
        }

        // The rect size is passed as the scale, so the one-pixel texture covers the whole rect.
        sb.Draw(pixel, new Vector2(rect.X, rect.Y), null, color, 0f, Vector2.Zero, new Vector2(rect.Width, rect.Height), SpriteEffects.None, 0f);
    }
}
