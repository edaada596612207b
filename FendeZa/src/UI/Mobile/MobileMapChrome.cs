/*
 * Draws the mobile map screen's chrome and handles its clicks: the top status bar with its save
 * and exit buttons, the floor tabs, the time-scale, pause and rotate buttons, the map hint and the
 * legend. Every rectangle comes from a MobileScreenLayout, so each Draw method and its matching
 * Update method test the same area through UiHitTest. The Update methods return true once they act
 * on a click, which lets a caller stop routing that input. Each one acts on at most one button per
 * call. The only state kept here is LegendCollapsed, which DrawLegend reads and UpdateLegend
 * rewrites.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Rendering;
using FendeZa.Core.Simulation;
using System.Linq;

namespace FendeZa.UI.Mobile;

public sealed class MobileMapChrome
{
    /// <summary>
    /// Starts collapsed. UpdateLegend writes back whatever MapLegendPanel.Update leaves in its
    /// copy.
    /// </summary>
    public bool LegendCollapsed { get; set; } = true;

    public void DrawTopBar(UiRenderer ui, SpriteBatch sb, FontSet fonts, MobileScreenLayout layout, GameWorld world, UiHitTest hit)
    {
        var bar = layout.TopBar;
        ui.Fill(sb, bar, UiTheme.StatusBarBg);
        ui.Fill(sb, new Rectangle(bar.X, bar.Bottom - 1, bar.Width, 1), UiTheme.BorderAccent);

        // The left padding comes from MobileSafeArea, so the title and stats start clear of any
        // left inset of the content area.
        var pad = MobileSafeArea.ChromeLeftPadding(UiTheme.ContentPadding);
        fonts.Body?.DrawText(sb, UiChromeLayout.CorporateSiteTopTitle, new Vector2(bar.X + pad, bar.Y + UiScale.S(8)), UiTheme.TextPrimary);
        fonts.Tiny?.DrawText(sb, $"{NarrativeCatalog.FormatSiteReference(world)} · v{GameMetadata.Version}", new Vector2(bar.X + pad, bar.Y + UiScale.S(28)), UiTheme.TextMuted);

        // 资源读数放在徽标之后，避免标题+40px 日期标签重叠。
        // 预算：标题列最少 168px → 给资源栏预留的宽度即右侧按钮之前的可用空间。
        int statsX = bar.X + pad + UiScale.S(168);
        // The stats must end 8 px before the quick-save button, which the layout places left of
        // the exit button.
        int statsRight = layout.QuickSaveButton.X - UiScale.S(8);
        // Max(0) keeps the budget from going negative when the button starts left of statsX, so a
        // narrow bar falls through to hiding the stats.
        int statsBudget = System.Math.Max(0, statsRight - statsX);
        int rowY = bar.Y + UiScale.S(8);
        // At a scale of 1, a 320 px budget gives a gap of min(80, 80) = 80, placing the four stats
        // at statsX, +80, +160 and +240.
        if (statsBudget >= UiScale.S(300))
        {
            // 四格紧凑布局（小屏横向极限）
            int gap = System.Math.Min(UiScale.S(80), statsBudget / 4);
            // The day value turns amber while the game is paused.
            DrawTopStatWithBar(ui, sb, fonts, new Vector2(statsX, rowY), "运行日", $"第 {world.GameDay} 天",
                world.IsPaused ? UiTheme.AccentAmber : UiTheme.AccentGreen,
                UiTheme.AccentGreen);
            // The balance is red at 10,000 or below, amber up to 50,000 and green above that. The
            // same thresholds pick the bar colour.
            DrawTopStatWithBar(ui, sb, fonts, new Vector2(statsX + gap, rowY), "余额", $"¥{world.Balance:N0}",
                ThresholdTextColor(world.Balance, 50_000m, 10_000m),
                ThresholdBarColor(world.Balance, 50_000m, 10_000m));
            // Power reads green when generation covers consumption, an exact tie included.
            DrawTopStatWithBar(ui, sb, fonts, new Vector2(statsX + gap * 2, rowY), "电力",
                $"{world.PowerGenerated}/{world.PowerConsumed}",
                world.PowerGenerated >= world.PowerConsumed ? UiTheme.AccentGreen : UiTheme.AccentRed,
                world.PowerGenerated >= world.PowerConsumed ? UiTheme.AccentGreen : UiTheme.AccentRed);
            // The threat level is shown out of 10 and coloured by ThreatColor.
            DrawTopStatWithBar(ui, sb, fonts, new Vector2(statsX + gap * 3, rowY), "威胁", $"{world.SiteThreatLevel}/10",
                ThreatColor(world.SiteThreatLevel), ThreatColor(world.SiteThreatLevel));
        }
        else if (statsBudget >= UiScale.S(150))
        {
            // 双格带预算保护（中等宽度）
            int gap = System.Math.Min(UiScale.S(76), statsBudget / 2);
            // A mid-size budget shows only balance and power. The gap is min(76, budget/2), so a
            // 150 px budget at scale 1 gives 75.
            DrawTopStatWithBar(ui, sb, fonts, new Vector2(statsX, rowY), "余额", $"¥{world.Balance:N0}",
                ThresholdTextColor(world.Balance, 50_000m, 10_000m),
                ThresholdBarColor(world.Balance, 50_000m, 10_000m));
            DrawTopStatWithBar(ui, sb, fonts, new Vector2(statsX + gap, rowY), "电力",
                $"{world.PowerGenerated}/{world.PowerConsumed}",
                world.PowerGenerated >= world.PowerConsumed ? UiTheme.AccentGreen : UiTheme.AccentRed,
                world.PowerGenerated >= world.PowerConsumed ? UiTheme.AccentGreen : UiTheme.AccentRed);
        }
        // 预算 < 150 时隐藏统计读数

        ui.DrawButton(sb, fonts, layout.QuickSaveButton, "存档", hit.Hover(layout.QuickSaveButton), false,
            accent: UiTheme.AccentGreen);
        ui.DrawButton(sb, fonts, layout.ExitButton, "退出", hit.Hover(layout.ExitButton), false, accent: UiTheme.AccentRed);
    }

    /// <summary>
    /// Quick-save is tested before exit, so at most one callback runs per call.
    /// </summary>
    public bool UpdateTopBarActions(MobileScreenLayout layout, UiHitTest hit, System.Action onQuickSave, System.Action onExit)
    {
        if (hit.Click(layout.QuickSaveButton))
        {
            onQuickSave();
            return true;
        }
        if (hit.Click(layout.ExitButton))
        {
            onExit();
            return true;
        }
        return false;
    }

    /// <summary>左侧色条 + 标签 + 数值：让数据读数从地图背景上"浮"起来。</summary>
    private static void DrawTopStatWithBar(UiRenderer ui, SpriteBatch sb, FontSet fonts, Vector2 pos,
        string label, string value, Color color, Color barColor)
    {
        // The bar is 3 px wide and 36 px tall, drawn 6 px left of the label. Multiplying a Color
        // by 0.85 scales all four channels, which dims the bar slightly.
        ui.Fill(sb, new Rectangle((int)pos.X - UiScale.S(6), (int)pos.Y + UiScale.S(2),
            UiScale.S(3), UiScale.S(36)), barColor * 0.85f);
        DrawTopStat(sb, fonts, pos, label, value, color);
    }

    private static void DrawTopStat(SpriteBatch sb, FontSet fonts, Vector2 pos, string label, string value, Color color)
    {
        fonts.Tiny?.DrawText(sb, label, pos, UiTheme.TextMuted);
        // The value sits 14 px below the label.
        fonts.Small?.DrawText(sb, value, new Vector2(pos.X, pos.Y + UiScale.S(14)), color);
    }

    public void DrawFloorTabs(UiRenderer ui, SpriteBatch sb, FontSet fonts, MobileScreenLayout layout, GameWorld world, UiHitTest hit)
    {
        var mv = layout.MapViewport;
        // A translucent strip 44 px tall lies under the tabs across the top of the map.
        ui.Fill(sb, new Rectangle(mv.X, mv.Y, mv.Width, UiScale.S(44)), new Color(8, 10, 16, 200));
        string[] labels = { "地表", "中层", "深层" };
        for (int i = 0; i < layout.FloorTabs.Length; i++)
        {
            // Tab i is active when ViewFloor cast to int equals i. This only holds while the
            // SiteFloor order matches the order of the labels.
            bool active = (int)world.Site.ViewFloor == i;
            ui.DrawButton(sb, fonts, layout.FloorTabs[i], labels[i], hit.Hover(layout.FloorTabs[i]),
                pressed: active, accent: active ? UiTheme.AccentBlue : UiTheme.BgNavTab);
        }

        // People and SCP entities on floors other than the viewed one are counted separately for
        // the note at the top right.
        int onOtherFloor = world.Personnel.Count(p => p.Floor != world.Site.ViewFloor);
        int scpOnOtherFloor = world.ScpEntities.Count(e => e.Floor != world.Site.ViewFloor);
        // Nothing is drawn when both counts are zero.
        if (onOtherFloor + scpOnOtherFloor <= 0) return;

        string otherText = $"其他层：{onOtherFloor} 人 · {scpOnOtherFloor} SCP";
        // This falls back to the primary font. If both fonts are null, the measured size stays
        // zero and no text is drawn.
        var small = fonts.Tiny ?? fonts.Primary;
        var otherSize = small?.MeasureString(otherText) ?? Vector2.Zero;
        // The text is right-aligned 10 px in from the map's right edge.
        small?.DrawText(sb, otherText, new Vector2(mv.Right - otherSize.X - UiScale.S(10), mv.Y + UiScale.S(10)), UiTheme.TextMuted);
    }

    /// <summary>
    /// The hint is cut with an ellipsis to the width of the MapHint rectangle.
    /// </summary>
    public void DrawMapHint(SpriteBatch sb, FontSet fonts, MobileScreenLayout layout)
        => UiText.DrawEllipsized(sb, fonts.Tiny ?? fonts.Primary,
            "单指拖动 · 双指缩放 · 长按右键", new Vector2(layout.MapHint.X, layout.MapHint.Y), layout.MapHint.Width, UiTheme.TextMuted);

    public void DrawFloatingControls(UiRenderer ui, SpriteBatch sb, FontSet fonts, MobileScreenLayout layout, UiHitTest hit, GameWorld world, bool showRotate)
    {
        // This array must match the one in UpdateTimeScale, because button i both shows and sets
        // scales[i].
        float[] scales = { 1f, 2f, 3f };
        for (int i = 0; i < layout.TimeScaleButtons.Length; i++)
        {
            var btn = layout.TimeScaleButtons[i];
            // The tolerance avoids an exact float comparison when deciding which speed button
            // looks pressed.
            bool active = System.Math.Abs(world.TimeScale - scales[i]) < 0.01f;
            ui.DrawButton(sb, fonts, btn, $"{scales[i]:0}x", hit.Hover(btn), pressed: active, accent: active ? UiTheme.AccentBlue : UiTheme.BgNavTab);
        }

        bool pausedNow = world.IsPaused;
        ui.DrawButton(sb, fonts, layout.PauseButton, pausedNow ? "▶" : "II", hit.Hover(layout.PauseButton),
            pressed: pausedNow, accent: pausedNow ? UiTheme.AccentAmber : UiTheme.BgNavTab);

        if (showRotate)
            ui.DrawButton(sb, fonts, layout.RotateButton, "R", hit.Hover(layout.RotateButton), false, accent: UiTheme.BgNavTab);
    }

    public void DrawLegend(UiRenderer ui, SpriteBatch sb, FontSet fonts, MobileScreenLayout layout,
        VisualSettings visualSettings, UiHitTest hit, MarkerTextureCache? markers)
    {
        // UpdateLegend makes the same check, so a hidden legend is neither drawn nor clickable.
        if (visualSettings == null || !visualSettings.MapLegendVisible) return;
        var r = layout.LegendPanel;
        MapLegendPanel.Draw(ui, sb, fonts, r, LegendCollapsed, visualSettings, markers);
    }

    public bool UpdateFloorTabs(MobileScreenLayout layout, UiHitTest hit, GameWorld world)
    {
        for (int i = 0; i < layout.FloorTabs.Length; i++)
        {
            if (hit.Click(layout.FloorTabs[i]))
            {
                // The tab index is cast straight to SiteFloor, the reverse of the mapping
                // DrawFloorTabs uses.
                world.Site.ViewFloor = (SiteFloor)i;
                return true;
            }
        }
        return false;
    }

    public bool UpdateTimeScale(MobileScreenLayout layout, UiHitTest hit, GameWorld world, System.Action<string> setStatus)
    {
        float[] scales = { 1f, 2f, 3f };
        for (int i = 0; i < layout.TimeScaleButtons.Length; i++)
        {
            if (hit.Click(layout.TimeScaleButtons[i]))
            {
                world.TimeScale = scales[i];
                setStatus($"时间倍速：{scales[i]:0}x");
                return true;
            }
        }
        return false;
    }

    public bool UpdateLegend(MobileScreenLayout layout, VisualSettings visualSettings, UiHitTest hit,
        System.Action<string> setStatus)
    {
        if (visualSettings == null || !visualSettings.MapLegendVisible) return false;
        var r = layout.LegendPanel;
        // A property cannot be passed by ref, so the flag is copied to a local, changed by
        // MapLegendPanel.Update and then stored back.
        bool collapsed = LegendCollapsed;
        bool consumed = MapLegendPanel.Update(r, ref collapsed, visualSettings, hit, setStatus);
        LegendCollapsed = collapsed;
        return consumed;
    }

    public bool UpdatePause(MobileScreenLayout layout, UiHitTest hit, GameWorld world, System.Action onPauseToggled)
    {
        if (!hit.Click(layout.PauseButton)) return false;
        // The flag is flipped before the callback, so the callback sees the new paused state.
        world.IsPaused = !world.IsPaused;
        onPauseToggled();
        return true;
    }

    public bool UpdateRotate(MobileScreenLayout layout, UiHitTest hit, System.Action rotate)
    {
        if (!hit.Click(layout.RotateButton)) return false;
        rotate();
        return true;
    }

    /// <summary>
    /// Levels up to 3 are green, 4 to 6 amber, and 7 and above red.
    /// </summary>
    private static Color ThreatColor(int level) => level <= 3 ? UiTheme.AccentGreen : level <= 6 ? UiTheme.AccentAmber : UiTheme.AccentRed;

    /// <summary>资源条颜色：低/临界/充足 三档阈值。</summary>
    private static Color ThresholdBarColor(decimal value, decimal warnBelow, decimal critBelow)
    {
        // Both thresholds are inclusive: exactly 10,000 is red and exactly 50,000 is amber.
        if (value <= critBelow) return UiTheme.AccentRed;
        if (value <= warnBelow) return UiTheme.AccentAmber;
        return UiTheme.AccentGreen;
    }

    /// <summary>文本颜色：低/临界 警示色，否则绿色。</summary>
    private static Color ThresholdTextColor(decimal value, decimal warnBelow, decimal critBelow)
    {
        if (value <= critBelow) return UiTheme.AccentRed;
        if (value <= warnBelow) return UiTheme.AccentAmber;
        return UiTheme.AccentGreen;
    }
}
