/*
 * Runs one frame of UI input for either the desktop or the mobile shell, and the two paths share
 * the same start. Hit testing begins, the status and mail-highlight timers advance, and then a
 * chain of modal overlays is checked in a fixed priority order. The first overlay that is open
 * takes the whole frame and returns early. Past that chain, a tab change resets scroll state, and
 * each scrollable region gets its maximum from measured content height, then wheel and drag input,
 * then a clamp. Panel click handlers run afterwards, and only when their region is not being
 * drag-scrolled.
 */
using FontStashSharp;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Build;
using FendeZa.Core.Modding;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Platform;
using System;
using System.Linq;
using FendeZa.UI.Desktop;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

/// <summary>
/// 游戏 UI：桌面外壳与移动端外壳。
/// </summary>
public sealed partial class GameUi
{
    /// <summary>
    /// Keyboard state from the last frame that sampled it. Overlays compare it with the current
    /// state to see key presses as transitions. Frames that return at the memetic audio confirm
    /// dialog do not sample the keyboard, so this keeps its older value across them.
    /// </summary>
    private KeyboardState _prevKeyboard;

    /// <summary>
    /// Desktop frame update. Every early return below means the overlay ahead of it owns all input
    /// for this frame, so panels, scroll regions and world-facing buttons see nothing.
    /// </summary>
    public void Update(
        Microsoft.Xna.Framework.GameTime time,
        FontSet fonts,
        int screenWidth,
        int screenHeight,
        MouseState mouse,
        MouseState prevMouse,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        Microsoft.Xna.Framework.Rectangle mapViewport,
        Microsoft.Xna.Framework.Matrix mapTransform,
        Action onSave,
        Action onLoad,
        Action onOpenModsFolder)
    {
        // Mobile hands the whole frame to UpdateMobile, so none of the desktop code below runs
        // there.
        if (GamePlatform.IsMobile)
        {
            UpdateMobile(time, fonts, screenWidth, screenHeight, mouse, prevMouse, world, build, modLoader, mapViewport, mapTransform, onSave, onLoad, onOpenModsFolder);
            return;
        }

        _currentFonts = fonts;
        // Every Click query this frame, from overlays and panels alike, depends on this call
        // coming first.
        _hit.BeginFrame(mouse, prevMouse);
        _updateWorld = world;
        // The layout is rebuilt each frame before it is read, so the panel rects follow the
        // current screen size.
        _desktopShell.RebuildLayout(screenWidth, screenHeight);
        var shell = _desktopShell.Layout;
        // The status message counts down in seconds and clears once the timer reaches zero or
        // below. For example, SetStatus(msg, 4f) at 60 frames per second clears after about 240
        // frames.
        if (_statusTimer > 0)
        {
            _statusTimer -= (float)time.ElapsedGameTime.TotalSeconds;
            if (_statusTimer <= 0) StatusMessage = null;
        }

        // This timer only accumulates, and it does so even on frames that an overlay below
        // consumes.
        _mailHighlightTimer += (float)time.ElapsedGameTime.TotalSeconds;
        TickInformationControl(world);
        UpdateMemeticAudioPrompts(world, mouse, prevMouse, screenWidth, screenHeight, fonts);

        // The memetic audio confirm dialog is the top-priority modal. While it is open it consumes
        // the frame before the keyboard is sampled.
        if (_memeticAudioConfirm.IsOpen)
        {
            var memPrompt = _memeticAudioConfirm.Update(mouse, prevMouse, screenWidth, screenHeight, fonts);
            // On confirm, a pending safe-mode request enables safe mode, marks the prompt
            // acknowledged, notifies the settings listener and shows a status line. Without a
            // pending request the prompt is only acknowledged. With null settings the dialog just
            // closes.
            if (memPrompt == ConfirmDialogResult.Confirmed)
            {
                if (_pendingMemeticSafeModeEnable && _gameSettings != null)
                {
                    _gameSettings.MemeticResearchAudioSafeModeEnabled = true;
                    _gameSettings.MemeticResearchAudioPromptAcknowledged = true;
                    OnSettingsChanged?.Invoke();
                    SetStatus("模因研究音频安全：已启用。", 4f);
                }
                else if (_gameSettings != null)
                {
                    _gameSettings.MemeticResearchAudioPromptAcknowledged = true;
                }

                _pendingMemeticSafeModeEnable = false;
                _memeticAudioConfirm.Close();
            }
            else if (memPrompt == ConfirmDialogResult.Cancelled)
            {
                // Cancelling still marks the prompt acknowledged, so it counts as answered without
                // turning safe mode on.
                _pendingMemeticSafeModeEnable = false;
                if (_gameSettings != null)
                    _gameSettings.MemeticResearchAudioPromptAcknowledged = true;
                _memeticAudioConfirm.Close();
            }

            return;
        }

        // The memetic reader samples the keyboard itself so it receives press edges, and it keeps
        // _prevKeyboard current while it owns the frame.
        if (_memeticReader.IsOpen)
        {
            var rKeyboard = Keyboard.GetState();
            var rKeyboardPrev = _prevKeyboard;
            _prevKeyboard = rKeyboard;
            _memeticReader.Update(_hit, rKeyboard, rKeyboardPrev, mouse, prevMouse, screenWidth, screenHeight);
            return;
        }

        // From here the keyboard is sampled once, and that one state is shared by every remaining
        // overlay.
        var keyboard = Keyboard.GetState();
        var keyboardPrev = _prevKeyboard;
        _prevKeyboard = keyboard;
        // The order of these checks sets overlay priority: incident timeline, research dependency
        // overlay, alert popup, monitoring wall, mail reader, then milestone overlay.
        if (_incidentTimeline.IsOpen)
        {
            _incidentTimeline.Update(_hit, keyboard, keyboardPrev);
            return;
        }

        if (_researchDependencyOverlay.IsOpen)
        {
            _researchDependencyOverlay.Update(_hit, screenWidth, screenHeight);
            return;
        }

        if (_alertPopup.IsVisible)
        {
            _alertPopup.Update(_hit, world);
            return;
        }

        if (_monitoringWall.IsOpen)
        {
            _monitoringWall.Update(time, _hit, keyboard, keyboardPrev, mouse, prevMouse, screenWidth, screenHeight);
            return;
        }

        if (_mailReader.IsOpen)
        {
            // The mail reader reports an intent, and HandleMailReaderUpdate applies that intent to
            // the world.
            var intent = _mailReader.Update(_hit, mouse, prevMouse, screenWidth, screenHeight);
            HandleMailReaderUpdate(intent, world);
            return;
        }

        // A true result means the milestone overlay consumed the frame.
        if (TryHandleMilestoneOverlay(world))
        {
            _currentFonts = null;
            return;
        }

        // On a tab change, every scroll offset and drag state is zeroed so the new tab opens at
        // its top, and any pending CASSIE confirmation is dropped. This fires whenever ActiveTab
        // differs from _prevTab, whoever set it. A tab switched by the navigation further down is
        // therefore reset on the next frame.
        if (ActiveTab != _prevTab)
        {
            _scrollOffset = 0;
            _personnelScrollX = 0;
            _rightTopScrollOffset = 0;
            _rightBottomMailScrollOffset = 0;
            _rightBottomLogScrollOffset = 0;
            _inspectScrollY = 0;
            _prevTab = ActiveTab;
            _cassiePendingConfirmId = null;
            _panelDragScroll.Reset();
            _rightTopDragScroll.Reset();
            _rightBottomMailDragScroll.Reset();
            _rightBottomLogDragScroll.Reset();
            _inspectDragScroll.Reset();
            _researchDragPan.Reset();
            _researchTree.ResetScroll();
            // Research sheet visibility follows the active tab, so setting ActiveTab by any route
            // opens or closes the sheet.
            if (ActiveTab == DepartmentTab.Research)
                _desktopResearchSheet.Open();
            else
                _desktopResearchSheet.Close();
        }

        _desktopShell.Update((float)time.ElapsedGameTime.TotalSeconds, _hit);
        // ConsumeSettingsDirty runs first in the condition, so the dirty flag is cleared every
        // frame even when there are no settings or no listener.
        if (_desktopShell.ConsumeSettingsDirty() && _gameSettings != null && OnSettingsChanged != null)
            OnSettingsChanged.Invoke();

        UpdateNavigationDesktop(shell, world);

        var content = shell.LeftTopContentBody;
        var leftTopScrollArea = GetLeftTopScrollArea(shell);
        var researchLayout = _desktopResearchSheet.Compute(shell);
        // A sheet drag-resize consumes the rest of the frame, so the drag is not also read as
        // scrolling or clicks.
        if (_desktopResearchSheet.HandleDragResize(researchLayout, mouse, prevMouse))
        {
            _currentFonts = null;
            return;
        }
        // Closing the research sheet returns the UI to the Briefing tab.
        if (_desktopResearchSheet.HandleCloseClick(researchLayout, _hit))
            SetActiveTab(DepartmentTab.Briefing);
        // Research scrolls only vertically in the compact left panel. A horizontal maximum of 0
        // keeps _personnelScrollX from moving.
        if (ActiveTab == DepartmentTab.Research)
        {
            var maxScroll = GetResearchCompactMaxScroll(content, world);
            HandleScroll(leftTopScrollArea, mouse, prevMouse, maxScroll);
            _panelDragScroll.Update(leftTopScrollArea, mouse, prevMouse, ref _scrollOffset, maxScroll, ref _personnelScrollX, 0);
            // Clamping after both wheel and drag keeps the offset within range when content
            // shrinks between frames.
            _scrollOffset = Math.Min(_scrollOffset, maxScroll);
        }
        else
        {
            var maxScroll = GetPanelMaxScroll(content, world, modLoader);
            // Only Personnel has a horizontal scroll axis; every other tab passes 0.
            var maxScrollX = ActiveTab == DepartmentTab.Personnel ? GetPersonnelMaxScrollX(content, world) : 0;
            HandleScroll(leftTopScrollArea, mouse, prevMouse, maxScroll, maxScrollX);
            _panelDragScroll.Update(leftTopScrollArea, mouse, prevMouse, ref _scrollOffset, maxScroll, ref _personnelScrollX, maxScrollX);
            _scrollOffset = Math.Min(_scrollOffset, maxScroll);
            _personnelScrollX = Math.Min(_personnelScrollX, maxScrollX);
        }

        var rightTop = shell.RightTopContent;
        var rtMax = GetRightTopBriefingMaxScroll(rightTop, world);
        HandleScrollInRect(rightTop, mouse, prevMouse, ref _rightTopScrollOffset, rtMax);
        // A throwaway horizontal offset for the regions below, which scroll only vertically. Their
        // horizontal maximum is always 0.
        var unusedX = 0;
        // Each right-side region follows the same sequence: wheel, then drag, then clamp to its
        // own measured maximum.
        _rightTopDragScroll.Update(rightTop, mouse, prevMouse, ref _rightTopScrollOffset, rtMax, ref unusedX, 0);
        _rightTopScrollOffset = Math.Min(_rightTopScrollOffset, rtMax);
        var rightBottomMail = shell.RightBottomMailContent;
        var rightBottomLog = shell.RightBottomLogContent;
        var rbMailMax = GetRightBottomMailMaxScroll(rightBottomMail, world);
        var rbLogMax = GetRightBottomLogMaxScroll(rightBottomLog, world);
        HandleScrollInRect(rightBottomMail, mouse, prevMouse, ref _rightBottomMailScrollOffset, rbMailMax);
        HandleScrollInRect(rightBottomLog, mouse, prevMouse, ref _rightBottomLogScrollOffset, rbLogMax);
        _rightBottomMailDragScroll.Update(rightBottomMail, mouse, prevMouse, ref _rightBottomMailScrollOffset, rbMailMax, ref unusedX, 0);
        _rightBottomMailScrollOffset = Math.Min(_rightBottomMailScrollOffset, rbMailMax);
        _rightBottomLogDragScroll.Update(rightBottomLog, mouse, prevMouse, ref _rightBottomLogScrollOffset, rbLogMax, ref unusedX, 0);
        _rightBottomLogScrollOffset = Math.Min(_rightBottomLogScrollOffset, rbLogMax);

        var leftBottom = shell.LeftBottomBody;
        // The inspect maximum is measured with the current fonts, because the height of the docked
        // inspect content depends on text metrics.
        var inspectMax = GetInspectMaxScroll(fonts, leftBottom, world);
        HandleScrollInRect(leftBottom, mouse, prevMouse, ref _inspectScrollY, inspectMax);
        _inspectDragScroll.Update(leftBottom, mouse, prevMouse, ref _inspectScrollY, inspectMax, ref unusedX, 0);
        _inspectScrollY = Math.Min(_inspectScrollY, inspectMax);

        // Research tree input targets the sheet's content body, not the left panel, and runs only
        // while the sheet is visible.
        if (researchLayout.IsVisible)
            UpdateResearchInput(researchLayout.ContentBody, mouse, prevMouse, world);

        _cassieOverlay?.Update(time, world);
        _warheadBanner?.Update(time, world);
        if (_visualSettings != null)
            _cognitiveOverlay?.Update(world, (float)time.ElapsedGameTime.TotalSeconds, _visualSettings);
        SyncViewFloorSelection(world);
        UpdateTopBarTimeScale(screenWidth, screenHeight, world);
        UpdateFloorSwitcher(screenWidth, screenHeight, world);

        // The docked inspect panels are skipped during a drag scroll, so the drag gesture is not
        // also read as clicks on their buttons.
        if (!_inspectDragScroll.IsScrolling)
        {
            // These callbacks are reassigned every frame and capture this frame's world. The test
            // runs with manual: false, and either outcome is reported through the status line.
            _entityInspect.RequestExecuteDClassTest = scpId =>
            {
                if (DClassTestScheduleSystem.TryExecuteTest(world, scpId, manual: false))
                    SetStatus("D 级测试已完成。", 4f);
                else
                    SetStatus("无法执行测试（检查劳务开关、D 级编制与到期状态）。", 4f);
            };
            _entityInspect.RequestStart087Descent = scpId =>
            {
                // The containment room is the first room whose AssignedScpId matches. With no such
                // room, the descent cannot start and the status line explains why.
                var containment = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scpId);
                if (containment == null)
                {
                    SetStatus("须先将 SCP-087 分配至收容单元。", 4f);
                    return;
                }

                if (Scp087DescentSystem.TryStartDescent(world, containment))
                    SetStatus("087 下行探索已开始。", 4f);
                else
                    SetStatus("无法开始探索（检查 D 级编制与单元供电）。", 4f);
            };
            _entityInspect.RequestAbort087Descent = () =>
            {
                if (Scp087DescentSystem.TryAbortDescent(world))
                    SetStatus("087 探索已终止并召回。", 4f);
            };
            _entityInspect.RequestOpenMonitoringWall = () => ToggleMonitoringWall(world);
            _roomInspect.UpdateDocked(_hit, world, _inspectScrollY);
            _entityInspect.UpdateDocked(_hit, world, _inspectScrollY);
        }

