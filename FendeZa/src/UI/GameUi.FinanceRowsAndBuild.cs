/*
 * Draws the finance panel's rows and the build panel for the game UI. Each row helper draws a
 * label and a value starting at x, then moves the caller's y down through the ref parameter, so a
 * caller stacks rows just by calling the helpers in order. DrawBuild shows the zone-paint panel
 * while zone painting is active; otherwise it shows category chips and a scrolled list of build
 * items. In both cases it ends with three bottom buttons placed by the GetBuild*Rect helpers.
 * Hover state comes from _hit and scrolling from _scrollOffset; rows outside the list area are
 * skipped with IsVisible, but y still advances.
 */
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Rendering;

namespace FendeZa.UI;

/// <summary>现代后台风格游戏内 UI。</summary>
public sealed partial class GameUi
{
    /// <summary>
    /// Draws a colored bar at the left edge, then the label, then the amount near the right edge at
    /// w minus 60. The bar and the amount share the color that ResourceColor picks from the
    /// warnBelow and critBelow thresholds.
    /// </summary>
    private void DrawResourceRow(SpriteBatch sb, FontSet fonts, int x, ref int y, int w, string label,
        int amount, int warnBelow, int critBelow)
    {
        // Falls back to Primary when Small is null. If both are null, the text calls are skipped
        // by ?. but the bar is still drawn and y still advances.
        var meta = fonts.Small ?? fonts.Primary;
        Color color = ResourceColor(amount, warnBelow, critBelow);

        _ui.Fill(sb, new Rectangle(x, y + UiScale.S(2), UiScale.S(3), UiScale.S(16)), color * 0.85f);
        meta?.DrawText(sb, label, new Vector2(x + UiScale.S(8), y), UiTheme.TextSecondary);
        meta?.DrawText(sb, amount.ToString(), new Vector2(x + w - UiScale.S(60), y), color);
        y += UiText.LineHeight(meta, 22);
    }

    /// <summary>
    /// Indented score row in muted text, with the value placed at w minus 40.
    /// </summary>
    private void DrawFinanceScoreRow(SpriteBatch sb, FontSet fonts, int x, ref int y, int w,
        string label, int score)
    {
        var meta = fonts.Tiny ?? fonts.Primary;
        meta?.DrawText(sb, label, new Vector2(x + UiScale.S(14), y), UiTheme.TextMuted);
        meta?.DrawText(sb, score.ToString(), new Vector2(x + w - UiScale.S(40), y), UiTheme.TextMuted);
        y += UiText.LineHeight(meta, 16);
    }

    /// <summary>
    /// The row's text and color come from ProjectBudgetSystem for this category. It turns amber
    /// when the category is over budget and stays muted otherwise.
    /// </summary>
    private void DrawFinanceBudgetRow(SpriteBatch sb, FontSet fonts, int x, ref int y, int w,
        ProjectBudgetCategory category, FendeZa.Core.Simulation.GameWorld world)
    {
        var meta = fonts.Tiny ?? fonts.Primary;
        Color statusColor = ProjectBudgetSystem.IsOverBudget(world, category)
            ? UiTheme.AccentAmber
            : UiTheme.TextMuted;
        meta?.DrawText(sb, "  " + ProjectBudgetSystem.GetStatusLabel(world, category),
            new Vector2(x + UiScale.S(14), y), statusColor);
        y += UiText.LineHeight(meta, 16);
    }

    /// <summary>
    /// N0 rounds to whole units and adds culture-dependent grouping, so 12345.6m is shown as
    /// ¥12,346 under an English culture.
    /// </summary>
    private void DrawFinanceDetailRow(SpriteBatch sb, FontSet fonts, int x, ref int y, int w,
        string label, decimal amount)
    {
        var meta = fonts.Tiny ?? fonts.Primary;
        meta?.DrawText(sb, label, new Vector2(x + UiScale.S(14), y), UiTheme.TextMuted);
        meta?.DrawText(sb, "¥" + amount.ToString("N0"),
            new Vector2(x + w - UiScale.S(110), y), UiTheme.TextMuted);
        y += UiText.LineHeight(meta, 16);
    }

    private void DrawFinanceRow(SpriteBatch sb, FontSet fonts, int x, ref int y, int w, string label,
        decimal amount, Color color, bool bold = false)
    {
        // ?? binds tighter than ?:, so bold rows use Body or else Primary, and normal rows use
        // Small or else Primary.
        var font = bold ? fonts.Body ?? fonts.Primary : fonts.Small ?? fonts.Primary;
        font?.DrawText(sb, label, new Vector2(x, y), UiTheme.TextSecondary);
        font?.DrawText(sb, "¥" + amount.ToString("N0"), new Vector2(x + w - UiScale.S(110), y), color);
        y += UiText.LineHeight(font, 24);
    }

