/*
 * Lays out, draws and handles clicks for a collapsible map legend panel that holds six colour rows
 * and four map-layer buttons. GetPanelRect, GetCollapseRect and GetLayerButtonRects derive every
 * rectangle from the panel rectangle alone. Because of that, Draw and Update agree on where the
 * toggle and buttons are, as long as both get the same panel and collapsed flag in a frame. Update
 * and the F4 CycleMapLayer both write VisualSettings.MapLayer and report the change through the
 * status callback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Rendering;

namespace FendeZa.UI;

public static class MapLegendPanel
{
    /// <summary>
    /// Legend rows in draw order. Diamond picks the diamond marker over the square one. Zone is set
    /// only for the two zone rows, which lets them draw a pattern swatch when colourblind patterns
    /// are on.
    /// </summary>
    private static readonly (Color Color, bool Diamond, string Label, SiteZone? Zone)[] Items =
    {
        (UiTheme.AccentRed, false, "收容室", null),
        (UiTheme.AccentGreen, false, "后勤/电力", null),
        (new Color(255, 153, 0), false, "D级人员", null),
        (new Color(180, 30, 30), true, "SCP / 失控", null),
        (MapVisualStyle.ZoneLightContainment, false, "LCZ 轻收容", SiteZone.LightContainment),
        (MapVisualStyle.ZoneHeavyContainment, false, "HCZ 重收容", SiteZone.HeavyContainment),
    };

    /// <summary>
    /// The panel sits above the map's bottom edge and left of leftOfX, or of the map's right edge.
    /// At unit scale, with map Right=1000 and Bottom=700, the expanded panel is (822, 494, 168,
    /// 178). The collapsed panel is (822, 642, 168, 30), so its bottom stays at Bottom-28 in both
    /// states.
    /// </summary>
    public static Rectangle GetPanelRect(Rectangle mapRect, bool collapsed, int? leftOfX = null)
    {
        int w = UiScale.S(168), h = collapsed ? UiScale.S(30) : UiScale.S(178);
        int gap = UiScale.S(10);
        int edgeX = leftOfX ?? mapRect.Right;
        return new(edgeX - gap - w, mapRect.Bottom - h - UiScale.S(28), w, h);
    }

    /// <summary>
    /// The toggle box sits in the panel's top-right corner, 28 in from the right and 4 down. Draw
    /// places the +/− glyph inside it and Update hit-tests the same box.
    /// </summary>
    public static Rectangle GetCollapseRect(Rectangle panel) =>
        new(panel.Right - UiScale.S(28), panel.Y + UiScale.S(4), UiScale.S(22), UiScale.S(18));

    public static (Rectangle Default, Rectangle Power, Rectangle Threat, Rectangle Personnel) GetLayerButtonRects(Rectangle panel)
    {
        // The button row sits 54 above the panel bottom. Four 36-wide buttons with 4 gaps and a 6
        // inset span 162 of the 168 width at unit scale. When collapsed, this row falls outside
        // the panel, but both callers return before using it then.
        int labelY = panel.Y + panel.Height - UiScale.S(54);
        int btnW = UiScale.S(36);
        int btnH = UiScale.S(22);
        int x = panel.X + UiScale.S(6);
        var def = new Rectangle(x, labelY, btnW, btnH);
        x += btnW + UiScale.S(4);
        var pwr = new Rectangle(x, labelY, btnW, btnH);
        x += btnW + UiScale.S(4);
        var thr = new Rectangle(x, labelY, btnW, btnH);
        x += btnW + UiScale.S(4);
        var psn = new Rectangle(x, labelY, btnW, btnH);
        return (def, pwr, thr, psn);
    }

    public static void Draw(
        UiRenderer ui,
        SpriteBatch sb,
        FontSet fonts,
        Rectangle panel,
        bool collapsed,
        VisualSettings visualSettings,
        MarkerTextureCache? markers)
    {
        ui.DrawPanel(sb, panel, new Color(14, 16, 22, 230), false, true);
        // Uses Primary when Tiny is missing. If both are null, every title-font text call is
        // skipped.
        var titleFont = fonts.Tiny ?? fonts.Primary;
        titleFont?.DrawText(sb, "地图图例", new Vector2(panel.X + UiScale.S(8), panel.Y + UiScale.S(6)), UiTheme.TextAccent);
        var collapse = GetCollapseRect(panel);
        titleFont?.DrawText(sb, collapsed ? "+" : "−", new Vector2(collapse.X + UiScale.S(6), collapse.Y + UiScale.S(1)), UiTheme.TextMuted);

        // A collapsed panel shows only the title and the toggle glyph.
        if (collapsed)
            return;

        // At unit scale the six rows run from Y+24 to Y+120. The button row starts at Y+124, so
        // the rows end just above it.
        int y = panel.Y + UiScale.S(24);
        foreach (var (color, diamond, label, zone) in Items)
        {
            DrawLegendItem(
                ui,
                sb,
                titleFont,
                markers,
                panel.X + UiScale.S(8),
                y,
                color,
                diamond,
                label,
                zone,
                visualSettings.ColorblindZonePatternsEnabled);
            y += UiScale.S(16);
        }

        var (defBtn, pwrBtn, thrBtn, psnBtn) = GetLayerButtonRects(panel);
        DrawLayerButton(ui, sb, fonts, defBtn, "默认", visualSettings.MapLayer == MapDisplayLayer.Default);
        DrawLayerButton(ui, sb, fonts, pwrBtn, "电力", visualSettings.MapLayer == MapDisplayLayer.Power);
        DrawLayerButton(ui, sb, fonts, thrBtn, "威胁", visualSettings.MapLayer == MapDisplayLayer.Threat);
        DrawLayerButton(ui, sb, fonts, psnBtn, "人员", visualSettings.MapLayer == MapDisplayLayer.PersonnelVitals);
        // The hint line sits at Bottom-26, just below the buttons, which end at Bottom-32.
        titleFont?.DrawText(sb, "F4 切换图层", new Vector2(panel.X + UiScale.S(8), panel.Bottom - UiScale.S(26)), UiTheme.TextMuted);
    }

    /// <summary>
    /// Returns true whenever a click lands inside the panel, even if it changes nothing. The caller
    /// can then keep that click away from the map underneath.
    /// </summary>
    public static bool Update(
        Rectangle panel,
        ref bool collapsed,
        VisualSettings visualSettings,
        UiHitTest hit,
        Action<string> setStatus,
        Core.Simulation.GameWorld? worldForBroadcast = null)
    {
        if (!hit.Clicked || !panel.Contains(hit.MousePosition))
            return false;

        var collapseRect = GetCollapseRect(panel);
        // The toggle is tested before the buttons, so its area always toggles.
        if (hit.Click(collapseRect))
        {
            collapsed = !collapsed;
            return true;
        }

        // A collapsed panel still takes the click but offers no buttons.
        if (collapsed)
            return true;

        var (defRect, pwrRect, thrRect, psnRect) = GetLayerButtonRects(panel);
        // Clicking the layer that is already active neither changes anything nor sets a status.
        if (hit.Click(defRect) && visualSettings.MapLayer != MapDisplayLayer.Default)
        {
            visualSettings.MapLayer = MapDisplayLayer.Default;
            setStatus("地图视图：默认");
        }
        else if (hit.Click(pwrRect) && visualSettings.MapLayer != MapDisplayLayer.Power)
        {
            visualSettings.MapLayer = MapDisplayLayer.Power;
            setStatus("地图视图：电力");
        }
        else if (hit.Click(thrRect) && visualSettings.MapLayer != MapDisplayLayer.Threat)
        {
            visualSettings.MapLayer = MapDisplayLayer.Threat;
            setStatus("地图视图：威胁雷达");
            // The broadcast call is made only when switching into Threat and a world was given.
            if (worldForBroadcast != null)
                Core.Simulation.ThreatRadarBroadcastSystem.TryBroadcastOnFirstDailyToggle(worldForBroadcast);
        }
        else if (hit.Click(psnRect) && visualSettings.MapLayer != MapDisplayLayer.PersonnelVitals)
        {
            visualSettings.MapLayer = MapDisplayLayer.PersonnelVitals;
            setStatus("地图视图：人员态势");
        }

        return true;
    }

    /// <summary>F4 折叠切换：默认 → 电力 → 威胁 → 人员 → 默认。</summary>
    public static void CycleMapLayer(
        VisualSettings visualSettings,
        Action<string> setStatus,
        Core.Simulation.GameWorld? world = null)
    {
        // Cycles Default → Power → Threat → PersonnelVitals. The discard arm sends
        // PersonnelVitals, and any other value, back to Default.
        visualSettings.MapLayer = visualSettings.MapLayer switch
        {
            MapDisplayLayer.Default => MapDisplayLayer.Power,
            MapDisplayLayer.Power => MapDisplayLayer.Threat,
            MapDisplayLayer.Threat => MapDisplayLayer.PersonnelVitals,
            _ => MapDisplayLayer.Default,
        };
        string label = visualSettings.MapLayer switch
        {
            MapDisplayLayer.Power => "电力",
            MapDisplayLayer.Threat => "威胁雷达",
            MapDisplayLayer.PersonnelVitals => "人员态势",
            _ => "默认",
        };
        setStatus($"地图视图：{label}");
        // Matches Update: landing on Threat hands the world to ThreatRadarBroadcastSystem.
        if (visualSettings.MapLayer == MapDisplayLayer.Threat && world != null)
            Core.Simulation.ThreatRadarBroadcastSystem.TryBroadcastOnFirstDailyToggle(world);
    }

    private static void DrawLayerButton(
        UiRenderer ui,
        SpriteBatch sb,
        FontSet fonts,
        Rectangle rect,
        string label,
        bool active)
    {
        // The active layer's button gets an AccentBlue fill; the others use the nav-tab
        // background.
        ui.DrawButton(sb, fonts, rect, label, false, active, true, active ? UiTheme.AccentBlue : UiTheme.BgNavTab);
    }

    private static void DrawLegendItem(
        UiRenderer ui,
        SpriteBatch sb,
        FontStashSharp.SpriteFontBase? font,
        MarkerTextureCache? markers,
        int x,
        int y,
        Color color,
        bool diamond,
        string label,
        SiteZone? zone,
        bool patternsEnabled)
    {
        int s = UiScale.S(10);
        var swatch = new Rectangle(x, y + UiScale.S(1), s, s);
        // Swatch fallback order: a zone pattern when the row has a zone and patterns are on, then
        // a marker texture, then a text glyph when no marker cache is given.
        if (zone.HasValue && patternsEnabled)
            ui.DrawZoneSwatch(sb, swatch, zone.Value, color, true);
        else if (markers != null)
        {
            var tex = diamond ? markers.Diamond14 : markers.Square12;
            sb.Draw(tex, swatch, color);
        }
        else
            font?.DrawText(sb, diamond ? "◆" : "■", new Vector2(x, y), color);

        // The label starts 14 right of the row start, clearing the 10-wide swatch.
        font?.DrawText(sb, label, new Vector2(x + UiScale.S(14), y), UiTheme.TextSecondary);
    }
}
