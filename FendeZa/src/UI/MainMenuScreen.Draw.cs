/*
 * Draws the main menu each frame, painting back to front. First comes a full-screen fill and a
 * checkerboard grid, then a header picked by the current view, then that view's panel, then a
 * toast, then any open changelog or timeline, and finally the platform and account overlays on
 * top. Hover and click highlights come from `_hit`, so a control reacts only where its rectangle
 * matches the one tested there. The layout helpers are static and depend only on screen size, slot
 * count and `UiScale`, so they return the same rectangles on every call for the same inputs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.Rendering;
using FendeZa.Settings;
using DisplayMode = FendeZa.Settings.DisplayMode;
using FontStashSharp;

namespace FendeZa.UI;

public sealed partial class MainMenuScreen
{
    /// <summary>
    /// Call order sets draw order, since later calls paint over earlier ones. Moving the overlay
    /// calls above the view switch would let menu panels cover them.
    /// </summary>
    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), UiTheme.BgDeep);
        DrawBackgroundGrid(sb, screenWidth, screenHeight);

        if (_view == View.Main)
            DrawMainHeader(sb, fonts, screenWidth, screenHeight);
        else
            DrawSubViewHeader(sb, fonts, screenWidth);

        switch (_view)
        {
            case View.Main:
                // The main layout is rebuilt every frame from the current screen size, so a resize
                // takes effect on the next draw without any cached state.
                var mainLayout = ComputeMainLayout(screenWidth, screenHeight);
                DrawMainButtons(sb, fonts, mainLayout);
                DrawMainMenuFooter(sb, fonts, mainLayout.Footer);
                break;
            case View.NewGameOptions:
                DrawNewGameOptions(sb, fonts, screenWidth, screenHeight);
                break;
            case View.LoadSlots:
                DrawLoadPanel(sb, fonts, screenWidth, screenHeight);
                break;
            case View.Settings:
                DrawSettingsPanel(sb, fonts, screenWidth, screenHeight);
                break;
            case View.Multiplayer:
                DrawMultiplayer(sb, fonts, screenWidth, screenHeight);
                break;
        }

        // The toast is centred horizontally and sits 80 scaled units above the bottom edge. At
        // scale 1 on a 1280-wide screen, text 200 wide gives tw = 232 and x = (1280 - 232) / 2 =
        // 524.
        if (_toast != null)
        {
            // If neither font is loaded, the width falls back to the padding alone and the panel
            // is drawn with no text.
            var small = fonts.Small ?? fonts.Primary;
            var tw = (int)(small?.MeasureString(_toast).X ?? 0) + UiScale.S(32);
            var th = UiScale.S(36);
            var toastRect = new Rectangle((screenWidth - tw) / 2, screenHeight - UiScale.S(80), tw, th);
            _ui.DrawPanel(sb, toastRect, UiTheme.BgPanel, accentLeft: true);
            small?.DrawText(sb, _toast, new Vector2(toastRect.X + UiScale.S(16), toastRect.Y + UiScale.S(10)), UiTheme.TextAccent);
        }

        // The changelog gets `_hit` so it can show its own hover states, while the timeline is
        // drawn without it.
        if (_changelog.IsOpen)
            _changelog.Draw(sb, fonts, _hit, screenWidth, screenHeight);
        if (_timeline.IsOpen)
            _timeline.Draw(sb, fonts, screenWidth, screenHeight);
        DrawPlatformOverlay(sb, fonts, screenWidth, screenHeight);
        DrawAccountOverlay(sb, fonts, screenWidth, screenHeight);
    }

    private void DrawBackgroundGrid(SpriteBatch sb, int screenWidth, int screenHeight)
    {
        // The cell size scales with the UI, so the checkerboard keeps the same look at every
        // scale. Edge cells may extend past the screen and are simply clipped.
        var grid = UiScale.S(32);
        for (var y = 0; y < screenHeight; y += grid)
        for (var x = 0; x < screenWidth; x += grid)
        {
            // A cell's shade comes from the parity of its column plus its row. At scale 1, the
            // cell at x = 64, y = 32 has 2 + 1 = 3, which is odd, so it is light.
            var isDark = ((x / grid + y / grid) % 2) == 0;
            var color = isDark ? MapVisualStyle.FloorDark : MapVisualStyle.FloorLight;
            _ui.Fill(sb, new Rectangle(x, y, grid, grid), color);
        }
        // The `<=` bound draws one more line at the far edge when the screen size is an exact
        // multiple of the cell size.
        for (var x = 0; x <= screenWidth; x += grid)
            _ui.Fill(sb, new Rectangle(x, 0, 1, screenHeight), MapVisualStyle.GridLine);
        for (var y = 0; y <= screenHeight; y += grid)
            _ui.Fill(sb, new Rectangle(0, y, screenWidth, 1), MapVisualStyle.GridLine);
    }

    private void DrawMainButtons(SpriteBatch sb, FontSet fonts, MainMenuMainLayout layout)
    {
        // The panel uses the theme's panel colour at alpha 230, so the grid shows faintly through
        // it.
        _ui.DrawPanel(sb, layout.Panel, new Color(UiTheme.BgPanel.R, UiTheme.BgPanel.G, UiTheme.BgPanel.B, (byte)230), accentLeft: true);

        // The check glyph mirrors `Scp001CampaignEnabled`, and the same flag picks amber or muted
        // text below.
        var cb = Scp001CampaignEnabled ? "☑ " : "☐ ";
        var cLabel = cb + "001 提案：守门者（可选战役）";
        var cFont = fonts.Tiny ?? fonts.Primary;
        _ui.Fill(sb, layout.Campaign, new Color(0, 0, 0, 40));
        // The label is fitted to the campaign rectangle before drawing, so a narrow layout
        // shortens it instead of letting it overflow.
        cLabel = UiText.FitLabel(layout.Campaign, cLabel, cFont);
        cFont?.DrawText(sb, cLabel, layout.Campaign.Location.ToVector2() + new Vector2(UiScale.S(8), UiScale.S(4)),
            Scp001CampaignEnabled ? UiTheme.AccentAmber : UiTheme.TextMuted);

        DrawMenuButton(sb, fonts, layout.SinglePlayer, "单人游戏", UiTheme.AccentGreen);
        DrawMenuButton(sb, fonts, layout.Multiplayer, "多人游戏", UiTheme.AccentBlue);

        // Daily Challenge
        var dailySeed = DailyChallengeSystem.GetTodaySeed();
        // Without a game root there is no record, and the label always shows the not-completed
        // form.
        var dailyRecord = _gameRoot != null ? DailyChallengeSystem.GetTodayRecord(_gameRoot) : null;
        // The tick variant appears only when a record exists and reports `Completed == true`. A
        // null record or a false value both give the dot variant.
        var dailyLabel = dailyRecord?.Completed == true
            ? $"每日挑战 ✓ seed {dailySeed}"
            : $"每日挑战 · seed {dailySeed}";
        DrawMenuButton(sb, fonts, layout.DailyChallenge, dailyLabel, UiTheme.AccentPurple);

        // The continue button needs both a rectangle from the layout and a continue slot. If
        // either is missing, nothing is drawn there.
        if (layout.ContinueGame is { } cont && _continueSlot != null)
        {
            var line2 = $"继续游戏 — 第 {_continueSlot.GameDay} 天";
            DrawMenuButton(sb, fonts, cont, line2, UiTheme.AccentAmber);
        }

        // The load button is drawn disabled when no slot exists, though it still occupies its
        // place in the layout.
        var hasAnySave = _slots.Any(s => s.Exists);
        DrawMenuButton(sb, fonts, layout.Load, "读档", UiTheme.AccentBlue, hasAnySave);
        DrawMenuButton(sb, fonts, layout.Settings, "设置", UiTheme.TextSecondary);
        DrawMenuButton(sb, fonts, layout.Quit, "退出", UiTheme.AccentRed);

    }


    private void DrawMainHeader(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        // Each font falls back to `Primary`, and every draw uses `?.`, so a missing font skips
        // that text rather than throwing.
        var title = fonts.Title ?? fonts.Primary;
        var subtitle = fonts.Small ?? fonts.Primary;
        var tiny = fonts.Tiny ?? fonts.Primary;

        var titleText = "站点主管：收容协议";
        var titleSize = title?.MeasureString(titleText) ?? Vector2.Zero;
        // Every header line hangs from cy, placed 160 scaled units above mid-screen. The
        // designation line is at +32, the English line at +52 and the version at +72.
        var cy = screenHeight / 2 - UiScale.S(160);
        title?.DrawText(sb, titleText, new Vector2((screenWidth - titleSize.X) / 2, cy), UiTheme.TextPrimary);

        // When the continue slot has a non-blank sub-designation, it is inserted in brackets after
        // the base designation.
        var continueSub = _continueSlot?.SiteSubDesignation;
        var designationLine = (string.IsNullOrWhiteSpace(continueSub)
                                   ? "SCP-CN-465"
                                   : $"SCP-CN-465「{continueSub}」")
                             + " · 收容协议 · 站点主管终端";
        var desigSize = subtitle?.MeasureString(designationLine) ?? Vector2.Zero;
        subtitle?.DrawText(sb, designationLine, new Vector2((screenWidth - desigSize.X) / 2, cy + UiScale.S(32)), UiTheme.TextMuted);

        var enSubtitle = "FENDEZA — CONTAINMENT PROTOCOL";
        var enSize = tiny?.MeasureString(enSubtitle) ?? Vector2.Zero;
        var enY = cy + UiScale.S(52);
        tiny?.DrawText(sb, enSubtitle, new Vector2((screenWidth - enSize.X) / 2, enY),
            new Color(UiTheme.TextMuted.R, UiTheme.TextMuted.G, UiTheme.TextMuted.B, (byte)140));
        // The cursor toggles each time `_cursorTimer` crosses a multiple of 0.5. For example, 0.3
        // gives (int)0.6 = 0, which is even, so the cursor is shown, while 0.7 gives 1, so it is
        // hidden.
        if ((int)(_cursorTimer * 2) % 2 == 0)
            tiny?.DrawText(sb, "_", new Vector2((screenWidth - enSize.X) / 2 + enSize.X + UiScale.S(4), enY), UiTheme.AccentBlue * 0.7f);

        var verStr = "v" + GameMetadata.Version;
        var verSize = tiny?.MeasureString(verStr) ?? Vector2.Zero;
        tiny?.DrawText(sb, verStr, new Vector2((screenWidth - verSize.X) / 2, cy + UiScale.S(72)), UiTheme.TextMuted);
    }

    private void DrawSubViewHeader(SpriteBatch sb, FontSet fonts, int screenWidth)
    {
        var title = fonts.Title ?? fonts.Primary;
        var subtitle = fonts.Tiny ?? fonts.Primary;

        // Views without their own entry here, such as Multiplayer, fall back to the game title.
        var titleText = _view switch
        {
            View.Settings => "设置",
            View.LoadSlots => "读档",
            View.NewGameOptions => "新游戏选项",
            _ => "站点主管：收容协议"
        };
        var titleSize = title?.MeasureString(titleText) ?? Vector2.Zero;
        // Sub-view headers use fixed y positions of 48 and 78 rather than the centred anchor of
        // the main header, which leaves room for the panels below.
        title?.DrawText(sb, titleText, new Vector2((screenWidth - titleSize.X) / 2, UiScale.S(48)), UiTheme.TextPrimary);

        var verStr = "v" + GameMetadata.Version;
        var verSize = subtitle?.MeasureString(verStr) ?? Vector2.Zero;
        subtitle?.DrawText(sb, verStr, new Vector2((screenWidth - verSize.X) / 2, UiScale.S(78)), UiTheme.TextMuted);
    }


    private void DrawSettingsPanel(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        // With no settings object loaded, the whole panel is skipped, including its back button.
        if (_gameSettings == null)
            return;

        var layout = GetSettingsPanelLayout(screenWidth, screenHeight);
        _ui.DrawPanel(sb, layout.PanelRect);
        fonts.Primary?.DrawText(sb, "显示与性能设置",
            new Vector2(layout.PanelRect.X + UiScale.S(20), layout.PanelRect.Y + UiScale.S(16)), UiTheme.TextPrimary);
        (fonts.Tiny ?? fonts.Small ?? fonts.Primary)?.DrawText(sb, "修改后立即生效，并保存至 settings.json",
            new Vector2(layout.PanelRect.X + UiScale.S(20), layout.PanelRect.Y + UiScale.S(38)), UiTheme.TextMuted);

        // On mobile, the display-mode and resolution rows are not drawn, but the layout still
        // reserves their space, so the later rows keep the same positions.
        if (!GamePlatform.IsMobile)
        {
            DrawSettingRow(sb, fonts, layout.Row0, "显示方式", GetDisplayModeLabel(_gameSettings.DisplayMode));
            DrawSettingRow(sb, fonts, layout.Row1, "分辨率", $"{_gameSettings.Width} x {_gameSettings.Height}");
        }

        DrawSettingRow(sb, fonts, layout.Row2, "帧率限制", GetFpsLabel(_gameSettings.FpsLimit));
        DrawSettingRow(sb, fonts, layout.Row3, "界面缩放", $"{_gameSettings.UiScalePercent}%");
        DrawSettingRow(sb, fonts, layout.Row4, "抗锯齿", GetAntiAliasLabel(_gameSettings.AntiAlias));
        DrawSettingRow(sb, fonts, layout.Row5, "GPU 光照", _gameSettings.GpuLightingEnabled ? "开" : "关");
        // The cloud-sync row appears only for a logged-in account. Otherwise its slot stays empty.
        if (Account?.IsLoggedIn == true)
            DrawSettingRow(sb, fonts, layout.Row6, "设置云同步", _gameSettings.SettingsCloudSyncEnabled ? "开" : "关");

        // Only the first three bindings are listed, to keep the hint on one line.
        var hotkeys = _gameSettings.KeyBindings.DescribeBindings().Take(3)
            .Select(b => $"{b.Action}={b.Keys}").ToList();
        (fonts.Tiny ?? fonts.Small)?.DrawText(sb, "快捷键: " + string.Join(" · ", hotkeys),
            new Vector2(layout.PanelRect.X + UiScale.S(20), layout.PanelRect.Bottom - UiScale.S(78)), UiTheme.TextMuted);
        _ui.DrawButton(sb, fonts, layout.BackRect, "返回", _hit.Hover(layout.BackRect), false, enabled: true, accent: UiTheme.TextMuted);
    }

    private void DrawSettingRow(SpriteBatch sb, FontSet fonts, SettingRowLayout row, string label, string value)
    {
        // The label is vertically centred in the row using its measured height. The value is
        // centred both ways inside `ValueRect`, between the arrow buttons.
        _ui.DrawCard(sb, row.RowRect);
        var font = fonts.Small ?? fonts.Primary;
        var valueFont = fonts.Primary;
        var labelSize = font?.MeasureString(label) ?? Vector2.Zero;
        font?.DrawText(sb, label, new Vector2(row.RowRect.X + UiScale.S(12), row.RowRect.Y + (row.RowRect.Height - labelSize.Y) / 2),
            UiTheme.TextMuted);
        _ui.DrawButton(sb, fonts, row.LeftBtn, "<", _hit.Hover(row.LeftBtn), false, enabled: true, accent: UiTheme.BgNavTab);
        _ui.DrawButton(sb, fonts, row.RightBtn, ">", _hit.Hover(row.RightBtn), false, enabled: true, accent: UiTheme.BgNavTab);
        var valueSize = valueFont?.MeasureString(value) ?? Vector2.Zero;
        valueFont?.DrawText(sb, value,
            new Vector2(row.ValueRect.X + (row.ValueRect.Width - valueSize.X) / 2, row.ValueRect.Y + (row.ValueRect.Height - valueSize.Y) / 2),
            UiTheme.TextPrimary);
    }

    private static SettingsPanelLayout GetSettingsPanelLayout(int screenWidth, int screenHeight)
    {
        // The panel has a fixed height of 548 scaled units, sized for seven rows plus the hint
        // line and back button.
        var panelWidth = UiScale.S(560);
        var rowH = UiScale.S(48);
        var rowGap = UiScale.S(8);
        var panelH = UiScale.S(548);
        var panelX = (screenWidth - panelWidth) / 2;
        // The top is clamped to at least 108 so the panel never overlaps the sub-view header. At
        // scale 1 on a 720-high screen, (720 - 548) / 2 + 12 = 98, which is raised to 108.
        var panelY = Math.Max(UiScale.S(108), (screenHeight - panelH) / 2 + UiScale.S(12));
        var panelRect = new Rectangle(panelX, panelY, panelWidth, panelH);

        var contentY = panelY + UiScale.S(64);

        // Rows step by rowH + rowGap = 56 at scale 1, starting 64 below the panel top. Row6 starts
        // at 64 + 6 * 56 = 400 and ends at 448. That is above the hotkey hint at 548 - 78 = 470.
        var row0 = BuildSettingRow(panelRect, contentY, rowH);
        contentY += rowH + rowGap;
        var row1 = BuildSettingRow(panelRect, contentY, rowH);
        contentY += rowH + rowGap;
        var row2 = BuildSettingRow(panelRect, contentY, rowH);
        contentY += rowH + rowGap;
        var row3 = BuildSettingRow(panelRect, contentY, rowH);
        contentY += rowH + rowGap;
        var row4 = BuildSettingRow(panelRect, contentY, rowH);
        contentY += rowH + rowGap;
        var row5 = BuildSettingRow(panelRect, contentY, rowH);
        contentY += rowH + rowGap;
        var row6 = BuildSettingRow(panelRect, contentY, rowH);

        var btnH = UiText.ButtonHeight(null, 28);
        // The back button is anchored to the panel bottom with a 16-unit margin, so it tracks the
        // fixed panel height.
        var backRect = new Rectangle(panelX + UiScale.S(20), panelRect.Bottom - UiScale.S(16) - btnH, UiScale.S(120), btnH);
        return new SettingsPanelLayout(panelRect, backRect, row0, row1, row2, row3, row4, row5, row6);
    }

    private static SettingRowLayout BuildSettingRow(Rectangle panelRect, int rowY, int rowH)
    {
        // The first 96 scaled units of the row are kept for the label, and the left arrow begins
        // after them.
        var arrowW = UiScale.S(96);
        // The arrow buttons are square and never smaller than 32 scaled units, even if the text
        // button height is smaller.
        var btnSize = Math.Max(UiScale.S(32), UiText.ButtonHeight(null, 32));
        var btnGap = UiScale.S(6);
        var rowRect = new Rectangle(panelRect.X + UiScale.S(12), rowY, panelRect.Width - UiScale.S(24), rowH);
        var leftBtn = new Rectangle(rowRect.X + arrowW + UiScale.S(4), rowRect.Y + (rowRect.Height - btnSize) / 2, btnSize, btnSize);
        var rightBtn = new Rectangle(rowRect.Right - btnSize - UiScale.S(4), rowRect.Y + (rowRect.Height - btnSize) / 2, btnSize, btnSize);
        // The value area fills the gap between the arrows, minus a margin on each side. At scale 1
        // with a 560 panel and 32 buttons, the row is 536 wide, the left arrow ends at 132, the
        // right arrow starts at 500, and the value area is 500 - 132 - 12 = 356 wide.
        var valueRect = new Rectangle(leftBtn.Right + btnGap, rowRect.Y, rightBtn.X - leftBtn.Right - btnGap * 2, rowRect.Height);
        return new SettingRowLayout(rowRect, leftBtn, rightBtn, valueRect);
    }

    /// <summary>
    /// Any mode without a label here falls back to its enum name.
    /// </summary>
    private static string GetDisplayModeLabel(DisplayMode mode) => mode switch
    {
        DisplayMode.Windowed => "窗口化",
        DisplayMode.BorderlessFullscreen => "全屏窗口",
        DisplayMode.Fullscreen => "全屏",
        _ => mode.ToString()
    };

    /// <summary>
    /// A limit of zero or less means the frame rate is uncapped.
    /// </summary>
    private static string GetFpsLabel(int fpsLimit)
        => fpsLimit > 0 ? $"{fpsLimit} FPS" : "无限制";

    /// <summary>
    /// Any anti-alias mode without a label here falls back to its enum name.
    /// </summary>
    private static string GetAntiAliasLabel(AntiAliasMode mode) => mode switch
    {
        AntiAliasMode.Off => "关",
        AntiAliasMode.MSAA2x => "2x MSAA",
        AntiAliasMode.MSAA4x => "4x MSAA",
        _ => mode.ToString()
    };

    /// <summary>
    /// The `false` argument is passed for every menu button. The enabled flag defaults to true, and
    /// only the load button overrides it.
    /// </summary>
    private void DrawMenuButton(SpriteBatch sb, FontSet fonts, Rectangle rect, string label, Color accent, bool enabled = true)
        => _ui.DrawButton(sb, fonts, rect, label, _hit.Hover(rect), false, enabled: enabled, accent: accent);

    private void DrawLoadPanel(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        // The layout is sized from the slot count, so the panel grows with the list.
        var layout = GetLoadPanelLayout(screenWidth, screenHeight, _slots.Count);
        var panelX = layout.PanelX;
        var panelW = layout.PanelW;
        var panelRect = new Rectangle(panelX, layout.PanelY, panelW, layout.PanelH);
        _ui.DrawPanel(sb, panelRect);
        fonts.Primary?.DrawText(sb, "选择存档", new Vector2(panelX + UiScale.S(20), layout.PanelY + UiScale.S(16)), UiTheme.TextPrimary);

        var y = layout.ListStartY;
        var font = fonts.Tiny ?? fonts.Small ?? fonts.Primary;
        foreach (var slot in _slots)
        {
            var row = new Rectangle(panelX + UiScale.S(16), y, panelW - UiScale.S(32), layout.RowH);
            // Hover and press highlights apply only to slots that exist. Empty slots stay flat,
            // and their labels are muted.
            _ui.DrawCard(sb, row, _hit.Hover(row) && slot.Exists, _hit.Click(row) && slot.Exists);
            var color = slot.Exists ? UiTheme.TextPrimary : UiTheme.TextMuted;
            fonts.Primary?.DrawText(sb, slot.Label, new Vector2(row.X + UiScale.S(14), row.Y + UiScale.S(10)), color);
            if (slot.Exists)
            {
                // The detail line is built up piece by piece. Ironman, a non-standard difficulty
                // preset, up to three player tags and a mod count are each appended only when
                // present.
                var detail = $"第 {slot.GameDay} 天 · 资金 {slot.Balance:N0} · 威胁 {slot.SiteThreatLevel}";
                if (slot.IronmanEnabled) detail += " · [Ironman]";
                // A preset equal to the standard label, compared ordinally, is left out, so only
                // unusual difficulties add a tag.
                if (!string.IsNullOrEmpty(slot.DifficultyPresetLabel) &&
                    !string.Equals(slot.DifficultyPresetLabel, "标准", StringComparison.Ordinal))
                    detail += " · [" + slot.DifficultyPresetLabel + "]";
                if (slot.PlayerTags.Count > 0)
                    detail += " · " + string.Join(", ", slot.PlayerTags.Take(3));
                if (slot.ModCount > 0)
                    detail += $" · {slot.ModCount} 模组";
                font?.DrawText(sb, detail, new Vector2(row.X + UiScale.S(14), row.Y + UiScale.S(34)), UiTheme.TextSecondary);
                // The save time is stored in UTC and shown in local time. It is drawn 150 units in
                // from the row's right edge, which leaves room for the formatted date.
                var date = slot.SavedAtUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
                font?.DrawText(sb, date, new Vector2(row.Right - UiScale.S(150), row.Y + UiScale.S(34)), UiTheme.TextMuted);
            }
            else
            {
                font?.DrawText(sb, "（空）", new Vector2(row.X + UiScale.S(14), row.Y + UiScale.S(34)), UiTheme.TextMuted);
            }
            y += layout.RowH + layout.Gap;
        }
        _ui.DrawButton(sb, fonts, layout.BackRect, "返回", _hit.Hover(layout.BackRect), false, enabled: true, accent: UiTheme.TextMuted);
    }

    private static LoadPanelLayout GetLoadPanelLayout(int screenWidth, int screenHeight, int rowCount)
    {
        var panelW = UiScale.S(520);
        var rowH = UiScale.S(72);
        var gap = UiScale.S(8);
        // The panel holds three rows and grows by a row for each slot beyond them, so the back
        // button stays below the last row.
        var panelH = UiScale.S(380) + Math.Max(0, rowCount - 3) * (rowH + gap);
        var panelX = (screenWidth - panelW) / 2;
        // This uses the same top clamp as the settings panel. At a scale of 1 the list starts 56
        // below the panel top, and each row takes 80 (72 + 8), so the third row ends 56 + 3 * 80 -
        // 8 = 288 down. The rows are drawn for every slot, inside the panel as it grows.
        var panelY = Math.Max(UiScale.S(108), (screenHeight - panelH) / 2 + UiScale.S(12));
        var listStartY = panelY + UiScale.S(56);
        var btnH = UiText.ButtonHeight(null, 28);
        // The back button sits 16 units above the panel bottom, so as the panel grows by rowH +
        // gap per extra slot, the button moves down with it.
        var backRect = new Rectangle(panelX + UiScale.S(20), panelY + panelH - UiScale.S(16) - btnH, UiScale.S(120), btnH);
        return new LoadPanelLayout(panelX, panelY, panelW, panelH, rowH, gap, listStartY, backRect);
    }

    public bool PendingDailyChallenge { get; private set; }
}
