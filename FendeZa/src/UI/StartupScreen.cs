/*
 * Draws a loading screen: a checkerboard backdrop, then a centred panel holding a title, subtitle,
 * status line, animated dots and a progress bar, with a version line near the bottom. Initialize
 * must run first to supply the pixel texture that the renderer fills with, and until then Draw
 * does nothing. All animation comes from _pulse, which adds up the elapsed seconds passed to each
 * Draw call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.UI;

/// <summary>启动图 / 轻量占位页。</summary>
public sealed class StartupScreen
{
    private Texture2D _pixel = null!;
    private UiRenderer _ui = null!;
    /// <summary>
    /// Running total of seconds across Draw calls; it drives both the dot count and the idle motion
    /// of the bar.
    /// </summary>
    private float _pulse;

    public void Initialize(Texture2D pixel)
    {
        _pixel = pixel;
        _ui    = new UiRenderer(pixel);
    }

    public void Draw(
        SpriteBatch sb,
        FontSet fonts,
        int screenWidth,
        int screenHeight,
        string status,
        float elapsedSeconds,
        float? progress = null)
    {
        // Returns before drawing anything if Initialize has not run or the screen has no area, so
        // _pulse also stops advancing.
        if (_pixel == null || _ui == null || screenWidth <= 0 || screenHeight <= 0) return;
        _pulse += elapsedSeconds;
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), UiTheme.BgDeep);
        DrawBackgroundGrid(sb, screenWidth, screenHeight);

        const string title = "站点主管：收容协议";
        // Each font falls back to Primary; if that is null too, the matching text is skipped and
        // its measured size is zero.
        var titleFont = fonts.Title ?? fonts.Primary;
        var subFont = fonts.Small ?? fonts.Primary;
        var tipFont = fonts.Tiny ?? fonts.Primary;

        var panelW = UiScale.S(420);
        var panelH = UiScale.S(220);
        var panel = new Rectangle((screenWidth - panelW) / 2, (screenHeight - panelH) / 2, panelW, panelH);
        _ui.DrawPanel(sb, panel, UiTheme.BgPanel with { A = 230 }, false, true);

        var titleSize = titleFont?.MeasureString(title) ?? Vector2.Zero;
        // Anchor for the text block; the title is drawn 36 scaled units above it, which is the
        // panel top.
        var titleY = panel.Y + UiScale.S(36);
        if (titleFont != null)
            titleFont.DrawText(sb, title, new Vector2(panel.X + (panelW - titleSize.X) / 2f, titleY - UiScale.S(36)), UiTheme.TextPrimary);

        const string sub = "SCP-CN-465 · 收容协议 · 站点主管终端";
        var subSize = subFont?.MeasureString(sub) ?? Vector2.Zero;
        subFont?.DrawText(sb, sub, new Vector2(panel.X + (panelW - subSize.X) / 2f, titleY - UiScale.S(8)), UiTheme.TextMuted);

        // 状态
        var statusText = string.IsNullOrWhiteSpace(status) ? "正在启动…" : status;
        var statusSize = subFont?.MeasureString(statusText) ?? Vector2.Zero;
        subFont?.DrawText(sb, statusText,
            new Vector2(panel.X + (panelW - statusSize.X) / 2f, titleY + UiScale.S(20)), UiTheme.TextAccent);

        // 简易跳动点
        var dots = new string('.', 1 + (int)(_pulse * 2f) % 4);
        var dotsSize = tipFont?.MeasureString(dots) ?? Vector2.Zero;
        tipFont?.DrawText(sb, dots,
            new Vector2(panel.X + (panelW - dotsSize.X) / 2f, titleY + UiScale.S(44)), UiTheme.TextSecondary);

        // 进度条
        var barW = UiScale.S(220);
        var barH = UiScale.S(8);
        var barRect = new Rectangle(panel.X + (panelW - barW) / 2, panel.Bottom - UiScale.S(36), barW, barH);
        // With no progress given, the bar swings between 0.2 and 0.5 as an indeterminate
        // indicator.
        var barProgress = progress ?? (0.35f + 0.15f * MathF.Sin(_pulse * 2.5f));
        _ui.DrawProgressBar(sb, barRect, barProgress, UiTheme.AccentBlue);

        if (progress.HasValue)
        {
            var pct = progress.Value;
            // Truncates then clamps: 0.456 shows 45%, and values outside 0..1 show as 0% or 100%.
            var pctText = $"{Math.Clamp((int)(pct * 100), 0, 100)}%";
            var pctSize = tipFont?.MeasureString(pctText) ?? Vector2.Zero;
            tipFont?.DrawText(sb, pctText,
                new Vector2(barRect.Right - pctSize.X, barRect.Y - UiScale.S(14)), UiTheme.TextMuted);
        }

        // 版本
        var ver = "v" + FendeZa.Core.GameMetadata.Version;
        var verSize = tipFont?.MeasureString(ver) ?? Vector2.Zero;
        tipFont?.DrawText(sb, ver,
            new Vector2((screenWidth - verSize.X) / 2f, screenHeight - UiScale.S(28)), UiTheme.TextMuted);
    }

    private void DrawBackgroundGrid(SpriteBatch sb, int screenWidth, int screenHeight)
    {
        var tile = UiScale.S(32);
        for (var yy = 0; yy < screenHeight; yy += tile)
        for (var xx = 0; xx < screenWidth; xx += tile)
        {
            // Picks the floor colour by the parity of column plus row, which gives a checkerboard.
            var variant = ((xx / tile) + (yy / tile)) % 2 == 0;
            _ui.Fill(sb, new Rectangle(xx, yy, tile, tile),
                variant ? FendeZa.Rendering.MapVisualStyle.FloorDark : FendeZa.Rendering.MapVisualStyle.FloorLight);
        }

        // The <= draws a closing line on the right and bottom edges when the size is a multiple of
        // the tile.
        for (var xx = 0; xx <= screenWidth; xx += tile)
            _ui.Fill(sb, new Rectangle(xx, 0, 1, screenHeight), FendeZa.Rendering.MapVisualStyle.GridLine);
        for (var yy = 0; yy <= screenHeight; yy += tile)
            _ui.Fill(sb, new Rectangle(0, yy, screenWidth, 1), FendeZa.Rendering.MapVisualStyle.GridLine);
    }
}