        // The left panel's tab comes from GetDesktopLeftPanelTab. Briefing has no left-panel input
        // here, and Research is handled through the sheet, so both are skipped.
        var panelDragging = _panelDragScroll.IsScrolling;
        var panelTab = GetDesktopLeftPanelTab(ActiveTab);

        if (!panelDragging && ActiveTab != DepartmentTab.Research)
        {
            switch (panelTab)
            {
                case DepartmentTab.Briefing:
                    break;
                case DepartmentTab.Finance:
                UpdateFinance(content, world);
                    break;
                case DepartmentTab.Ethics:
                UpdateEthics(content, world);
                    break;
                case DepartmentTab.Personnel:
                UpdatePersonnel(content, world);
                    break;
                case DepartmentTab.Build:
                UpdateBuild(content, world, build);
                    break;
                case DepartmentTab.Containment:
                UpdateContainment(content, world, build);
                    break;
                case DepartmentTab.Cassie:
                UpdateCassie(content, world);
                    break;
                case DepartmentTab.Settings:
                UpdateSettings(content, onSave, onLoad, world);
                    break;
                case DepartmentTab.Mods:
                UpdateMods(content, modLoader, onOpenModsFolder);
                    break;
            }
        }

        // Each right-side panel takes clicks only while its own region is not being drag-scrolled.
        if (!_rightTopDragScroll.IsScrolling)
            UpdateRightTopBriefingPanel(shell.RightTopContent, world);
        if (!_rightBottomMailDragScroll.IsScrolling)
            UpdateRightBottomMailPanel(shell.RightBottomMailContent, world);
    }

    /// <summary>
    /// Mobile frame update. It follows the desktop overlay chain, then routes panel input through
    /// the bottom sheet instead of fixed desktop regions. It clears _currentFonts on its late
    /// exits, since panel measurement reads that field.
    /// </summary>
    private void UpdateMobile(
        Microsoft.Xna.Framework.GameTime time,
        FontSet fonts,
        int screenWidth,
        int screenHeight,
        MouseState mouse,
        MouseState prevMouse,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        Microsoft.Xna.Framework.Rectangle mapViewport,
        Microsoft.Xna.Framework.Matrix mapTransform,
        Action onSave,
        Action onLoad,
        Action onOpenModsFolder)
    {
        _currentFonts = fonts;
        _hit.BeginFrame(mouse, prevMouse);
        _updateWorld = world;
        _mobileShell.RebuildLayout(screenWidth, screenHeight);
        if (_statusTimer > 0)
        {
            _statusTimer -= (float)time.ElapsedGameTime.TotalSeconds;
            if (_statusTimer <= 0) StatusMessage = null;
        }

        _mailHighlightTimer += (float)time.ElapsedGameTime.TotalSeconds;
        TickInformationControl(world);
        UpdateMemeticAudioPrompts(world, mouse, prevMouse, screenWidth, screenHeight, fonts);

        if (_memeticAudioConfirm.IsOpen)
        {
            var memPrompt = _memeticAudioConfirm.Update(mouse, prevMouse, screenWidth, screenHeight, fonts);
            if (memPrompt == ConfirmDialogResult.Confirmed)
            {
                if (_pendingMemeticSafeModeEnable && _gameSettings != null)
                {
                    _gameSettings.MemeticResearchAudioSafeModeEnabled = true;
                    _gameSettings.MemeticResearchAudioPromptAcknowledged = true;
                    OnSettingsChanged?.Invoke();
                    SetStatus("模因研究音频安全：已启用。", 4f);
                }
                else if (_gameSettings != null)
                {
                    _gameSettings.MemeticResearchAudioPromptAcknowledged = true;
                }

                _pendingMemeticSafeModeEnable = false;
                _memeticAudioConfirm.Close();
            }
            else if (memPrompt == ConfirmDialogResult.Cancelled)
            {
                _pendingMemeticSafeModeEnable = false;
                if (_gameSettings != null)
                    _gameSettings.MemeticResearchAudioPromptAcknowledged = true;
                _memeticAudioConfirm.Close();
            }

            return;
        }

        if (_memeticReader.IsOpen)
        {
            var kb = Keyboard.GetState();
            var kbPrev = _prevKeyboard;
            _prevKeyboard = kb;
            _memeticReader.Update(_hit, kb, kbPrev, mouse, prevMouse, screenWidth, screenHeight);
            return;
        }

        var keyboard = Keyboard.GetState();
        var keyboardPrev = _prevKeyboard;
        _prevKeyboard = keyboard;
        if (_incidentTimeline.IsOpen)
        {
            _incidentTimeline.Update(_hit, keyboard, keyboardPrev);
            return;
        }

        if (_researchDependencyOverlay.IsOpen)
        {
            _researchDependencyOverlay.Update(_hit, screenWidth, screenHeight);
            return;
        }

        if (_alertPopup.IsVisible)
        {
            _alertPopup.Update(_hit, world);
            return;
        }

        // Unlike the desktop path, the fonts reference is cleared on this exit and on the
        // mail-reader exit below.
        if (_monitoringWall.IsOpen)
        {
            _monitoringWall.Update(time, _hit, keyboard, keyboardPrev, mouse, prevMouse, screenWidth, screenHeight);
            _currentFonts = null;
            return;
        }

        if (_mailReader.IsOpen)
        {
            var intent = _mailReader.Update(_hit, mouse, prevMouse, screenWidth, screenHeight);
            HandleMailReaderUpdate(intent, world);
            _currentFonts = null;
            return;
        }

        if (TryHandleMilestoneOverlay(world))
        {
            _currentFonts = null;
            return;
        }

        // Mobile has only the sheet scroll and the personnel horizontal scroll, so only those and
        // their drag states are reset on a tab change.
        if (ActiveTab != _prevTab)
        {
            _scrollOffset = 0;
            _personnelScrollX = 0;
            _prevTab = ActiveTab;
            _cassiePendingConfirmId = null;
            _mobileSheetScroll.Reset();
            _panelDragScroll.Reset();
        }

        _cassieOverlay?.Update(time, world);
        _warheadBanner?.Update(time, world);
        if (_visualSettings != null)
            _cognitiveOverlay?.Update(world, (float)time.ElapsedGameTime.TotalSeconds, _visualSettings);
        SyncViewFloorSelection(world);
        // The map is hit-tested for room selection only while the sheet is collapsed, so taps on
        // the expanded sheet do not select rooms behind it.
        if (!_mobileShell.BottomSheet.IsExpanded)
            _roomInspect.Update(_hit, world, mapViewport, mapTransform, screenWidth, screenHeight);

        if (_mobileShell.BottomSheet.IsExpanded)
        {
            var content = _mobileShell.Layout.SheetContentBody;
            var sheetScrollArea = GetMobileSheetScrollArea(_mobileShell.Layout);
            var maxScroll = GetPanelMaxScroll(content, world, modLoader);
            // Only Personnel with content wider than the sheet gets a horizontal range.
            var maxScrollX = ActiveTab == DepartmentTab.Personnel
                ? GetPersonnelMaxScrollX(content, world)
                : 0;
            HandleScrollInRect(sheetScrollArea, mouse, prevMouse, ref _scrollOffset, maxScroll);
            // With a horizontal range, the two-axis panel drag handles the gesture. Otherwise the
            // one-axis sheet scroll handles it and the panel drag is reset, so only one handler
            // owns a touch drag at a time.
            if (maxScrollX > 0)
            {
                _panelDragScroll.Update(sheetScrollArea, mouse, prevMouse, ref _scrollOffset, maxScroll, ref _personnelScrollX, maxScrollX);
                _scrollOffset = Math.Min(_scrollOffset, maxScroll);
                _personnelScrollX = Math.Min(_personnelScrollX, maxScrollX);
            }
            else
            {
                _panelDragScroll.Reset();
                _mobileSheetScroll.Update(sheetScrollArea, mouse, prevMouse, ref _scrollOffset, maxScroll);
                _scrollOffset = Math.Min(_scrollOffset, maxScroll);
            }

            // Research uses its own wheel and pan handling. Other panels take taps only while
            // neither drag handler is scrolling.
            if (ActiveTab == DepartmentTab.Research)
                UpdateResearchInput(content, mouse, prevMouse, world);
            else if (!_mobileSheetScroll.IsScrolling && !_panelDragScroll.IsScrolling)
                UpdateActivePanel(content, world, build, modLoader, onSave, onLoad, onOpenModsFolder);
        }
        else
        {
            // A collapsed sheet drops any drag in progress, so reopening it does not resume a
            // stale gesture.
            _mobileSheetScroll.Reset();
            _panelDragScroll.Reset();
        }

        _currentFonts = null;
    }

    /// <summary>
    /// Full tab dispatch used by mobile. Unlike the desktop left-panel switch, it includes Briefing
    /// and Research.
    /// </summary>
    private void UpdateActivePanel(
        Microsoft.Xna.Framework.Rectangle body,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        Action onSave,
        Action onLoad,
        Action onOpenModsFolder)
    {
        switch (ActiveTab)
        {
            case DepartmentTab.Briefing:
                UpdateBriefing(body, world);
                break;
            case DepartmentTab.Finance:
                UpdateFinance(body, world);
                break;
            case DepartmentTab.Ethics:
                UpdateEthics(body, world);
                break;
            case DepartmentTab.Personnel:
                UpdatePersonnel(body, world);
                break;
            case DepartmentTab.Build:
                UpdateBuild(body, world, build);
                break;
            case DepartmentTab.Research:
                UpdateResearch(body, world);
                break;
            case DepartmentTab.Containment:
                UpdateContainment(body, world, build);
                break;
            case DepartmentTab.Cassie:
                UpdateCassie(body, world);
                break;
            case DepartmentTab.Settings:
                UpdateSettings(body, onSave, onLoad, world);
                break;
            case DepartmentTab.Mods:
                UpdateMods(body, modLoader, onOpenModsFolder);
                break;
        }
    }

    /// <summary>移动端底部抽屉内营地/收容等面板绘制。</summary>
    public void DrawMobileSheetPanel(
        SpriteBatch sb,
        FontSet fonts,
        Microsoft.Xna.Framework.Rectangle body,
        GameWorld world,
        BuildController build,
        ModLoader modLoader)
    {
        // The panel is drawn inside a scissor clip of the body, and the help-tip bar is drawn
        // after the clip.
        WithPanelScissor(sb, body, () => DrawActivePanel(sb, fonts, body, world, build, modLoader, ActiveTab));
        _helpTip.DrawBar(_ui, sb, fonts, body);
        if (ActiveTab is DepartmentTab.Briefing or DepartmentTab.Finance or DepartmentTab.Ethics or DepartmentTab.Personnel
            or DepartmentTab.Research or DepartmentTab.Build or DepartmentTab.Containment
            or DepartmentTab.Cassie or DepartmentTab.Settings or DepartmentTab.Mods)
        {
            // The scroll hint appears only when the measured content is taller than the body.
            if (GetPanelMaxScroll(body, world, modLoader) > 0)
                DrawScrollHint(sb, fonts, body);
        }
    }

    /// <summary>
    /// Wheel deltas are counted in 120-unit notches using integer division before scaling. For
    /// example, a delta of -240 gives -2 * S(28), so the offset grows by 56 at a scale of 1. A
    /// delta of 60 gives 0 and does not move anything.
    /// </summary>
    private void HandleScroll(Microsoft.Xna.Framework.Rectangle area, MouseState mouse, MouseState prevMouse, int maxScroll, int maxScrollX = 0)
    {
        if (!area.Contains(mouse.Position))
            return;

        var delta = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
        if (delta == 0)
            return;

        // On Personnel with a horizontal range, holding either Shift key sends the wheel to
        // horizontal scrolling.
        if (ActiveTab == DepartmentTab.Personnel && maxScrollX > 0)
        {
            var kb = Keyboard.GetState();
            if (kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift))
            {
                _personnelScrollX = Math.Clamp(_personnelScrollX - delta / 120 * UiScale.S(28), 0, maxScrollX);
                return;
            }

            _scrollOffset = Math.Clamp(_scrollOffset - delta / 120 * UiScale.S(28), 0, maxScroll);
            return;
        }

        _scrollOffset = Math.Clamp(_scrollOffset - delta / 120 * UiScale.S(28), 0, maxScroll);
    }

    /// <summary>
    /// The scroll area covers the header as well as the body, so the wheel works over the header
    /// too. A body with no size is returned unchanged.
    /// </summary>
    private static Microsoft.Xna.Framework.Rectangle GetLeftTopScrollArea(DesktopScreenLayout layout)
    {
        var header = layout.LeftTopContentHeader;
        var body = layout.LeftTopContentBody;
        if (body.Width <= 0 || body.Height <= 0)
            return body;

        return new Microsoft.Xna.Framework.Rectangle(body.X, header.Y, body.Width, header.Height + body.Height);
    }

    /// <summary>
    /// Same header-plus-body span as the desktop version. A collapsed sheet or an empty body
    /// returns the body alone.
    /// </summary>
    private static Microsoft.Xna.Framework.Rectangle GetMobileSheetScrollArea(MobileScreenLayout layout)
    {
        var header = layout.SheetHeader;
        var body = layout.SheetContentBody;
        if (!layout.SheetExpanded || body.Width <= 0 || body.Height <= 0)
            return body;

        return new Microsoft.Xna.Framework.Rectangle(body.X, header.Y, body.Width, header.Height + body.Height);
    }

    /// <summary>
    /// Wheel input goes to the research tree, with Shift for horizontal movement, and drag-panning
    /// runs on the tree's canvas rect. Research clicks are handled only while no pan is active, so
    /// releasing a pan does not also select a node.
    /// </summary>
    private void UpdateResearchInput(
        Microsoft.Xna.Framework.Rectangle content,
        MouseState mouse,
        MouseState prevMouse,
        GameWorld world)
    {
        if (content.Width <= 0 || content.Height <= 0)
            return;

        var delta = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
        if (delta != 0 && content.Contains(mouse.Position))
        {
            var kb = Keyboard.GetState();
            var horizontal = kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift);
            _researchTree.ApplyWheel(delta, horizontal, content, world);
        }

        var clipRect = _researchTree.GetCanvasRect(content, world);
        _researchDragPan.Update(clipRect, mouse, prevMouse, _researchTree, content, world);

        if (!_researchDragPan.IsPanning)
            UpdateResearch(content, world);
    }

    /// <summary>
    /// An entity selection takes precedence over a room selection. With neither, the content height
    /// is 0 and the result is 0.
    /// </summary>
    private int GetInspectMaxScroll(FontSet fonts, Microsoft.Xna.Framework.Rectangle body, GameWorld world)
    {
        if (body.Height <= 0)
            return 0;

        var contentHeight = 0;
        if (_entityInspect.HasSelection)
            contentHeight = _entityInspect.GetDockedContentHeight(fonts, world);
        else if (_roomInspect.SelectedRoomId.HasValue)
            contentHeight = _roomInspect.GetDockedContentHeight(fonts, world);

        return Math.Max(0, contentHeight - body.Height);
    }

    /// <summary>
    /// This returns the capped offset but does not store it in _scrollOffset.
    /// </summary>
    private int ClampScrollOffset(Microsoft.Xna.Framework.Rectangle body, GameWorld world, ModLoader modLoader)
    {
        var maxScroll = GetPanelMaxScroll(body, world, modLoader);
        return Math.Min(_scrollOffset, maxScroll);
    }

    /// <summary>
    /// Mobile measures the active tab directly, while desktop measures the tab mapped to the left
    /// panel. Research uses the full measurement on mobile and the compact one on desktop. Finance
    /// and Ethics read _currentFonts, which is null outside a frame update.
    /// </summary>
    private int GetPanelMaxScroll(Microsoft.Xna.Framework.Rectangle body, GameWorld world, ModLoader modLoader)
    {
        var tab = GamePlatform.IsMobile ? ActiveTab : GetDesktopLeftPanelTab(ActiveTab);
        return tab switch
        {
            DepartmentTab.Briefing => GetBriefingMaxScroll(body, world),
            DepartmentTab.Build => GetBuildMaxScroll(body, world),
            DepartmentTab.Personnel => GetPersonnelMaxScroll(body, world),
            DepartmentTab.Research => GamePlatform.IsMobile ? GetResearchMaxScroll(body, world) : GetResearchCompactMaxScroll(body, world),
            DepartmentTab.Containment => GetContainmentMaxScroll(body, world),
            DepartmentTab.Cassie => GetCassieMaxScroll(body, world),
            DepartmentTab.Mods => GetModsMaxScroll(body, modLoader),
            DepartmentTab.Finance => GetFinanceMaxScroll(body, world, _currentFonts),
            DepartmentTab.Ethics => GetEthicsMaxScroll(body, world, _currentFonts),
            DepartmentTab.Settings => GetSettingsMaxScroll(body),
            _ => 0
        };
    }

    /// <summary>
    /// The maximum scroll is the measured content height minus the body height, never below 0.
    /// </summary>
    private static int GetFinanceMaxScroll(Microsoft.Xna.Framework.Rectangle body, GameWorld world, FontSet? fonts)
    {
        return Math.Max(0, MeasureFinanceContentHeight(world, fonts) - body.Height);
    }

    /// <summary>
    /// The height is a fixed sum of spacings and line heights, plus one line for each condition
    /// that currently holds. That makes the maximum scroll grow or shrink with the world state.
    /// Each font falls back to Primary when its own size is missing.
    /// </summary>
    private static int MeasureFinanceContentHeight(GameWorld world, FontSet? fonts)
    {
        var tiny = fonts?.Tiny ?? fonts?.Primary;
        var small = fonts?.Small ?? fonts?.Primary;
        var body = fonts?.Body ?? fonts?.Primary;
        var bd = IncomeBreakdownSystem.GetBreakdown(world);
        var y = UiScale.S(4) + UiScale.S(84);
        y += UiText.LineHeight(small, 24);
        y += UiText.LineHeight(tiny, 16) * 2;
        y += UiText.LineHeight(tiny, 16) * 5;
        // Each conditional row here adds its height only while that state is active.
        if (bd.SupplyBonus > 0)
            y += UiText.LineHeight(tiny, 16);
        if (bd.Penalty > 0)
            y += UiText.LineHeight(tiny, 16);
        if (bd.IncomeCapped)
            y += UiText.LineHeight(tiny, 18);
        y += UiText.LineHeight(tiny, 18) * 2;
        if (AuditSystem.IsUnderFoundationReview(world))
            y += UiText.LineHeight(tiny, 18);
        y += UiScale.S(8) + UiText.LineHeight(small, 22);
        y += UiText.LineHeight(tiny, 16) * 6;
        y += UiScale.S(6) + UiScale.S(10);
        y += UiText.LineHeight(body, 24) * 3;
        y += UiScale.S(12) + UiScale.S(10);
        y += UiText.LineHeight(small, 22) * 3;
        y += UiText.LineHeight(tiny, 16);
        if (world.Logistics.WaterCrisisActive)
            y += UiText.LineHeight(tiny, 16);
        if (world.Logistics.DClassUnrestPressure >= 40f)
            y += UiText.LineHeight(tiny, 16);
        y += UiScale.S(8) + UiScale.S(8);
        y += UiText.LineHeight(small, 22);
        // Two 44-unit rows are always counted. A third is added while SCP-914 is contained.
        y += UiScale.S(44) * 2;
        if (Scp914OutputSystem.Is914Contained(world))
            y += UiScale.S(44);
        y += UiText.LineHeight(tiny, 16) * 2;
        if (world.Logistics.HazardousWasteStockpile > 0)
            y += UiText.LineHeight(tiny, 16);
        if (world.Logistics.ColdChainDisrupted)
            y += UiText.LineHeight(tiny, 16);
        if (world.Logistics.MedicalPriorityActive)
            y += UiText.LineHeight(tiny, 16);
        y += UiScale.S(32) + UiScale.S(12);
        y += UiText.LineHeight(tiny, 18);
        y += UiText.LineHeight(small, 22);
        y += UiScale.S(4) + UiText.LineHeight(tiny, 18);
        return y;
    }

    /// <summary>
    /// The layout is measured at scroll 0, so the maximum is how far the content bottom extends
    /// past the body bottom. For example, Y 100, Height 400 and ContentBottom 650 give 150.
    /// </summary>
    private static int GetSettingsMaxScroll(Microsoft.Xna.Framework.Rectangle body)
    {
        var l = GetSettingsLayout(body, 0);
        return Math.Max(0, l.ContentBottom - body.Y - body.Height);
    }

    /// <summary>
    /// A new message replaces the current one and restarts the countdown with its own duration.
    /// </summary>
    public void SetStatus(string message, float duration = 4f)
    {
        StatusMessage = message;
        _statusTimer = duration;
    }

    /// <summary>
    /// Clicking the tab that is already active does nothing. The tutorial is notified of a tab
    /// change only when tutorial actions are set.
    /// </summary>
    private void UpdateNavigation(SidebarLayout layout, GameWorld world)
    {
        for (int i = 0; i < NavItems.Length; i++)
        {
            var rect = layout.GetNavTabRect(i);
            if (_hit.Click(rect))
            {
                var next = NavItems[i].Item1;
                if (next != ActiveTab)
                {
                    ActiveTab = next;
                    if (_tutorialActions != null)
                        _tutorial?.OnTabOpened(next, world, _tutorialActions);
                }
            }
        }
    }

    /// <summary>
    /// Uses the platform's nav item list. The research sheet opens or closes immediately, while
    /// scroll state resets on the next frame's tab-change check.
    /// </summary>
    private void UpdateNavigationDesktop(DesktopScreenLayout layout, GameWorld world)
    {
        var items = GetNavItemsForPlatform();
        for (int i = 0; i < items.Length; i++)
        {
            var rect = layout.GetNavTabRect(i);
            if (_hit.Click(rect))
            {
                var next = items[i].Item1;
                if (next != ActiveTab)
                {
                    ActiveTab = next;
                    if (next == DepartmentTab.Research)
                        _desktopResearchSheet.Open();
                    else
                        _desktopResearchSheet.Close();
                    if (_tutorialActions != null)
                        _tutorial?.OnTabOpened(next, world, _tutorialActions);
                }
            }
        }
    }
}
