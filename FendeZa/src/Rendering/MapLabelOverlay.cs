/*
 * Draws the text labels held by a MapLabelCollector on top of the map. It first builds one matrix
 * that takes world coordinates to screen pixels inside the map viewport. Each label's kind then
 * decides how its anchor point is found from its world rectangle. Every path ends in DrawShadowed,
 * which draws an optional dark copy of the text before the text itself. Nothing is drawn when no
 * font resolves or the collector is empty.
 */
using System;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.UI;

namespace FendeZa.Rendering;

/// <summary>
/// Draws the semantic map labels gathered by <see cref="MapLabelCollector"/>.
/// </summary>
public static class MapLabelOverlay
{
    public static void Draw(
        SpriteBatch sb,
        FontSet fonts,
        MapLabelCollector collector,
        Rectangle mapViewport,
        Matrix mapTransform)
    {
        // Uses the first non-null font in this chain, so labels still render when the dedicated
        // map font is missing.
        var font = fonts.MapLabel ?? fonts.Tiny ?? fonts.Small ?? fonts.Primary;
        if (font == null || collector.Labels.Count == 0)
            return;

        // XNA uses row vectors, so the map transform is applied first and the viewport offset
        // after it. For example, a point mapped to (20, 30) inside a viewport at (100, 50) lands
        // at screen (120, 80).
        var labelMatrix = mapTransform * Matrix.CreateTranslation(mapViewport.X, mapViewport.Y, 0);

        foreach (var label in collector.Labels)
        {
            var color = label.Color;
            switch (label.Kind)
            {
                case MapLabelKind.TopLeft:
                {
                    // The projected world point is the text's top-left corner; BelowLeft below
                    // draws the same way.
                    var pos = WorldToScreen(label.WorldX, label.WorldY, labelMatrix);
                    DrawShadowed(sb, font, label.Text, pos, color, label.Shadow);
                    break;
                }

                case MapLabelKind.CenteredInBounds:
                {
                    var tl = WorldToScreen(label.WorldX, label.WorldY, labelMatrix);
                    // Projecting both corners gives the on-screen box. Width and height are
                    // clamped to at least 1, so a zero-size or inverted box still yields a valid
                    // rectangle.
                    var br = WorldToScreen(label.WorldX + label.WorldW, label.WorldY + label.WorldH, labelMatrix);
                    var bounds = new Rectangle(
                        (int)tl.X,
                        (int)tl.Y,
                        Math.Max(1, (int)(br.X - tl.X)),
                        Math.Max(1, (int)(br.Y - tl.Y)));
                    DrawCenteredInRect(sb, font, label.Text, bounds, color, label.Shadow);
                    break;
                }

                case MapLabelKind.AboveCenter:
                {
                    // WorldX/WorldY is the centre point here. WorldH is subtracted as screen
                    // pixels and is not transformed, so the gap does not scale with zoom. With
                    // centre (200, 150), WorldH 10 and text size (40, 12), the text starts at
                    // (180, 128).
                    var center = WorldToScreen(
                        label.WorldX,
                        label.WorldY,
                        labelMatrix);
                    var measured = font.MeasureString(label.Text);
                    var pos = new Vector2(
                        center.X - measured.X / 2f,
                        center.Y - label.WorldH - measured.Y);
                    DrawShadowed(sb, font, label.Text, pos, color, label.Shadow);
                    break;
                }

                case MapLabelKind.BelowLeft:
                {
                    var pos = WorldToScreen(label.WorldX, label.WorldY, labelMatrix);
                    DrawShadowed(sb, font, label.Text, pos, color, label.Shadow);
                    break;
                }

                case MapLabelKind.PreviewBelow:
                {
                    // Both points sit on the bottom edge of the world box. The text is centred
                    // across that edge and starts 4 scaled units below it.
                    var tl = WorldToScreen(
                        label.WorldX,
                        label.WorldY + label.WorldH,
                        labelMatrix);
                    var br = WorldToScreen(
                        label.WorldX + label.WorldW,
                        label.WorldY + label.WorldH,
                        labelMatrix);
                    var measured = font.MeasureString(label.Text);
                    var pos = new Vector2(
                        tl.X + (br.X - tl.X - measured.X) / 2f,
                        tl.Y + UiScale.S(4));
                    DrawShadowed(sb, font, label.Text, pos, color, label.Shadow);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// All anchor positions pass through UiText.Snap after projection.
    /// </summary>
    private static Vector2 WorldToScreen(float worldX, float worldY, Matrix matrix)
        => UiText.Snap(Vector2.Transform(new Vector2(worldX, worldY), matrix));

    private static void DrawCenteredInRect(
        SpriteBatch sb,
        SpriteFontBase font,
        string text,
        Rectangle bounds,
        Color color,
        bool shadow)
    {
        // Leaves 8 scaled units of padding but never less than 8 pixels of width. A 60-pixel box
        // with S(8)=8 allows 52 pixels before the text is ellipsized and then centred on both
        // axes.
        var maxWidth = Math.Max(8, bounds.Width - UiScale.S(8));
        text = UiText.Ellipsize(font, text, maxWidth);
        var measured = font.MeasureString(text);
        var pos = UiText.Snap(new Vector2(
            bounds.X + (bounds.Width - measured.X) / 2f,
            bounds.Y + (bounds.Height - measured.Y) / 2f));
        DrawShadowed(sb, font, text, pos, color, shadow);
    }

    private static void DrawShadowed(
        SpriteBatch sb,
        SpriteFontBase font,
        string text,
        Vector2 pos,
        Color color,
        bool shadow)
    {
        // The shadow goes first, offset by one pixel down and right, so the main text is drawn
        // over it.
        if (shadow)
            UiText.DrawCrisp(sb, font, text, pos + new Vector2(1, 1), MapVisualStyle.LabelShadow);
        UiText.DrawCrisp(sb, font, text, pos, color);
    }
}
