/*
 * Shows the details of one map selection, either a staff member or an SCP entity, as a floating
 * bubble beside it on the map or as scrolling content in a docked side column. Only an id is kept.
 * Each draw and height query looks the object up again in the GameWorld, and the draw methods
 * clear the selection when it has vanished or is not on the viewed floor. Drawing lays out rows
 * top to bottom with a running y and stores the rectangles of buttons and foldout headers in
 * fields. UpdateDocked later tests clicks against those stored rectangles and turns them into
 * world system calls or Request callbacks, so it acts on the layout of the last draw.
 * GetDockedContentHeight gives the host an estimated content height from separate measuring
 * methods that mirror the drawing steps.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Rendering;

namespace FendeZa.UI;

/// <summary>
/// 地图选中实体后的侧栏详情（无遮罩；可停靠右侧栏或游离气泡）。
/// 文本经 <see cref="CognitiveHazardUiSystem"/> / <see cref="InfohazardTextFilter"/> 过滤。
/// </summary>
public sealed partial class EntityInspectPanel
{
    /// <summary>
    /// Selection state: at most one of these two is non-null, because SelectStaff, SelectScp and
    /// Clear each set one and null the other (or null both). Staff are held by Guid and SCPs by
    /// definition id rather than by object, so every frame reads the live object from the world and
    /// notices when it is gone.
    /// </summary>
    private Guid? _selectedStaffId;
    private string? _selectedScpId;

    /// <summary>
    /// Assigned only in Initialize; every draw path calls through it, so Initialize must run before
    /// the first Draw or DrawDocked.
    /// </summary>
    private UiRenderer _ui = null!;
    /// <summary>
    /// Hit rectangles written during drawing and read by UpdateDocked on a later call. A value of
    /// Rectangle.Empty marks a button that the last pass did not place, and the SCP branch of
    /// UpdateDocked skips any button whose rect is Empty.
    /// </summary>
    private Rectangle _assignBtnRect;
    private Rectangle _clearAssignBtnRect;
    private Rectangle _promoteBtnRect;
    private Rectangle _memeticBtnRect;
    private Rectangle _backupBtnRect;
    private Rectangle _executeTestBtnRect;
    private Rectangle _descentStartBtnRect;
    private Rectangle _descentAbortBtnRect;
    private Rectangle _035RotateBtnRect;
    private Rectangle _682ExecutionBtnRect;
    private Rectangle _3199ScanBtnRect;
    private Rectangle _3002AssignBtnRect;
    private Rectangle _4000EshuBtnRect;
    private Rectangle _966SleepCheckBtnRect;
    private Rectangle _monitoringWallBtnRect;
    /// <summary>
    /// Method that the next SCP-682 execution click logs. It starts at the enum's default value,
    /// advances through CycleMethod after each click, and its label is shown on the docked button,
    /// so the button always names the method a click will use.
    /// </summary>
    private Scp682ExecutionMethod _682ExecutionMethod;

    /// <summary>
    /// Actions the panel hands back to its host instead of performing itself. Each is invoked with
    /// ?., so leaving one unset turns its button click into a no-op.
    /// </summary>
    public Action<StaffMember>? RequestAssign;
    public Action<StaffMember>? RequestClearAssign;

    public Action<StaffMember>? RequestSetBackup;
    public Action<string>? RequestExecuteDClassTest;
    public Action<string>? RequestStart087Descent;
    public Action? RequestAbort087Descent;
    public Action? RequestOpenMonitoringWall;

    /// <summary>
    /// Foldout flags, flipped only by UpdateDocked when the matching header rect is clicked.
    /// _loreScpId records which SCP the lore flag belongs to, so drawing a different SCP collapses
    /// the lore section.
    /// </summary>
    private bool _loreExpanded;
    private bool _staffBioExpanded;
    private Rectangle _loreHeaderRect;
    private Rectangle _bioHeaderRect;
    private string? _loreScpId;

    /// <summary>
    /// True when either id is set. Because the two ids never coexist, no caller has to check which
    /// one came first.
    /// </summary>
    public bool HasSelection => _selectedStaffId.HasValue || _selectedScpId != null;

    public Guid? SelectedStaffId => _selectedStaffId;

    public string? SelectedScpId => _selectedScpId;

    /// <summary>
    /// Builds the renderer around the given texture; every later Fill, panel, badge and button draw
    /// goes through it.
    /// </summary>
    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    /// <summary>
    /// The Point argument is ignored, so the click position never affects selection. Selecting
    /// staff always collapses both the bio and lore foldouts, even when the same person is selected
    /// again.
    /// </summary>
    public void SelectStaff(StaffMember staff, Point _)
    {
        _selectedStaffId = staff.Id;
        _selectedScpId = null;
        _staffBioExpanded = false;
        _loreExpanded = false;
    }

    /// <summary>
    /// Reselecting the SCP that is already selected keeps its lore foldout open; only a change of
    /// SCP collapses it. _loreScpId is synced here so that DrawScpContent does not treat the new
    /// selection as a change and reset the flag a second time.
    /// </summary>
    public void SelectScp(string scpDefinitionId, Point _)
    {
        if (_selectedScpId != scpDefinitionId)
            _loreExpanded = false;
        _selectedScpId = scpDefinitionId;
        _selectedStaffId = null;
        _loreScpId = scpDefinitionId;
    }

    /// <summary>
    /// Drops the selection and collapses both foldouts, leaving _loreScpId as it was. The draw
    /// methods call this when the selected staff member or SCP no longer exists or is not on the
    /// viewed floor.
    /// </summary>
    public void Clear()
    {
        _selectedStaffId = null;
        _selectedScpId = null;
        _loreExpanded = false;
        _staffBioExpanded = false;
    }

    /// <summary>停靠右栏时的按钮点击处理。</summary>
    public void UpdateDocked(UiHitTest hit, GameWorld world, int scrollY)
    {
        // When an SCP is selected, only SCP buttons are handled, and the method returns. The five
        // staff button rects are therefore never tested in this state, even if they still hold
        // positions from an earlier staff selection.
        if (_selectedScpId != null)
        {
            // Each SCP button is clicked only when the last draw gave it a non-empty rect, so a
            // button hidden by the current state of the SCP cannot fire.
            if (_executeTestBtnRect != Rectangle.Empty && hit.Click(_executeTestBtnRect))
                RequestExecuteDClassTest?.Invoke(_selectedScpId);
            if (_descentStartBtnRect != Rectangle.Empty && hit.Click(_descentStartBtnRect))
                RequestStart087Descent?.Invoke(_selectedScpId);
            if (_descentAbortBtnRect != Rectangle.Empty && hit.Click(_descentAbortBtnRect))
                RequestAbort087Descent?.Invoke();
            if (_035RotateBtnRect != Rectangle.Empty && hit.Click(_035RotateBtnRect))
            {
                // The host room is found by the fixed id "scp-035", not by _selectedScpId; the
                // first room in GetAllRooms order with that SCP assigned is used, and nothing
                // happens when there is none.
                var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == "scp-035");
                if (host != null)
                    Scp035HostRotationSystem.TryRotateHost(world, host);
            }
            if (_682ExecutionBtnRect != Rectangle.Empty && hit.Click(_682ExecutionBtnRect))
            {
                // Logs with the method the button currently shows, then advances to the next one,
                // so repeated clicks step through whatever sequence CycleMethod returns.
                Scp682ExecutionLogSystem.TryLogExecution(world, _682ExecutionMethod);
                _682ExecutionMethod = Scp682ExecutionLogSystem.CycleMethod(_682ExecutionMethod);
            }
            if (_3199ScanBtnRect != Rectangle.Empty && hit.Click(_3199ScanBtnRect))
            {
                // Same lookup pattern as for SCP-035: the first room hosting "scp-3199", with a
                // missing host making the click a no-op.
                var scpHost = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == "scp-3199");
                if (scpHost != null)
                    Scp3199EggScanSystem.TryExecuteScan(world, scpHost);
            }
            if (_3002AssignBtnRect != Rectangle.Empty && hit.Click(_3002AssignBtnRect))
            {
                // Picks the first Class-D in Personnel order who has not evacuated; with none
                // available the click does nothing.
                var ClassD = world.Personnel.FirstOrDefault(p => p.Type == PersonnelType.DClass && !p.Evacuated);
                if (ClassD != null)
                    Scp3002WalkerSystem.TryAssignHolder(world, ClassD);
            }
            // The out result is discarded, so this panel shows no outcome message for the
            // protocol.
            if (_4000EshuBtnRect != Rectangle.Empty && hit.Click(_4000EshuBtnRect))
                Scp4000NamingSystem.TryExecuteEshuProtocol(world, out _);
            if (_966SleepCheckBtnRect != Rectangle.Empty && hit.Click(_966SleepCheckBtnRect))
                Scp966SleepDeprivationSystem.RecordSleepCheck(world);
            if (_monitoringWallBtnRect != Rectangle.Empty && hit.Click(_monitoringWallBtnRect))
                RequestOpenMonitoringWall?.Invoke();
            // The toggled lore state only affects layout on the next draw, since this pass has
            // already been drawn.
            if (_loreHeaderRect != Rectangle.Empty && hit.Click(_loreHeaderRect))
                _loreExpanded = !_loreExpanded;
            return;
        }

        // With no staff selection either, no click is handled.
        if (_selectedStaffId is not { } staffId)
            return;

        // The staff member may have left the world since the last draw; a missing id makes the
        // whole staff click pass a no-op.
        var staff = world.Personnel.FirstOrDefault(p => p.Id == staffId);
        if (staff == null)
            return;

        // Only the docked layout gives this header a rect; the bubble stores Rectangle.Empty, so
        // the bio can be toggled only from the docked view.
        if (_bioHeaderRect != Rectangle.Empty && hit.Click(_bioHeaderRect))
            _staffBioExpanded = !_staffBioExpanded;

        if (hit.Click(_assignBtnRect))
            RequestAssign?.Invoke(staff);
        // Clearing is forwarded only when the staff has a home room, which matches the disabled
        // state DrawStaffContent gives this button when HomeRoomId is null.
        if (hit.Click(_clearAssignBtnRect))
        {
            if (staff.HomeRoomId != null)
                RequestClearAssign?.Invoke(staff);
        }
        // Promotion is attempted straight against the world by id; whether it succeeds, and why
        // not, is decided inside TryPromote, and CanPromote supplies the reason shown on the
        // button.
        if (hit.Click(_promoteBtnRect))
            ScientistPromotionSystem.TryPromote(world, staff.Id);
        if (hit.Click(_memeticBtnRect))
        {
            // Clicking cycles the target tier None → Basic → Advanced → None. Reaching None starts
            // no training, so a click on an Advanced member does nothing.
            var next = staff.MemeticResistanceTier switch
            {
                MemeticResistanceTier.None => MemeticResistanceTier.Basic,
                MemeticResistanceTier.Basic => MemeticResistanceTier.Advanced,
                _ => MemeticResistanceTier.None
            };
            if (next != MemeticResistanceTier.None)
                MemeticTrainingSystem.TryStartTraining(world, staff, next);
        }
        // The backup button is always enabled in the draw, so every click is forwarded to the
        // host.
        if (hit.Click(_backupBtnRect))
            RequestSetBackup?.Invoke(staff);
    }

    /// <summary>
    /// Returns 0 when nothing is selected, when the staff or SCP no longer exists, or when it
    /// stands on a floor other than world.Site.ViewFloor. Unlike DrawDocked, it never clears the
    /// selection in those cases.
    /// </summary>
    public int GetDockedContentHeight(FontSet fonts, GameWorld world)
    {
        if (_selectedStaffId is { } staffId)
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == staffId);
            if (staff == null || staff.Floor != world.Site.ViewFloor)
                return 0;
            // Staff height includes the four docked button rows because docked is passed as true.
            return MeasureStaffContentHeight(fonts, staff, docked: true);
        }

        if (_selectedScpId != null)
        {
            // Both the map entity and the registry definition are needed; the first entity whose
            // definition id matches is used, so a definition with several entities is measured
            // from one of them.
            var entity = world.ScpEntities.FirstOrDefault(s => s.ScpDefinitionId == _selectedScpId);
            var def = world.ScpRegistry.Get(_selectedScpId);
            if (entity == null || def == null || entity.Floor != world.Site.ViewFloor)
                return 0;
            return MeasureScpContentHeight(fonts, world, def);
        }

        return 0;
    }

    public void DrawDocked(SpriteBatch sb, FontSet fonts, GameWorld world, UiHitTest hit, Rectangle body, int scrollY)
    {
        // Nothing is drawn and no rects are refreshed without a selection.
        if (!HasSelection)
            return;

        if (_selectedStaffId is { } staffId)
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == staffId);
            // A vanished or off-floor staff member clears the selection here, so the next
            // UpdateDocked and height query find nothing selected.
            if (staff == null || staff.Floor != world.Site.ViewFloor)
            {
                Clear();
                return;
            }
            // Draws into the body rect shifted by scrollY; the docked path also lays out the
            // button rows and sets the bio header rect that UpdateDocked reads.
            DrawStaffContent(sb, fonts, staff, body, scrollY, docked: true, world, hit);
            return;
        }

        if (_selectedScpId != null)
        {
            var entity = world.ScpEntities.FirstOrDefault(s => s.ScpDefinitionId == _selectedScpId);
            var def = world.ScpRegistry.Get(_selectedScpId);
            // Same rule for SCPs: a missing entity or definition, or an entity on another floor,
            // clears the selection instead of drawing.
            if (entity == null || def == null || entity.Floor != world.Site.ViewFloor)
            {
                Clear();
                return;
            }
            DrawScpDocked(sb, fonts, world, entity, def, body, scrollY);
        }
    }

    public void Draw(SpriteBatch sb, FontSet fonts, GameWorld world, Rectangle mapViewport,
        Matrix mapTransform, int screenWidth, int screenHeight)
    {
        // Bubble mode anchors a fixed-size panel to the entity's screen position on the map.
        if (!HasSelection)
            return;

        if (_selectedStaffId is { } staffId)
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == staffId);
            if (staff == null || staff.Floor != world.Site.ViewFloor)
            {
                Clear();
                return;
            }

            // World coordinates are mapped through the map transform into screen space, so panning
            // or zooming the map moves the bubble with its entity.
            var anchorScreen = EntityHitTest.WorldToScreen(staff.PosX, staff.PosY, mapViewport, mapTransform);
            // An anchor outside the map viewport hides the bubble for this frame only; the
            // selection is kept and the bubble comes back when the entity scrolls into view.
            if (!IsVisibleOnMap(anchorScreen, mapViewport))
                return;

            DrawStaffPanel(sb, fonts, staff, anchorScreen, mapViewport, screenWidth, screenHeight);
            return;
        }

        if (_selectedScpId != null)
        {
            var entity = world.ScpEntities.FirstOrDefault(s => s.ScpDefinitionId == _selectedScpId);
            var def = world.ScpRegistry.Get(_selectedScpId);
            if (entity == null || def == null || entity.Floor != world.Site.ViewFloor)
            {
                Clear();
                return;
            }

            var anchorScreen = EntityHitTest.WorldToScreen(entity.PosX, entity.PosY, mapViewport, mapTransform);
            if (!IsVisibleOnMap(anchorScreen, mapViewport))
                return;

            DrawScpPanel(sb, fonts, world, entity, def, anchorScreen, mapViewport, screenWidth, screenHeight);
        }
    }

    /// <summary>
    /// Uses Rectangle.Contains, whose right and bottom edges are exclusive: with a viewport of
    /// (0,0,800,600), the point (800,10) counts as off the map.
    /// </summary>
    private static bool IsVisibleOnMap(Point screen, Rectangle mapViewport)
        => mapViewport.Contains(screen);

    private void DrawStaffPanel(SpriteBatch sb, FontSet fonts, StaffMember staff,
        Point anchorScreen, Rectangle mapViewport, int screenWidth, int screenHeight)
    {
        // Fixed bubble size; ClampPanel places it beside the anchor and keeps it within the map
        // viewport.
        var panelW = UiScale.S(240);
        var panelH = UiScale.S(200);
        var panelRect = ClampPanel(anchorScreen, panelW, panelH, GetPanelBounds(mapViewport, screenWidth, screenHeight));
        DrawConnector(sb, anchorScreen, panelRect);
        // Passes no world, no hit test and a scroll of 0, which sends DrawStaffContent down its
        // bubble path: own card and accent, no buttons, a plain post reading and no bio header
        // rect.
        DrawStaffContent(sb, fonts, staff, panelRect, 0, false, null, null);
    }

    /// <summary>
    /// Staff card: name and type badge, the stat rows that <see cref="StatLineCount"/> counts (in
    /// the same order), the four button rows when docked, then the bio foldout. The bubble passes
    /// no world, so the rows that need one show a plain reading and no buttons are drawn.
    /// </summary>
    private void DrawStaffContent(SpriteBatch sb, FontSet fonts, StaffMember staff, Rectangle rect,
        int scrollY, bool docked, GameWorld? world, UiHitTest? hit)
    {
        // The bubble draws its own card with shadow and a thin accent strip from FillAccent;
        // docked content sits on the host's background and adds only a left accent in the type
        // colour.
        if (!docked)
        {
            _ui.DrawPanel(sb, rect, UiTheme.BgCard, shadow: true);
            FillAccent(sb, rect, TypeColor(staff.Type));
        }
        else
            _ui.DrawLeftAccent(sb, rect, TypeColor(staff.Type));

        var pad = UiScale.S(12);
        var accentOffset = UiScale.S(8);
        var x = rect.X + pad + accentOffset;
        // The starting y subtracts scrollY, so docked content moves up as the host scrolls; the
        // bubble starts a little lower and always passes 0.
        float y = rect.Y + UiScale.S(docked ? 6 : 12) - scrollY;
        var tiny = fonts.Tiny ?? fonts.Primary!;
        // Usable text width is the rect width minus padding on both sides and the accent offset;
        // the button rows and the wrapped bio use this width.
        var innerW = rect.Width - pad * 2 - accentOffset;

        (fonts.Body ?? fonts.Primary)?.DrawText(sb, staff.Name, new Vector2(x, y), UiTheme.TextPrimary);
        // Advances past the name line before the type badge is drawn beneath it.
        y += UiText.LineHeight(fonts.Body ?? fonts.Primary!, 18);
        _ui.DrawBadge(sb, fonts, new Vector2(x, y), TypeLabel(staff.Type), TypeColor(staff.Type));
        UiText.AdvanceLine(ref y, tiny, 14, 6);

        // Eight fixed rows.
        DrawStatLine(sb, fonts, x, ref y, "类型", TypeLabel(staff.Type), TypeColor(staff.Type));
        DrawStatLine(sb, fonts, x, ref y, "状态", StateLabel(staff.State), UiTheme.TextSecondary);
        DrawStatLine(sb, fonts, x, ref y, "楼层", SiteFloorHelper.GetDisplayName(staff.Floor), UiTheme.TextSecondary);
        // With a world, the post label comes from StaffAssignmentSystem; the bubble has none and
        // can only tell whether a home room exists. A null post is drawn in muted colour with the
        // unassigned text.
        var post = world != null
            ? StaffAssignmentSystem.GetHomeRoomLabel(world, staff)
            : staff.HomeRoomId != null ? "已分配" : null;
        DrawStatLine(sb, fonts, x, ref y, "岗位", post ?? "未分配", post != null ? UiTheme.TextSecondary : UiTheme.TextMuted);
        // The four vitals are shown without decimals and coloured by BarColor, so a value of 24
        // reads red, 40 amber and 50 green.
        DrawStatLine(sb, fonts, x, ref y, "健康", $"{staff.Health:0}", BarColor(staff.Health));
        DrawStatLine(sb, fonts, x, ref y, "饱食", $"{staff.Hunger:0}", BarColor(staff.Hunger));
        DrawStatLine(sb, fonts, x, ref y, "精力", $"{staff.Fatigue:0}", BarColor(staff.Fatigue));
        DrawStatLine(sb, fonts, x, ref y, "心理", $"{staff.MentalState:0}", BarColor(staff.MentalState));

        // Conditional rows, one per condition in StatLineCount.
        var tag = StaffSpecializationSystem.StaffTagLabel(staff);
        if (!string.IsNullOrEmpty(tag))
            DrawStatLine(sb, fonts, x, ref y, "专长", tag, UiTheme.AccentPurple);
        if (staff.Trauma != TraumaSeverity.None)
        {
            DrawStatLine(sb, fonts, x, ref y, "创伤", TraumaChainSystem.TraumaLabel(staff), UiTheme.AccentRed);
            // The treatment row appears only under a trauma row and only once progress is above
            // zero.
            if (staff.TraumaTreatmentProgress > 0)
                DrawStatLine(sb, fonts, x, ref y, "治疗", $"{staff.TraumaTreatmentProgress}%", UiTheme.AccentAmber);
        }
        // Class-D and medics are on duty at every minute, so only the others show a shift.
        if (staff.Type is not (PersonnelType.DClass or PersonnelType.Medic))
            DrawStatLine(sb, fonts, x, ref y, "班次", ShiftScheduleSystem.ShiftLabel(staff.AssignedShift), UiTheme.TextSecondary);
        // Any positive CrossFloorSinceMinute adds the row. The bubble, lacking a world, and an
        // empty label from CrossFloorLabel both fall back to a generic cross-floor text.
        if (staff.CrossFloorSinceMinute > 0)
        {
            var crossFloor = world != null ? CrossFloorDeploymentSystem.CrossFloorLabel(world, staff) : "";
            DrawStatLine(sb, fonts, x, ref y, "跨层", string.IsNullOrEmpty(crossFloor) ? "跨层部署" : crossFloor, UiTheme.AccentAmber);
        }
        if (staff.ScientistRank == ScientistRank.Senior)
            DrawStatLine(sb, fonts, x, ref y, "职级", "高级研究员", UiTheme.TextAccent);
        if (staff.MemeticResistanceTier != MemeticResistanceTier.None)
            DrawStatLine(sb, fonts, x, ref y, "模因", MemeticTrainingSystem.TierLabel(staff.MemeticResistanceTier), UiTheme.AccentPurple);
        if (staff.IsContractor)
            DrawStatLine(sb, fonts, x, ref y, "合同", "契约工", UiTheme.AccentAmber);
        if (staff.Clearance != PersonnelFileClearance.Unclassified)
            DrawStatLine(sb, fonts, x, ref y, "档案", PersonnelFileClassificationSystem.ClearanceLabel(staff.Clearance), UiTheme.TextAccent);
        if (staff.HasFamilyOnSite)
            DrawStatLine(sb, fonts, x, ref y, "家属", "随迁在站", UiTheme.TextSecondary);
        if (staff.Injury != InjuryLevel.None)
            DrawStatLine(sb, fonts, x, ref y, "伤情", InjuryLabel(staff.Injury), InjuryColor(staff.Injury));
        // The salary row is hidden only for a Class-D with zero salary: a Class-D paid 100 shows
        // it, and a Medic paid 0 shows ¥0.
        if (staff.Salary > 0 || staff.Type != PersonnelType.DClass)
            DrawStatLine(sb, fonts, x, ref y, "薪资", $"¥{staff.Salary:N0}", UiTheme.TextSecondary);

        // Buttons exist only in the docked layout with both a world and a hit test. In every other
        // case the else branch empties all five rects, so no staff button there can match a click.
        if (docked && world != null && hit != null)
        {
            // Four button rows of S(32): assign and clear share the first row.
            y += UiScale.S(6);
            var btnH = UiScale.S(28);
            var gap = UiScale.S(6);
            // Assign takes half of the width left after the gap, and clear takes the remainder so
            // that odd widths still fill the row. For example, with innerW 201 and a gap of 6,
            // halfW is 97 and the clear button is 98 wide.
            var halfW = (innerW - gap) / 2;
            _assignBtnRect = new Rectangle(x, (int)y, halfW, btnH);
            _clearAssignBtnRect = new Rectangle(x + halfW + gap, (int)y, innerW - halfW - gap, btnH);
            _ui.DrawButton(sb, fonts, _assignBtnRect, "分配岗位", hit.Hover(_assignBtnRect), false, true, UiTheme.AccentBlue);
            var canClear = staff.HomeRoomId != null;
            // Hover highlighting is suppressed while the button is disabled, so a disabled clear
            // button never looks clickable.
            _ui.DrawButton(sb, fonts, _clearAssignBtnRect, "清除分配", canClear && hit.Hover(_clearAssignBtnRect), false, canClear, UiTheme.BgNavTab);
            y += UiScale.S(32);

            _promoteBtnRect = new Rectangle(x, (int)y, innerW, btnH);
            // When promotion is not possible, the button text becomes the reason CanPromote
            // returns, or a generic fallback when the reason is null.
            var canPromote = ScientistPromotionSystem.CanPromote(world, staff, out var promoteReason);
            _ui.DrawButton(sb, fonts, _promoteBtnRect, canPromote ? "晋升高级研究员" : promoteReason ?? "不可晋升",
                canPromote && hit.Hover(_promoteBtnRect), false, canPromote, UiTheme.AccentGreen);
            y += UiScale.S(32);

            // Same cycle as UpdateDocked: the button offers the next tier up.
            var nextTier = staff.MemeticResistanceTier switch
            {
                MemeticResistanceTier.None => MemeticResistanceTier.Basic,
                MemeticResistanceTier.Basic => MemeticResistanceTier.Advanced,
                _ => MemeticResistanceTier.None
            };
            // The initial text is the reason shown when the next tier is None. The && then
            // short-circuits, CanStartTraining is never called and memeticReason keeps this value;
            // otherwise CanStartTraining overwrites it, and a null reason falls back below.
            string? memeticReason = "已达最高抗性";
            var canTrain = nextTier != MemeticResistanceTier.None
                && MemeticTrainingSystem.CanStartTraining(world, staff, nextTier, out memeticReason);
            _memeticBtnRect = new Rectangle(x, (int)y, innerW, btnH);
            _ui.DrawButton(sb, fonts, _memeticBtnRect,
                canTrain ? $"模因培训 → {MemeticTrainingSystem.TierLabel(nextTier)}" : memeticReason ?? "不可培训",
                canTrain && hit.Hover(_memeticBtnRect), false, canTrain, UiTheme.AccentPurple);
            y += UiScale.S(32);

            _backupBtnRect = new Rectangle(x, (int)y, innerW, btnH);
            // The label depends on whether the staff already backs a room; the button is always
            // enabled because the host decides what setting a backup means.
            _ui.DrawButton(sb, fonts, _backupBtnRect, staff.CriticalBackupForRoomId != null ? "更换关键后备岗位" : "设为关键岗位后备",
                hit.Hover(_backupBtnRect), false, true, UiTheme.AccentAmber);
            y += UiScale.S(32);
        }
        else
        {
            _assignBtnRect = Rectangle.Empty;
            _clearAssignBtnRect = Rectangle.Empty;
            _promoteBtnRect = Rectangle.Empty;
            _memeticBtnRect = Rectangle.Empty;
            _backupBtnRect = Rectangle.Empty;
        }

        // Small gap between the last stat or button row and the bio foldout header.
        y += UiScale.S(4);
        // Only UpdateDocked toggles the foldout, so the bubble cannot expand the bio.
        _bioHeaderRect = docked ? new Rectangle(x, (int)y, innerW, UiScale.S(18)) : Rectangle.Empty;
        // The arrow glyph reflects _staffBioExpanded, which only UpdateDocked changes.
        tiny?.DrawText(sb, (_staffBioExpanded ? "▾ " : "▸ ") + "人员档案", new Vector2(x, y), UiTheme.TextAccent);
        UiText.AdvanceLine(ref y, tiny, 14);
        if (_staffBioExpanded)
        {
            // Top Secret files are redacted by the audit rating when the world is at hand.
            var bio = world != null
                ? PersonnelFileClassificationSystem.GetDisplayBio(staff, world)
                : PersonnelBioDatabase.GetBio(staff);
            // Wrapped to innerW with no line limit; each line advances by the tiny font's height
            // for 16, the same step MeasureStaffContentHeight uses for the bio.
            foreach (var line in UiText.WrapToLines(tiny, bio, innerW, int.MaxValue))
            {
                tiny?.DrawText(sb, line, new Vector2(x, y), UiTheme.TextMuted);
                y += UiText.LineHeight(tiny, 16);
            }
        }
    }

    /// <summary>
    /// Must test the same conditions as the stat rows in DrawStaffContent, because
    /// MeasureStaffContentHeight multiplies this count by one row height; a row added there needs a
    /// matching increment here. Example: a Scientist with a positive salary and no other conditions
    /// gives 8 + 1 shift + 1 salary = 10, while a Class-D with zero salary and no conditions stays
    /// at 8.
    /// </summary>
    private static int StatLineCount(StaffMember staff)
    {
        var lines = 8;
        if (!string.IsNullOrEmpty(StaffSpecializationSystem.StaffTagLabel(staff)))
            lines++;
        if (staff.Trauma != TraumaSeverity.None)
        {
            lines++;
            if (staff.TraumaTreatmentProgress > 0)
                lines++;
        }
        if (staff.Type is not (PersonnelType.DClass or PersonnelType.Medic))
            lines++;
        if (staff.CrossFloorSinceMinute > 0)
            lines++;
        if (staff.ScientistRank == ScientistRank.Senior)
            lines++;
        if (staff.MemeticResistanceTier != MemeticResistanceTier.None)
            lines++;
        if (staff.IsContractor)
            lines++;
        if (staff.Clearance != PersonnelFileClearance.Unclassified)
            lines++;
        if (staff.HasFamilyOnSite)
            lines++;
        if (staff.Injury != InjuryLevel.None)
            lines++;
        if (staff.Salary > 0 || staff.Type != PersonnelType.DClass)
            lines++;
        return lines;
    }

    /// <summary>
    /// Estimates the staff card height for the docked host. It starts from the same UiScale.S(6)
    /// top offset the docked draw uses and adds the same line steps. The bio is wrapped from
    /// PersonnelBioDatabase.GetBio at a fixed UiScale.S(200) width, not at the width of the body
    /// the card is later drawn in.
    /// </summary>
    private int MeasureStaffContentHeight(FontSet fonts, StaffMember staff, bool docked = false)
    {
        var tiny = fonts.Tiny ?? fonts.Primary!;
        var innerW = UiScale.S(200);
        var h = UiScale.S(6);
        h += UiText.LineHeight(fonts.Body ?? fonts.Primary!, 18);
        h += UiText.LineHeight(tiny, 14) + UiScale.S(6);
        // Every stat row is counted at the Small font height for 16, which is the step
        // DrawStatLine advances by.
        h += UiText.LineHeight(fonts.Small ?? fonts.Primary!, 16) * StatLineCount(staff);
        if (docked)
            h += UiScale.S(6) + UiScale.S(32) * 4;
        h += UiScale.S(4);
        h += UiText.LineHeight(tiny, 14);
        // Expanded bio lines are counted only while the foldout is open, so the measured height
        // jumps when the header is toggled.
        if (_staffBioExpanded)
            h += UiText.WrapToLines(tiny, PersonnelBioDatabase.GetBio(staff), innerW, int.MaxValue).Count
                 * UiText.LineHeight(tiny, 16);
        // Trailing UiScale.S(8) margin below the last line.
        return h + UiScale.S(8);
    }

    private void DrawScpPanel(SpriteBatch sb, FontSet fonts, GameWorld world, ScpMapEntity entity,
        ScpDefinition def, Point anchorScreen, Rectangle mapViewport, int screenWidth, int screenHeight)
    {
        // The SCP bubble uses a larger fixed size than the staff bubble, and the same clamping and
        // connector logic.
        var panelW = UiScale.S(280);
        var panelH = UiScale.S(300);
        var panelRect = ClampPanel(anchorScreen, panelW, panelH, GetPanelBounds(mapViewport, screenWidth, screenHeight));
        DrawConnector(sb, anchorScreen, panelRect);
        DrawScpContent(sb, fonts, world, entity, def, panelRect);
    }

    /// <summary>
    /// The docked SCP view is the shared content routine with docked set and the host's scroll
    /// offset passed through.
    /// </summary>
    private void DrawScpDocked(SpriteBatch sb, FontSet fonts, GameWorld world, ScpMapEntity entity,
        ScpDefinition def, Rectangle body, int scrollY)
        => DrawScpContent(sb, fonts, world, entity, def, body, scrollY, docked: true);

    private void DrawScpContent(SpriteBatch sb, FontSet fonts, GameWorld world, ScpMapEntity entity,
        ScpDefinition def, Rectangle rect, int scrollY = 0, bool docked = false)
    {
        // In bubble mode this draws the card background; the docked branch below draws only a left
        // accent.
        if (!docked)
            _ui.DrawPanel(sb, rect, UiTheme.BgCard, shadow: true);

        // "Loose" here needs both a breach and the Entity kind. Most sections below switch
        // between contained and loose readings on this flag.
        var looseLego = entity.IsLoose && def.EntityKind == ScpEntityKind.Entity;
        if (docked)
            _ui.DrawLeftAccent(sb, rect, looseLego ? UiTheme.AccentRed : new Color(153, 0, 0));

        var pad = UiScale.S(12);
        var accentOffset = UiScale.S(8);
        var x = rect.X + pad + accentOffset;
        float y = rect.Y + UiScale.S(docked ? 6 : 12) - scrollY;
        var tiny = fonts.Tiny ?? fonts.Primary!;
        var innerW = rect.Width - pad * 2 - accentOffset;

        // Name + class
        (fonts.Body ?? fonts.Primary)?.DrawText(sb, CognitiveHazardUiSystem.FilterDisplayName(world, def.Id,
            def.Id == "scp-055"
                ? InfohazardTextFilter.Filter055Name(def.Name, world.Scp055Memory.Clearness)
                : def.Name), new Vector2(x, y), UiTheme.TextPrimary);
        y += UiText.LineHeight(fonts.Body ?? fonts.Primary!, 18);
        _ui.DrawBadge(sb, fonts, new Vector2(x, y), def.ObjectClass, ClassColor(def.ObjectClass));
        if (looseLego)
            _ui.DrawBadge(sb, fonts, new Vector2(x + UiScale.S(70), y), "失控", UiTheme.AccentRed);
        UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary!, 14, 6);

        // A loose entity shows GetLooseThreat of the definition and the entity; a contained one
        // shows GetLatentThreat from the definition alone. Both are shown out of 10 with a tag
        // naming which one it is.
        var threatValue = looseLego
            ? $"{SiteThreatSystem.GetLooseThreat(def, entity)}/10（失控）"
            : $"{SiteThreatSystem.GetLatentThreat(def)}/10（潜在）";

        // The four core rows are hidden only for scp-055 while ShouldHide055Details is true; every
        // other SCP always shows them, and one placeholder row replaces them for SCP-055.
        if (!CognitiveHazardUiSystem.ShouldHide055Details(world) || def.Id != "scp-055")
        {
            DrawStatLine(sb, fonts, x, ref y, "威胁", threatValue, UiTheme.AccentRed);
            DrawStatLine(sb, fonts, x, ref y, "收容等级", $"Lv.{def.RequiredContainmentLevel}", UiTheme.TextSecondary);
            // Falls back to the raw room id when the registry has no room by that id.
            var roomName = world.RoomRegistry.GetRoom(def.DedicatedRoomId)?.Name ?? def.DedicatedRoomId;
            DrawStatLine(sb, fonts, x, ref y, "专属单元", roomName, UiTheme.TextSecondary);
            DrawStatLine(sb, fonts, x, ref y, "首选区域", SiteZoneHelper.GetDisplayName(def.PreferredZone), UiTheme.TextSecondary);
        }
        else
            DrawStatLine(sb, fonts, x, ref y, "档案", "细节已从记忆中抹除", UiTheme.TextMuted);

        // Any room that hosts this SCP with a failure kind other than None counts as an in-place
        // failure.
        var failedObj = world.GetAllRooms().FirstOrDefault(r =>
            r.AssignedScpId == def.Id && r.ObjectFailureKind != ObjectFailureKind.None);
        // Priority is loose, then in-place failure, then contained: a loose entity whose host room
        // also reports a failure still reads as roaming, in red.
        var statusLabel = looseLego
            ? "游荡中"
            : failedObj != null
                ? "原位失效"
                : "已收容";
        var statusColor = looseLego
            ? UiTheme.AccentRed
            : failedObj != null
                ? UiTheme.AccentAmber
                : UiTheme.AccentGreen;
        DrawStatLine(sb, fonts, x, ref y, "状态", statusLabel, statusColor);

        // 观察类轮换
        if (ObservationRotationSystem.RequiresRotation(def) && !looseLego)
        {
            var rotLabel = ObservationRotationSystem.GetRotationStatusLabel(world, def.Id);
            // The colour turns red when the rotation label contains "缺岗"; any other label is
            // green.
            var rotColor = rotLabel.Contains("缺岗") ? UiTheme.AccentRed : UiTheme.AccentGreen;
            DrawStatLine(sb, fonts, x, ref y, "观察轮换", rotLabel, rotColor);
            if (def.BehaviorFlags.HasFlag(ScpBehaviorFlags.FaceSensitive))
            {
                var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
                // False when no room hosts the SCP, so an unhoused face-sensitive SCP shows the
                // amber requirement text.
                var indirectOk = host != null && ObservationRotationSystem.IsIndirectMonitoringCompliant(world, host, def);
                DrawStatLine(sb, fonts, x, ref y, "间接监控", indirectOk ? "合规" : "须单向/CCTV", indirectOk ? UiTheme.AccentGreen : UiTheme.AccentAmber);
            }

            if (MonitoringWallQuery.IsWallAvailable(world))
            {
                // The monitoring wall button is drawn without a hover highlight and always
                // enabled. Its rect is set only when the wall is available and is otherwise Empty,
                // which UpdateDocked skips.
                _monitoringWallBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                _ui.DrawButton(sb, fonts, _monitoringWallBtnRect, "打开监控墙", false, false, true, UiTheme.AccentBlue);
                y += UiScale.S(34);
            }
            else
                _monitoringWallBtnRect = Rectangle.Empty;
        }
        else
            _monitoringWallBtnRect = Rectangle.Empty;

        // 周期 D 类测试日程
        if (def.RequiresPeriodicDClassTest && !looseLego)
        {
            // An empty status label adds no row; a label containing "逾期" turns red, and any other
            // label is amber.
            var testStatus = DClassTestScheduleSystem.GetStatusLabel(world, def.Id);
            if (!string.IsNullOrEmpty(testStatus))
            {
                var testColor = testStatus.Contains("逾期") ? UiTheme.AccentRed : UiTheme.AccentAmber;
                DrawStatLine(sb, fonts, x, ref y, "测试日程", testStatus, testColor);
            }

            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // The isolation row appears only when a room hosts the SCP.
                var isoOk = DClassTestIsolationSystem.IsIsolationCompliant(world, def.Id);
                var isoLabel = DClassTestIsolationSystem.GetIsolationStatusLabel(world, def.Id);
                DrawStatLine(sb, fonts, x, ref y, "测试间", isoLabel, isoOk ? UiTheme.AccentGreen : UiTheme.AccentAmber);
            }

            if (def.PreferredTestBackground != DClassBackground.General)
            {
                var prefLabel = DClassSpecializationSystem.BackgroundLabel(def.PreferredTestBackground);
                DrawStatLine(sb, fonts, x, ref y, "推荐背景", prefLabel, UiTheme.AccentPurple);
            }

            var methodLabel = DClassTestScheduleSystem.GetActiveTestMethodLabel(world);
            var methodBonus = DClassTestScheduleSystem.GetEstimatedResearchBonus(world, def.Id);
            // The active test method and the estimated research bonus for this SCP share one row.
            DrawStatLine(sb, fonts, x, ref y, "测试方式", $"{methodLabel} · +{methodBonus} RP", UiTheme.TextSecondary);

            if (docked)
            {
                // The test button exists only in the docked view. CanExecuteTest decides both its
                // enabled state and its colour, and the label depends on whether volunteer testing
                // is in use.
                var canTest = DClassTestScheduleSystem.CanExecuteTest(world, def.Id);
                var btnLabel = DClassVolunteerTestSystem.UsesVolunteer(world) ? "执行编内测试" : "执行 D 级测试";
                _executeTestBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                _ui.DrawButton(sb, fonts, _executeTestBtnRect, btnLabel, false, false, canTest, canTest ? UiTheme.AccentAmber : UiTheme.TextMuted);
                y += UiScale.S(34);
            }
            else
                _executeTestBtnRect = Rectangle.Empty;
        }
        else
            _executeTestBtnRect = Rectangle.Empty;

        // SCP-087 下行深度与救援倒计时
        _descentStartBtnRect = Rectangle.Empty;
        _descentAbortBtnRect = Rectangle.Empty;
        if (def.Id == "scp-087" && !looseLego)
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // An active descent shows depth, a rescue countdown (green above 10 minutes, red
                // at 10 or below), an 087-1 row once it has been met, and the abort button when
                // docked. Without an active descent, only the start button is shown, and only when
                // docked.
                if (world.Scp087Descent.Active)
                {
                    DrawStatLine(sb, fonts, x, ref y, "下行深度", $"{world.Scp087Descent.DepthMeters} m", UiTheme.AccentAmber);
                    var remMin = Scp087DescentSystem.GetRemainingRescueMinutes(world);
                    DrawStatLine(sb, fonts, x, ref y, "救援倒计时", $"{remMin} 分钟",
                        remMin > 10 ? UiTheme.AccentGreen : UiTheme.AccentRed);
                    if (world.Scp087Descent.Encountered0871)
                        DrawStatLine(sb, fonts, x, ref y, "087-1", "已遭遇", UiTheme.AccentRed);
                    if (docked)
                    {
                        _descentAbortBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                        _ui.DrawButton(sb, fonts, _descentAbortBtnRect, "终止探索/召回", false, false, true, UiTheme.AccentAmber);
                        y += UiScale.S(34);
                    }
                }
                else if (docked)
                {
                    _descentStartBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                    _ui.DrawButton(sb, fonts, _descentStartBtnRect, "派遣下行探索", false, false, !world.Scp087Descent.Active, UiTheme.AccentPurple);
                    y += UiScale.S(34);
                }
            }
        }

        // SCP-409 晶体化污染
        if (def.Id == "scp-409" && world.CrystallizedCells.Count > 0)
            DrawStatLine(sb, fonts, x, ref y, "晶体化污染", $"{world.CrystallizedCells.Count} 格待净化", UiTheme.AccentRed);

        // SCP-096 目击链
        if (def.Id == "scp-096" && world.Scp096WitnessChain.Count > 0)
        {
            DrawStatLine(sb, fonts, x, ref y, "目击链", $"{world.Scp096WitnessChain.Count} 人暴露", UiTheme.AccentRed);
            if (SiteWideFaceCoverOrderSystem.IsActive(world))
            {
                // Remaining minutes are ActiveUntilMinute minus GameMinute: an order lasting until
                // minute 1500, viewed at minute 1440, shows 60.
                var faceRem = world.SiteWideFaceCoverOrder.ActiveUntilMinute - world.GameMinute;
                DrawStatLine(sb, fonts, x, ref y, "蒙眼令", $"生效 · 剩余 {faceRem} 分", UiTheme.AccentPurple);
            }
            else if (world.Scp096WitnessChain.Count(w => w.Source == WitnessExposureSource.Media) >= 3)
                DrawStatLine(sb, fonts, x, ref y, "蒙眼令", "链≥3 · 建议 CASSIE 发布", UiTheme.AccentAmber);
        }

        // SCP-682 复原适应
        if (def.Id == "scp-682" && looseLego && world.Scp682Adaptive.MtfTacticResistance.Count > 0)
        {
            // Shows the three tactics with the highest resistance, highest first; a value of 0.35
            // shows as a whole percentage and is red because it is at or above 0.3, while 0.2
            // stays amber.
            foreach (var kv in world.Scp682Adaptive.MtfTacticResistance.OrderByDescending(k => k.Value).Take(3))
            {
                DrawStatLine(sb, fonts, x, ref y, $"MTF {kv.Key}", $"已适应 {kv.Value:P0}",
                    kv.Value >= 0.3f ? UiTheme.AccentRed : UiTheme.AccentAmber);
            }
        }

        // SCP-076 石棺
        if (def.Id == "scp-076")
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                var sarc = Scp076SarcophagusSystem.GetOrCreate(world, host);
                // Integrity above 30 reads green; the revive cooldown row appears only while some
                // days remain.
                DrawStatLine(sb, fonts, x, ref y, "石棺完整度", $"{sarc.Integrity}%", sarc.Integrity > 30 ? UiTheme.AccentGreen : UiTheme.AccentRed);
                var cd = Scp076SarcophagusSystem.GetCooldownRemainingDays(world, host);
                if (cd > 0)
                    DrawStatLine(sb, fonts, x, ref y, "复活 CD", $"{cd} 日", UiTheme.AccentAmber);
            }
        }

        // SCP-3008 侧室搜救
        if (def.Id == "scp-3008" && world.Scp3008Retail.Active)
        {
            // Shown only while the retail event is active: remaining rescue minutes and the number
            // of trapped people.
            DrawStatLine(sb, fonts, x, ref y, "侧室搜救", $"{Scp3008InfiniteRetailSystem.GetRemainingRescueMinutes(world)} 分钟", UiTheme.AccentAmber);
            DrawStatLine(sb, fonts, x, ref y, "被困人员", $"{world.Scp3008Retail.TrappedPersonIds.Count} 人", UiTheme.AccentRed);
        }

        // SCP-1048 复制品
        if (def.Id == "scp-1048")
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            // Counts as 0 when no room hosts the SCP, which suppresses the row; three or more
            // replicas turn it red.
            var replicas = host != null ? Scp1048BuilderBearSystem.GetReplicaCount(world, host) : 0;
            if (replicas > 0)
                DrawStatLine(sb, fonts, x, ref y, "复制品", $"{replicas} 件", replicas >= 3 ? UiTheme.AccentRed : UiTheme.AccentAmber);
        }

        // SCP-205 猎杀窗口
        if (def.Id == "scp-205")
        {
            // While the hunt window is active, the row shows it as in progress in red; otherwise
            // it shows the days until the window opens.
            var remaining = Scp205ShadowPlaySystem.GetDaysUntilHuntWindow(world);
            DrawStatLine(sb, fonts, x, ref y, "猎杀窗口",
                Scp205ShadowPlaySystem.IsHuntWindowActive(world) ? "进行中" : $"{remaining} 日后",
                Scp205ShadowPlaySystem.IsHuntWindowActive(world) ? UiTheme.AccentRed : UiTheme.TextSecondary);
        }

        // SCP-650 监控墙
        if (def.Id == "scp-650")
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // Monitoring status comes from the host room, so an unhoused SCP-650 adds no row.
                var monitored = Scp650StartlingStatueSystem.IsMonitoringActive(world, host);
                DrawStatLine(sb, fonts, x, ref y, "监控墙", monitored ? "在岗" : "缺岗",
                    monitored ? UiTheme.AccentGreen : UiTheme.AccentRed);
            }
        }

        // SCP-015 管道感染
        if (def.Id == "scp-015" && world.PipeInfestationCells.Count > 0)
            DrawStatLine(sb, fonts, x, ref y, "管道感染", $"{world.PipeInfestationCells.Count} 格待 seal", UiTheme.AccentAmber);

        // SCP-745 头灯窗口
        if (def.Id == "scp-745" && Scp745HeadlightsSystem.IsNight(world))
            DrawStatLine(sb, fonts, x, ref y, "夜间威胁", "头灯窗口活跃", UiTheme.AccentAmber);

        // SCP-3001 现实稳定度
        if (def.Id == "scp-3001")
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // Stability is truncated to an int before display and comparison, so 69.9 shows as
                // 69% and is red because it is below 70.
                var stability = (int)Scp3001RealitySystem.GetStabilityPercent(world, host);
                DrawStatLine(sb, fonts, x, ref y, "现实稳定度", $"{stability}%",
                    stability < 70 ? UiTheme.AccentRed : UiTheme.AccentGreen);
                // The weakened-cell count is world-wide and is shown only when at least one such
                // cell exists.
                if (world.RealityWeakenedCells.Count > 0)
                    DrawStatLine(sb, fonts, x, ref y, "削弱格", $"{world.RealityWeakenedCells.Count} 格", UiTheme.AccentAmber);
            }
        }

        // SCP-152 7日侵蚀预览
        if (def.Id == "scp-152" && world.Scp152Forecast.Entries.Count > 0)
        {
            // Joins the first three forecast entries; a redacted entry shows block glyphs instead
            // of its label, giving text such as "D+1:… · D+2:██".
            var forecast = string.Join(" · ",
                world.Scp152Forecast.Entries.Take(3).Select(e => $"D+{e.DayOffset}:{(e.IsRedacted ? "██" : e.Label)}"));
            DrawStatLine(sb, fonts, x, ref y, "7日预览", forecast, UiTheme.TextSecondary);
        }

        // SCP-2700 倒计时与 YK
        if (def.Id == "scp-2700")
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                var vault = Scp2700DeepVaultSystem.GetOrCreate(world, host);
                // The structure floor of the host is passed to the geothermal check. The countdown
                // is red at 14 days or fewer, even after the YK event has triggered and the text
                // has changed.
                var floor = world.GetStructureFloor(host.InstanceId);
                DrawStatLine(sb, fonts, x, ref y, "倒计时",
                    vault.YkEventTriggered ? "YK 已触发" : $"{vault.CountdownDaysRemaining} 日",
                    vault.CountdownDaysRemaining <= 14 ? UiTheme.AccentRed : UiTheme.TextSecondary);
                DrawStatLine(sb, fonts, x, ref y, "地热邻接",
                    Scp2700DeepVaultSystem.HasGeothermalNearby(world, host, floor) ? "合规" : "缺失",
                    Scp2700DeepVaultSystem.HasGeothermalNearby(world, host, floor) ? UiTheme.AccentGreen : UiTheme.AccentRed);
            }
        }

        // SCP-1812 地形异常
        if (def.Id == "scp-1812" && world.TerrainAnomalyCells.Count > 0)
            DrawStatLine(sb, fonts, x, ref y, "异常地形", $"{world.TerrainAnomalyCells.Count} 格", UiTheme.AccentAmber);

        // SCP-2845 仪式窗口
        if (def.Id == "scp-2845")
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // The ritual window depends only on GameDay, while completeness of the ritual
                // checklist is read from the host room.
                var remaining = Scp2845RitualSystem.GetDaysUntilRitualWindow(world.GameDay);
                var ritualDone = Scp2845RitualSystem.IsRitualComplete(world, host);
                DrawStatLine(sb, fonts, x, ref y, "STORMA 窗口",
                    Scp2845RitualSystem.IsRitualWindowActive(world.GameDay) ? "进行中" : $"{remaining} 日后",
                    Scp2845RitualSystem.IsRitualWindowActive(world.GameDay) ? UiTheme.AccentAmber : UiTheme.TextSecondary);
                DrawStatLine(sb, fonts, x, ref y, "仪式清单", ritualDone ? "完整" : "缺步骤",
                    ritualDone ? UiTheme.AccentGreen : UiTheme.AccentRed);
            }
        }

        // SCP-055 档案清晰度
        if (def.Id == "scp-055" && !looseLego)
        {
            // Clearness of 2 or more reads green, lower values amber.
            DrawStatLine(sb, fonts, x, ref y, "档案清晰度",
                Scp055MemorySystem.GetClearnessLabel(world.Scp055Memory.Clearness),
                world.Scp055Memory.Clearness >= 2 ? UiTheme.AccentGreen : UiTheme.AccentAmber);
        }

        // SCP-035 附身 / 宿主轮换
        if (def.Id == "scp-035" && !looseLego)
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // A breach risk multiplier above 1 turns the host rotation row red.
                DrawStatLine(sb, fonts, x, ref y, "宿主轮换",
                    Scp035HostRotationSystem.GetStatusLabel(world, host),
                    Scp035HostRotationSystem.GetBreachRiskMultiplier(world, host) > 1f ? UiTheme.AccentRed : UiTheme.AccentGreen);
                if (docked)
                {
                    // The rotate button's enabled state and colour both follow CanRotateHost; the
                    // rect is set only when docked and a host room exists.
                    _035RotateBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                    _ui.DrawButton(sb, fonts, _035RotateBtnRect, "执行宿主轮换", false, false,
                        Scp035HostRotationSystem.CanRotateHost(world, host),
                        Scp035HostRotationSystem.CanRotateHost(world, host) ? UiTheme.AccentAmber : UiTheme.TextMuted);
                    y += UiScale.S(34);
                }
            }
        }
        else
            _035RotateBtnRect = Rectangle.Empty;

        // SCP-682 处决登记
        if (def.Id == "scp-682" && !looseLego && Scp682ExecutionLogSystem.CanLogExecution(world))
        {
            // While the window is open, the days left are clamped at zero: a window until day 12,
            // viewed on day 14, shows 0 rather than -2.
            var nextWindow = world.Scp682Adaptive.WindowOpen
                ? $"窗口开启 · 剩余 {Math.Max(0, world.Scp682Adaptive.WindowOpenUntilDay - world.GameDay)} 日"
                : $"下次窗口 {Scp682ExecutionLogSystem.GetDaysUntilWindow(world)} 日后";
            DrawStatLine(sb, fonts, x, ref y, "处决日历", nextWindow,
                world.Scp682Adaptive.WindowOpen ? UiTheme.AccentRed : UiTheme.TextSecondary);
            // The first entry of ExecutionAttempts is shown, and the row always labels it as
            // failed.
            var lastAttempt = world.Scp682Adaptive.ExecutionAttempts.FirstOrDefault();
            if (lastAttempt != null)
            {
                DrawStatLine(sb, fonts, x, ref y, "最近处决",
                    $"{Scp682ExecutionLogSystem.GetMethodLabel(lastAttempt.Method)} · 失败",
                    UiTheme.AccentAmber);
            }
            if (docked)
            {
                _682ExecutionBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                // The button stays enabled outside the window too; only its label and colour
                // change, red while the window is open and amber outside it.
                var btnLabel = world.Scp682Adaptive.WindowOpen
                    ? $"登记处决 · {Scp682ExecutionLogSystem.GetMethodLabel(_682ExecutionMethod)}"
                    : $"登记处决（窗口外）· {Scp682ExecutionLogSystem.GetMethodLabel(_682ExecutionMethod)}";
                _ui.DrawButton(sb, fonts, _682ExecutionBtnRect, btnLabel, false, false, true,
                    world.Scp682Adaptive.WindowOpen ? UiTheme.AccentRed : UiTheme.AccentAmber);
                y += UiScale.S(34);
            }
        }
        else
            _682ExecutionBtnRect = Rectangle.Empty;

        // SCP-939 群猎视图
        if (def.Id == "scp-939" && looseLego)
        {
            // Pack size of 3 or more turns the row red; the scent corridor cell count is appended
            // to the same value text.
            var packSize = world.Scp939Pack.MemberInstanceIds.Count;
            DrawStatLine(sb, fonts, x, ref y, "群猎 pack",
                $"{packSize} 只 · 气味格 {world.ScentCorridorCells.Count}",
                packSize >= 3 ? UiTheme.AccentRed : UiTheme.AccentAmber);
        }

        // SCP-610 血肉 zone
        if (def.Id == "scp-610" && world.FleshCorridorCells.Count > 0)
            DrawStatLine(sb, fonts, x, ref y, "血肉 zone", $"{world.FleshCorridorCells.Count} 格待净化", UiTheme.AccentRed);

        // SCP-049 僵尸群
        if (def.Id == "scp-049" && world.Scp049Horde.ActiveMinionCount > 0)
        {
            // Shown only while at least one minion is active.
            DrawStatLine(sb, fonts, x, ref y, "SCP-049-2", $"{world.Scp049Horde.ActiveMinionCount} 只 · sector 限域",
                UiTheme.AccentRed);
        }

        // SCP-3199 卵监测
        if (def.Id == "scp-3199" && !looseLego)
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // For SCP-3199 the red threshold is a breach risk multiplier above 1.5, not 1 as
                // for SCP-035.
                DrawStatLine(sb, fonts, x, ref y, "卵监测",
                    Scp3199EggScanSystem.GetStatusLabel(world, host),
                    Scp3199EggScanSystem.GetBreachRiskMultiplier(world, host) > 1.5f ? UiTheme.AccentRed : UiTheme.AccentGreen);
                if (docked)
                {
                    _3199ScanBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                    _ui.DrawButton(sb, fonts, _3199ScanBtnRect, "执行卵活性扫描", false, false,
                        Scp3199EggScanSystem.CanExecuteScan(world, host),
                        Scp3199EggScanSystem.CanExecuteScan(world, host) ? UiTheme.AccentPurple : UiTheme.TextMuted);
                    y += UiScale.S(34);
                }
            }
        }
        else
            _3199ScanBtnRect = Rectangle.Empty;

        // SCP-053 接近计时
        if (def.Id == "scp-053" && !looseLego)
        {
            // Fewer than 10 adult exposure minutes reads green.
            DrawStatLine(sb, fonts, x, ref y, "成人暴露",
                Scp053ProximitySystem.GetStatusLabel(world),
                world.Scp053.AdultExposureMinutes < 10
                    ? UiTheme.AccentGreen : UiTheme.AccentRed);
        }

        // SCP-054 水文绑定
        if (def.Id == "scp-054" && !looseLego)
        {
            // Hydrology stress below 50 reads green.
            DrawStatLine(sb, fonts, x, ref y, "水文绑定",
                Scp054PlumbingSystem.GetStatusLabel(world),
                world.Scp054.HydrologyStress < 50 ? UiTheme.AccentGreen : UiTheme.AccentRed);
        }

        // SCP-3002 助行器绑定
        if (def.Id == "scp-3002" && !looseLego)
        {
            // Green only when the walker is bound and LeftRoomSinceMinute is negative; being bound
            // with the walker out of the room reads amber.
            DrawStatLine(sb, fonts, x, ref y, "助行器",
                Scp3002WalkerSystem.GetStatusLabel(world),
                world.Scp3002.Bound && world.Scp3002.LeftRoomSinceMinute < 0 ? UiTheme.AccentGreen : UiTheme.AccentAmber);
            // The assign button appears only while the walker is unbound, and is enabled only
            // while Is3002Contained is true.
            if (docked && !world.Scp3002.Bound)
            {
                _3002AssignBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                _ui.DrawButton(sb, fonts, _3002AssignBtnRect, "指派 D 级使用者", false, false,
                    Scp3002WalkerSystem.Is3002Contained(world),
                    Scp3002WalkerSystem.Is3002Contained(world) ? UiTheme.AccentPurple : UiTheme.TextMuted);
                y += UiScale.S(34);
            }
            else
                _3002AssignBtnRect = Rectangle.Empty;
        }
        else
            _3002AssignBtnRect = Rectangle.Empty;

        // SCP-1425 流通指数
        if (def.Id == "scp-1425" && !looseLego)
        {
            // A circulation index below 60 reads green.
            DrawStatLine(sb, fonts, x, ref y, "流通指数",
                Scp1425PublicationSystem.GetStatusLabel(world),
                world.Scp1425.CirculationIndex < 60f
                    ? UiTheme.AccentGreen : UiTheme.AccentRed);
        }

        // SCP-001-EX 工厂摄食
        if (def.Id == "scp-001-ex" && !looseLego)
        {
            // Any feeding mode other than None reads green.
            DrawStatLine(sb, fonts, x, ref y, "工厂档案",
                Scp001ExFactorySystem.GetStatusLabel(world),
                world.Scp001ExFactory.FeedingMode != FactoryFeedingMode.None ? UiTheme.AccentGreen : UiTheme.AccentAmber);
        }

        // SCP-4000 命名拼接
        if (def.Id == "scp-4000" && !looseLego)
        {
            // Nomenclature pressure below 40 reads green; the Eshu button appears only when docked
            // and the pressure is above zero.
            DrawStatLine(sb, fonts, x, ref y, "命名危害",
                Scp4000NamingSystem.GetStatusLabel(world),
                world.Scp4000Naming.NomenclaturePressure < 40f ? UiTheme.AccentGreen : UiTheme.AccentRed);
            if (docked && world.Scp4000Naming.NomenclaturePressure > 0)
            {
                _4000EshuBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                _ui.DrawButton(sb, fonts, _4000EshuBtnRect, "执行 Protocol 4000-Eshu", false, false, true, UiTheme.AccentPurple);
                y += UiScale.S(34);
            }
            else
                _4000EshuBtnRect = Rectangle.Empty;
        }
        else
            _4000EshuBtnRect = Rectangle.Empty;

        // SCP-966 睡眠剥夺登记
        if (def.Id == "scp-966" && !looseLego)
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // The sleep-deprivation row needs a host room, and the always-enabled check button
                // is added only in the docked view.
                DrawStatLine(sb, fonts, x, ref y, "睡眠剥夺", Scp966SleepDeprivationSystem.GetStatusLabel(world, host), UiTheme.AccentPurple);
                if (docked)
                {
                    _966SleepCheckBtnRect = new Rectangle(x, (int)y, innerW, UiScale.S(28));
                    _ui.DrawButton(sb, fonts, _966SleepCheckBtnRect, "记录强制睡眠检查", false, false, true, UiTheme.AccentPurple);
                    y += UiScale.S(34);
                }
            }
        }
        else
            _966SleepCheckBtnRect = Rectangle.Empty;

        // SCP-3199-1 幼体
        if (def.Id == "scp-3199-juvenile" && looseLego)
        {
            // Juvenile count shown only while the juvenile entity is loose.
            DrawStatLine(sb, fonts, x, ref y, "幼体", $"{world.Scp3199Hatch.ActiveJuvenileCount} 只 · sector 限域",
                UiTheme.AccentRed);
        }

        // 新增 SCP 专属 HUD
        if (def.Id == "scp-178" && !looseLego)
        {
            // Goggle stock above 2 reads green, 2 or fewer red.
            DrawStatLine(sb, fonts, x, ref y, "护目镜措施", Scp178GogglesSystem.GetMeasureComplianceLabel(world),
                world.Logistics.Scp178GogglesStock > 2 ? UiTheme.AccentGreen : UiTheme.AccentRed);
        }

        if (def.Id == "scp-127" && !looseLego)
        {
            // Elapsed minutes since checkout; the row turns red only when the item is checked out
            // and at least 2880 minutes have passed.
            var mins = world.GameMinute - world.Scp127.CheckoutMinute;
            var over = world.Scp127.CheckedOut && mins >= 2880;
            DrawStatLine(sb, fonts, x, ref y, "127 借出", Scp127CheckoutSystem.GetStatusLabel(world),
                over ? UiTheme.AccentRed : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-572" && !looseLego)
        {
            DrawStatLine(sb, fonts, x, ref y, "572 借出", Scp572BladeSystem.GetStatusLabel(world),
                world.Scp572.CheckedOut ? UiTheme.AccentAmber : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-1162" && !looseLego)
        {
            // Amber while any extrusion has not been vaulted.
            var pending = world.Scp1162.PendingExtrusions.Any(e => !e.Vaulted);
            DrawStatLine(sb, fonts, x, ref y, "1162 伸出物", Scp1162MirrorSystem.GetStatusLabel(world),
                pending ? UiTheme.AccentAmber : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-198" && !looseLego)
        {
            // These single-row sections each read one flag or threshold from the world state to
            // choose between a red or amber and a green colour; the label text comes from the
            // SCP's system.
            DrawStatLine(sb, fonts, x, ref y, "198 附加门", Scp198DoorSystem.GetStatusLabel(world),
                world.Scp198.SealActive ? UiTheme.AccentGreen : UiTheme.AccentRed);
        }

        if (def.Id == "scp-220" && !looseLego)
        {
            DrawStatLine(sb, fonts, x, ref y, "220 煤气", Scp220GasLampSystem.GetStatusLabel(world),
                world.Scp220.LeakActive ? UiTheme.AccentRed : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-140" && !looseLego)
        {
            // A reading progress of 80 or more turns the row red; anything lower is amber.
            DrawStatLine(sb, fonts, x, ref y, "140 阅读", Scp140ReadingSystem.GetProgressLabel(world),
                world.Scp140.ReadingProgress >= 80f ? UiTheme.AccentRed : UiTheme.AccentAmber);
        }

        if (def.Id == "scp-1609" && !looseLego)
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // The mulch row needs a host room, and is green only while the mulch is active.
                var mulchAlive = Scp1609MulchSystem.IsMulchActive(world, host);
                DrawStatLine(sb, fonts, x, ref y, "1609 mulch", Scp1609MulchSystem.GetStatusLabel(world, host),
                    mulchAlive ? UiTheme.AccentGreen : UiTheme.AccentRed);
            }
        }

        if (def.Id == "scp-217" && !looseLego)
        {
            var status = Scp217ClockworkSystem.GetStatusLabel(world);
            // Red when a zone breach is active or when any infection is recorded.
            DrawStatLine(sb, fonts, x, ref y, "217 发条", status,
                world.Scp217.ZoneBreachActive || world.Scp217.Infections.Count > 0 ? UiTheme.AccentRed : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-109" && !looseLego)
        {
            DrawStatLine(sb, fonts, x, ref y, "109 水壶", Scp109CanteenSystem.GetStatusLabel(world), UiTheme.TextSecondary);
        }

        if (def.Id == "scp-102" && !looseLego)
        {
            DrawStatLine(sb, fonts, x, ref y, "102 公寓", Scp102ApartmentSystem.GetStatusLabel(world),
                world.Scp102.RescueActive ? UiTheme.AccentRed : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-423" && !looseLego)
        {
            // Red only while the current host location is External.
            DrawStatLine(sb, fonts, x, ref y, "423 Fred", Scp423FredBookSystem.GetStatusLabel(world),
                world.Scp423.CurrentHost == Scp423HostLocation.External ? UiTheme.AccentRed : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-135" && !looseLego)
        {
            DrawStatLine(sb, fonts, x, ref y, "135 光频", Scp135MusicLightSystem.GetStatusLabel(world),
                world.Scp135.ZoneDebuffActive ? UiTheme.AccentRed : UiTheme.AccentGreen);
        }

        if (def.Id == "scp-398" && !looseLego)
        {
            DrawStatLine(sb, fonts, x, ref y, "398 茶叙", Scp398TeaServiceSystem.GetStatusLabel(world), UiTheme.TextSecondary);
        }

        if (def.Id == "scp-294" && !looseLego)
        {
            DrawStatLine(sb, fonts, x, ref y, "294 订单", Scp294OrderSystem.GetOrderStatusLabel(world), UiTheme.TextSecondary);
        }

        if (def.Id == "scp-066" && !looseLego)
        {
            var host = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (host != null)
            {
                // Red only when an active instance exists and at least one person is in the danger
                // zone; otherwise green.
                var active = Scp066SafeDistanceSystem.GetActive(world, host) != null;
                DrawStatLine(sb, fonts, x, ref y, "066 安全退距",
                    Scp066SafeDistanceSystem.GetSafeDistanceStatusLabel(world, host),
                    active && Scp066SafeDistanceSystem.CountPersonnelInDangerZone(world, host) > 0
                        ? UiTheme.AccentRed
                        : UiTheme.AccentGreen);
            }
        }

        if (def.Id == "scp-106" && looseLego)
        {
            // Predicted emergence cells are listed as floor number and cell coordinates, for
            // example F2(10,4), and the row is skipped when there are none.
            var predicted = Scp106CorrosionTrailSystem.GetPredictedEmergenceCells(world);
            if (predicted.Count > 0)
            {
                var preview = string.Join(" · ", predicted.Select(p => $"F{(int)p.Floor}({p.X},{p.Y})"));
                DrawStatLine(sb, fonts, x, ref y, "预测出现点", preview, UiTheme.AccentAmber);
            }

            if (world.CorrosionTrailCells.Count > 0)
                DrawStatLine(sb, fonts, x, ref y, "腐蚀轨迹", $"{world.CorrosionTrailCells.Count} 格", UiTheme.AccentAmber);
        }

        // 移动相态
        if (looseLego || def.MovementKind != ScpMovementKind.Stationary || entity.MovementPhase != ScpMovementPhase.Normal)
        {
            // Frozen is muted, Enraged red, Distress amber, and Lurking or any other phase uses
            // secondary text.
            var phaseColor = entity.MovementPhase switch
            {
                ScpMovementPhase.Frozen => UiTheme.TextMuted,
                ScpMovementPhase.Enraged => UiTheme.AccentRed,
                ScpMovementPhase.Lurking => UiTheme.TextSecondary,
                ScpMovementPhase.Distress => UiTheme.AccentAmber,
                _ => UiTheme.TextSecondary
            };
            DrawStatLine(sb, fonts, x, ref y, "移动相态", ScpMovementSystem.GetPhaseLabel(entity, def), phaseColor);
        }

        // A contained SCP with a host room lists the unlock status and each required measure,
        // ticked when the host's ActiveMeasureIds contains it. A loose SCP shows only the unlock
        // status in amber, and a contained SCP with no host room shows neither.
        if (!looseLego)
        {
            var hostMeasures = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == def.Id);
            if (hostMeasures != null)
            {
                y += UiScale.S(4);
                tiny?.DrawText(sb,
                    ContainmentMeasureHelper.FormatUnlockStatus(world, def.Id),
                    new Vector2(x, y),
                    ContainmentMeasureHelper.IsProtocolUnlocked(world, def.Id) ? UiTheme.AccentGreen : UiTheme.AccentAmber);
                UiText.AdvanceLine(ref y, tiny, 14);
                foreach (var measure in ContainmentMeasureHelper.GetRequiredMeasures(world, def.Id))
                {
                    var active = hostMeasures.ActiveMeasureIds.Contains(measure.Id);
                    tiny?.DrawText(sb, $"{(active ? "✓ " : "✗ ")}{measure.Name}", new Vector2(x, y),
                        active ? UiTheme.AccentGreen : UiTheme.AccentRed);
                    y += UiText.LineHeight(tiny, 16);
                }
            }
        }
        else
        {
            y += UiScale.S(4);
            tiny?.DrawText(sb, ContainmentMeasureHelper.FormatUnlockStatus(world, def.Id), new Vector2(x, y),
                UiTheme.AccentAmber);
            UiText.AdvanceLine(ref y, tiny, 14);
        }

        y += UiScale.S(4);

        // Collapses the lore foldout whenever the SCP being drawn differs from the one _loreScpId
        // recorded.
        if (_loreScpId != def.Id)
        {
            _loreScpId = def.Id;
            _loreExpanded = false;
        }

        // Unlike the staff bio header, the lore header rect is set in both docked and bubble
        // modes.
        _loreHeaderRect = new Rectangle(x, (int)y, innerW, UiScale.S(18));
        tiny?.DrawText(sb, (_loreExpanded ? "▾ " : "▸ ") + "概述与规程", new Vector2(x, y), UiTheme.TextAccent);
        UiText.AdvanceLine(ref y, tiny, 14);

        if (_loreExpanded)
        {
            // SCP-055 text is filtered by the clearness of its memory state; all other
            // descriptions pass through FilterBodyText.
            var descText = def.Id == "scp-055"
                ? InfohazardTextFilter.Filter055Description(def.Description, world.Scp055Memory.Clearness)
                : CognitiveHazardUiSystem.FilterBodyText(world, def.Description);
            var descLines = UiText.WrapToLines(tiny, descText, innerW, int.MaxValue);
            foreach (var line in descLines)
            {
                tiny?.DrawText(sb, line, new Vector2(x, y), UiTheme.TextMuted);
                y += UiText.LineHeight(tiny, 16);
            }

            y += UiScale.S(6);
            // The procedures heading and body are skipped when the text is null, empty or
            // whitespace.
            if (!string.IsNullOrWhiteSpace(def.ContainmentProcedures))
            {
                tiny?.DrawText(sb, "收容规程", new Vector2(x, y), UiTheme.TextAccent);
                UiText.AdvanceLine(ref y, tiny, 14);
                var procText = def.Id == "scp-055"
                    ? InfohazardTextFilter.Filter055Description(def.ContainmentProcedures, world.Scp055Memory.Clearness)
                    : CognitiveHazardUiSystem.FilterBodyText(world, def.ContainmentProcedures);
                var procLines = UiText.WrapToLines(tiny, procText, innerW, int.MaxValue);
                foreach (var line in procLines)
                {
                    tiny?.DrawText(sb, line, new Vector2(x, y), UiTheme.TextSecondary);
                    y += UiText.LineHeight(tiny, 16);
                }
                y += UiScale.S(8);
            }
        }

        // Research progress
        var researchRp = world.ScpResearchProgress.GetValueOrDefault(def.Id);
        var researchLevel = world.ScpResearchReportLevel.GetValueOrDefault(def.Id);
        var progress = ScpResearchSystem.GetResearchProgressRatio(world, def.Id, def);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, $"研究进度（阶段 {researchLevel}/{def.ResearchMilestones.Length}）", new Vector2(x, y), UiTheme.TextAccent);
        UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary!, 14);
        _ui.DrawProgressBar(sb, new Rectangle(x, (int)y, innerW, UiScale.S(8)), progress, UiTheme.AccentPurple);
        // Advances past the bar height plus one short line before the points text.
        y += UiScale.S(8) + UiText.LineHeight(fonts.Tiny ?? fonts.Primary!, 12);
        tiny?.DrawText(sb, $"{researchRp} 点", new Vector2(x, y), UiTheme.TextMuted);
    }

    /// <summary>
    /// Estimates the docked SCP height from a fixed set of parts: the name and badge lines, six
    /// stat rows, an optional test row with its button, the lore header and its expanded text, and
    /// the research block. The lore text is wrapped unfiltered at a fixed UiScale.S(200) width.
    /// </summary>
    private int MeasureScpContentHeight(FontSet fonts, GameWorld world, ScpDefinition def)
    {
        var tiny = fonts.Tiny ?? fonts.Primary!;
        var innerW = UiScale.S(200);
        var h = UiScale.S(6);
        h += UiText.LineHeight(fonts.Body ?? fonts.Primary!, 18);
        h += UiText.LineHeight(tiny, 14) + UiScale.S(6);
        // Six stat rows at the Small font height for 16, the same per-row step DrawStatLine uses.
        h += UiText.LineHeight(fonts.Small ?? fonts.Primary!, 16) * 6;
        if (def.RequiresPeriodicDClassTest)
            h += UiText.LineHeight(fonts.Small ?? fonts.Primary!, 16) + UiScale.S(34);
        h += UiScale.S(4);
        h += UiText.LineHeight(tiny, 14);
        if (_loreExpanded)
        {
            h += UiText.WrapToLines(tiny, def.Description, innerW, int.MaxValue).Count * UiText.LineHeight(tiny, 16);
            h += UiScale.S(6);
            if (!string.IsNullOrWhiteSpace(def.ContainmentProcedures))
            {
                h += UiText.LineHeight(tiny, 14);
                h += UiText.WrapToLines(tiny, def.ContainmentProcedures, innerW, int.MaxValue).Count * UiText.LineHeight(tiny, 16);
                h += UiScale.S(8);
            }
        }

        // Research heading, then the bar with its following line, then the points line, and a
        // final UiScale.S(8) margin.
        h += UiText.LineHeight(tiny, 14);
        h += UiScale.S(8) + UiText.LineHeight(tiny, 12);
        h += UiText.LineHeight(tiny, 14);
        return h + UiScale.S(8);
    }

    /// <summary>
    /// The label is drawn in the tiny font and the value in the small font UiScale.S(56) to the
    /// right, one pixel higher. Only the small font's line height advances y, so callers can rely
    /// on one fixed step per row.
    /// </summary>
    private void DrawStatLine(SpriteBatch sb, FontSet fonts, int x, ref float y,
        string label, string value, Color? valueColor = null)
    {
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, label, new Vector2(x, y), UiTheme.TextMuted);
        (fonts.Small ?? fonts.Primary)?.DrawText(sb, value, new Vector2(x + UiScale.S(56), y - 1), valueColor ?? UiTheme.TextPrimary);
        UiText.AdvanceLine(ref y, fonts.Small ?? fonts.Primary!, 16);
    }

    private void DrawWrappedText(SpriteBatch sb, SpriteFontBase font, string text, Rectangle bounds, Color color)
    {
        UiText.DrawWrapped(sb, font, text, bounds, color, 0, 3);
    }

    private void DrawConnector(SpriteBatch sb, Point anchor, Rectangle panel)
    {
        // The line ends at the panel's right edge when the panel sits left of the anchor,
        // otherwise at its left edge, and always at its vertical middle.
        var endX = panel.X < anchor.X ? panel.Right : panel.X;
        var endY = panel.Y + panel.Height / 2;
        // The step count is the larger of the horizontal and vertical distances, so one dot is
        // drawn per pixel along the longer axis. Example: anchor (500,300) and panel
        // (244,192,240,200) give end (484,292) and 16 steps, which is 17 dots.
        var steps = Math.Max(Math.Abs(endX - anchor.X), Math.Abs(endY - anchor.Y));
        // Fewer than 2 steps means the panel touches the anchor and no line is drawn.
        if (steps < 2)
            return;

        for (var i = 0; i <= steps; i++)
        {
            var t = i / (float)steps;
            var px = (int)(anchor.X + (endX - anchor.X) * t);
            var py = (int)(anchor.Y + (endY - anchor.Y) * t);
            // Each dot is a 2 by 2 fill of the accent border colour at 70% strength.
            _ui.Fill(sb, new Rectangle(px, py, 2, 2), UiTheme.BorderAccent * 0.7f);
        }
    }

    /// <summary>
    /// The bubble is kept inside the map viewport; the screen size does not change the result, and
    /// the discards only keep the parameters referenced.
    /// </summary>
    private static Rectangle GetPanelBounds(Rectangle mapViewport, int screenWidth, int screenHeight)
    {
        _ = screenWidth;
        _ = screenHeight;
        return mapViewport;
    }

    /// <summary>
    /// Places the panel 16 pixels right of the anchor and vertically centred on it, flips it to the
    /// left when it would pass the right margin, then clamps it within an 8-pixel inset. Example:
    /// anchor (500,300), size 240 by 200, bounds (0,0,600,400) give x 516, which overflows 592 and
    /// flips to 244; y is 200, which overflows 392 and moves to 192; the result is
    /// (244,192,240,200).
    /// </summary>
    private static Rectangle ClampPanel(Point anchor, int w, int h, Rectangle bounds)
    {
        var x = anchor.X + 16;
        var y = anchor.Y - h / 2;
        if (x + w > bounds.Right - 8)
            x = anchor.X - w - 16;
        if (y < bounds.Y + 8)
            y = bounds.Y + 8;
        if (y + h > bounds.Bottom - 8)
            y = bounds.Bottom - h - 8;
        // The left clamp runs last, so when the panel is wider than the bounds it is pinned to the
        // left inset.
        if (x < bounds.X + 8)
            x = bounds.X + 8;
        return new Rectangle(x, y, w, h);
    }

    private void FillAccent(SpriteBatch sb, Rectangle rect, Color color)
    {
        // A 3-pixel strip inset 4 pixels from the top and bottom of the rect.
        var accent = new Rectangle(rect.X, rect.Y + 4, 3, rect.Height - 8);
        _ui.Fill(sb, accent, color);
    }

    private static Color BarColor(float value)
    {
        // Thresholds: below 25 is red, below 50 amber, otherwise green; a NaN value fails both
        // comparisons and reads green.
        if (value < 25f) return UiTheme.AccentRed;
        if (value < 50f) return UiTheme.AccentAmber;
        return UiTheme.AccentGreen;
    }

    private static Color TypeColor(PersonnelType type)
    {
        // Any personnel type not listed falls back to the accent blue.
        return type switch
        {
            PersonnelType.Scientist => new Color(245, 245, 245),
            PersonnelType.Security => new Color(140, 140, 145),
            PersonnelType.Engineer => new Color(139, 90, 43),
            PersonnelType.DClass => new Color(255, 153, 0),
            PersonnelType.Medic => new Color(100, 200, 220),
            _ => UiTheme.AccentBlue
        };
    }

    private static string TypeLabel(PersonnelType type)
    {
        // Unlisted types fall back to the enum name.
        return type switch
        {
            PersonnelType.Scientist => "科研人员",
            PersonnelType.Security => "安保人员",
            PersonnelType.Engineer => "工程师",
            PersonnelType.DClass => "D级人员",
            PersonnelType.Medic => "医疗官",
            _ => type.ToString()
        };
    }

    private static string StateLabel(PersonnelState state)
    {
        // Any state not listed shows the standby label.
        return state switch
        {
            PersonnelState.Working => "工作中",
            PersonnelState.Eating => "用餐",
            PersonnelState.Resting => "休息",
            PersonnelState.Medical => "医疗",
            PersonnelState.Patrolling => "巡逻",
            _ => "待命"
        };
    }

    private static string InjuryLabel(InjuryLevel injury)
    {
        // None and any other unlisted level show a dash; the stat row is not drawn for None.
        return injury switch
        {
            InjuryLevel.Minor => "轻伤",
            InjuryLevel.Serious => "重伤",
            InjuryLevel.Critical => "危重",
            _ => "—"
        };
    }

    private static Color InjuryColor(InjuryLevel injury)
    {
        // Serious and Critical share the same red.
        return injury switch
        {
            InjuryLevel.Minor => UiTheme.AccentAmber,
            InjuryLevel.Serious => UiTheme.AccentRed,
            InjuryLevel.Critical => UiTheme.AccentRed,
            _ => UiTheme.TextSecondary
        };
    }

    private static Color ClassColor(string cls)
    {
        // Exact, case-sensitive match: only "Keter" is red and "Euclid" amber, while any other
        // class text, including different casing, is green.
        return cls switch
        {
            "Keter" => UiTheme.AccentRed,
            "Euclid" => UiTheme.AccentAmber,
            _ => UiTheme.AccentGreen
        };
    }
}
