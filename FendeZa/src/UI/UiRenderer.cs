/*
 * Draws flat UI widgets onto a SpriteBatch: panels, cards, buttons, tabs, chips, bars, badges,
 * toasts and dock panels. It uses one pixel texture stretched over rectangles plus one shared
 * rounded-corner mask texture. Most widgets are built from Fill, FillRounded and Border, layering
 * an optional offset shadow, a rounded fill, a border and then text placed through UiText helpers.
 * Pixel sizes mostly pass through UiScale.S so they follow the current UI scale, and colours come
 * from UiTheme. Corners are only rounded after EnsureMasks has baked the static mask, which all
 * instances share.
 */
using System;

using FontStashSharp;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using FendeZa.Core.Build;

using FendeZa.Rendering;

using FendeZa.UI.Desktop;



namespace FendeZa.UI;



public sealed class UiRenderer

{

    /// <summary>
    /// Stretched over each rectangle drawn by Fill and tinted by the draw colour; this class never
    /// disposes it.
    /// </summary>
    private readonly Texture2D _pixel;

    /// <summary>
    /// Rounded-corner mask shared by every instance, twice _sharedRadius on each side; null until
    /// EnsureMasks runs.
    /// </summary>
    private static Texture2D? _sharedMask;

    /// <summary>
    /// Radius the shared mask was baked at; -1 means nothing is baked yet.
    /// </summary>
    private static int _sharedRadius = -1;



    public UiRenderer(Texture2D pixel)

    {

        _pixel = pixel;

    }



    /// <summary>
    /// Bakes the mask for the theme radius (at least 2) and re-bakes only when that radius changes,
    /// disposing the old texture first; once the mask matches, a call costs one comparison.
    /// </summary>
    public static void EnsureMasks(GraphicsDevice device)

    {

        var radius = Math.Max(2, UiTheme.CornerRadius);

        if (_sharedMask != null && _sharedRadius == radius)

            return;

        _sharedMask?.Dispose();

        _sharedMask = BakeRoundedMask(device, radius);

        _sharedRadius = radius;

    }



    public void Fill(SpriteBatch sb, Rectangle rect, Color color)

    {

        // Zero or negative sizes are skipped, so callers can pass derived rectangles without
        // checking them first.
        if (rect.Width <= 0 || rect.Height <= 0) return;

        sb.Draw(_pixel, rect, color);

    }



    /// <summary>Filled panel with capped corner radius (9-slice from shared mask).</summary>

    public void FillRounded(SpriteBatch sb, Rectangle rect, Color color, int radius = -1, bool elevation = true)

