/*
 * Draws and handles clicks for collapsible sections of the game UI: a room-risk ranking, map
 * bookmarks, a monthly finance waterfall chart, and information-control settings (high-contrast
 * alerts, custom alert rules, colorblind zone patterns). Each section has a Draw method that lays
 * out its buttons and an Update method that hit-tests clicks through the shared `_hit`. The
 * room-risk toggle is hit-tested against the rectangle stored by the last draw. Shared state such
 * as the expanded flags, the waterfall mode and history index, and the selected alert-rule index
 * is changed in Update and read back in Draw. The public entry point queues all UI drawing into a
 * `RenderQueue`, with a mobile or desktop path, and a scissor helper clips panel content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Audio;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Platform;
using FendeZa.Platform.Steam;
using FendeZa.Rendering;
using FendeZa.Settings;

namespace FendeZa.UI;

/// <summary>
/// Main menu, top bar, map button bar, inspect / room panels, and overlays.
/// </summary>
public sealed partial class GameUi
{
    private int _selectedBuildIndex = -1;
    private readonly UiHelpTip _helpTip = new();
    private string _cassieHistoryFilter = "全部";
    private readonly ConfirmDialog _memeticAudioConfirm = new();

    private readonly UiHitTest _hit = new();
    private readonly EntityInspectPanel _entityInspect = new();
    private readonly RoomInspectPanel _roomInspect = new();

    private readonly MailReaderOverlay _mailReader = new();
    private readonly MemeticDocumentReaderOverlay _memeticReader = new();
    private readonly MonitoringWallOverlay _monitoringWall = new();
    private readonly FendeZa.UI.Mobile.MobileUiShell _mobileShell = new();
    private readonly FendeZa.UI.Desktop.DesktopUiShell _desktopShell = new();
    private readonly FendeZa.UI.Mobile.MobileSheetScroll _mobileSheetScroll = new();
    /// <summary>
    /// Each scrollable region gets its own `PanelDragScroll` instance, so dragging one panel does
    /// not move the state held by another.
    /// </summary>
    private readonly PanelDragScroll _panelDragScroll = new();
    private readonly PanelDragScroll _rightTopDragScroll = new();
    private readonly PanelDragScroll _rightBottomMailDragScroll = new();
    private readonly PanelDragScroll _rightBottomLogDragScroll = new();
    private readonly PanelDragScroll _inspectDragScroll = new();
    private readonly ResearchTreePanel _researchTree = new();
    private readonly ResearchTreeDragPan _researchDragPan = new();
    private readonly FendeZa.UI.Desktop.DesktopResearchSheet _desktopResearchSheet = new();
    private Rectangle _monitoringWallBtnRect = Rectangle.Empty;
    private Rectangle _riotSuppressRect = Rectangle.Empty;
    private Rectangle _sopExportBtnRect = Rectangle.Empty;
    // The selected SCP card's buttons where DrawContainment last drew them (empty when not drawn):
    // 执行收容规程 or 封存/复位, and 部署临时封锁圈. UpdateContainment hit-tests these.
    private Rectangle _scpProcedureBtnRect = Rectangle.Empty;
    private Rectangle _scpCordonBtnRect = Rectangle.Empty;
    private Rectangle _altTestToggleRect = Rectangle.Empty;
    private readonly IncidentTimelineOverlay _incidentTimeline = new();
    private readonly AlertRulePopupOverlay _alertPopup = new();
    private readonly AccessibilityAnnouncementService _accessibility = new();
    private readonly MapBookmarkPanel _mapBookmarkPanel = new();
    private readonly ResearchDependencyOverlay _researchDependencyOverlay = new();
    private Rectangle _timelineBtnRect = Rectangle.Empty;
    /// <summary>
    /// Stays Empty until `DrawRoomRiskSection` first runs, and `UpdateRoomRiskPanel` ignores clicks
    /// on it while it is Empty.
    /// </summary>
    private Rectangle _roomRiskToggleRect = Rectangle.Empty;
    private Rectangle _bookmarkToggleRect = Rectangle.Empty;

    /// <summary>
    /// Handles input for the room-risk section: it flips the expanded flag on a toggle click and,
    /// while expanded, walks the ranked rooms and focuses the map on a clicked row. On return, `y`
    /// has advanced by one scaled row height per visible row, and is left unchanged when the
    /// section is collapsed.
    /// </summary>
    private void UpdateRoomRiskPanel(
        GameWorld world,
        Rectangle body,
        int padX,
        ref int y)
    {
        // The toggle is tested before the expanded check, so the click that expands the section
        // also lets rows be hit-tested in the same frame.
        if (!_roomRiskToggleRect.IsEmpty && _hit.Click(_roomRiskToggleRect))
        {
            _roomRiskPanelExpanded = !_roomRiskPanelExpanded;
        }

        if (!_roomRiskPanelExpanded)
        {
            return;
        }

        const int rowH = 34;
        // Up to 20 rooms are ranked, but at most 12 become clickable rows. For example, 20 ranked
        // rooms give 12 rows, advancing `y` by 12 × `S(34)`.
        var ranked = FendeZa.Core.Simulation.RoomRiskRankingQuery.GetRanked(world, 20);
        foreach (var row in ranked.Take(12))
        {
            int rowY = UiScale.S(rowH);
            // Each row spans the body width minus `padX` on both sides, starting at the running
            // `y`.
            var area = new Rectangle(body.X + padX, y, body.Width - padX * 2, rowY);
            if (_hit.Click(area))
            {
                OnFocusRoom?.Invoke(row.RoomId, row.Floor);
            }

            y += rowY;
        }
    }

    private int DrawRoomRiskSection(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world,
        int y)
    {
        int padX = UiScale.S(14);
        // Records the toggle rectangle so the Update pass can hit-test the button where it was
        // last drawn.
        _roomRiskToggleRect = new Rectangle(body.X + padX, y, UiScale.S(100), UiScale.S(24));
        _ui.DrawButton(
            sb,
            fonts,
            _roomRiskToggleRect,
            "全区风险 (F6)",
            _hit.Hover(_roomRiskToggleRect),
            pressed: _roomRiskPanelExpanded,
            enabled: true,
            accent: UiTheme.AccentAmber);
        y += UiScale.S(28);

        if (_roomRiskPanelExpanded)
        {
            // The list drawer returns the `y` below the drawn rows, which this method then returns
            // to its caller.
            y = RoomRiskPanel.DrawList(sb, fonts, _ui, body, world, y, padX, _hit, out _);
        }

        return y;
    }

    private int DrawMapBookmarkSection(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world,
        int y)
    {
        int padX = UiScale.S(14);
        _bookmarkToggleRect = new Rectangle(body.X + padX, y, UiScale.S(100), UiScale.S(24));
        _mapBookmarkPanel.DrawToggle(sb, fonts, _ui, _bookmarkToggleRect, _hit);
        y += UiScale.S(28);

        // The bookmark list is drawn only when settings are loaded, because the bookmarks live in
        // `_gameSettings.MapBookmarks`.
        if (_mapBookmarkPanel.IsExpanded && _gameSettings is not null)
        {
            y = _mapBookmarkPanel.DrawList(
                sb,
                fonts,
                _ui,
                body,
                world,
                _gameSettings.MapBookmarks,
                y,
                padX,
                _hit,
                out _);
        }

        return y;
    }

    private void UpdateMapBookmarkPanel(
        GameWorld world,
        Rectangle body,
        int padX,
        ref int y)
    {
        // With no settings loaded there are no bookmarks to act on, so the panel receives no
        // input.
        if (_gameSettings is null)
        {
            return;
        }

        // Hands the panel the current view floor, the map view centre and `FocusGrid` so it can
        // jump the map. Messages appear as 4-second status text, and changes raise
        // `OnSettingsChanged` so the bookmarks get persisted by whoever listens.
        _mapBookmarkPanel.Update(
            world,
            _gameSettings.MapBookmarks,
            _gameSettings.MapBookmarks,
            _hit,
            world.Site.ViewFloor,
            _mapViewCenterGrid,
            FocusGrid,
            msg => SetStatus(msg, 4f),
            () => OnSettingsChanged?.Invoke());
    }

    /// <summary>
    /// Draws the finance waterfall section: a toggle, three mode buttons when expanded, an optional
    /// history caption, and a chart 140 scaled pixels tall. It returns the `y` below everything
    /// drawn, or just below the toggle when collapsed.
    /// </summary>
    private int DrawFinanceWaterfallSection(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world,
        int y,
        int w)
    {
        // Button rectangles come from the same finance layout that `UpdateFinanceWaterfall`
        // receives, so drawn buttons and clickable areas coincide.
        var layout = BuildFinanceLayout(body, world, true);
        _ui.DrawButton(
            sb,
            fonts,
            layout.FinanceWaterfallToggleRect,
            _financeWaterfallExpanded ? "月结瀑布图 ▲" : "月结瀑布图 ▼",
            _hit.Hover(layout.FinanceWaterfallToggleRect),
            pressed: _financeWaterfallExpanded,
            enabled: true,
            accent: UiTheme.AccentBlue);
        y += UiScale.S(28);

        if (!_financeWaterfallExpanded)
        {
            return y;
        }

        // Modes are 0 for the live projection, 1 for last month's settlement and 2 for the history
        // browser; the pressed state marks the active one.
        _ui.DrawButton(
            sb,
            fonts,
            layout.FinanceWaterfallModeProjectedRect,
            "本月预测",
            _hit.Hover(layout.FinanceWaterfallModeProjectedRect),
            pressed: _financeWaterfallMode == 0,
            enabled: true,
            accent: UiTheme.AccentGreen);
        _ui.DrawButton(
            sb,
            fonts,
            layout.FinanceWaterfallModeLastRect,
            "上月实际",
            _hit.Hover(layout.FinanceWaterfallModeLastRect),
            pressed: _financeWaterfallMode == 1,
            enabled: true,
            accent: UiTheme.AccentAmber);
        _ui.DrawButton(
            sb,
            fonts,
            layout.FinanceWaterfallModeHistoryRect,
            "历史",
            _hit.Hover(layout.FinanceWaterfallModeHistoryRect),
            pressed: _financeWaterfallMode == 2,
            enabled: true,
            accent: UiTheme.AccentPurple);
        y += UiScale.S(28);

        if (_financeWaterfallMode == 2 && world.SettlementHistory.Count > 0)
        {
            // The stored index is clamped to the current history length. With 5 records and an
            // index of 7, `idx` becomes 4.
            int idx = Math.Clamp(_financeHistoryIndex, 0, world.SettlementHistory.Count - 1);
            // Indexes from the end, so `idx` 0 is the newest record. With 5 records and `idx` 4,
            // `^5` picks element 0, the oldest, and the caption reads 5/5.
            var margin = world.SettlementHistory[^(idx + 1)];
            var ft = fonts.Tiny ?? fonts.Primary;
            ft?.DrawText(sb, $"历史记录 · 第 {margin.GameDay} 日（{idx + 1}/{world.SettlementHistory.Count}）",
                new Vector2(body.X + UiScale.S(14), y),
                UiTheme.TextMuted,
                0,
                default,
                null,
                0,
                0,
                0,
                FontStashSharp.TextStyle.None,
                FontStashSharp.FontSystemEffect.None);
            y += UiScale.S(18);
        }

        var waterfallRect = new Rectangle(body.X + UiScale.S(8), y, w - UiScale.S(16), UiScale.S(140));
        FinanceWaterfallChart.Draw(sb, fonts, _ui, waterfallRect, GetFinanceWaterfallSteps(world));
        // Skips the chart height plus an 8-pixel (scaled) gap below it.
        return y + UiScale.S(140) + UiScale.S(8);
    }

    /// <summary>
    /// Picks the chart data for the active mode. Mode 2 with an empty history, and any unknown mode
    /// value, fall through to the live projection, so the chart always has data to draw.
    /// </summary>
    private WaterfallStep[] GetFinanceWaterfallSteps(GameWorld world) => _financeWaterfallMode switch
    {
        1 => FinanceWaterfallBuilder.BuildFromLastSettlement(world),
        2 when world.SettlementHistory.Count > 0 =>
            FinanceWaterfallBuilder.BuildFromRecord(world.SettlementHistory[^(Math.Clamp(_financeHistoryIndex, 0, world.SettlementHistory.Count - 1) + 1)]),
        _ => FinanceWaterfallBuilder.BuildFromLive(world),
    };

    /// <summary>
    /// Handles clicks in the finance waterfall section. Only one mode change is applied per frame,
    /// because each mode click returns at once. The history cycle button works only in mode 2.
    /// </summary>
    private void UpdateFinanceWaterfall(FinanceLayout layout, GameWorld world)
    {
        if (_hit.Click(layout.FinanceWaterfallToggleRect))
        {
            _financeWaterfallExpanded = !_financeWaterfallExpanded;
            if (_financeWaterfallExpanded)
            {
                // Called only on the collapsed-to-expanded transition; the system's own method
                // decides whether a broadcast actually happens.
                FinanceWaterfallBroadcastSystem.TryBroadcastOnFirstExpand(world);
            }

            SetStatus(_financeWaterfallExpanded ? "已展开月结瀑布图" : "已收起月结瀑布图", 4f);
        }

        if (!_financeWaterfallExpanded)
        {
            return;
        }

        if (_hit.Click(layout.FinanceWaterfallModeProjectedRect))
        {
            _financeWaterfallMode = 0;
            return;
        }

        if (_hit.Click(layout.FinanceWaterfallModeLastRect))
        {
            _financeWaterfallMode = 1;
            return;
        }

        if (_hit.Click(layout.FinanceWaterfallModeHistoryRect))
        {
            _financeWaterfallMode = 2;
            return;
        }

        // Short-circuit order means the modulo below runs only when the history is non-empty, so
        // it never divides by zero.
        if (_financeWaterfallMode == 2 && _hit.Click(layout.FinanceWaterfallHistoryCycleRect) && world.SettlementHistory.Count > 0)
        {
            // Steps to the next older record and wraps around. With 3 records, index 2 goes to 0,
            // which is the newest again.
            _financeHistoryIndex = (_financeHistoryIndex + 1) % world.SettlementHistory.Count;
        }
    }

    /// <summary>
    /// Copies the three visual flags from the saved settings into the live visual settings. Custom
    /// alert rules are not part of this copy. When no visual settings are attached, it does
    /// nothing.
    /// </summary>
    private void SyncInformationControlSettings(GameSettings settings)
    {
        if (_visualSettings is null)
        {
            return;
        }

        _visualSettings.HighContrastAlertsEnabled = settings.HighContrastAlertsEnabled;
        _visualSettings.CognitiveHazardEffectsEnabled = settings.CognitiveHazardEffectsEnabled;
        _visualSettings.ColorblindZonePatternsEnabled = settings.ColorblindZonePatternsEnabled;
    }

    /// <summary>
    /// Handles the information-control buttons. The three visual toggles flip the live value,
    /// mirror it into `_gameSettings`, raise `OnSettingsChanged` and show a 4-second status. The
    /// rule buttons act on `world.AlertRules` directly. Nothing happens unless both settings
    /// objects exist.
    /// </summary>
    private void UpdateInformationControlSettings(
        Rectangle body,
        GameWorld world,
        SettingsLayout layout)
    {
        if (_visualSettings is null || _gameSettings is null)
        {
            return;
        }

        if (_hit.Click(layout.HighContrastRect))
        {
            _visualSettings.HighContrastAlertsEnabled = !_visualSettings.HighContrastAlertsEnabled;
            _gameSettings.HighContrastAlertsEnabled = _visualSettings.HighContrastAlertsEnabled;
            OnSettingsChanged?.Invoke();
            SetStatus(_visualSettings.HighContrastAlertsEnabled ? "高对比警报：开" : "高对比警报：关", 4f);
        }

        if (_hit.Click(layout.CustomAlertsRect))
        {
            _gameSettings.CustomAlertRulesEnabled = !_gameSettings.CustomAlertRulesEnabled;
            // Custom alert rules are stored in the saved settings and also pushed onto the world,
            // which reads its own copy.
            world.CustomAlertRulesEnabled = _gameSettings.CustomAlertRulesEnabled;
            OnSettingsChanged?.Invoke();
            SetStatus(_gameSettings.CustomAlertRulesEnabled ? "自定义告警：开" : "自定义告警：关", 4f);
        }

        if (_hit.Click(layout.ColorblindPatternsRect))
        {
            _visualSettings.ColorblindZonePatternsEnabled = !_visualSettings.ColorblindZonePatternsEnabled;
            _gameSettings.ColorblindZonePatternsEnabled = _visualSettings.ColorblindZonePatternsEnabled;
            OnSettingsChanged?.Invoke();
            SetStatus(_visualSettings.ColorblindZonePatternsEnabled ? "色盲分区图案：开" : "色盲分区图案：关", 4f);
        }

        if (_hit.Click(layout.AddAlertPresetRect))
        {
            AddAlertPreset(world);
        }

        if (_hit.Click(layout.ToggleAlertRuleRect) && world.AlertRules.Count > 0)
        {
            // The modulo keeps a stale selection in range: with 3 rules and a selected index of 5,
            // rule 2 is toggled. The rule object is changed in place inside the world's list.
            var rule = world.AlertRules[_selectedAlertRuleIndex % world.AlertRules.Count];
            rule.Enabled = !rule.Enabled;
            SetStatus($"{rule.Name}：{(rule.Enabled ? "启用" : "禁用")}", 4f);
        }

        if (_hit.Click(layout.CycleAlertRuleRect) && world.AlertRules.Count > 0)
        {
            // Advances the selection and wraps. With 2 rules, index 1 goes back to 0.
            _selectedAlertRuleIndex = (_selectedAlertRuleIndex + 1) % world.AlertRules.Count;
            SetStatus($"编辑规则：{world.AlertRules[_selectedAlertRuleIndex].Name}", 4f);
        }
    }

    /// <summary>
    /// Adds the first default preset whose name is not already used by an existing rule, so names
    /// act as the duplicate check. The list is capped at 8 rules.
    /// </summary>
    private void AddAlertPreset(GameWorld world)
    {
        if (world.AlertRules.Count >= 8)
        {
            SetStatus("最多 8 条自定义告警。", 4f);
            return;
        }

        // A fresh set of defaults is created on each call, and the world's rules are scanned for
        // each candidate until one has an unused name.
        var candidate = AlertRulePresets.CreateDefaults()
            .FirstOrDefault(preset => world.AlertRules.All(rule => rule.Name != preset.Name));
        if (candidate is null)
        {
            SetStatus("所有预设规则已添加。", 4f);
            return;
        }

        // The new rule gets its own `AlertConditionGroup` holding the preset's primary and
        // secondary conditions. It always starts enabled, whatever the preset's own flag is.
        world.AlertRules.Add(new AlertRuleDefinition
        {
            Name = candidate.Name,
            Enabled = true,
            Conditions = new AlertConditionGroup
            {
                Primary = candidate.Conditions.Primary,
                Secondary = candidate.Conditions.Secondary,
            },
            CooldownMinutes = candidate.CooldownMinutes,
        });
        SetStatus($"已添加告警规则：{candidate.Name}", 4f);
    }

    /// <summary>
    /// Draws the information-control buttons with labels that reflect the current state, plus a
    /// line previewing the latest screen-reader text. Like its Update counterpart, it draws nothing
    /// unless both settings objects exist.
    /// </summary>
    private void DrawInformationControlSettings(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        SettingsLayout layout)
    {
        if (_visualSettings is null || _gameSettings is null)
        {
            return;
        }

        _ui.DrawButton(
            sb,
            fonts,
            layout.HighContrastRect,
            _visualSettings.HighContrastAlertsEnabled ? "高对比警报：开" : "高对比警报：关",
            _hit.Hover(layout.HighContrastRect),
            pressed: false,
            enabled: true,
            accent: _visualSettings.HighContrastAlertsEnabled ? Color.Yellow : UiTheme.TextMuted);
        _ui.DrawButton(
            sb,
            fonts,
            layout.CustomAlertsRect,
            _gameSettings.CustomAlertRulesEnabled ? "自定义告警：开" : "自定义告警：关",
            _hit.Hover(layout.CustomAlertsRect),
            pressed: false,
            enabled: true,
            accent: UiTheme.AccentAmber);
        _ui.DrawButton(
            sb,
            fonts,
            layout.ColorblindPatternsRect,
            _visualSettings.ColorblindZonePatternsEnabled ? "色盲分区图案：开" : "色盲分区图案：关",
            _hit.Hover(layout.ColorblindPatternsRect),
            pressed: false,
            enabled: true,
            accent: UiTheme.AccentBlue);
        _ui.DrawButton(
            sb,
            fonts,
            layout.AddAlertPresetRect,
            "添加告警预设",
            _hit.Hover(layout.AddAlertPresetRect),
            pressed: false,
            enabled: true,
            accent: UiTheme.AccentBlue);
        // Uses the same modulo as the Update pass, so the label names the rule that the toggle
        // button will act on.
        string selectedRuleLabel = world.AlertRules.Count == 0
            ? "告警规则：无"
            : $"规则：{world.AlertRules[_selectedAlertRuleIndex % world.AlertRules.Count].Name}";
        _ui.DrawButton(
            sb,
            fonts,
            layout.CycleAlertRuleRect,
            selectedRuleLabel,
            _hit.Hover(layout.CycleAlertRuleRect),
            pressed: false,
            enabled: true,
            accent: UiTheme.BgNavTab);
        _ui.DrawButton(
            sb,
            fonts,
            layout.ToggleAlertRuleRect,
            "切换启用",
            _hit.Hover(layout.ToggleAlertRuleRect),
            pressed: false,
            enabled: world.AlertRules.Count > 0,
            accent: UiTheme.BgNavTab);
        var tinyOrPrimary = fonts.Tiny ?? fonts.Primary;
        // The preview sits at the left edge of the high-contrast button, at the layout's preview
        // row.
        tinyOrPrimary?.DrawText(
            sb,
            $"读屏摘要：{_accessibility.LatestPlainText}",
            new Vector2(layout.HighContrastRect.X, layout.AccessibilityPreviewY),
            UiTheme.TextMuted,
            0,
            default,
            null,
            0,
            0,
            0,
            FontStashSharp.TextStyle.None,
            FontStashSharp.FontSystemEffect.None);
    }

    /// <summary>
    /// 设置场景滚动裁切钩子：提交 ScissorScope，由游戏场景注入渲染后端管理。
    /// </summary>
    public void SetScissorScope(IRenderScissorScope scope)
    {
        // If `null` is passed here, `WithPanelScissor` falls back to ending and restarting the
        // sprite batch itself.
        _scissorScope = scope;
    }

    /// <summary>Enqueues all UI drawing through <see cref="RenderQueue"/>.</summary>
    public void EnqueueDraws(
        RenderQueue queue,
        FontSet fonts,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        Rectangle mapViewport,
        Matrix mapTransform,
        int screenWidth,
        int screenHeight)
    {
        // The mobile path receives the map viewport and transform from the caller. The desktop
        // path takes its map viewport from the desktop shell layout instead.
        if (GamePlatform.IsMobile)
        {
            EnqueueMobileDraws(queue, fonts, world, build, modLoader, mapViewport, mapTransform, screenWidth, screenHeight);
            return;
        }

        EnqueueDesktopDraws(queue, fonts, world, build, modLoader, screenWidth, screenHeight);
    }

    /// <summary>
    /// Rebuilds the desktop layout for the current screen size, then queues each part with rising
    /// `order` values 0–17 across the chrome, panel, foreground and modal layers. Whether the
    /// research sheet, toast, audio confirm dialog and cognitive overlay are queued is decided at
    /// the moment of queuing.
    /// </summary>
    private void EnqueueDesktopDraws(
        RenderQueue queue,
        FontSet fonts,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        int screenWidth,
        int screenHeight)
    {
        // `_currentFonts` is set only while this method queues work, and it is cleared at the end.
        _currentFonts = fonts;
        _desktopShell.RebuildLayout(screenWidth, screenHeight);
        var layout = _desktopShell.Layout;

        queue.Enqueue(RenderLayer.UiChrome, sb => DrawTopBar(sb, fonts, world, screenWidth, screenHeight), order: 0);
        queue.Enqueue(RenderLayer.UiChrome, sb => _desktopShell.DrawPanelChrome(sb, fonts, _hit), order: 1);
        queue.Enqueue(RenderLayer.UiPanels, sb => DrawLeftTopDepartmentPanel(sb, fonts, world, build, modLoader, layout), order: 2);
        queue.Enqueue(RenderLayer.UiPanels, sb => DrawLeftBottomInspectPanel(sb, fonts, world, layout), order: 3);
        queue.Enqueue(RenderLayer.UiPanels, sb => DrawRightTopBriefingPanel(sb, fonts, world, layout), order: 4);
        queue.Enqueue(RenderLayer.UiPanels, sb => DrawRightBottomCommPanel(sb, fonts, world, layout), order: 5);
        if (_desktopResearchSheet.IsOpen)
        {
            queue.Enqueue(RenderLayer.UiPanels, sb => DrawDesktopResearchSheet(sb, fonts, world, layout), order: 6);
        }

        if (StatusMessage is not null)
        {
            queue.Enqueue(RenderLayer.UiForeground, sb =>
            {
                var rp = layout.MapViewport;
                // The toast is at most 420 scaled pixels wide and keeps 20 pixels of margin on
                // each side. At scale 1, a 300-pixel viewport gives a width of 260.
                int w = Math.Min(UiScale.S(420), rp.Width - UiScale.S(40));
                var stripRect = new Rectangle(rp.X + UiScale.S(20), rp.Bottom - UiScale.S(52), w, UiScale.S(38));
                _ui.DrawToast(sb, fonts, stripRect, StatusMessage, UiTheme.AccentBlue);
            }, order: 7);
        }

        var mapRect = layout.MapViewport;
        // The null-conditional calls mean a missing overlay or banner draws nothing instead of
        // throwing.
        queue.Enqueue(RenderLayer.UiForeground, sb => _cassieOverlay?.Draw(sb, fonts, mapRect, world), order: 8);
        queue.Enqueue(RenderLayer.UiForeground, sb => _warheadBanner?.Draw(sb, fonts, mapRect, world), order: 9);
        queue.Enqueue(RenderLayer.UiForeground, sb => DrawMapOverlay(sb, fonts, world, build, mapRect), order: 10);
        queue.Enqueue(RenderLayer.UiForeground, sb => DrawOutcomeOverlay(sb, fonts, world, screenWidth, screenHeight), order: 11);
        queue.Enqueue(RenderLayer.Modal, sb => _mailReader.Draw(sb, fonts, _hit, screenWidth, screenHeight), order: 12);
        queue.Enqueue(RenderLayer.Modal, sb => _memeticReader.Draw(sb, fonts, screenWidth, screenHeight), order: 13);
        if (_memeticAudioConfirm.IsOpen)
        {
            queue.Enqueue(RenderLayer.Modal, sb => _memeticAudioConfirm.Draw(sb, fonts, screenWidth, screenHeight), order: 14);
        }

        if (_visualSettings is not null)
        {
            // The cognitive overlay covers the whole screen and is queued only when visual
            // settings exist, because its draw call needs them.
            queue.Enqueue(
                RenderLayer.Modal,
                sb => _cognitiveOverlay?.Draw(sb, world, new Rectangle(0, 0, screenWidth, screenHeight), _visualSettings),
                order: 15);
        }

        queue.Enqueue(RenderLayer.Modal, sb => _monitoringWall.Draw(sb, fonts, screenWidth, screenHeight), order: 16);
        queue.Enqueue(RenderLayer.Modal, sb => DrawInformationControlOverlays(sb, fonts, world, screenWidth, screenHeight), order: 17);
        _currentFonts = null;
    }

    /// <summary>
    /// On mobile, all drawing is a single chrome-layer entry that delegates to `DrawMobile`.
    /// </summary>
    private void EnqueueMobileDraws(
        RenderQueue queue,
        FontSet fonts,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        Rectangle mapViewport,
        Matrix mapTransform,
        int screenWidth,
        int screenHeight) =>
        queue.Enqueue(
            RenderLayer.UiChrome,
            sb => DrawMobile(sb, fonts, world, build, modLoader, mapViewport, mapTransform, screenWidth, screenHeight),
            order: 0);

    /// <summary>
    /// 在给定屏幕矩形内、局部裁切坐标系下绘制面板内容（滚动条/列表超出面板部分会被裁掉）。
    /// 优先走渲染后端注入的 <see cref="IRenderScissorScope"/>。
    /// </summary>
    private void WithPanelScissor(SpriteBatch sb, Rectangle scissor, Action drawContent)
    {
        if (_scissorScope is not null)
        {
            _scissorScope.WithScissor(sb, scissor, drawContent);
            return;
        }

        // Fallback path: the batch must already be begun on entry, and it is left begun on exit.
        // The device scissor is saved first so it can be restored afterwards.
        var device = sb.GraphicsDevice;
        var previousRect = device.ScissorRectangle;
        device.ScissorRectangle = scissor;
        // Ending the batch first flushes sprites queued so far, so they are not clipped by the new
        // rectangle.
        sb.End();
        // Restarts with the scissor rasterizer, so only `drawContent`'s sprites are clipped.
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, ScissorRasterizer);
        drawContent();
        // This End flushes the clipped content before the batch reopens without the scissor
        // rasterizer.
        sb.End();
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
        // Restoring the saved rectangle leaves later scissor users unaffected by this panel.
        device.ScissorRectangle = previousRect;
    }
}