    private void DrawBuild(SpriteBatch sb, FontSet fonts, Rectangle body, FendeZa.Core.Simulation.GameWorld world,
        BuildController build)
    {
        // A null _zonePaint counts as inactive, so the item list is shown.
        if (_zonePaint?.IsActive ?? false)
        {
            DrawZonePaintPanel(sb, fonts, body, world);
        }
        else
        {
        var catRects = GetBuildCategoryRects(body);
        for (int i = 0; i < catRects.Count; i++)
        {
            bool active = _buildCategory == i;
            _ui.DrawCategoryChip(sb, fonts, catRects[i], BuildCategories[i], active, _hit.Hover(catRects[i]));
        }

        var list = GetBuildListArea(body);
        _ui.DrawSeparator(sb, body.X, list.Y - 6, body.Width);
        // _buildCategory indexes both the chips above and BuildCategories, so the items shown
        // always match the highlighted chip.
        var items = GetBuildItems(world, BuildCategories[_buildCategory]);
        // The first row starts at the list top, shifted up by the scroll offset.
        int y = list.Y - _scrollOffset;

        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            // Locked and disabled items are both drawn dimmed: they get a gray icon, muted text,
            // and no selection or hover highlight.
            bool locked = !world.IsTechUnlocked(item.UnlockTechId);
            bool disabled = item.DisabledReason != null;
            bool dim = locked || disabled;
            var row = new Rectangle(body.X, y, body.Width, UiScale.S(48));
            // An off-list row still moves y by the full 52-unit pitch (a 48-unit row plus a 4-unit
            // gap), so the rows after it keep their scrolled positions.
            if (!IsVisible(list, row))
            {
                y += UiScale.S(52);
                continue;
            }

            var roomColor = ParseRoomColor(item.Id, world);
            var icon = _modTextures?.GetRoomIcon(world, item.Id);
            if (icon != null)
            {
                // The icon offset and size are fixed pixels, not UiScale values. When an icon is
                // present, the row text is padded by 32 to clear it.
                var iconRect = new Rectangle(row.X + 8, row.Y + 10, 28, 28);
                sb.Draw(icon, iconRect, dim ? Color.Gray : Color.White);
            }

            // The subtitle is chosen in priority order: the locked text, then the disabled reason,
            // then the item's own subtitle, then the cost formatted as ¥ with grouping.
            string sub = locked ? "未解锁" :
                disabled ? item.DisabledReason! :
                item.Subtitle ?? $"¥{item.Cost:N0}";
            // A highlighted usable item gets an amber indicator, a dimmed item a muted one, and
            // any other item its room color.
            var subColor = item.Highlight && !dim ? UiTheme.AccentAmber :
                dim ? UiTheme.TextMuted : roomColor;
            _ui.DrawListRow(sb, fonts, row, item.Name, sub,
                selected: _selectedBuildIndex == i && !dim,
                hovered: _hit.Hover(row) && !dim,
                indicator: subColor,
                leftPadding: icon != null ? 32 : 0);
            y += UiScale.S(52);
        }
        }