    {

        if (rect.Width <= 0 || rect.Height <= 0) return;

        // -1 means the theme radius; any other value gets rounded corners only if it equals the
        // baked radius.
        if (radius < 0) radius = UiTheme.CornerRadius;



        // Falls back to a plain square fill when no mask is baked or the requested radius differs
        // from the baked one.
        if (_sharedMask != null && radius == _sharedRadius)

            DrawRounded9Slice(sb, rect, color, radius);

        else

            Fill(sb, rect, color);



        // Elevation adds a full-width 1-pixel highlight on the top row, 4% toward white, and a
        // 1-pixel shade on the bottom row, 12% toward black.
        if (!elevation) return;

        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, 1), Color.Lerp(color, Color.White, 0.04f));

        Fill(sb, new Rectangle(rect.X, rect.Bottom - 1, rect.Width, 1), Color.Lerp(color, Color.Black, 0.12f));

    }



    public void DrawSoftShadow(SpriteBatch sb, Rectangle rect, int offset = -1, byte alpha = 48)

    {

        // Default offset is 2 scaled pixels, at least 1; at scale 1.5 that is 3.
        if (offset < 0) offset = Math.Max(1, UiScale.S(2));

        var shadow = new Rectangle(rect.X + offset, rect.Y + offset, rect.Width, rect.Height);

        // Same size as the target, shifted right and down; callers draw it before the fill, so
        // only the offset rim stays visible.
        FillRounded(sb, shadow, new Color((byte)0, (byte)0, (byte)0, alpha), elevation: false);

    }



    public void Border(SpriteBatch sb, Rectangle rect, Color color, int thickness = -1)

    {
        // Borders with alpha below 20 are skipped entirely, saving four draws that would barely
        // show.
        if (color.A < 20) return;

        if (thickness < 0) thickness = UiTheme.BorderThickness;

        // Four strips drawn inside the rectangle edges; the vertical ones overlap the horizontal
        // ones at the corners, so translucent colours come out darker there.
        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);

        Fill(sb, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);

        Fill(sb, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);

        Fill(sb, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);

    }



    public void DrawPanel(SpriteBatch sb, Rectangle rect, Color? bg = null, bool accentLeft = false, bool shadow = true)

    {

        // Layer order is shadow, fill, border, accent, each covering the one before.
        if (shadow) DrawSoftShadow(sb, rect);

        FillRounded(sb, rect, bg ?? UiTheme.BgPanel);

        Border(sb, rect, UiTheme.Border);

        if (accentLeft)

            DrawLeftAccent(sb, rect, UiTheme.BorderAccent);

    }



    public void DrawLeftAccent(SpriteBatch sb, Rectangle rect, Color color)

    {

        // Inset by the corner radius so the bar clears the rounded corners; its height never drops
        // below its width, even on panels shorter than twice the inset.
        var inset = Math.Max(2, UiTheme.CornerRadius);

        var barW = Math.Max(2, UiScale.S(2));

        Fill(sb, new Rectangle(rect.X + inset, rect.Y + inset, barW, Math.Max(barW, rect.Height - inset * 2)), color);

    }



    public void DrawCard(SpriteBatch sb, Rectangle rect, bool hovered = false, bool selected = false)

    {

        // Selected wins over hovered: selected tints the card 12% toward the accent blue, hovered
        // uses the hover colour.
        var fill = selected

            ? Color.Lerp(UiTheme.BgCard, UiTheme.AccentBlue, 0.12f)

            : hovered ? UiTheme.BgCardHover : UiTheme.BgCard;

        if (hovered || selected) DrawSoftShadow(sb, rect, alpha: 36);

        FillRounded(sb, rect, fill);

        // Idle cards get no shadow and no border.
        if (selected || hovered)

            Border(sb, rect, selected ? UiTheme.BorderAccent : new Color(70, 78, 95, 100));

    }



    public bool DrawButton(SpriteBatch sb, FontSet fonts, Rectangle rect, string label, bool hovered, bool pressed, bool enabled = true, Color? accent = null)

    {

        var font = fonts.Small ?? fonts.Primary;

        label = UiText.FitLabel(rect, label, font);

        var baseAccent = accent ?? UiTheme.AccentBlue;

        Color fill, border;

        // States are checked in the order disabled, pressed, hovered, idle, so a disabled button
        // ignores hover and press.
        if (!enabled)

        {

            fill = UiTheme.BgCard;

            border = UiTheme.Border;

        }

        else if (pressed)

        {

            fill = Color.Lerp(baseAccent, Color.Black, 0.25f);

            border = UiTheme.BorderAccent;

        }

        else if (hovered)

        {

            fill = Color.Lerp(baseAccent, Color.White, 0.12f);

            border = UiTheme.BorderAccent;

        }

        else

        {

            // Idle: accent blended 55% toward the card background, with a border 20% toward white.
            fill = Color.Lerp(baseAccent, UiTheme.BgCard, 0.55f);

            border = Color.Lerp(baseAccent, Color.White, 0.2f);

        }



        if (enabled && (hovered || pressed))

            DrawSoftShadow(sb, rect, alpha: 40);

        FillRounded(sb, rect, fill);

        Border(sb, rect, border);



        var textCol = enabled ? UiTheme.TextPrimary : UiTheme.TextMuted;

        DrawCenteredText(sb, font, label, rect, textCol);

        // True only for an enabled button that is hovered or pressed, the same condition that
        // draws its shadow.
        return enabled && (hovered || pressed);

    }



    public void DrawProgressBar(SpriteBatch sb, Rectangle rect, float progress, Color fill, Color? bg = null)

    {

        // Out-of-range progress is clamped, and at 0 only the empty track is drawn.
        progress = Math.Clamp(progress, 0f, 1f);

        FillRounded(sb, rect, bg ?? UiTheme.BgDeep);

        Border(sb, rect, UiTheme.Border);

        if (progress <= 0f) return;

        var inset = Math.Max(1, UiScale.S(1));

        // Inner width times progress, at least 2 scaled pixels: a 200-wide bar at scale 1 with
        // progress 0.5 has inset 1 and (200 - 2) * 0.5 = 99 pixels, while 0.001 still shows 2.
        var fillRect = new Rectangle(rect.X + inset, rect.Y + inset, Math.Max(UiScale.S(2), (int)((rect.Width - inset * 2) * progress)), rect.Height - inset * 2);

        Fill(sb, fillRect, fill);

    }



    public void DrawBadge(SpriteBatch sb, FontSet fonts, Vector2 pos, string text, Color bg)

    {

        var font = fonts.Tiny ?? fonts.Primary;

        // Nothing is drawn when neither the tiny nor the primary font is set.
        if (font == null) return;

        var size = font.MeasureString(text);

        // Padding is in raw pixels, not scaled; the badge size is the measured text plus twice the
        // padding on each axis.
        int padX = 8, padY = 3;

        var rect = new Rectangle((int)pos.X, (int)pos.Y, (int)size.X + padX * 2, (int)size.Y + padY * 2);

        FillRounded(sb, rect, bg, elevation: false);

        font.DrawText(sb, text, UiText.Snap(new Vector2(rect.X + padX, rect.Y + padY)), UiTheme.TextPrimary);

    }



    public void DrawStatCard(SpriteBatch sb, FontSet fonts, Rectangle rect, string label, string value, Color valueColor)

    {

        FillRounded(sb, rect, UiTheme.BgCard);

        DrawLeftAccent(sb, rect, valueColor * 0.85f);



        // Each font falls back in order until one is set, label from Tiny and value from Small.
        var labelFont = fonts.Tiny ?? fonts.Small ?? fonts.Primary;

        var valueFont = fonts.Small ?? fonts.Body ?? fonts.Primary;

        // Text starts 12 + 8 scaled pixels in, clearing the accent bar; the width subtracts the
        // same amount, so text may run to the right edge.
        int leftPad = UiScale.S(12) + UiScale.S(8);

        int contentW = rect.Width - UiScale.S(12) - UiScale.S(8);

        int labelY = rect.Y + UiScale.S(10);

        UiText.DrawEllipsized(sb, labelFont, label, new Vector2(rect.X + leftPad, labelY), contentW, UiTheme.TextMuted);

        // The value line starts one label line height plus 2 scaled pixels below the label.
        int valueY = labelY + UiText.LineHeight(labelFont, 12) + UiScale.S(2);

        UiText.DrawEllipsized(sb, valueFont, value, new Vector2(rect.X + leftPad, valueY), contentW, valueColor);

    }



    public void DrawSectionHeader(SpriteBatch sb, FontSet fonts, Vector2 pos, string title, string? subtitle = null)

    {

        var titleFont = fonts.Body ?? fonts.Primary;

        titleFont?.DrawText(sb, title, UiText.Snap(pos), UiTheme.TextPrimary);

        if (subtitle != null)

        {

            var subFont = fonts.Tiny ?? fonts.Primary;

            // The subtitle is placed a fixed 22 scaled pixels below the title, whatever the title
            // font's real height.
            subFont?.DrawText(sb, subtitle, UiText.Snap(pos + new Vector2(0, UiScale.S(22))), UiTheme.TextMuted);

        }

    }



    public void DrawSeparator(SpriteBatch sb, int x, int y, int width)

    {

        Fill(sb, new Rectangle(x, y, width, 1), UiTheme.Border);

    }



    public void DrawNavTab(SpriteBatch sb, FontSet fonts, Rectangle rect, string label, bool active, bool hovered)

    {

        var font = fonts.Small ?? fonts.Primary;

        // Tabs shorter than the font-based button height grow downward; Rectangle is a struct, so
        // only this local copy changes, not the caller's.
        var tabH = UiText.ButtonHeight(font, 26);

        if (rect.Height < tabH)

            rect = new Rectangle(rect.X, rect.Y, rect.Width, tabH);

        var fill = active ? UiTheme.BgNavActive : hovered ? UiTheme.BgCardHover : UiTheme.BgNavTab;

        FillRounded(sb, rect, fill);

        Border(sb, rect, active ? UiTheme.BorderAccent : UiTheme.BorderSubtle);

        if (active)

            Fill(sb, new Rectangle(rect.X, rect.Y + 3, rect.Width, 2), UiTheme.NavAccentLine);

        if (font != null)

            DrawCenteredText(sb, font, label, rect, active ? UiTheme.TextPrimary : UiTheme.TextSecondary);

    }



    public void DrawContentHeader(SpriteBatch sb, FontSet fonts, Rectangle rect, string title, string subtitle)

    {

        var titleFont = fonts.Body ?? fonts.Primary;

        titleFont?.DrawText(sb, title, UiText.Snap(new Vector2(rect.X, rect.Y + UiScale.S(2))), UiTheme.TextPrimary);

        // With a null subtitle, only the title and the separator are drawn.
        if (subtitle != null)

        {

            var subFont = fonts.Tiny ?? fonts.Primary;

            var bodyFont = fonts.Body ?? fonts.Primary;

            // The subtitle y uses the body font's line height so it lands below the title drawn in
            // that font.
            UiText.DrawEllipsized(sb, subFont, subtitle, new Vector2(rect.X, rect.Y + UiText.LineHeight(bodyFont, 16)), rect.Width, UiTheme.TextMuted);

        }

        // The separator sits 2 pixels above the bottom edge.
        DrawSeparator(sb, rect.X, rect.Bottom - 2, rect.Width);

    }



    public void DrawCategoryChip(SpriteBatch sb, FontSet fonts, Rectangle rect, string label, bool active, bool hovered)

    {

        var font = fonts.Tiny ?? fonts.Primary;

        // Chips grow to the font-based minimum height the same way nav tabs do.
        var chipH = UiText.ButtonHeight(font, 24);

        if (rect.Height < chipH)

            rect = new Rectangle(rect.X, rect.Y, rect.Width, chipH);

        var fill = active

            ? Color.Lerp(UiTheme.AccentBlue, UiTheme.BgCard, 0.35f)

            : hovered ? UiTheme.BgCardHover : UiTheme.BgCard;

        FillRounded(sb, rect, fill);

        Border(sb, rect, active ? UiTheme.BorderAccent : UiTheme.BorderSubtle);

        DrawCenteredText(sb, font, label, rect, active ? UiTheme.TextPrimary : UiTheme.TextMuted);

    }



    public void DrawNavItem(SpriteBatch sb, FontSet fonts, Rectangle rect, string icon, string tooltip, bool active, bool hovered)

    {

        var fill = active ? UiTheme.BgNavActive : hovered ? UiTheme.BgCardHover : Color.Transparent;

        // A transparent idle fill skips the rounded fill, so idle items show whatever is drawn
        // behind them.
        if (fill.A > 0)

            FillRounded(sb, rect, fill);

        // Offsets in this method (6, 12, 16, 14, 4) are raw pixels and do not follow UiScale.
        if (active)

            Fill(sb, new Rectangle(rect.X, rect.Y + 6, 3, rect.Height - 12), UiTheme.AccentBlue);

        var font = fonts.Body ?? fonts.Primary;

        font?.DrawText(sb, icon, new Vector2(rect.X + 16, rect.Y + 14), active ? UiTheme.TextPrimary : UiTheme.TextSecondary);

        var small = fonts.Tiny ?? fonts.Primary;

        small?.DrawText(sb, tooltip, new Vector2(rect.X + 4, rect.Bottom - 14), UiTheme.TextMuted);

    }



    public void DrawListRow(SpriteBatch sb, FontSet fonts, Rectangle rect, string title, string? subtitle, bool selected, bool hovered, Color? indicator = null, int leftPadding = 0)

    {

        // Background, shadow and border come from DrawCard, so rows react to hover and selection
        // exactly like cards.
        DrawCard(sb, rect, hovered, selected);

        if (indicator != null)

        {

            var ind = indicator.Value;

            Fill(sb, new Rectangle(rect.X + 6, rect.Y + 8, 3, rect.Height - 16), ind);

        }

        // 12 scaled pixels, plus leftPadding, plus 4 more with an indicator; at scale 1 with an
        // indicator and no padding, text starts 16 pixels in.
        var textLeft = rect.X + UiScale.S(12) + leftPadding + (indicator != null ? UiScale.S(4) : 0);

        var textW = rect.Right - textLeft - UiScale.S(8);

        var bodyFont = fonts.Small ?? fonts.Primary;

        var tinyFont = fonts.Tiny ?? fonts.Primary;

        int titleY = rect.Y + UiScale.S(8);

        UiText.DrawEllipsized(sb, bodyFont, title, new Vector2(textLeft, titleY), textW, UiTheme.TextPrimary);

        if (subtitle != null)

        {

            // The subtitle starts one title line height plus 2 scaled pixels below the title.
            int subY = titleY + UiText.LineHeight(bodyFont, 14) + UiScale.S(2);

            UiText.DrawEllipsized(sb, tinyFont, subtitle, new Vector2(textLeft, subY), textW, UiTheme.TextMuted);

        }

    }



    public void DrawCenteredText(SpriteBatch sb, SpriteFontBase? font, string text, Rectangle rect, Color color)

    {

        if (font == null) return;

        int padX = UiScale.S(6);

        int padY = UiScale.S(3);

        // Ellipsized to the width minus 6 scaled pixels per side before measuring, so centering
        // uses the shortened string.
        string fitted = UiText.Ellipsize(font, text, rect.Width - padX * 2);

        var size = font.MeasureString(fitted);

        float y = rect.Y + padY;

        // Centred vertically only when the text plus vertical padding fits; otherwise it is
        // top-aligned 3 scaled pixels below the top edge.
        if (size.Y + padY * 2 <= rect.Height)

            y = rect.Y + (rect.Height - size.Y) / 2f;

        float x = rect.X + (rect.Width - size.X) / 2f;

        float ty = y;

        var pos = UiText.Snap(new Vector2(x, ty));

        UiText.DrawCrisp(sb, font, fitted, pos, color);

    }



    public void DrawToast(SpriteBatch sb, FontSet fonts, Rectangle rect, string message, Color accent)

    {

        // Background is the card colour tinted 12% toward the accent, with a solid 4-pixel accent
        // strip over the left edge.
        FillRounded(sb, rect, Color.Lerp(UiTheme.BgCard, accent, 0.12f));

        Border(sb, rect, Color.Lerp(accent, Color.White, 0.15f));

        Fill(sb, new Rectangle(rect.X, rect.Y, 4, rect.Height), accent);

        var font = fonts.Small ?? fonts.Primary;

        UiText.DrawEllipsized(sb, font, message, new Vector2(rect.X + UiScale.S(14), rect.Y + UiScale.S(10)), rect.Width - UiScale.S(28), UiTheme.TextPrimary);

    }



    /// <summary>Dockable tool panel with accent header strip.</summary>

    public void DrawDockPanel(SpriteBatch sb, FontSet fonts, Rectangle rect, string title, Color accent)

    {

        if (rect.Width <= 0 || rect.Height <= 0) return;

        // Header band height comes from DesktopScreenLayout; the band is the accent at alpha 48,
        // closed by a 1-pixel divider on its last row.
        int headerH = DesktopScreenLayout.DockHeaderHeight;

        FillRounded(sb, rect, UiTheme.BgPanel);

        Border(sb, rect, UiTheme.BorderGlow);

        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, headerH), new Color(accent.R, accent.G, accent.B, (byte)48));

        Fill(sb, new Rectangle(rect.X, rect.Y + headerH - 1, rect.Width, 1), accent * 0.55f);

        DrawLeftAccent(sb, rect, accent);

        var font = fonts.Tiny ?? fonts.Small ?? fonts.Primary;

        UiText.DrawEllipsized(sb, font, title, new Vector2(rect.X + UiScale.S(10), rect.Y + UiScale.S(5)), rect.Width - UiScale.S(16), UiTheme.TextPrimary);

    }



    /// <summary>Chevron handle for collapsed/expanded dock.</summary>

    public void DrawCollapseHandle(SpriteBatch sb, Rectangle rect, bool pointingLeft, bool hover, bool expanded)

    {

        if (rect.Width <= 0 || rect.Height <= 0) return;

        var fill = hover ? UiTheme.BgCardHover : UiTheme.BgNavTab;

        FillRounded(sb, rect, fill);

        Border(sb, rect, hover ? UiTheme.BorderGlow : UiTheme.BorderSubtle);

        int cx = rect.X + rect.Width / 2;

        int cy = rect.Y + rect.Height / 2;

        int w = UiScale.S(5);

        int dir = pointingLeft ? (expanded ? -1 : 1) : (expanded ? 1 : -1);

        // Three horizontal 1-pixel lines in AccentCyan, w scaled pixels apart vertically, each
        // spanning cx - w to cx + w, so 2w + 1 pixels wide.
        for (int arm = -1; arm <= 1; arm++)

        {

            int ay = cy + arm * w;

            int ax = cx - dir * w;

            int bx = cx + dir * w;

            Fill(sb, new Rectangle(Math.Min(ax, bx), ay, Math.Abs(bx - ax) + 1, 1), UiTheme.AccentCyan);

        }

    }



    private void DrawRounded9Slice(SpriteBatch sb, Rectangle rect, Color color, int radius)

    {

        // Radius is capped at half the shorter side: a 40x10 rectangle with radius 8 uses 5; at 0
        // there is nothing to round, so it does a plain fill.
        radius = Math.Min(radius, Math.Min(rect.Width, rect.Height) / 2);

        if (radius <= 0) { Fill(sb, rect, color); return; }

        var mask = _sharedMask!;

        // s is the baked mask's side; right and bottom corners are sampled from its far quadrants,
        // so baked radius 8 gives s = 16 and source offset 8.
        int s = _sharedRadius * 2;



        // Center (opaque bulk)

        if (rect.Width > radius * 2 && rect.Height > radius * 2)

            Fill(sb, new Rectangle(rect.X + radius, rect.Y + radius,

                rect.Width - radius * 2, rect.Height - radius * 2), color);



        // Edge strips

        if (rect.Width > radius * 2)

        {

            Fill(sb, new Rectangle(rect.X + radius, rect.Y, rect.Width - radius * 2, radius), color);

            Fill(sb, new Rectangle(rect.X + radius, rect.Bottom - radius, rect.Width - radius * 2, radius), color);

        }

        if (rect.Height > radius * 2)

        {

            Fill(sb, new Rectangle(rect.X, rect.Y + radius, radius, rect.Height - radius * 2), color);

            Fill(sb, new Rectangle(rect.Right - radius, rect.Y + radius, radius, rect.Height - radius * 2), color);

        }



        // Four corners from mask (crisp AA)

        DrawMaskCorner(sb, mask, radius, rect.X, rect.Y, color, 0, 0);

        DrawMaskCorner(sb, mask, radius, rect.Right - radius, rect.Y, color, s - radius, 0);

        DrawMaskCorner(sb, mask, radius, rect.X, rect.Bottom - radius, color, 0, s - radius);

        DrawMaskCorner(sb, mask, radius, rect.Right - radius, rect.Bottom - radius, color, s - radius, s - radius);

    }



    private void DrawMaskCorner(SpriteBatch sb, Texture2D mask, int maskSize, int destX, int destY, Color color, int srcX, int srcY)

    {

        // Source is a maskSize square starting at the offset; callers pass the corner radius.
        var src = new Rectangle(srcX, srcY, maskSize, maskSize);

        var dest = new Rectangle(destX, destY, src.Width, src.Height);

        // Mask pixels are white or transparent, so tinting by color gives the corner its colour
        // while transparent pixels stay clear.
        sb.Draw(mask, dest, src, color);

    }



    /// <summary>
    /// Tests every pixel of a 2r by 2r square, so each pixel is either opaque white or fully
    /// transparent.
    /// </summary>
    private static Texture2D BakeRoundedMask(GraphicsDevice device, int radius)

    {

        int size = radius * 2;

        var data = new Color[size * size];

        for (int y = 0; y < size; y++)

            for (int x = 0; x < size; x++)

                data[y * size + x] = IsInsideRoundedRect(x, y, size, size, radius)

                    ? Color.White

                    : Color.Transparent;

        var tex = new Texture2D(device, size, size);

        tex.SetData(data);

        return tex;

    }



    private static bool IsInsideRoundedRect(int x, int y, int w, int h, int radius)

    {

        // Pixels in the central horizontal or vertical band are inside without further checks;
        // only the four corner squares need the distance test.
        if (x >= radius && x < w - radius)

            return true;

        if (y >= radius && y < h - radius)

            return true;



        // Corner pixels compare the distance from their pixel centre (the +0.5) to the corner
        // circle's centre against the radius.
        int cx = x < radius ? radius - 1 : w - radius;

        int cy = y < radius ? radius - 1 : h - radius;

        float dx = x - cx + 0.5f;

        float dy = y - cy + 0.5f;

        return dx * dx + dy * dy <= radius * radius;

    }



    public void DrawZoneSwatch(SpriteBatch sb, Rectangle rect, SiteZone zone, Color color, bool patternsEnabled)

    {

        // Delegates to ZonePatternRenderer, passing this renderer's pixel texture.
        ZonePatternRenderer.DrawZoneCell(sb, _pixel, rect, zone, color, patternsEnabled);

    }

}
