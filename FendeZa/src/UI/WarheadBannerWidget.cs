/*
 * Draws a full-width warning banner over the map while the world's warhead protocol is active. The
 * banner has a main bar with hazard stripes, a heading and trigger text, and a sub bar with a
 * countdown. Update has to run each frame to drive the opening animation, which widens the banner
 * outward from its centre. Draw reads world state and that progress, and draws nothing when the
 * protocol is inactive or the theme lookup returns null. In O5 salvo mode, each launched warhead
 * adds a coloured segment across the top of the main bar.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;
using FendeZa.Platform;
using System;
using System.Linq;

namespace FendeZa.UI;

/// <summary>核弹协议全局警示横幅（战术指令终端风格）。</summary>
public sealed class WarheadBannerWidget
{
    private readonly UiRenderer _ui;
    /// <summary>
    /// _wasActive catches the inactive-to-active edge. _shortIntro then picks the animation length
    /// for that activation.
    /// </summary>
    private bool _wasActive;
    private bool _shortIntro;

    public static int TotalHeight => MainBarHeight + SubBarHeight;

    private static int MainBarHeight => UiScale.S(72);
    private static int SubBarHeight => UiScale.S(26);

    public WarheadBannerWidget(Texture2D pixel) =>
        _ui = new UiRenderer(pixel);

    /// <summary>
    /// Opening progress from 0 to 1, where 1 means full width. It starts at 1 and is reset to 0 on
    /// each activation edge.
    /// </summary>
    private float _introProgress = 1f;

    public void Update(GameTime time, GameWorld world)
    {
        // Uses the world's scaled delta instead of raw elapsed seconds.
        float dt = world.GetScaledDeltaSeconds((float)time.ElapsedGameTime.TotalSeconds);
        bool active = world.WarheadProtocol.Active;
        if (active && !_wasActive)
        {
            _introProgress = 0f;
            // The short intro is chosen when the current game minute is already past the minute
            // recorded for the banner intro start.
            _shortIntro = world.GameMinute > world.WarheadProtocol.BannerIntroStartedAtMinute;
        }
        _wasActive = active;

        if (!active)
        {
            _introProgress = 1f;
            return;
        }

        // Example with the long intro: a dt of 1/60 adds about 0.022 per frame, so the banner
        // opens in about 45 frames.
        float duration = _shortIntro ? 0.2f : 0.75f;
        if (_introProgress < 1f)
            _introProgress = Math.Min(1f, _introProgress + dt / duration);
    }

    public bool IsVisible(GameWorld world) => world.WarheadProtocol.Active;

    /// <summary>桌面：工具条与广播横幅之下。移动端：紧贴工具条之下。</summary>
    public static int GetBannerY(Rectangle mapArea)
        => GamePlatform.IsMobile
            ? mapArea.Y + UiTheme.MapFloorSwitcherHeight
            : mapArea.Y + UiTheme.MapFloorSwitcherHeight + CassieOverlay.BannerHeight + UiScale.S(4);

    public void Draw(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle mapArea,
        GameWorld world,
        int? bannerY = null)
    {
        if (!IsVisible(world)) return;

        int y = bannerY ?? GetBannerY(mapArea);
        int fullW = mapArea.Width;
        float t = EaseOut(_introProgress);
        // The eased width never drops below one pixel. EaseOut(0.5) = 1 - 0.5³ = 0.875, so at half
        // progress the banner already spans 87.5% of the map, centred by x.
        int animW = Math.Max(1, (int)(fullW * t));
        int x = mapArea.X + (fullW - animW) / 2;
        var rect = new Rectangle(x, y, animW, TotalHeight);

        var protocol = world.WarheadProtocol;
        // Theme comes from the first warhead in launch order; when that list is empty the first
        // active warhead is used instead.
        var primaryType = protocol.LaunchOrder.FirstOrDefault();
        if (protocol.LaunchOrder.Count == 0 && protocol.ActiveWarheads.Count > 0)
            primaryType = protocol.ActiveWarheads[0].Type;

        var theme = world.WarheadRegistry.Get(primaryType);
        if (theme == null) return;

        var accent = ToColor(theme.ThemeColor);
        // The rim colour falls back to the theme colour when the warhead has no accent colour.
        var rim = ToColor(theme.AccentColor ?? theme.ThemeColor);

        // 两侧条纹警示
        DrawHazardStripes(sb, new Rectangle(rect.X, rect.Y, UiScale.S(48), MainBarHeight), accent);
        DrawHazardStripes(sb, new Rectangle(rect.Right - UiScale.S(48), rect.Y, UiScale.S(48), MainBarHeight), accent);

        // 主体
        var main = new Rectangle(rect.X + UiScale.S(48), rect.Y, rect.Width - UiScale.S(96), MainBarHeight);
        _ui.Fill(sb, main, new Color(8, 8, 10, 240));
        DrawScanlines(sb, main);

        if (protocol.Mode == WarheadProtocolMode.O5Salvo && protocol.LaunchOrder.Count > 1)
            DrawSalvoGradient(sb, main, world, protocol);

        var title = fonts.Primary ?? fonts.Small;
        var tiny = fonts.Tiny ?? fonts.Small;

        string heading = protocol.Mode == WarheadProtocolMode.O5Salvo
            ? "O5 全面毁灭协议"
            : theme.DisplayName;

        var hSize = title?.MeasureString(heading) ?? Vector2.Zero;
        title?.DrawText(sb, heading,
            new Vector2(main.X + (main.Width - hSize.X) / 2f, main.Y + UiScale.S(10)), accent);

        tiny?.DrawText(sb, theme.ProtocolTitle,
            new Vector2(main.X + UiScale.S(12), main.Y + UiScale.S(38)), UiTheme.TextSecondary);

        // The right-hand trigger text only appears once the animated width passes S(420), so it
        // shows up late in the opening and never on narrow maps.
        if (tiny != null && rect.Width > UiScale.S(420))
        {
            float rx = rect.Right - UiScale.S(210);
            var tr = protocol.LastTriggerReason ?? "C.A.S.S.I.E 已启动核弹协议";
            tiny.DrawText(sb, Truncate(tr, 28), new Vector2(rx, main.Y + UiScale.S(8)), Color.White * 0.9f);
            tiny.DrawText(sb, "所有站点人员请立即撤离至安全区域！",
                new Vector2(rx, main.Y + UiScale.S(26)), rim);
        }

        // 副条：倒计时
        var sub = new Rectangle(rect.X, rect.Y + MainBarHeight, rect.Width, SubBarHeight);
        _ui.Fill(sb, sub, new Color(12, 12, 14, 235));

        tiny?.DrawText(sb, "警告", new Vector2(sub.X + UiScale.S(16), sub.Y + UiScale.S(5)), accent);
        tiny?.DrawText(sb, "警告", new Vector2(sub.Right - UiScale.S(40), sub.Y + UiScale.S(5)), accent);

        string time = FormatCountdown(world);
        var tsize = title?.MeasureString(time) ?? Vector2.Zero;
        // Without a title font, the countdown is the one element left undrawn.
        if (title == null) return;
        title.DrawText(sb, time,
            new Vector2(sub.X + (sub.Width - tsize.X) / 2f, sub.Y + UiScale.S(2)), Color.White);
    }

    private static string FormatCountdown(GameWorld world)
    {
        // The difference is in game minutes, clamped at zero, then converted to whole seconds by
        // truncation. Example: 2.5 minutes left gives 150 seconds and shows 00:02:30.
        int sec = (int)(Math.Max(0, world.WarheadProtocol.CountdownEndMinute - world.GameMinute) * 60);
        int h = sec / 3600;
        int m = (sec % 3600) / 60;
        int s = sec % 60;
        return $"{h:00}:{m:00}:{s:00}";
    }

    private void DrawSalvoGradient(SpriteBatch sb, Rectangle area, GameWorld world, WarheadProtocolState protocol)
    {
        // Integer division leaves any remainder uncovered on the right: a width of 100 across 3
        // warheads gives 33-pixel segments and one spare pixel. A launch entry missing from the
        // registry leaves its segment empty.
        int segW = area.Width / protocol.LaunchOrder.Count;
        for (int i = 0; i < protocol.LaunchOrder.Count; i++)
        {
            var def = world.WarheadRegistry.Get(protocol.LaunchOrder[i]);
            if (def == null) continue;
            var c = ToColor(def.ThemeColor) * 0.35f;
            _ui.Fill(sb, new Rectangle(area.X + i * segW, area.Y, segW, UiScale.S(3)), c);
        }
    }

    private void DrawHazardStripes(SpriteBatch sb, Rectangle area, Color color)
    {
        _ui.Fill(sb, area, color);
        int stripe = UiScale.S(8);
        // Fills the area with the accent colour, then lays darkening bands S(8) wide every S(16),
        // starting one area-height to the left.
        for (int x = -area.Height; x < area.Width + area.Height; x += stripe * 2)
        {
            var r = new Rectangle(area.X + x, area.Y, stripe, area.Height);
            _ui.Fill(sb, r, Color.Black * 0.35f);
        }
    }

    private void DrawScanlines(SpriteBatch sb, Rectangle area)
    {
        // One-pixel lines at 3% white every S(3) pixels give the scanline texture.
        for (int y = area.Y; y < area.Bottom; y += UiScale.S(3))
            _ui.Fill(sb, new Rectangle(area.X, y, area.Width, 1), Color.White * 0.03f);
    }

    /// <summary>
    /// Only RGB is copied, so the colour is fully opaque.
    /// </summary>
    private static Color ToColor(WarheadThemeColor c) => new(c.R, c.G, c.B);

    /// <summary>
    /// Cubic ease-out: fast at the start and slowing near 1.
    /// </summary>
    private static float EaseOut(float t) => 1f - MathF.Pow(1f - t, 3f);

    private static string Truncate(string text, int maxLen)
    {
        if (text.Length > maxLen)
            return text[..maxLen] + "…";
        return text;
    }
}