        var demolishRect = GetBuildDemolishRect(body);
        var zoneRect = GetBuildZoneRect(body);
        var cancelRect = GetBuildCancelRect(body);
        // Demolish is enabled only outside build mode and zone painting. Cancel is enabled while
        // any of build, demolish or zone-paint mode is active.
        _ui.DrawButton(sb, fonts, demolishRect, "拆除", _hit.Hover(demolishRect),
            pressed: false, enabled: !build.IsBuildMode && !IsZonePaintActive, accent: UiTheme.AccentRed);
        _ui.DrawButton(sb, fonts, zoneRect, IsZonePaintActive ? "区域划分中" : "区域划分",
            _hit.Hover(zoneRect), pressed: IsZonePaintActive, enabled: true, accent: UiTheme.AccentBlue);
        _ui.DrawButton(sb, fonts, cancelRect, "取消", _hit.Hover(cancelRect),
            pressed: false, enabled: build.IsBuildMode || build.IsDemolishMode || IsZonePaintActive);
    }

    /// <summary>
    /// Lays out from top to bottom: a hint line, a two-column grid of zone buttons, brush sizes 1
    /// to 3, a compliance line, certification status for the light and heavy containment zones, an
    /// optional deep assessment button, an optional groundwater warning, and a summary of the
    /// current selection.
    /// </summary>
    private void DrawZonePaintPanel(SpriteBatch sb, FontSet fonts, Rectangle body, FendeZa.Core.Simulation.GameWorld world)
    {
        var list = GetBuildListArea(body);
        var small = fonts.Tiny ?? fonts.Primary;
        small?.DrawText(sb, "选择分区后在地图涂抹以调整（当前楼层）", new Vector2(body.X, list.Y - 2), UiTheme.TextMuted);

        // Starts 16 units below the list top, leaving room for the hint text drawn just above it.
        int y = list.Y + UiScale.S(16) - _scrollOffset;
        int optH = UiScale.S(30);
        int optGap = UiScale.S(6);
        // Two columns share the width minus one gap. For example, a width of 300 with a gap of 6
        // gives columns 147 wide.
        int colW = (body.Width - optGap) / 2;
        var current = _zonePaint?.SelectedZone ?? SiteZone.Administrative;

        for (int i = 0; i < ZonePaintOptions.Length; i++)
        {
            var (zone, label) = ZonePaintOptions[i];
            // Options fill the grid row by row; option index 3 lands in column 1 of row 1.
            int col = i % 2;
            int row = i / 2;
            var r = new Rectangle(body.X + col * (colW + optGap), y + row * (optH + optGap), colW, optH);
            if (!IsVisible(list, r))
                continue;
            var color = GetZoneChipColor(zone);
            _ui.DrawButton(sb, fonts, r, label, _hit.Hover(r),
                pressed: current == zone, enabled: true, accent: color);
        }

        // The row count rounds up, so 5 options take 3 rows. If UiScale.S returns its argument
        // unchanged, y moves by 3 × (30 + 6) + 12 = 120.
        y += ((ZonePaintOptions.Length + 1) / 2) * (optH + optGap) + UiScale.S(12);
        var labelFont = fonts.Tiny ?? fonts.Primary;
        labelFont?.DrawText(sb, "笔刷大小", new Vector2(body.X, y), UiTheme.TextSecondary);
        y += UiScale.S(18);

        int brush = _zonePaint?.BrushSize ?? 1;
        for (int s = 1; s <= 3; s++)
        {
            // The buttons are 52 wide and spaced 56 apart, leaving 4-unit gaps.
            var r = new Rectangle(body.X + (s - 1) * UiScale.S(56), y, UiScale.S(52), UiScale.S(28));
            if (!IsVisible(list, r))
                continue;
            _ui.DrawButton(sb, fonts, r, $"{s}×{s}", _hit.Hover(r),
                pressed: brush == s, enabled: true, accent: UiTheme.BgNavTab);
        }

        y += UiScale.S(40);
        var compliance = ZoneIdentificationComplianceSystem.EvaluateCompliance(world);
        // The zone passes when at most 5% of checked cells are violations. With nothing checked it
        // shows 100%. Otherwise the percentage truncates, so a ratio of 0.033 shows 96%, and a
        // failing ratio of 0.12 shows a 12% violation rate.
        bool passed = compliance.Ratio <= 0.05;
        int percent = compliance.TotalChecked == 0
            ? 100
            : (int)((1.0 - compliance.Ratio) * 100);
        string complianceText = passed
            ? $"标识合规：{percent}%"
            : $"标识不合规：违规率 {(int)(compliance.Ratio * 100)}%";
        var complianceRect = new Rectangle(body.X, y, body.Width, optH);
        if (IsVisible(list, complianceRect))
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, complianceText, new Vector2(body.X, y),
                passed ? UiTheme.AccentGreen : UiTheme.AccentAmber);
        y += UiScale.S(20);

        // Certification and assessment are checked only for the floor currently in view.
        var site = world.Site.ViewFloor;
        foreach (var zone in new[] { SiteZone.LightContainment, SiteZone.HeavyContainment })
        {
            var certRect = new Rectangle(body.X, y, body.Width, optH);
            // When the status line is off-list, y advances by a full option height plus gap, and
            // no buy button is drawn for that zone.
            if (!IsVisible(list, certRect))
            {
                y += optH + optGap;
                continue;
            }

            bool certified = SectorCertificationSystem.IsCertified(world, site, zone);
            string certText = certified ? "已认证" : "未认证";
            var certColor = certified ? UiTheme.AccentGreen : UiTheme.AccentAmber;
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                $"{SiteFloorHelper.GetDisplayName(site)} {SiteZoneHelper.GetShortName(zone)}：{certText}",
                new Vector2(body.X, y), certColor);
            y += UiScale.S(16);
            // Only uncertified zones get an apply button, which takes its own option height plus
            // gap.
            if (!certified)
            {
                var buyRect = new Rectangle(body.X, y, body.Width, optH);
                if (IsVisible(list, buyRect))
                    _ui.DrawButton(sb, fonts, buyRect,
                        $"申请 {SiteZoneHelper.GetShortName(zone)} 认证",
                        _hit.Hover(buyRect), pressed: false, enabled: true, accent: UiTheme.BgNavTab);
                y += optH + optGap;
            }
        }

        // Shown only on the Deep floor, and only once the foundation tech is unlocked.
        if (site == SiteFloor.Deep
            && world.UnlockedTechs.Contains("tech.deep.foundation"))
        {
            bool assessed = DeepStructuralAssessmentSystem.IsAssessed(world, site, SiteZone.HeavyContainment);
            // The in-progress text takes precedence over the assessed state. The button is
            // disabled both when the zone is assessed and while an assessment is running.
            string assessText = world.DeepStructuralAssessmentInProgress
                ? "承重评估进行中…"
                : assessed ? "深层 HCZ 已评估" : "发起深层 HCZ 承重评估";
            var assessRect = new Rectangle(body.X, y, body.Width, optH);
            if (IsVisible(list, assessRect))
                _ui.DrawButton(sb, fonts, assessRect, assessText,
                    _hit.Hover(assessRect),
                    pressed: false,
                    enabled: !assessed && !world.DeepStructuralAssessmentInProgress,
                    accent: UiTheme.BgNavTab);
            y += optH + optGap;
        }

        // Appears only when some monitoring requirement is uncovered and the monitoring tech is
        // unlocked.
        if (GroundwaterMonitoringSystem.AnyUncoveredMonitoringRequired(world)
            && world.UnlockedTechs.Contains("tech.groundwater.monitoring"))
        {
            var warnRect = new Rectangle(body.X, y, body.Width, optH);
            if (IsVisible(list, warnRect))
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "106/682 区域缺监测井 · 渗水风险",
                    new Vector2(body.X, y), UiTheme.AccentAmber);
            y += UiScale.S(18);
        }

        string cur = $"当前：{SiteZoneHelper.GetDisplayName(current)} · {brush}×{brush}";
        (fonts.Small ?? fonts.Primary)?.DrawText(sb, cur, new Vector2(body.X, y), UiTheme.TextAccent);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "开启地图图例可预览分区底色",
            new Vector2(body.X, y + UiScale.S(20)), UiTheme.TextMuted);
    }

    /// <summary>
    /// Any zone not listed falls back to the muted text color.
    /// </summary>
    private static Color GetZoneChipColor(SiteZone zone) => zone switch
    {
        SiteZone.Administrative => MapVisualStyle.ZoneAdministrative,
        SiteZone.LightContainment => MapVisualStyle.ZoneLightContainment,
        SiteZone.HeavyContainment => MapVisualStyle.ZoneHeavyContainment,
        SiteZone.Support => MapVisualStyle.ZoneSupport,
        SiteZone.Entrance => MapVisualStyle.ZoneEntrance,
        _ => UiTheme.TextMuted
    };

    /// <summary>
    /// All three bottom buttons are 34 high and sit 44 above the body bottom. Their x offsets of 0,
    /// 108 and 224 with widths of 100, 108 and 88 leave 8-unit gaps between them.
    /// </summary>
    private static Rectangle GetBuildDemolishRect(Rectangle body)
    {
        int h = UiScale.S(34);
        int btnY = body.Bottom - UiScale.S(44);
        return new Rectangle(body.X, btnY, UiScale.S(100), h);
    }

    private static Rectangle GetBuildZoneRect(Rectangle body)
    {
        int h = UiScale.S(34);
        int btnY = body.Bottom - UiScale.S(44);
        return new Rectangle(body.X + UiScale.S(108), btnY, UiScale.S(108), h);
    }

    private static Rectangle GetBuildCancelRect(Rectangle body)
    {
        int h = UiScale.S(34);
        int btnY = body.Bottom - UiScale.S(44);
        return new Rectangle(body.X + UiScale.S(224), btnY, UiScale.S(88), h);
    }
}
