/*
 * Holds the department UI's session state and connects it to the game world. Setters take
 * settings, audio services, texture caches and tutorial hooks from the host. Initialize gives the
 * shared pixel texture to each inspector, reader, overlay and shell, and installs callbacks that
 * send their requests back into this class. Each frame, BeginInputFrame feeds mouse state to _hit;
 * the chrome and blocking queries then decide whether a click or wheel belongs to the UI or the
 * map, choosing the mobile or desktop shell by GamePlatform.IsMobile. Staff, backup and
 * warhead-target picks are kept as pending state until a later map click resolves them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Audio;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.Rendering;
using FendeZa.Settings;
using FendeZa.Multiplayer;
using FendeZa.UI.Desktop;
using FendeZa.Core.Personnel;
using FendeZa.UI.Mobile;
using FendeZa.Input;
using FendeZa.Modding;
using System.Diagnostics.CodeAnalysis;
using FendeZa.Core.Containment;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    private TutorialOverlay? _tutorial;
    private TutorialHostActions? _tutorialActions;
    private GameSettings? _gameSettings;
    private Point _mapViewCenterGrid;
    private Action<string>? _onModReload;
    private Action? _onModDevModeChanged;
    /// <summary>
    /// Set by SelectBuildForScp to 5 for heavy-containment rooms and 4 otherwise.
    /// </summary>
    private int _buildCategory;
    private string? _selectedScpId;
    /// <summary>
    /// Cleared by TryCloseMailReader when the reader is closed.
    /// </summary>
    private string? _selectedMailId;
    private bool _briefingShowCodex;
    private bool _briefingShowRegionalMap;
    private string? _selectedCodexId;
    private Rectangle _milestoneContinueRect;
    private bool _pendingMailClearAll;
    private Rectangle _mailClearReadRect;
    private Rectangle _mailClearAllRect;
    private Rectangle _reorgAcceptRect;
    private Rectangle _reorgDeclineRect;
    private Rectangle _downgradeAcceptRect;
    private Rectangle _downgradeDeclineRect;
    private Rectangle _negotiationAcceptRect;
    private Rectangle _negotiationDeclineRect;
    private Rectangle _strikePayRect;
    private Rectangle _strikeArbRect;
    private Rectangle _strikeForceRect;
    private Rectangle _securityAuditSubmitRect;
    private Rectangle _breachDrillRect;
    private int _scrollOffset;
    private bool _financeMtfExpanded;
    private bool _financeDeepExpanded;
    private bool _cassieSituationExpanded;
    /// <summary>
    /// Collapsed by SelectContainmentScp whenever a different SCP is selected.
    /// </summary>
    private bool _containmentProceduresExpanded;
    private int _cassieHistoryScroll;
    private CassieVoiceService? _cassieVoiceService;
    private AtmosphereAudioService? _atmosphereAudio;
    private bool _was012ResearchActive;
    private bool _pendingMemeticSafeModeEnable;
    private int _personnelScrollX;
    private int _rightTopScrollOffset;
    private int _rightBottomMailScrollOffset;
    private int _rightBottomLogScrollOffset;
    private int _inspectScrollY;
    private float _statusTimer;
    private float _mailHighlightTimer;
    private FontSet? _currentFonts;
    private DepartmentTab _prevTab;
    /// <summary>
    /// Holds a fully qualified SiteFloor type, the same type as the one used by OnFocusRoom.
    /// </summary>
    private global::FendeZa.Core.Build.SiteFloor? _trackedViewFloor;
    private UiRenderer? _ui;
    /// <summary>
    /// Stays null until Initialize, so InitializeRendering does nothing before then.
    /// </summary>
    private Texture2D? _pixel;
    /// <summary>
    /// Primary assignment target; TryCompleteStaffAssignment checks it only when no backup request
    /// is pending.
    /// </summary>
    private Guid? _pendingStaffAssignId;
    /// <summary>
    /// Backup request set by the inspector's RequestSetBackup callback, which also clears
    /// _pendingStaffAssignId; TryCompleteStaffAssignment handles it first.
    /// </summary>
    private Guid? _pendingBackupStaffId;
    private bool _personnelMtfMode;
    private Guid? _selectedMtfSquadId;
    private int _mtfDrillTargetIndex;
    private int _mtfReconTargetIndex;
    private CognitiveHazardOverlay? _cognitiveOverlay;
    private CassieOverlay? _cassieOverlay;
    private WarheadBannerWidget? _warheadBanner;
    private ZonePaintController? _zonePaint;
    private ModTextureCache? _modTextures;
    private MarkerTextureCache? _markerTextures;
    private VisualSettings? _visualSettings;
    private bool _legendCollapsed;
    /// <summary>
    /// Receives the warhead command id after TryHandleWarheadSectorPick registers an authorization
    /// request.
    /// </summary>
    private string? _cassiePendingConfirmId;
    private string? _selectedEthicsCaseId;
    /// <summary>
    /// While true, TryHandleWarheadSectorPick consumes the next grid pick; it is reset on both
    /// success and failure.
    /// </summary>
    private bool _warheadTargetMode;
    private string? _warheadTargetCommandId;
    private string? _warheadSelectedSectorKey;
    private Rectangle _warheadMailAuthButtonRect;
    private BlackMarketGoods _blackMarketGoods;
    private int _mcdGoodsIndex;
    private bool _roomRiskPanelExpanded;
    private bool _financeWaterfallExpanded;
    private int _financeWaterfallMode;
    private int _financeHistoryIndex;
    private int _selectedAlertRuleIndex;
    /// <summary>
    /// When set, SetGameSettings pushes CustomAlertRulesEnabled into this world.
    /// </summary>
    private GameWorld? _updateWorld;
    private IRenderScissorScope? _scissorScope;

    /// <summary>联机动作门控。</summary>
    public CoopActionGate? CoopGate { get; set; }
    /// <summary>
    /// Changed by SetActiveTab and also directly by SelectBuildForScp, which skips SetActiveTab's
    /// sheet and selection handling.
    /// </summary>
    public DepartmentTab ActiveTab { get; private set; }

    /// <summary>
    /// Both values are needed: NotifyTabOpened and NotifyMailReaderClosed do nothing until the
    /// actions object is set.
    /// </summary>
    public void SetTutorial(TutorialOverlay tutorial, TutorialHostActions actions)
    {
        _tutorial = tutorial;
        _tutorialActions = actions;
    }

    /// <summary>
    /// Forwards the settings to the CASSIE overlay (null before Initialize), information control
    /// and the current update world. On desktop only, it also applies them to the desktop shell.
    /// </summary>
    public void SetGameSettings(GameSettings settings)
    {
        _gameSettings = settings;
        _cassieOverlay?.UpdateSettings(settings);
        SyncInformationControlSettings(settings);
        if (_updateWorld != null)
            _updateWorld.CustomAlertRulesEnabled = settings.CustomAlertRulesEnabled;
        if (!GamePlatform.IsMobile)
            _desktopShell.ApplySettings(settings);
    }

    /// <summary>
    /// The three accessibility flags are copied from the game settings into the visual settings, so
    /// the game settings take priority. If SetGameSettings has not run yet, the visual settings
    /// keep their own values.
    /// </summary>
    public void SetVisualSettings(VisualSettings settings)
    {
        _visualSettings = settings;
        if (_gameSettings != null)
        {
            settings.CognitiveHazardEffectsEnabled = _gameSettings.CognitiveHazardEffectsEnabled;
            settings.HighContrastAlertsEnabled = _gameSettings.HighContrastAlertsEnabled;
            settings.ColorblindZonePatternsEnabled = _gameSettings.ColorblindZonePatternsEnabled;
        }
    }

    public void SetMapViewCenterGrid(Point grid) => _mapViewCenterGrid = grid;

    /// <summary>
    /// Acts as a toggle. An open wall always closes. A closed wall opens only when
    /// MonitoringWallQuery reports it available; otherwise a four-second status explains why.
    /// </summary>
    public void ToggleMonitoringWall(GameWorld world)
    {
        if (_monitoringWall.IsOpen)
        {
            _monitoringWall.Close();
            return;
        }
        if (MonitoringWallQuery.IsWallAvailable(world))
            _monitoringWall.Open(world);
        else
            SetStatus("当前无需要观察规程的已收容 SCP。", 4f);
    }

    public void PrepareMobileLayout() => _mobileShell.PrepareLayout();

    /// <summary>
    /// Only informs the tutorial; it does not change ActiveTab.
    /// </summary>
    public void NotifyTabOpened(DepartmentTab tab, GameWorld world)
    {
        if (_tutorialActions != null)
            _tutorial?.OnTabOpened(tab, world, _tutorialActions);
    }

    public Action? OnSettingsChanged { get; set; }

    public Action? OnMobileQuickSave { get; set; }

    public Action? OnMobileExit { get; set; }

    public void RequestQuickSave() => OnMobileQuickSave?.Invoke();

    public void RequestExit() => OnMobileExit?.Invoke();

    /// <summary>
    /// On mobile, every tab change opens the bottom sheet and clears both the entity and room
    /// selections. On desktop, the research sheet opens only for Research and closes for every
    /// other tab.
    /// </summary>
    public void SetActiveTab(DepartmentTab tab)
    {
        ActiveTab = tab;
        if (GamePlatform.IsMobile)
        {
            _mobileShell.BottomSheet.Open();
            ClearEntitySelection();
            ClearRoomSelection();
            return;
        }
        if (tab == DepartmentTab.Research)
            _desktopResearchSheet.Open();
        else
            _desktopResearchSheet.Close();
    }

    /// <summary>
    /// The count and the lookup both use the current platform's list, so an index valid on one
    /// platform may be out of range on the other and throw.
    /// </summary>
    public static int NavTabCount => GamePlatform.IsMobile ? NavItems.Length : DesktopNavItems.Length;

    public static DepartmentTab GetNavTab(int index)
    {
        var items = GamePlatform.IsMobile ? NavItems : DesktopNavItems;
        return items[index].Tab;
    }

    /// <summary>
    /// Chooses between the same two lists as NavTabCount and GetNavTab, returned as a read-only
    /// span.
    /// </summary>
    private static ReadOnlySpan<(DepartmentTab Tab, string Label)> GetNavItemsForPlatform()
        => GamePlatform.IsMobile ? NavItems : DesktopNavItems;

    /// <summary>
    /// The desktop left panel never shows an empty state: Briefing has no desktop nav tab (it is
    /// drawn in the right-hand panel), so while it is active the left panel falls back to Finance.
    /// </summary>
    private static DepartmentTab GetDesktopLeftPanelTab(DepartmentTab activeTab) =>
        activeTab == DepartmentTab.Briefing ? DepartmentTab.Finance : activeTab;

    /// <summary>
    /// Returns silently if the SCP is unknown or its dedicated room is not in the registry.
    /// Otherwise it switches to the Build tab, selects the room's build and shows a status naming
    /// the room and the SCP's preferred zone.
    /// </summary>
    public void SelectBuildForScp(GameWorld world, BuildController build, string scpId)
    {
        var scp = world.ScpRegistry.Get(scpId);
        if (scp == null)
            return;

        var room = world.RoomRegistry.GetRoom(scp.DedicatedRoomId);
        if (room == null)
            return;

        ActiveTab = DepartmentTab.Build;
        // Build category 5 (重收容区) is used for rooms in SiteZone.HeavyContainment and 4 (轻收容区)
        // for every other zone, matching the category the room is listed under. The scroll offset
        // is reset so the list shows the selected entry.
        _buildCategory = room.Zone == SiteZone.HeavyContainment ? 5 : 4;
        // Starting the list at the top makes the newly chosen category visible from its first
        // entry.
        _scrollOffset = 0;
        build.SelectBuild(scp.DedicatedRoomId, false);
        SetStatus($"请建造 {room.Name}（首选 {SiteZoneHelper.GetDisplayName(scp.PreferredZone)}）");
    }

    public string? StatusMessage { get; set; }
    public bool NeedsRestartForMods { get; set; }

    /// <summary>
    /// Stores the mod reload handler and the optional dev-mode change callback; the second may be
    /// null.
    /// </summary>
    public void ConfigureModDev(Action<string> reloadHandler, Action? onModDevModeChanged = null)
    {
        _onModReload = reloadHandler;
        _onModDevModeChanged = onModDevModeChanged;
    }

    /// <summary>
    /// Selecting the SCP that is already selected keeps the procedures panel's expanded state.
    /// Switching to another SCP collapses it.
    /// </summary>
    private void SelectContainmentScp(string scpId)
    {
        if (_selectedScpId != scpId)
            _containmentProceduresExpanded = false;
        _selectedScpId = scpId;
    }

    public Mobile.MobileUiShell MobileShell => _mobileShell;
    public Desktop.DesktopUiShell DesktopShell => _desktopShell;

    public bool IsMailReaderOpen => _mailReader.IsOpen;

    public bool IsMonitoringWallOpen => _monitoringWall.IsOpen;

    public Action<Guid, global::FendeZa.Core.Build.SiteFloor>? OnFocusRoom { get; set; }

    /// <summary>
    /// Returns false when the reader is already closed, so the caller can use the input elsewhere.
    /// Otherwise it closes the reader, drops the selected mail id and notifies the tutorial.
    /// </summary>
    public bool TryCloseMailReader(GameWorld world)
    {
        if (!_mailReader.IsOpen)
            return false;
        _mailReader.Close();
        _selectedMailId = null;
        NotifyMailReaderClosed(world);
        return true;
    }

    /// <summary>
    /// Calls the tutorial's OnMailOpened hook, but only after SetTutorial has supplied the actions
    /// object.
    /// </summary>
    private void NotifyMailReaderClosed(GameWorld world)
    {
        if (_tutorialActions != null)
            _tutorial?.OnMailOpened(world, _tutorialActions);
    }

    public void SetModTextures(ModTextureCache cache) => _modTextures = cache;
    public void SetMarkerTextures(MarkerTextureCache cache) => _markerTextures = cache;

    /// <summary>
    /// Passes this frame's and last frame's mouse state to _hit. The chrome handlers below read the
    /// mouse position from _hit.
    /// </summary>
    public void BeginInputFrame(MouseState mouse, MouseState prevMouse)
        => _hit.BeginFrame(mouse, prevMouse);

    /// <summary>
    /// On desktop the legend can only be hit while MapLegendVisible is true; null visual settings
    /// count as hidden. On mobile the layout is rebuilt for the given screen size before the legend
    /// panel is tested.
    /// </summary>
    public bool IsPointOnMapLegend(Point screenPoint, int screenWidth, int screenHeight)
    {
        if (!GamePlatform.IsMobile)
        {
            if (_visualSettings is not { MapLegendVisible: true })
                return false;

            GetDesktopMapOverlayRect(screenWidth, screenHeight);
            return _desktopShell.Layout.GetMapLegendPanelRect(_legendCollapsed).Contains(screenPoint);
        }

        _mobileShell.RebuildLayout(screenWidth, screenHeight);
        if (_visualSettings?.MapLegendVisible == true)
            return _mobileShell.Layout.LegendPanel.Contains(screenPoint);
        return false;
    }

    /// <summary>
    /// Lets the mobile shell handle its chrome input. The pause callback creates an empty
    /// TutorialHostActions when SetTutorial has not supplied one.
    /// </summary>
    public bool TryHandleMobileChrome(
        GameWorld world,
        BuildController build,
        int screenWidth,
        int screenHeight,
        MouseState mouse,
        MouseState prevMouse)
        => _mobileShell.HandleChromeInput(
            this,
            world,
            _hit,
            build,
            _visualSettings,
            () => _tutorial?.OnPauseToggled(world, _tutorialActions ?? new TutorialHostActions()),
            mouse,
            prevMouse);

    /// <summary>桌面端左侧面板 / 研究底栏区域本帧不透传地图。</summary>
    public bool TryHandleDesktopChrome(int screenWidth, int screenHeight)
    {
        // The layout is rebuilt first so the panel rectangles match the current screen size before
        // the mouse is tested.
        _desktopShell.RebuildLayout(screenWidth, screenHeight);
        var chromeLayout = _desktopShell.Layout;
        if (chromeLayout.ContainsPanelPoint(_hit.MousePosition))
            return true;
        // The research sheet blocks the map only while it is open and its computed state is
        // visible.
        if (_desktopResearchSheet.IsOpen)
        {
            var sheet = _desktopResearchSheet.Compute(chromeLayout);
            if (sheet.IsVisible && sheet.Sheet.Contains(_hit.MousePosition))
                return true;
        }

        return false;
    }

    /// <summary>本帧鼠标是否停在 UI 之上，滚轮应供面板滚动而非地图缩放。</summary>
    public bool BlocksMapScrollWheel(int screenWidth, int screenHeight, Point mousePosition)
    {
        // Modal readers, the incident timeline, the alert popup and the monitoring wall block the
        // wheel wherever the mouse is.
        if (_memeticReader.IsOpen)
            return true;
        if (_incidentTimeline.IsOpen || _alertPopup.IsVisible)
            return true;
        if (_monitoringWall.IsOpen)
            return true;
        if (_mailReader.IsOpen)
            return true;

        if (GamePlatform.IsMobile)
        {
            // On mobile, an open "more" menu blocks the wheel even when the mouse is outside the
            // bars and sheet.
            _mobileShell.RebuildLayout(screenWidth, screenHeight);
            var mobileLayout = _mobileShell.Layout;
            return mobileLayout.TopBar.Contains(mousePosition)
                || mobileLayout.IsBottomNav(mousePosition)
                || mobileLayout.IsBottomSheet(mousePosition)
                || _mobileShell.BottomNav.MoreMenuOpen;
        }

        _desktopShell.RebuildLayout(screenWidth, screenHeight);
        var desktopLayout = _desktopShell.Layout;
        if (desktopLayout.TopBar.Contains(mousePosition))
            return true;
        if (desktopLayout.ContainsPanelPoint(mousePosition))
            return true;
        if (_desktopResearchSheet.IsOpen)
        {
            var sheet = _desktopResearchSheet.Compute(desktopLayout);
            // The dimmed backdrop counts as well as the sheet itself, so scrolling over the dim
            // area does not zoom the map.
            if (sheet.IsVisible
                && (sheet.Sheet.Contains(mousePosition) || sheet.BackdropDim.Contains(mousePosition)))
                return true;
        }

        if (_visualSettings?.MapLegendVisible == true
            && desktopLayout.GetMapLegendPanelRect(_legendCollapsed).Contains(mousePosition))
            return true;

        return false;
    }

    public bool IsDesktopResearchSheetOpen =>
        !GamePlatform.IsMobile && _desktopResearchSheet.IsOpen;

    /// <summary>
    /// Always false on mobile. On desktop, legend input is tried first; otherwise the click is
    /// consumed only if it lands on a left panel.
    /// </summary>
    public bool TryHandleMapOverlayInput(int screenWidth, int screenHeight)
    {
        if (GamePlatform.IsMobile)
            return false;

        if (TryHandleMapLegendInput(screenWidth, screenHeight))
            return true;

        return _desktopShell.Layout.ContainsPanelPoint(_hit.MousePosition);
    }

    public void SetCassieAudio(CassieAudio audio) => _cassieOverlay?.SetAudio(audio);
    public void SetCassieCameraCenter(float worldX) => _cassieOverlay?.SetCameraCenterWorldX(worldX);

    public void SetAtmosphereAudio(AtmosphereAudioService audio) => _atmosphereAudio = audio;

    public void SetCassieVoice(CassieVoiceService voice, GameSettings settings)
    {
        _cassieVoiceService = voice;
        _cassieOverlay?.SetVoiceService(voice, settings);
    }

    public void SetZonePaintController(ZonePaintController controller) => _zonePaint = controller;

    public bool IsWarheadTargetModeActive => _warheadTargetMode;

    /// <summary>
    /// Returns false only when target mode is off or no command is waiting; in every other case the
    /// pick is consumed. Target mode ends either way. If authorization cannot begin, the sector key
    /// and command id are cleared and the reason is shown for six seconds.
    /// </summary>
    public bool TryHandleWarheadSectorPick(GameWorld world, SiteFloor floor, int gridX, int gridY)
    {
        if (!_warheadTargetMode || _warheadTargetCommandId == null)
            return false;

        var key = WarheadSectorSystem.BuildSectorKeyFromGrid(world, floor, gridX, gridY);
        _warheadSelectedSectorKey = key;
        _warheadTargetMode = false;

        if (!CassieManualCommandSystem.TryBeginWarheadAuthorization(world, _warheadTargetCommandId, key, out var reason))
        {
            SetStatus(reason ?? "无法登记发射请求。", 6f);
            _warheadSelectedSectorKey = null;
            _warheadTargetCommandId = null;
            return true;
        }

        // Moving the command id into the CASSIE pending-confirm slot lets a second click on the
        // same warhead confirm it, as the eight-second status tells the player.
        _cassiePendingConfirmId = _warheadTargetCommandId;
        _warheadTargetCommandId = null;
        SetStatus($"已选定 {SectorFallenSystem.FormatSectorKey(key)}。再次点击同一弹头确认主管授权。", 8f);
        return true;
    }

    /// <summary>
    /// Leaves any selected sector key and pending confirmation untouched.
    /// </summary>
    public void CancelWarheadTargetMode()
    {
        _warheadTargetMode = false;
        _warheadTargetCommandId = null;
    }

    /// <summary>
    /// Without a zone paint controller these report inactive, light containment and a brush size of
    /// 1.
    /// </summary>
    public bool IsZonePaintActive => _zonePaint?.IsActive ?? false;
    public SiteZone SelectedPaintZone => _zonePaint?.SelectedZone ?? SiteZone.LightContainment;
    public int ZoneBrushSize => _zonePaint?.BrushSize ?? 1;
    public Guid? SelectedStaffId => _entityInspect.SelectedStaffId;
    public string? SelectedMapScpId => _entityInspect.SelectedScpId;
    public Guid? SelectedRoomId => _roomInspect.SelectedRoomId;

    /// <summary>
    /// Requires Initialize to have run first. The overlay is created once and reused, but its
    /// Initialize(device) runs on every call.
    /// </summary>
    public void InitializeRendering(GraphicsDevice device)
    {
        if (_pixel == null)
            return;
        _cognitiveOverlay ??= new CognitiveHazardOverlay(_pixel);
        _cognitiveOverlay.Initialize(device);
    }

    /// <summary>
    /// Must run before any drawing: it creates the renderer, CASSIE overlay and warhead banner. It
    /// also connects each widget's callbacks to this class's assignment, status and focus-room
    /// handling.
    /// </summary>
    public void Initialize(Texture2D pixel)
    {
        _pixel = pixel;
        _ui = new UiRenderer(pixel);
        _entityInspect.Initialize(pixel);
        _entityInspect.RequestAssign = staff => BeginStaffAssignment(staff.Id);
        // Clears the staff member's assignment immediately, with no room pick needed.
        _entityInspect.RequestClearAssign = staff =>
        {
            StaffAssignmentSystem.ClearAssignment(staff);
            SetStatus($"已取消 {staff.Name} 的岗位指派。");
        };
        // Clearing the primary assignment id means the next room click is handled as a backup
        // designation.
        _entityInspect.RequestSetBackup = staff =>
        {
            _pendingBackupStaffId = staff.Id;
            _pendingStaffAssignId = null;
            SetStatus("请点击总控室或伦理办以设为 B 角。");
        };
        _roomInspect.Initialize(pixel);
        _roomInspect.SetStatusCallback(msg => SetStatus(msg));
        _mailReader.Initialize(pixel);
        _memeticReader.Initialize(pixel);
        _monitoringWall.Initialize(pixel);
        _monitoringWall.RequestFocusRoom = (roomId, floor) => OnFocusRoom?.Invoke(roomId, floor);
        InitializeInformationControl(pixel);
        _cassieOverlay = new CassieOverlay(pixel);
        _memeticAudioConfirm.Initialize(pixel);
        _warheadBanner = new WarheadBannerWidget(pixel);
        _mobileShell.Initialize(pixel);
        _desktopShell.Initialize(pixel);
    }

    /// <summary>
    /// Selecting staff clears the room inspector, so only one inspector shows at a time.
    /// </summary>
    public void SelectStaff(StaffMember staff, Point screenPos)
    {
        _roomInspect.Clear();
        _entityInspect.SelectStaff(staff, screenPos);
    }

    /// <summary>
    /// Clears the room inspector before showing the SCP, as SelectStaff does for staff.
    /// </summary>
    public void SelectScpEntity(string scpDefinitionId, Point screenPos)
    {
        _roomInspect.Clear();
        _entityInspect.SelectScp(scpDefinitionId, screenPos);
    }

    /// <summary>
    /// The reverse of SelectStaff: the entity selection is cleared so only the room inspector
    /// remains.
    /// </summary>
    public void SelectRoom(PlacedStructure room)
    {
        _entityInspect.Clear();
        _roomInspect.SelectRoom(room);
    }

    public void ClearEntitySelection()
    {
        _entityInspect.Clear();
    }

    public void ClearRoomSelection()
    {
        _roomInspect.Clear();
    }

    /// <summary>
    /// Does not clear _pendingBackupStaffId, so an earlier backup request still takes priority at
    /// the next room click.
    /// </summary>
    public void BeginStaffAssignment(Guid staffId)
    {
        _pendingStaffAssignId = staffId;
        SetStatus("请点击地图上的目标房间以完成岗位指派。");
    }

    /// <summary>
    /// Drops both the primary and the backup pick.
    /// </summary>
    public void CancelStaffAssignment()
    {
        _pendingStaffAssignId = null;
        _pendingBackupStaffId = null;
    }

    /// <summary>
    /// Returns true when the click was used for a pending assignment, even if it failed. Returns
    /// false when nothing is pending, or when the pending staff member is no longer in Personnel,
    /// in which case the pending id is cleared.
    /// </summary>
    public bool TryCompleteStaffAssignment(GameWorld world, PlacedStructure room)
    {
        if (_pendingBackupStaffId is { } backupId)
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == backupId);
            if (staff == null)
            {
                _pendingBackupStaffId = null;
                return false;
            }

            if (CriticalPostRedundancySystem.TrySetBackup(world, staff, room.InstanceId, out var backupReason))
            {
                SetStatus(backupReason ?? "B 角设置完成。");
                _pendingBackupStaffId = null;
                return true;
            }

            // On failure the backup request stays pending, so the player can click another room;
            // the reason is shown as status.
            SetStatus(backupReason ?? "无法设为 B 角。");
            return true;
        }

        if (_pendingStaffAssignId == null)
            return false;

        var primary = world.Personnel.FirstOrDefault(p => p.Id == _pendingStaffAssignId.Value);
        if (primary == null)
        {
            _pendingStaffAssignId = null;
            return false;
        }

        if (StaffAssignmentSystem.TryAssign(world, primary, room, out var reason))
        {
            SetStatus(reason ?? "岗位指派完成。");
            _pendingStaffAssignId = null;
            return true;
        }

        // As with backups, a failed primary assignment keeps the pending id for another try.
        SetStatus(reason ?? "无法指派到此房间。");
        return true;
    }
}
