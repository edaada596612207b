/*
 * Shows details of the structure the player selected, either as a floating card tied to its spot
 * on the map or as docked content on a scrollable bottom-bar page. Each frame, Draw or DrawDocked
 * clears every button flag, resolves the selection and walks one of three layouts: work in
 * progress, finished corridor or finished room. The sections those layouts call record each action
 * button's rectangle and raise a matching flag. UpdateActionButtons tests clicks only against
 * those recorded rectangles, so a button responds only after a draw pass has placed it. The
 * Measure methods estimate the docked height with the same branch order, for the caller's
 * scrolling.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;
using FendeZa.Rendering;

namespace FendeZa.UI;

/// <summary>
/// 建筑选中详情（地图浮动气泡或底栏「概要」页）。
/// </summary>
public sealed class RoomInspectPanel
{
    /// <summary>
    /// Instance id of the selected structure. When it is null, every draw, update and measure call
    /// returns early and the panel shows nothing.
    /// </summary>
    private Guid? _selectedRoomId;
    /// <summary>
    /// Created in Initialize. The drawing methods dereference it with !, so Initialize must be
    /// called before the first Draw or DrawDocked.
    /// </summary>
    private UiRenderer? _ui;
    /// <summary>
    /// Screen rectangles of the action buttons. The draw pass that lays out each button rewrites
    /// its rectangle, and UpdateActionButtons reads it for hit tests, so a rectangle is only as
    /// current as the latest draw.
    /// </summary>
    private Rectangle _openBtnRect;
    private Rectangle _closeBtnRect;
    private Rectangle _upgradeBtnRect;
    private Rectangle _relocateBtnRect;
    private Rectangle _tempRelocateBtnRect;
    private Rectangle _siteExpandBtnRect;
    private Rectangle _topologyBtnRect;
    private Rectangle _nuclearScheduleBtnRect;
    private Rectangle _warheadScheduleBtnRect;
    /// <summary>
    /// Each flag is raised when the matching button was laid out during the current draw. Draw,
    /// DrawDocked and Clear lower them first, so a rectangle left over from an earlier layout or
    /// another structure is not clickable.
    /// </summary>
    private bool _hasDoorButtons;
    private bool _hasUpgradeButton;
    private bool _hasNuclearScheduleButton;
    private bool _hasWarheadScheduleButton;
    private bool _hasRelocateButton;
    private bool _hasTempRelocateButton;
    private bool _hasSiteExpandButton;
    private bool _hasTopologyButton;
    /// <summary>
    /// Action of the one topology button that several sections share: "evac", "throttle", "purge"
    /// or "powerline_repair". Every section that draws it overwrites both this string and
    /// _topologyBtnRect, so when more than one is drawn, only the last one drawn responds to
    /// clicks.
    /// </summary>
    private string _topologyBtnAction = "";
    /// <summary>
    /// Records whether the open and close buttons were drawn for a checkpoint or for a gate.
    /// UpdateActionButtons uses it to send clicks to CheckpointDoorSystem or to GateDoorSystem.
    /// </summary>
    private bool _doorButtonsAreCheckpoint;
    /// <summary>
    /// Optional sink for status text. Every call site uses ?.Invoke, so without a callback the
    /// actions still run and only the messages are dropped.
    /// </summary>
    private Action<string>? _setStatus;

    /// <summary>
    /// Replaces any earlier callback. The panel keeps only one.
    /// </summary>
    public void SetStatusCallback(Action<string> callback) => _setStatus = callback;

    public Guid? SelectedRoomId => _selectedRoomId;

    /// <summary>
    /// Builds the renderer used for every panel, badge, bar and button. It has to run once before
    /// drawing.
    /// </summary>
    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    /// <summary>
    /// Only the id is kept. The structure is looked up in the world again on every draw, update and
    /// measure, so changes to it show up without reselecting it.
    /// </summary>
    public void SelectRoom(PlacedStructure room)
    {
        _selectedRoomId = room.InstanceId;
    }

    /// <summary>
    /// Resets the selection, every button flag and the topology action. Draw and DrawDocked call
    /// this when the selected structure can no longer be resolved, which removes a deleted
    /// structure from the panel.
    /// </summary>
    public void Clear()
    {
        _selectedRoomId = null;
        _hasDoorButtons = false;
        _hasUpgradeButton = false;
        _hasNuclearScheduleButton = false;
        _hasWarheadScheduleButton = false;
        _hasRelocateButton = false;
        _hasTempRelocateButton = false;
        _hasSiteExpandButton = false;
        _hasTopologyButton = false;
        _topologyBtnAction = "";
        _doorButtonsAreCheckpoint = false;
    }

    /// <summary>
    /// Map-mode update. It only handles button clicks, through the same UpdateActionButtons that
    /// docked mode uses, so it acts on whatever rectangles the latest draw recorded.
    /// </summary>
    public void Update(UiHitTest hit, GameWorld world, Rectangle mapViewport, Matrix mapTransform,
        int screenWidth, int screenHeight)
    {
        UpdateActionButtons(hit, world);
    }

    /// <summary>
    /// Docked-mode update. Clicks are tested against rectangles that DrawDocked already shifted by
    /// its own scrollY.
    /// </summary>
    public void UpdateDocked(UiHitTest hit, GameWorld world, int scrollY)
    {
        UpdateActionButtons(hit, world);
    }

    /// <summary>
    /// Estimates the pixel height of the docked content so the caller can size its scroll range. It
    /// returns 0 when nothing is selected or the selection does not resolve. Pending work is
    /// checked before corridor, and corridor before room, the same order DrawStructureContent
    /// follows.
    /// </summary>
    public int GetDockedContentHeight(FontSet fonts, GameWorld world)
    {
        if (_selectedRoomId is not { } roomId) return 0;
        // TryResolveInspectable fails for a structure that is gone, for a corridor with neither a
        // definition nor pending work, and for a room without a definition. Each of these yields
        // height 0.
        if (!TryResolveInspectable(world, roomId, out var room, out _, out _, out _, out var roomDef)) return 0;

        var floor = world.GetStructureFloor(roomId);
        // A structure that is being built or upgraded uses the pending layout, even if it is a
        // corridor or has a full room definition.
        if (room.HasPendingWork)
            return MeasurePendingContentHeight(fonts, world, room, roomDef);
        if (room.IsCorridor)
        {
            // The corridor definition may be null here when the structure resolved only because of
            // pending work. The measure handles a null definition by skipping the description and
            // the cable line.
            var corridor = world.RoomRegistry.GetCorridor(room.DefinitionId);
            return MeasureCorridorContentHeight(fonts, world, room, corridor);
        }
        // For a non-corridor structure, TryResolveInspectable has already returned false when the
        // room definition was missing. This return is a fallback for the nullable type.
        if (roomDef is null) return 0;

        // Gate and checkpoint are read from definition tags and passed on. The measure adds the
        // door-button block for either one.
        bool isGate = roomDef.Tags.HasFlag(RoomTags.Gate);
        bool isCheckpoint = roomDef.Tags.HasFlag(RoomTags.Checkpoint);
        return MeasureRoomContentHeight(fonts, world, room, roomDef, floor, isGate, isCheckpoint);
    }

    /// <summary>地图气泡与底栏详情共用的建筑信息解析。</summary>
    private static bool TryResolveInspectable(
        GameWorld world,
        Guid roomId,
        out PlacedStructure room,
        out string name,
        out string category,
        out Color accent,
        out RoomDefinition? roomDef)
    {
        // Looks up the structure and its display data for both the map card and the docked page.
        // On false, every out value is a placeholder and callers stop before reading them. A
        // corridor that is under construction but has no corridor definition still resolves and
        // uses its DefinitionId as its name. roomDef stays null for every corridor, so callers
        // must branch on IsCorridor before relying on it.
        var inspected = world.FindStructure(roomId);
        if (inspected is null)
        {
            // Out parameters need a value on every path. room is set to null here despite its
            // non-nullable type, which is acceptable only because the method returns false.
            room = null!;
            roomDef = null;
            name = "";
            category = "";
            accent = UiTheme.AccentBlue;
            return false;
        }

        room = inspected;
        roomDef = null;

        if (room.IsCorridor)
        {
            var corridor = world.RoomRegistry.GetCorridor(room.DefinitionId);
            // A corridor definition is optional only while work is pending. A finished corridor
            // without one cannot be shown.
            if (corridor is null && !room.HasPendingWork)
            {
                name = "";
                category = "";
                accent = UiTheme.AccentBlue;
                return false;
            }

            name = corridor?.Name ?? room.DefinitionId;
            category = "走廊";
            accent = MapVisualStyle.CorridorFill;
            return true;
        }

        // Non-corridor structures always need a room definition, whether or not work is pending.
        roomDef = world.RoomRegistry.GetRoom(room.DefinitionId);
        if (roomDef is null)
        {
            name = "";
            category = "";
            accent = UiTheme.AccentBlue;
            return false;
        }

        name = roomDef.Name;
        category = roomDef.Category;
        accent = MapVisualStyle.GetRoomBorderColor(roomDef);
        return true;
    }

    /// <summary>
    /// Applies clicks to the buttons the last draw pass registered. Each block checks its _has
    /// flag, and per-structure actions also check that the structure still exists, so a button that
    /// was not drawn, or that belonged to a structure removed since, is ignored. Blocks run in a
    /// fixed order within one call, and results are reported through the status callback.
    /// </summary>
    private void UpdateActionButtons(UiHitTest hit, GameWorld world)
    {
        if (_selectedRoomId is not { } roomId) return;

        // 拓扑按钮（走廊/竖井通用）
        var topoInspected = world.FindStructure(roomId);
        // The action comes from _topologyBtnAction, which was chosen by whichever section drew the
        // topology button last.
        if (_hasTopologyButton && topoInspected is not null)
        {
            if (hit.Click(_topologyBtnRect))
            {
                switch (_topologyBtnAction)
                {
                    case "evac":
                        // Cycles through the grades None → Primary → Secondary → None. Any other
                        // grade value also falls back to None.
                        topoInspected.EvacGrade = topoInspected.EvacGrade switch
                        {
                            EvacuationGrade.None => EvacuationGrade.Primary,
                            EvacuationGrade.Primary => EvacuationGrade.Secondary,
                            _ => EvacuationGrade.None,
                        };
                        _setStatus?.Invoke($"疏散等级：{topoInspected.EvacGrade}");
                        break;
                    case "throttle":
                        // The setting is stored on the structure itself. SyncFromWorld runs right
                        // after so the throttle system picks up the change from the world state.
                        topoInspected.ThrottleNormallyClosed = !topoInspected.ThrottleNormallyClosed;
                        _setStatus?.Invoke(topoInspected.ThrottleNormallyClosed ? "节流廊已设为常闭。" : "节流廊已设为常开。");
                        CorridorThrottleSystem.SyncFromWorld(world);
                        break;
                    case "purge":
                        // Purge is queued for the cell at the structure's grid origin on its own
                        // floor. This is the same cell DrawRoomContent checked with IsPolluted
                        // before drawing the button. A false return leaves the status unchanged.
                        if (SitePollutionSystem.TryQueuePurge(world, world.GetStructureFloor(
                                topoInspected.InstanceId), topoInspected.GridX, topoInspected.GridY))
                            _setStatus?.Invoke("污染净化已排队。");
                        break;
                    case "powerline_repair":
                        // Only a successful queue produces a message. A refused repair leaves the
                        // status line as it was.
                        if (PowerlineAgingSystem.TryQueueRepair(world, topoInspected.InstanceId))
                            _setStatus?.Invoke("电缆更换已排队。");
                        break;
                }
            }
        }

        // 中层站点扩建
        if (_hasSiteExpandButton)
        {
            // Site expansion is world-wide and is not tied to the selected structure, so this
            // block does not check that the structure still exists.
            if (hit.Click(_siteExpandBtnRect))
            {
                if (SiteExpansionSystem.TryStartExpansion(world))
                    _setStatus?.Invoke("中层站点扩建已开始。");
                else
                {
                    // CanStartExpansion is asked only to get a readable reason after
                    // TryStartExpansion refused. A null reason leaves the status unchanged.
                    var (_, reason) = SiteExpansionSystem.CanStartExpansion(world);
                    if (reason is not null) _setStatus?.Invoke(reason);
                }
            }
        }

        // 设施等级扩建升级
        var inspectedUp = world.FindStructure(roomId);
        if (_hasUpgradeButton && inspectedUp is not null)
        {
            if (hit.Click(_upgradeBtnRect))
            {
                // Same pattern as expansion. TryStartUpgrade does the work, and CanUpgrade is
                // consulted only on failure, for the message. Here the balance check is included
                // by default.
                if (UpgradeSystem.TryStartUpgrade(world, roomId))
                    _setStatus?.Invoke("设施扩建升级已开始。");
                else
                {
                    var (_, reason) = UpgradeSystem.CanUpgrade(world, inspectedUp);
                    if (reason is not null) _setStatus?.Invoke(reason);
                }
            }
        }

        var inspectedNuke = world.FindStructure(roomId);
        if (_hasNuclearScheduleButton && inspectedNuke is not null)
        {
            if (hit.Click(_nuclearScheduleBtnRect))
            {
                // On both success and failure, a message returned by the maintenance system takes
                // priority over the built-in text.
                if (NuclearMaintenanceSystem.TryScheduleMaintenance(world, roomId, out var msg))
                    _setStatus?.Invoke(msg ?? "检修已排程。");
                else
                    _setStatus?.Invoke(msg ?? "无法排程。");
            }
        }

        var inspectedWh = world.FindStructure(roomId);
        if (_hasWarheadScheduleButton && inspectedWh is not null)
        {
            if (hit.Click(_warheadScheduleBtnRect))
            {
                // Silo maintenance follows the nuclear pattern. The flag is raised only when
                // scheduling was allowed at draw time, so this runs only for an enabled button.
                if (WarheadSiloMaintenanceSystem.TryScheduleMaintenance(world, roomId, out var msg))
                    _setStatus?.Invoke(msg ?? "弹头检修已排程。");
                else
                    _setStatus?.Invoke(msg ?? "无法排程。");
            }
        }

        var inspectedRelocate = world.FindStructure(roomId);
        if (_hasRelocateButton && inspectedRelocate is not null)
        {
            if (hit.Click(_relocateBtnRect))
            {
                // Relocation reports through a tuple. A failure without a reason falls back to a
                // generic text.
                var (ok, reason) = ContainmentSystem.TryRelocateToTemporary(world, roomId);
                if (ok) _setStatus?.Invoke("已发起 SCP 押送至临时收容间。");
                else _setStatus?.Invoke(reason ?? "无法押送。");
            }
        }

        var inspectedTempReloc = world.FindStructure(roomId);
        if (_hasTempRelocateButton && inspectedTempReloc is not null)
        {
            if (hit.Click(_tempRelocateBtnRect))
            {
                // The reverse move, from temporary containment to a dedicated room. It uses the
                // same reporting as the relocation above.
                var (ok, reason) = ContainmentSystem.TryRelocateFromTempToDedicated(world, roomId);
                if (ok) _setStatus?.Invoke("已发起 SCP 押送至专用收容间。");
                else _setStatus?.Invoke(reason ?? "无法押送。");
            }
        }

        // The door buttons are handled last, because this is the only block that returns early.
        if (!_hasDoorButtons) return;

        var room = world.FindStructure(roomId);
        // The definition is read again and its tags are rechecked against the mode recorded at
        // draw time. If the structure no longer carries the matching tag, the click is dropped, so
        // a gate click never reaches the checkpoint system or the reverse.
        var roomDef = room is null ? null : world.RoomRegistry.GetRoom(room.DefinitionId);
        if (room is null || roomDef is null) return;

        bool isGate = roomDef.Tags.HasFlag(RoomTags.Gate);
        bool isCheckpoint = roomDef.Tags.HasFlag(RoomTags.Checkpoint);

        if (_doorButtonsAreCheckpoint)
        {
            if (!isCheckpoint) return;
            // CheckpointDoorSystem.ManualOpen receives the world while ManualClose receives only
            // the id. The gate system has the same shape.
            if (hit.Click(_openBtnRect)) CheckpointDoorSystem.ManualOpen(world, roomId);
            if (hit.Click(_closeBtnRect)) CheckpointDoorSystem.ManualClose(roomId);
        }
        else
        {
            if (!isGate) return;
            if (hit.Click(_openBtnRect)) GateDoorSystem.ManualOpen(world, roomId);
            if (hit.Click(_closeBtnRect)) GateDoorSystem.ManualClose(roomId);
        }
    }

    /// <summary>
    /// Draws the floating map card. Flags are lowered before anything else so that every early
    /// return leaves no clickable buttons. A selection that no longer resolves is cleared entirely.
    /// A structure that has only moved out of the viewport stays selected but draws nothing.
    /// </summary>
    public void Draw(SpriteBatch sb, FontSet fonts, UiHitTest hit, GameWorld world, Rectangle mapViewport,
        Matrix mapTransform, int screenWidth, int screenHeight)
    {
        _hasDoorButtons = false;
        _hasTopologyButton = false;
        _hasSiteExpandButton = false;
        _hasTempRelocateButton = false;
        _hasUpgradeButton = false;
        _hasNuclearScheduleButton = false;
        _hasWarheadScheduleButton = false;
        _hasRelocateButton = false;
        _doorButtonsAreCheckpoint = false;
        if (_selectedRoomId is not { } roomId) return;
        if (!TryResolveInspectable(
                world,
                roomId,
                out var room,
                out var name,
                out _,
                out _,
                out var roomDef))
        {
            Clear();
            return;
        }

        var floor = world.GetStructureFloor(roomId);
        var map = world.Site.GetMap(floor);
        // The anchor is the structure's center on its own floor's map, converted to screen space
        // with the current map transform.
        var center = MapEntityHelper.RoomCenter(map, room);
        var anchor = EntityHitTest.WorldToScreen(center.X, center.Y, mapViewport, mapTransform);
        // With the anchor off screen, the flags stay false, so clicks are ignored until the
        // structure comes back into view.
        if (!mapViewport.Contains(anchor)) return;

        // Card height is fixed per kind rather than measured. The checks run in the order pending
        // 240, corridor 160, gate 268, checkpoint 288, else 228, all scaled by UiScale.S. Because
        // of that order, a gate under construction gets 240, and a room tagged both gate and
        // checkpoint gets 268.
        int panelH = room.HasPendingWork ? UiScale.S(240) : room.IsCorridor ? UiScale.S(160) : roomDef?.Tags.HasFlag(RoomTags.Gate) == true ? UiScale.S(268) : roomDef?.Tags.HasFlag(RoomTags.Checkpoint) == true ? UiScale.S(288) : UiScale.S(228);
        int panelW = UiScale.S(260);
        // ClampPanel keeps the fixed-size card inside the map viewport and flips it to the left of
        // the anchor when it would overflow on the right.
        var panelRect = ClampPanel(anchor, panelW, panelH, mapViewport);

        DrawConnector(sb, anchor, panelRect);
        // The floating card does not scroll, so scrollY is 0. docked: false selects the full card
        // background over the accent strip.
        DrawStructureContent(sb, fonts, hit, world, room, roomDef, name, floor, panelRect, scrollY: 0, docked: false);
    }

    /// <summary>
    /// Docked version. It uses the same reset and resolution as Draw but has no anchor or viewport
    /// check. Content is drawn into body, shifted up by scrollY, so the rectangles it records are
    /// already in scrolled screen positions.
    /// </summary>
    public void DrawDocked(SpriteBatch sb, FontSet fonts, UiHitTest hit, GameWorld world, Rectangle body, int scrollY)
    {
        _hasDoorButtons = false;
        _hasTopologyButton = false;
        _hasSiteExpandButton = false;
        _hasTempRelocateButton = false;
        _hasUpgradeButton = false;
        _hasNuclearScheduleButton = false;
        _hasWarheadScheduleButton = false;
        _hasRelocateButton = false;
        _doorButtonsAreCheckpoint = false;
        if (_selectedRoomId is not { } roomId) return;
        if (!TryResolveInspectable(
                world,
                roomId,
                out var room,
                out var name,
                out _,
                out _,
                out var roomDef))
        {
            Clear();
            return;
        }

        var floor = world.GetStructureFloor(roomId);
        DrawStructureContent(sb, fonts, hit, world, room, roomDef, name, floor, body, scrollY, docked: true);
    }

    /// <summary>
    /// Chooses the pending, corridor or room layout in that order. The room layout needs a
    /// definition, so a non-corridor structure without one draws nothing. Gate and checkpoint flags
    /// come from the definition's tags.
    /// </summary>
    private void DrawStructureContent(
        SpriteBatch sb,
        FontSet fonts,
        UiHitTest hit,
        GameWorld world,
        PlacedStructure room,
        RoomDefinition? def,
        string name,
        SiteFloor floor,
        Rectangle rect,
        int scrollY,
        bool docked)
    {
        if (room.HasPendingWork)
        {
            DrawPendingStructureContent(sb, fonts, world, room, def, name, floor, rect, scrollY, docked);
            return;
        }

        if (room.IsCorridor)
        {
            DrawCorridorContent(sb, fonts, world, name, room, floor, rect, scrollY, docked);
            return;
        }
        if (def is null) return;

        bool isGate = def.Tags.HasFlag(RoomTags.Gate);
        bool isCheckpoint = def.Tags.HasFlag(RoomTags.Checkpoint);
        DrawRoomContent(sb, fonts, hit, world, room, def, floor, rect, isGate, isCheckpoint, scrollY, docked);
    }

    /// <summary>
    /// Layout for a structure under construction or upgrade: name, phase badge, optional
    /// description, floor, size, total work, target size of an upgrade, then the work progress
    /// block. It lays out no action buttons, so every flag stays false while work is pending.
    /// </summary>
    private void DrawPendingStructureContent(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        PlacedStructure room,
        RoomDefinition? def,
        string name,
        SiteFloor floor,
        Rectangle rect,
        int scrollY,
        bool docked)
    {
        // The floating card gets a full background. Docked mode draws only an amber left accent
        // strip, because the docked body already has its own background.
        if (!docked)
            _ui!.DrawPanel(sb, rect, UiTheme.BgCard);

        if (docked)
            _ui!.DrawLeftAccent(sb, rect, UiTheme.AccentAmber);

        int pad = UiScale.S(12);
        int contentPad = UiScale.S(8);
        // Text starts 20 scaled pixels in (12 pad plus 8 content pad). Description wrapping uses
        // the width minus 32 scaled pixels.
        int tx = rect.X + pad + contentPad;
        // scrollY is subtracted so docked content scrolls. Draw passes 0, so the card content
        // starts 12 scaled pixels below its top edge.
        float y = rect.Y + UiScale.S(docked ? 6 : 12) - scrollY;
        int textW = rect.Width - pad * 2 - contentPad;

        (fonts.Body ?? fonts.Primary)?.DrawText(sb, name, new Vector2(tx, y), UiTheme.TextPrimary);
        y += UiText.LineHeight(fonts.Body ?? fonts.Primary, 18);

        // IsUpgrading chooses both this badge and the progress title further down. Any other
        // pending work is treated as initial construction.
        string phaseBadge = room.IsUpgrading ? "扩建中" : "施工中";
        _ui!.DrawBadge(sb, fonts, new Vector2(tx, y), phaseBadge, UiTheme.AccentAmber);
        UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary, refPixels: 14, extraGap: 6);

        if (!string.IsNullOrWhiteSpace(def?.Description))
            DrawDescriptionSection(sb, fonts, def.Description, tx, ref y, scrollY, textW);

        DrawStatLine(sb, fonts, tx, ref y, "楼层", SiteFloorHelper.GetDisplayName(floor));
        DrawStatLine(sb, fonts, tx, ref y, "尺寸", $"{room.Width}×{room.Height} 格");
        DrawStatLine(sb, fonts, tx, ref y, "总工时", ConstructionSystem.FormatDuration((int)room.WorkRequiredMinutes));
        // The target size line appears only when an upgrade is running and a next tier exists.
        // MeasurePendingContentHeight adds one line under the same condition.
        if (room.IsUpgrading && def is not null)
        {
            var tier = UpgradeSystem.GetNextTier(world, room);
            if (tier is not null)
            {
                var (targetW, targetH) = UpgradeSystem.GetTargetSize(room, tier);
                DrawStatLine(sb, fonts, tx, ref y, "目标", $"{targetW}×{targetH} 格", UiTheme.AccentAmber);
            }
        }

        y += UiScale.S(4);
        var progressTitle = room.IsUpgrading ? "扩建进度" : "施工进度";
        DrawWorkProgressBlock(sb, fonts, world, room, rect, tx, ref y, scrollY, textW, progressTitle);
    }

    /// <summary>
    /// Layout for a finished corridor. A missing definition falls back to the plain corridor badge,
    /// an empty description and no tag lines. The only button here is the throttle toggle, which
    /// takes the shared topology slot.
    /// </summary>
    private void DrawCorridorContent(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        string name,
        PlacedStructure room,
        SiteFloor floor,
        Rectangle rect,
        int scrollY,
        bool docked)
    {
        var corridor = world.RoomRegistry.GetCorridor(room.DefinitionId);
        // BlocksMovement on the definition marks the corridor as a cable. That gives an amber
        // badge, an extra line saying it carries power but cannot be walked through, and a
        // different accent color when docked.
        bool powerLine = corridor?.BlocksMovement == true;

        if (!docked)
            _ui!.DrawPanel(sb, rect, UiTheme.BgCard);

        if (docked)
            _ui!.DrawLeftAccent(sb, rect, powerLine
                ? MapVisualStyle.CorridorFillPowerline
                : MapVisualStyle.CorridorFill);

        int pad = UiScale.S(12);
        int contentPad = UiScale.S(8);
        int tx = rect.X + pad + contentPad;
        float y = rect.Y + UiScale.S(docked ? 6 : 12) - scrollY;

        (fonts.Body ?? fonts.Primary)?.DrawText(sb, name, new Vector2(tx, y), UiTheme.TextPrimary);
        y += UiText.LineHeight(fonts.Body ?? fonts.Primary, 18);

        if (powerLine)
        {
            _ui!.DrawBadge(sb, fonts, new Vector2(tx, y), "电缆", UiTheme.AccentAmber);
            UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary, refPixels: 14, extraGap: 6);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "传电 · 不可通行", new Vector2(tx, y), UiTheme.TextSecondary);
            UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary, refPixels: 14, extraGap: 6);
        }
        else
        {
            _ui!.DrawBadge(sb, fonts, new Vector2(tx, y), "走廊", UiTheme.AccentBlue);
            UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary, refPixels: 14, extraGap: 6);
        }

        var corDesc = corridor?.Description ?? "";
        // An empty description string makes DrawDescriptionSection draw nothing, not even its
        // header.
        DrawDescriptionSection(sb, fonts, corDesc, tx, ref y, scrollY, rect.Width - pad * 2 - contentPad);

        DrawStatLine(sb, fonts, tx, ref y, "楼层", SiteFloorHelper.GetDisplayName(floor));
        DrawStatLine(sb, fonts, tx, ref y, "尺寸", $"{room.Width}×{room.Height} 格");
        DrawStatLine(sb, fonts, tx, ref y, "状态", room.Powered ? "已通电" : "未通电", room.Powered ? UiTheme.AccentGreen : UiTheme.AccentRed);
        // Aging stats depend on the exact DefinitionId "corridor.powerline", independently of
        // BlocksMovement.
        if (room.DefinitionId == "corridor.powerline")
            DrawPowerlineAgingStats(sb, fonts, world, room, rect, ref y, scrollY);

        // These three tag lines are checked independently, so a corridor with several tags shows
        // each of them. This differs from the else-if chain in DrawRoomContent.
        if (corridor?.Tags.HasFlag(RoomTags.BioSealedCorridor) == true)
            DrawStatLine(sb, fonts, tx, ref y, "生物密封", "已启用", UiTheme.AccentGreen);
        if (corridor?.Tags.HasFlag(RoomTags.AcousticDampening) == true)
            DrawStatLine(sb, fonts, tx, ref y, "声学阻尼", "已启用", UiTheme.AccentGreen);
        if (corridor?.Tags.HasFlag(RoomTags.EvacuationBackup) == true)
            DrawStatLine(sb, fonts, tx, ref y, "冗余疏散", "封锁时优先", UiTheme.AccentGreen);

        // A throttle button drawn here replaces a cable repair button that DrawPowerlineAgingStats
        // registered earlier in the same layout, because both use the shared topology slot.
        if (corridor?.Tags.HasFlag(RoomTags.ThrottleValve) == true)
        {
            DrawStatLine(sb, fonts, tx, ref y, "节流阀", room.ThrottleNormallyClosed ? "常闭" : "常开",
                room.ThrottleNormallyClosed ? UiTheme.AccentAmber : UiTheme.AccentGreen);
            // The button top is the current cursor cast to int. The cursor then skips 36 scaled
            // pixels, 28 for the button and 8 for spacing.
            int throttleBtnY = (int)y;
            _topologyBtnRect = new Rectangle(rect.X + UiScale.S(12), throttleBtnY, rect.Width - UiScale.S(24), UiScale.S(28));
            _ui!.DrawButton(sb, fonts, _topologyBtnRect,
                room.ThrottleNormallyClosed ? "切换为常开" : "切换为常闭", false, false, true, UiTheme.BgNavTab);
            _hasTopologyButton = true;
            _topologyBtnAction = "throttle";
            y += UiScale.S(36);
        }
    }

    /// <summary>
    /// Adds cable age, short status, repair progress and the repair button for a power line
    /// corridor. It reads aging from PowerlineAgingSystem and repair work from the power network's
    /// segment table, keyed by the structure's instance id.
    /// </summary>
    private void DrawPowerlineAgingStats(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        PlacedStructure room,
        Rectangle rect,
        ref float y,
        int scrollY)
    {
        int age = PowerlineAgingSystem.GetAgeDays(world, room.InstanceId);
        bool shorted = PowerlineAgingSystem.IsShorted(world, room.InstanceId);
        // 20 scaled pixels matches the text indent the calling layout uses.
        int tx = rect.X + UiScale.S(20);

        // The service age turns amber once it reaches 120 game days. The same 120 appears in the
        // text as the reference span.
        DrawStatLine(sb, fonts, tx, ref y, "服役", $"{age} 游戏日 / 120 日",
            age >= 120 ? UiTheme.AccentAmber : UiTheme.TextSecondary);
        DrawStatLine(sb, fonts, tx, ref y, "电缆", shorted ? "短路 · 阻断传电" : "正常",
            shorted ? UiTheme.AccentRed : UiTheme.AccentGreen);

        // Repair progress is shown only while a segment entry exists and reports a pending repair.
        if (world.PowerNetwork.PowerlineSegments.TryGetValue(room.InstanceId, out var seg) &&
            seg.HasPendingRepair)
        {
            // A required work of zero or less is shown as complete instead of being divided. For
            // example, 30 of 120 minutes gives 0.25 and "25%". The clamp keeps overrun work at
            // 100%.
            float ratio = seg.WorkRequiredMinutes <= 0
                ? 1f
                : Math.Clamp(seg.WorkDoneMinutes / (float)seg.WorkRequiredMinutes, 0f, 1f);
            DrawStatLine(sb, fonts, tx, ref y, "更换进度", $"{(int)(ratio * 100)}%", UiTheme.AccentAmber);
        }

        // The button appears when the cable is shorted and no repair is queued yet. A missing
        // segment entry also counts as not queued, so a shorted cable with no segment still offers
        // the button.
        if (shorted
            && (!world.PowerNetwork.PowerlineSegments.TryGetValue(room.InstanceId, out var segment)
                || !segment.RepairQueued))
        {
            int repairY = (int)y;
            _topologyBtnRect = new Rectangle(rect.X + UiScale.S(12), repairY, rect.Width - UiScale.S(24), UiScale.S(28));
            _ui!.DrawButton(sb, fonts, _topologyBtnRect, "排队更换电缆", false, false, true, UiTheme.BgNavTab);
            _hasTopologyButton = true;
            _topologyBtnAction = "powerline_repair";
            y += UiScale.S(36);
        }
    }

    /// <summary>
    /// Estimates the docked height of a corridor: top margin, name, badge, an extra line for cable
    /// corridors, the description wrapped at a fixed 200 scaled pixels, and three stat lines for
    /// floor, size and power. A "corridor.powerline" adds its two aging lines and, when shorted,
    /// the 36-pixel repair button. It finishes with 8 scaled pixels of bottom margin.
    /// </summary>
    private static int MeasureCorridorContentHeight(FontSet fonts, GameWorld world, PlacedStructure room, CorridorDefinition? corridor)
    {
        int line = UiText.LineHeight(fonts.Small ?? fonts.Primary, 16);
        int height = UiScale.S(6);
        height += UiText.LineHeight(fonts.Body ?? fonts.Primary, 18);
        height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(6);
        if (corridor?.BlocksMovement == true)
            height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(4);
        height += MeasureDescriptionHeight(fonts, corridor?.Description ?? "", UiScale.S(200));
        height += line * 3;
        if (room.DefinitionId == "corridor.powerline")
        {
            height += line * 2;
            if (PowerlineAgingSystem.IsShorted(world, room.InstanceId))
                height += UiScale.S(36);
        }

        return height + UiScale.S(8);
    }

    /// <summary>
    /// Progress block shared by the pending layout and a running upgrade. It draws a title with the
    /// percent near the right edge of textW, an 8-pixel bar, the remaining work with the engineer
    /// count, and one final line. Both branches of that last line advance by the same tiny line
    /// height, so the block's height does not depend on staffing.
    /// </summary>
    private void DrawWorkProgressBlock(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        PlacedStructure room,
        Rectangle rect,
        int x,
        ref float y,
        int scrollY,
        int textW,
        string title)
    {
        var ratio = ConstructionSystem.GetProgressRatio(room);
        var percent = ConstructionVisualHelper.FormatProgressPercent(ratio);

        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, title, new Vector2(x, y), UiTheme.TextSecondary);
        (fonts.Small ?? fonts.Primary)?.DrawText(sb, percent, new Vector2(x + textW - UiScale.S(40), y - 1), UiTheme.AccentAmber);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(2);

        _ui!.DrawProgressBar(sb, new Rectangle(x, (int)y, textW, UiScale.S(8)), ratio, UiTheme.AccentAmber);
        y += UiScale.S(8) + UiScale.S(6);

        var remaining = ConstructionSystem.GetRemainingWorkMinutes(room);
        var engineers = ConstructionSystem.CountActiveEngineersAtSite(world, room);
        // Only the finish estimate depends on the phase: UpgradeSystem for upgrades,
        // ConstructionSystem otherwise. Remaining work comes from ConstructionSystem in both
        // cases.
        var estimate = room.IsUpgrading
            ? UpgradeSystem.GetRemainingMinutes(world, room)
            : ConstructionSystem.EstimateRemainingMinutes(world, room);

        (fonts.Small ?? fonts.Primary)?.DrawText(sb,
            $"剩余工时 {ConstructionSystem.FormatDuration(remaining)} · 在场工程师 {engineers}",
            new Vector2(x, y), UiTheme.AccentAmber);
        y += UiText.LineHeight(fonts.Small ?? fonts.Primary, 14) + UiScale.S(4);
        // With no engineers on site, the estimate is replaced by a red paused warning, since work
        // does not advance without them.
        if (engineers > 0)
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                $"预计 {ConstructionSystem.FormatDuration(estimate)} 后完工",
                new Vector2(x, y), UiTheme.TextMuted);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
        }
        else
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                "无工程师在场作业，施工已暂停",
                new Vector2(x, y), UiTheme.AccentRed);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
        }
    }

    /// <summary>
    /// Estimates the docked height of the pending layout section by section: name, badge,
    /// description at a fixed 200 scaled-pixel wrap width, three stat lines, an optional target
    /// line, then the progress block with its title, bar, remaining-work line and final line.
    /// </summary>
    private static int MeasurePendingContentHeight(
        FontSet fonts,
        GameWorld world,
        PlacedStructure room,
        RoomDefinition? def)
    {
        int line = UiText.LineHeight(fonts.Small ?? fonts.Primary, 16);
        int height = UiScale.S(6);
        height += UiText.LineHeight(fonts.Body ?? fonts.Primary, 18);
        height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(6);
        height += MeasureDescriptionHeight(fonts, def?.Description ?? "", UiScale.S(200));

        height += line * 3; // 楼层、尺寸、总工时
        // Uses the same condition as the target line in DrawPendingStructureContent: an upgrade is
        // running, the definition is present and a next tier exists.
        if (room.IsUpgrading && def != null && UpgradeSystem.GetNextTier(world, room) != null)
            height += line;

        height += UiScale.S(4);
        height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(2);
        height += UiScale.S(8) + UiScale.S(6); // 进度条
        height += line + UiScale.S(4); // 剩余工时 + 工程师
        height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14); // 预计完工或停工提示

        return height + UiScale.S(8);
    }

    /// <summary>
    /// Layout for a finished room. Stat lines stack down from the y cursor in a fixed order, and
    /// many appear only for particular definition ids, tags or system states. Action buttons for
    /// relocation, topology, schedules, upgrade and site expansion are placed wherever the cursor
    /// is when they are reached. The gate and checkpoint door buttons are pinned to the bottom of
    /// rect instead. The defaults for scrollY and docked describe the floating card.
    /// </summary>
    private void DrawRoomContent(
        SpriteBatch sb,
        FontSet fonts,
        UiHitTest hit,
        GameWorld world,
        PlacedStructure room,
        RoomDefinition def,
        SiteFloor floor,
        Rectangle rect,
        bool isGate,
        bool isCheckpoint,
        int scrollY = 0,
        bool docked = false)
    {
        if (!docked)
            _ui!.DrawPanel(sb, rect, UiTheme.BgCard);

        if (docked)
            _ui!.DrawLeftAccent(sb, rect, MapVisualStyle.GetRoomBorderColor(def));

        int pad = UiScale.S(12);
        int contentPad = UiScale.S(8);
        int tx = rect.X + pad + contentPad;
        float y = rect.Y + UiScale.S(docked ? 6 : 12) - scrollY;

        (fonts.Body ?? fonts.Primary)?.DrawText(sb, def.Name, new Vector2(tx, y), UiTheme.TextPrimary);
        y += UiText.LineHeight(fonts.Body ?? fonts.Primary, 18);

        _ui!.DrawBadge(sb, fonts, new Vector2(tx, y), def.Category, UiTheme.AccentBlue);
        UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary, refPixels: 14, extraGap: 6);
        DrawDescriptionSection(sb, fonts, def.Description, tx, ref y, scrollY, rect.Width - pad * 2 - contentPad);
        // TagLabel lists every functional tag on the definition, so this line can be long for
        // rooms with many tags.
        DrawStatLine(sb, fonts, tx, ref y, "功能", TagLabel(def.Tags));
        DrawStatLine(sb, fonts, tx, ref y, "楼层", SiteFloorHelper.GetDisplayName(floor));
        DrawStatLine(sb, fonts, tx, ref y, "尺寸", $"{room.Width}×{room.Height} 格");
        // Level 0 means no upgrade has been applied, and then the line is skipped.
        if (room.UpgradeLevel > 0)
            DrawStatLine(sb, fonts, tx, ref y, "等级", $"扩建 Lv.{room.UpgradeLevel}");

        DrawStatLine(sb, fonts, tx, ref y, "电力", room.Powered ? "已供电" : "未供电",
            room.Powered ? UiTheme.AccentGreen : UiTheme.AccentRed);
        DrawStatLine(sb, fonts, tx, ref y, "能耗", GetPowerDrawLabel(world, def, room));
        // Maintenance is computed from the definition and the placed room together. Zero or less
        // shows a dash instead of a cost.
        int maintenance = UpgradeSystem.GetEffectiveMaintenance(def, room);
        DrawStatLine(sb, fonts, tx, ref y, "维护", maintenance > 0 ? $"¥{maintenance:N0}/月" : "—");
        // The extra per-building sections match exact DefinitionId strings or system predicates,
        // and they are checked independently.
        if (room.DefinitionId == "room.power.nuclear")
            DrawNuclearMaintenanceStats(sb, fonts, world, room, tx, ref y);
        if (WarheadSiloMaintenanceSystem.IsWarheadSilo(room.DefinitionId))
            DrawWarheadSiloMaintenanceStats(sb, fonts, world, room, tx, ref y);
        if (room.DefinitionId == "room.warhead.chem_array")
            DrawStatLine(sb, fonts, tx, ref y, "化学封存", room.Powered ? "阵列就绪 · CASSIE chemical_seal" : "未通电", UiTheme.AccentAmber);
        if (room.DefinitionId == "room.power.geothermal")
            DrawGeothermalMaintenanceStats(sb, fonts, world, room, tx, ref y);
        if (MicroReactorSystem.IsMicroReactor(def))
            DrawStatLine(sb, fonts, tx, ref y, "独立源", "不受主网/应急燃料/地热影响", UiTheme.AccentGreen);
        if (room.DefinitionId == "room.power.relay")
            DrawRelayOutageStats(sb, fonts, world, room, tx, ref y);

        // UPS colors: red at 10 minutes or less, amber at half capacity or less, green above that.
        // For example, with a maximum of 60, a value of 25 is amber and 8 is red. Both values are
        // cast to int for display, which drops fractions.
        if (KeterUpsSystem.IsKeterRoom(world, room))
        {
            var upsNow = KeterUpsSystem.GetUpsMinutesRemaining(world, room);
            var upsMax = KeterUpsSystem.GetMaxUpsMinutes(world);
            DrawStatLine(sb, fonts, tx, ref y, "Keter UPS", $"{(int)upsNow}/{(int)upsMax} 分钟",
                upsNow <= 10f ? UiTheme.AccentRed
                    : upsNow <= upsMax * 0.5f ? UiTheme.AccentAmber
                    : UiTheme.AccentGreen);
        }

        // The staffing target accounts for upgrades, and the line is hidden when no staff are
        // required.
        int staffRequired = UpgradeSystem.GetEffectiveStaffRequired(def, room);
        if (staffRequired > 0)
            DrawStatLine(sb, fonts, tx, ref y, "编制", $"{staffRequired} 人");

        // Up to four names are joined with "、". Beyond four, the total is appended, so six
        // assigned staff show four names followed by "等 6 人".
        var staff = StaffAssignmentSystem.GetAssignedStaff(world, room.InstanceId).ToList();
        if (staff.Count > 0)
        {
            var names = string.Join("、", staff.Take(4).Select(p => p.Name));
            if (staff.Count > 4)
                names += $" 等 {staff.Count} 人";
            DrawStatLine(sb, fonts, tx, ref y, "在岗", names, UiTheme.AccentGreen);
        }

        // Post redundancy is shown for the control room and for the room id exposed by
        // CriticalPostRedundancySystem.
        if (room.DefinitionId == "room.management.control"
            || room.DefinitionId == CriticalPostRedundancySystem.EthicsRoomId)
        {
            DrawStatLine(sb, fonts, tx, ref y, "岗位冗余",
                CriticalPostRedundancySystem.GetRoomRedundancySummary(world, room.DefinitionId), UiTheme.TextAccent);
        }

        // The zone comes from the zone map of the room's own floor. An unassigned room skips every
        // zone line, including the certification and identification checks.
        var roomZone = world.Site.GetZoneMap(floor).GetRoomZone(room);
        if (roomZone != SiteZone.Unassigned)
        {
            double occ = ZoneDensitySystem.GetOccupancyRatio(world, roomZone);
            DrawStatLine(sb, fonts, tx, ref y, "区域", SiteZoneHelper.GetDisplayName(roomZone));
            // Occupancy is the ratio times 100, truncated. For example, 0.85 shows "85%" in amber
            // and 1.2 shows "120%" in red. Values of 0.7 or less use the secondary color.
            DrawStatLine(sb, fonts, tx, ref y, "区占用", $"{(int)(occ * 100)}%",
                occ > 1 ? UiTheme.AccentRed : occ > 0.7 ? UiTheme.AccentAmber : UiTheme.TextSecondary);
            if (ZoneDensityHardCapSystem.IsUnderDensityReview(world, roomZone))
                DrawStatLine(sb, fonts, tx, ref y, "密度审查", "O5 审查中 · 禁新分配", UiTheme.AccentRed);
            if (TopologyHelper.RequiresSectorCertification(roomZone)
                && !SectorCertificationSystem.IsCertified(world, floor, roomZone))
                DrawStatLine(sb, fonts, tx, ref y, "分区认证", "未认证", UiTheme.AccentAmber);
            // Compliance is checked at the room's grid origin cell only.
            if (!ZoneIdentificationComplianceSystem.IsCellCompliant(world, floor, room.GridX, room.GridY))
                DrawStatLine(sb, fonts, tx, ref y, "区域标识", "不合规", UiTheme.AccentAmber);
        }
        if (TopologyHelper.IsMemeticContainment(def))
            DrawStatLine(sb, fonts, tx, ref y, "模因密封", "隔离等级 III", UiTheme.AccentGreen);
        // This is an else-if chain, so only the first of these five tags to match gets a line.
        // TagLabel, by contrast, lists every tag.
        if (def.Tags.HasFlag(RoomTags.BioSealedCorridor))
            DrawStatLine(sb, fonts, tx, ref y, "生物密封", "已启用", UiTheme.AccentGreen);
        else if (def.Tags.HasFlag(RoomTags.EvacuationBackup))
            DrawStatLine(sb, fonts, tx, ref y, "冗余疏散", "封锁时优先", UiTheme.AccentGreen);
        else if (def.Tags.HasFlag(RoomTags.AcousticDampening))
            DrawStatLine(sb, fonts, tx, ref y, "声学阻尼", "已启用", UiTheme.AccentGreen);
        else if (def.Tags.HasFlag(RoomTags.ConstructionShed))
            DrawStatLine(sb, fonts, tx, ref y, "施工工棚", "噪音缓冲", UiTheme.AccentGreen);
        else if (def.Tags.HasFlag(RoomTags.GroundwaterMonitoring))
            DrawStatLine(sb, fonts, tx, ref y, "监测井", "地下水位", UiTheme.AccentGreen);

        // The containment block and the capacity line exclude each other. A containment room never
        // shows a capacity here.
        if (def.Tags.HasFlag(RoomTags.Containment))
        {
            // An unassigned room shows "无". An assigned id missing from the SCP registry is shown
            // as the raw id.
            string scpLabel = room.AssignedScpId is null
                ? "无"
                : world.ScpRegistry.Get(room.AssignedScpId)?.Name ?? room.AssignedScpId;
            DrawStatLine(sb, fonts, tx, ref y, "收容", scpLabel);
            if (!string.IsNullOrEmpty(def.AllowedScpId))
                DrawStatLine(sb, fonts, tx, ref y, "专属", def.AllowedScpId);
            DrawStatLine(sb, fonts, tx, ref y, "状态", ContainmentLabel(room.ContainmentStatus),
                ContainmentColor(room.ContainmentStatus));
            if (def.ContainmentLevel > 0)
                DrawStatLine(sb, fonts, tx, ref y, "等级", $"Lv.{def.ContainmentLevel}");
            // The escort line appears while this room is either the source or the target of the
            // world's single active transfer.
            if (world.ActiveScpTransfer is { } transfer
                && (transfer.SourceRoomId == room.InstanceId || transfer.TargetRoomId == room.InstanceId))
            {
                DrawStatLine(sb, fonts, tx, ref y, "押送",
                    $"进行中 · 安保 {transfer.EscortStaffIds.Count}/{transfer.RequiredSecurity}",
                    UiTheme.AccentAmber);
            }

            if (ContainmentSystem.IsTemporaryContainment(def)
                && room.TempContainmentExpiresAtMinute > 0)
            {
                // Time left is clamped at zero once expired. Five minutes or less turns red.
                long left = Math.Max(0, room.TempContainmentExpiresAtMinute - world.GameMinute);
                DrawStatLine(sb, fonts, tx, ref y, "时效", $"剩余 {left} 分钟",
                    left <= 5 ? UiTheme.AccentRed : UiTheme.AccentAmber);
                var degrade = TempContainmentDegradationSystem.GetDegradationLabel(room, world.GameMinute);
                // Below degradation level 60 the line is amber, and at 60 or above it is red. An
                // empty label hides the line.
                if (!string.IsNullOrEmpty(degrade))
                    DrawStatLine(sb, fonts, tx, ref y, "临时降级", degrade,
                        room.TempDegradationLevel < 60
                            ? UiTheme.AccentAmber
                            : UiTheme.AccentRed);
            }

            // Groundwater and breach risk both need the SCP record. With an unknown id, only the
            // monitoring check can run, and it reads false.
            if (!string.IsNullOrEmpty(room.AssignedScpId))
            {
                var scp = world.ScpRegistry.Get(room.AssignedScpId);
                if (scp?.RequiresGroundwaterMonitoring == true)
                {
                    bool covered = GroundwaterMonitoringSystem.HasWellCoverage(world, room, floor);
                    DrawStatLine(sb, fonts, tx, ref y, "渗水监测", covered ? "监测井已覆盖" : "未部署监测井",
                        covered ? UiTheme.AccentGreen : UiTheme.AccentAmber);
                }

                if (scp is not null)
                    DrawBreachRiskSection(sb, fonts, world, room, scp, tx, ref y);
            }

            // Both relocation sections are always called, and each returns early unless the
            // definition is dedicated or temporary containment respectively. At most the matching
            // one draws a button.
            DrawRelocateSection(sb, fonts, hit, world, room, def, floor, rect, scrollY, ref y);
            DrawTempRelocateSection(sb, fonts, hit, world, room, def, floor, rect, scrollY, ref y);
        }
        else if (def.Capacity > 0)
        {
            DrawStatLine(sb, fonts, tx, ref y, "容量", $"{def.Capacity}");
        }

        // Observation details apply only to the definition id exposed by ObservationStaffSystem,
        // whatever its tags.
        if (room.DefinitionId == ObservationStaffSystem.ObservationRoomDefinitionId)
            DrawObservationRoomSection(sb, fonts, world, room, floor, tx, ref y);

        if (def.Tags.HasFlag(RoomTags.Cassie))
        {
            DrawStatLine(sb, fonts, tx, ref y, "系统", world.Cassie.Enabled ? "在线" : "离线",
                world.Cassie.Enabled ? UiTheme.AccentGreen : UiTheme.AccentRed);
            DrawStatLine(sb, fonts, tx, ref y, "职能", "全站广播 · 自主处置");
        }

        if (def.Tags.HasFlag(RoomTags.WarheadSilo))
        {
            // The warhead is looked up by the silo's definition id, not by its instance id. An
            // unknown warhead shows "未知" and no countdown.
            var warhead = world.WarheadRegistry.GetBySiloRoomId(def.Id);
            DrawStatLine(sb, fonts, tx, ref y, "弹头", warhead?.DisplayName ?? "未知");
            // Status shows launching only when the room is powered and the warhead protocol is
            // active. An unpowered silo is red whatever the protocol state.
            DrawStatLine(sb, fonts, tx, ref y, "状态", room.Powered ? (world.WarheadProtocol.Active ? "发射中" : "待命") : "未通电", room.Powered ? UiTheme.AccentGreen : UiTheme.AccentRed);
            if (warhead is not null)
                DrawStatLine(sb, fonts, tx, ref y, "倒计时", $"{warhead.CountdownSeconds} 秒");
        }

        if (def.Tags.HasFlag(RoomTags.WarheadResearch))
        {
            DrawStatLine(sb, fonts, tx, ref y, "职能", "核弹科研 · 元素合成");
            DrawStatLine(sb, fonts, tx, ref y, "状态", room.Powered ? "研究中" : "未通电",
                room.Powered ? UiTheme.AccentGreen : UiTheme.AccentRed);
        }

        // A power bus reports floors joined by its link group. Fewer than two linked floors counts
        // as unpaired, and three turns green.
        if (VerticalConnectorSystem.IsPowerBus(def))
        {
            int linked = VerticalConnectorSystem.CountLinkedFloors(world, room.LinkGroupId);
            if (linked >= 2)
                DrawStatLine(sb, fonts, tx, ref y, "输电", $"已贯通 {linked}/3 层", linked >= 3 ? UiTheme.AccentGreen : UiTheme.AccentAmber);
            else
                DrawStatLine(sb, fonts, tx, ref y, "输电", "未配对 · 需同坐标节点", UiTheme.AccentAmber);
        }
        else if (def.Tags.HasFlag(RoomTags.VerticalConnector))
        {
            // The evacuation grade button appears only when the shaft belongs to a link group. An
            // unlinked shaft shows no shaft lines at all.
            if (room.LinkGroupId is { } shaftGroup)
            {
                int linked = VerticalConnectorSystem.CountLinkedFloors(world, shaftGroup);
                DrawStatLine(sb, fonts, tx, ref y, "竖井", $"已连接 {linked}/3 层");
                if (room.EvacGrade != EvacuationGrade.None)
                    DrawStatLine(sb, fonts, tx, ref y, "疏散级", room.EvacGrade.ToString(), UiTheme.AccentGreen);
                int evacBtnY = (int)y;
                _topologyBtnRect = new Rectangle(rect.X + UiScale.S(12), evacBtnY, rect.Width - UiScale.S(24), UiScale.S(28));
                _ui!.DrawButton(sb, fonts, _topologyBtnRect, "切换疏散等级 (Primary/Secondary)", false, false, true, UiTheme.BgNavTab);
                _hasTopologyButton = true;
                _topologyBtnAction = "evac";
                y += UiScale.S(36);
            }
        }

        if (room.HadBreachHistory)
            DrawStatLine(sb, fonts, tx, ref y, "污染历史", "含 breach 记录", UiTheme.AccentAmber);

        // The purge button is drawn whenever IsPolluted reports the room's origin cell, even if
        // PollutedCells has no entry for that key. In that case only the button shows.
        if (SitePollutionSystem.IsPolluted(world, floor, room.GridX, room.GridY))
        {
            if (world.PollutedCells.TryGetValue(
                    TopologyHelper.BuildPollutionCellKey(floor, room.GridX, room.GridY), out var poll))
            {
                // Remaining cleanup work is clamped at zero and split into hours and minutes, so
                // 135 minutes reads "2h 15m".
                long left = Math.Max(0, poll.WorkRequiredMinutes - poll.WorkDoneMinutes);
                var label = poll.Source switch
                {
                    PollutionSource.BreachContamination => "突破污染",
                    PollutionSource.NuclearFallout => "辐射余波",
                    PollutionSource.ChemicalContamination => "化学污染",
                    _ => "污染区",
                };
                var suffix = poll.Source switch
                {
                    PollutionSource.NuclearFallout => " · 人员 vitals 受影响",
                    PollutionSource.ChemicalContamination => " · mental 受影响",
                    _ => "",
                };
                DrawStatLine(sb, fonts, tx, ref y, label,
                    $"剩余净化 {left / 60}h {left % 60}m{suffix}", UiTheme.AccentAmber);
            }
            int purgeBtnY = (int)y;
            // Drawn after the shaft button, so for a polluted shaft the purge action takes the
            // shared topology slot.
            _topologyBtnRect = new Rectangle(rect.X + UiScale.S(12), purgeBtnY, rect.Width - UiScale.S(24), UiScale.S(28));
            _ui!.DrawButton(sb, fonts, _topologyBtnRect, "排队污染净化", false, false, true, UiTheme.BgNavTab);
            _hasTopologyButton = true;
            _topologyBtnAction = "purge";
            y += UiScale.S(36);
        }

        if (def.Tags.HasFlag(RoomTags.Shelter))
        {
            var tier = ShelterProtectionSystem.GetShelterTierForRoom(room.DefinitionId);
            DrawStatLine(sb, fonts, tx, ref y, "掩体深度", ShelterProtectionSystem.GetProtectionLabel(tier), UiTheme.AccentGreen);
        }

        if (def.Tags.HasFlag(RoomTags.Gate))
        {
            DrawStatLine(sb, fonts, tx, ref y, "职能", GateDescription(def.Id));
            // A gate without runtime state is treated as closed. That disables its close button
            // and leaves open enabled.
            var phase = GateDoorSystem.GetRuntime(room.InstanceId)?.Phase ?? GateDoorPhase.Closed;
            DrawStatLine(sb, fonts, tx, ref y, "闸口",
                GateDoorSystem.GetPhaseLabel(phase),
                phase == GateDoorPhase.Open ? UiTheme.AccentGreen
                : phase == GateDoorPhase.Sealed ? UiTheme.AccentRed
                : UiTheme.TextSecondary);
            // A sealed gate disables both buttons. Close is disabled only when the gate is
            // already closed.
            DrawDoorButtons(sb, fonts, hit, rect, room, scrollY,
                canOpen: phase != GateDoorPhase.Sealed,
                canClose: phase != GateDoorPhase.Sealed && phase != GateDoorPhase.Closed);
        }
        else if (isCheckpoint)
        {
            var map = world.Site.GetZoneMap(floor);
            // zoneA and zoneB are filled through out by the helper.
            CheckpointPlacementHelper.GetJunctionZones(map, room.GridX, room.GridY, room.Width, room.Height,
                out SiteZone zoneA, out SiteZone zoneB);
            DrawStatLine(sb, fonts, tx, ref y, "交界",
                $"{SiteZoneHelper.GetShortName(zoneA)} ↔ {SiteZoneHelper.GetShortName(zoneB)}");
            var phase = CheckpointDoorSystem.GetRuntime(room.InstanceId)?.Phase ?? GateDoorPhase.Closed;
            DrawStatLine(sb, fonts, tx, ref y, "闸门", GateDoorSystem.GetPhaseLabel(phase),
                phase == GateDoorPhase.Open ? UiTheme.AccentGreen : UiTheme.TextSecondary);
            // Checkpoints differ from gates: open needs power, close needs a phase other than
            // closed, and there is no sealed state.
            DrawDoorButtons(sb, fonts, hit, rect, room, scrollY,
                canOpen: room.Powered,
                canClose: phase != GateDoorPhase.Closed,
                isCheckpoint: true);
        }

        if (def.Tags.HasFlag(RoomTags.Helipad))
            DrawStatLine(sb, fonts, tx, ref y, "职能", "直升机 MTF / 撤离");
        // Evacuation is labeled only for non-gate rooms, since a gate already shows its own
        // function line.
        if (def.Tags.HasFlag(RoomTags.Evacuation) && !def.Tags.HasFlag(RoomTags.Gate))
            DrawStatLine(sb, fonts, tx, ref y, "职能", "人员撤离集结");

        // The trailing sections advance the cursor in this order. Each draws only when its
        // predicate holds.
        DrawNuclearScheduleSection(sb, fonts, hit, world, room, rect, scrollY, ref y);
        DrawWarheadScheduleSection(sb, fonts, hit, world, room, rect, scrollY, ref y);

        DrawUpgradeSection(sb, fonts, hit, world, room, def, rect, scrollY, ref y);
        DrawSiteExpansionSection(sb, fonts, hit, world, room, def, rect, scrollY, ref y);
    }

    /// <summary>
    /// Site expansion section, shown only for structures SupportsSiteExpansion accepts. It has
    /// three states: expanding (progress text, no button), no further tier (limit text), or a next
    /// tier (cost line and button). The button is registered even when CanStartExpansion fails, so
    /// a click still reaches UpdateActionButtons, which then reports the reason.
    /// </summary>
    private void DrawSiteExpansionSection(
        SpriteBatch sb, FontSet fonts, UiHitTest hit,
        GameWorld world, PlacedStructure room, RoomDefinition? def,
        Rectangle rect, int scrollY, ref float y)
    {
        if (!SiteExpansionSystem.SupportsSiteExpansion(room, def))
            return;

        y += UiScale.S(4);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "中层扩建", new Vector2(rect.X + UiScale.S(12), y),
            UiTheme.TextSecondary);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);

        // The current size comes from the world's middle-floor expansion level, not from the
        // selected structure.
        var (curW, curH) = SiteFloorStack.GetMiddleMapSize(world.MiddleExpansionLevel);

        if (SiteExpansionSystem.IsExpanding(world))
        {
            var next = SiteExpansionSystem.GetNextTier(world);
            // If no next tier is reported during an expansion, the current size is shown as the
            // target.
            var (targetW, targetH) = next is { } n ? (n.TargetWidth, n.TargetHeight) : (curW, curH);
            int remaining = SiteExpansionSystem.GetRemainingMinutes(world);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb,
                $"扩建中 → {targetW}×{targetH} · 剩余 {UpgradeSystem.FormatDuration(remaining)}",
                new Vector2(rect.X + UiScale.S(12), y), UiTheme.AccentAmber);
            return;
        }

        var nextTier = SiteExpansionSystem.GetNextTier(world);
        if (nextTier is not { } tier)
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, $"当前中层 {curW}×{curH} · 已达上限",
                new Vector2(rect.X + UiScale.S(12), y), UiTheme.TextMuted);
            return;
        }

        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
            $"当前 {curW}×{curH} → {tier.TargetWidth}×{tier.TargetHeight} · ¥{tier.Cost:N0}",
            new Vector2(rect.X + UiScale.S(12), y), UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(4);

        int expandBtnY = (int)y;
        _siteExpandBtnRect = new Rectangle(rect.X + UiScale.S(12), expandBtnY, rect.Width - UiScale.S(24), UiScale.S(28));
        // Only the flag of the check is used here. The reason is fetched again on click.
        var (canStart, _) = SiteExpansionSystem.CanStartExpansion(world);
        bool active = canStart;
        _ui!.DrawButton(sb, fonts, _siteExpandBtnRect, active ? "开始中层扩建" : "条件不足", hit.Hover(_siteExpandBtnRect), false, active, active ? UiTheme.AccentPurple : UiTheme.BgCard);
        _hasSiteExpandButton = true;
    }


    /// <summary>
    /// Button to move the assigned SCP out of a dedicated containment room into temporary
    /// containment. It is hidden when the room is not dedicated, holds no SCP, or is already the
    /// source of the active transfer. The button is registered even while disabled, so a click
    /// still runs TryRelocateToTemporary and shows its refusal reason.
    /// </summary>
    private void DrawRelocateSection(
        SpriteBatch sb, FontSet fonts, UiHitTest hit,
        GameWorld world, PlacedStructure room, RoomDefinition def,
        SiteFloor floor, Rectangle rect, int scrollY, ref float y)
    {
        if (!TempContainmentHelper.IsDedicatedContainment(def)) return;
        if (string.IsNullOrEmpty(room.AssignedScpId)) return;
        if (world.ActiveScpTransfer?.SourceRoomId == room.InstanceId) return;

        y += UiScale.S(6);
        int relocateY = (int)y;
        _relocateBtnRect = new Rectangle(rect.X + UiScale.S(12), relocateY, rect.Width - UiScale.S(24), UiScale.S(28));

        var scp = world.ScpRegistry.Get(room.AssignedScpId);
        // Two escorts are assumed when the SCP id is not in the registry.
        int required = scp is not null ? ScpTransferBalance.GetRequiredSecurity(scp) : 2;
        int available = ScpTransferSystem.CountAvailableSecurity(world, floor);
        // Available security is counted on the room's floor. For example, requiring 3 with 2
        // available disables the button and shows "需本层 3 名空闲安保（当前 2）".
        bool canStart = available >= required;

        _ui!.DrawButton(sb, fonts, _relocateBtnRect, "押送至临时收容间", hit.Hover(_relocateBtnRect), false, canStart, canStart ? UiTheme.AccentBlue : UiTheme.BgCard);
        _hasRelocateButton = true;
        // 28 for the button plus 4 spacing. The hint line below adds one more tiny line only when
        // the button is disabled.
        y += UiScale.S(32);

        if (!canStart)
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                $"需本层 {required} 名空闲安保（当前 {available}）",
                new Vector2(rect.X + UiScale.S(12), y + UiScale.S(2)), UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
        }
    }

    /// <summary>
    /// Reverse move, from a temporary room to a dedicated one. Besides enough escorts, it needs an
    /// empty dedicated room for this SCP in the room's zone on the same floor. As with the other
    /// relocation button, it is registered even while disabled, so clicks reach the system and get
    /// its reason.
    /// </summary>
    private void DrawTempRelocateSection(
        SpriteBatch sb, FontSet fonts, UiHitTest hit,
        GameWorld world, PlacedStructure room, RoomDefinition def,
        SiteFloor floor, Rectangle rect, int scrollY, ref float y)
    {
        if (!ContainmentSystem.IsTemporaryContainment(def)) return;
        if (string.IsNullOrEmpty(room.AssignedScpId)) return;
        if (world.ActiveScpTransfer?.SourceRoomId == room.InstanceId) return;

        y += UiScale.S(6);
        int relocateY = (int)y;
        _tempRelocateBtnRect = new Rectangle(rect.X + UiScale.S(12), relocateY, rect.Width - UiScale.S(24), UiScale.S(28));

        var scp = world.ScpRegistry.Get(room.AssignedScpId);
        int required = scp is not null ? ScpTransferBalance.GetRequiredSecurity(scp) : 2;
        int available = ScpTransferSystem.CountAvailableSecurity(world, floor);
        var zone = TempContainmentHelper.GetRoomZone(world, room);
        // An SCP id missing from the registry leaves no target, so the button stays disabled.
        bool hasDedicatedTarget = scp is not null && ScpTransferSystem.FindEmptyDedicatedRoomForScp(world, scp.Id, zone, floor) is not null;
        bool canStart = available >= required && hasDedicatedTarget;

        _ui!.DrawButton(sb, fonts, _tempRelocateBtnRect, "押送至专用收容间", hit.Hover(_tempRelocateBtnRect), false, canStart, canStart ? UiTheme.AccentBlue : UiTheme.BgCard);
        _hasTempRelocateButton = true;
        y += UiScale.S(32);

        if (!canStart)
        {
            // When both conditions fail, the escort shortage is reported first.
            string reason = available < required
                ? $"需本层 {required} 名空闲安保（当前 {available}）"
                : "同层无空闲专用收容间";
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                reason,
                new Vector2(rect.X + UiScale.S(12), y + UiScale.S(2)), UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
        }
    }

    /// <summary>
    /// Lists the SCP's breach conditions from ScpBreachRiskSummary. An empty list draws nothing,
    /// not even the header. Satisfied lines are green and unsatisfied ones amber.
    /// </summary>
    private void DrawBreachRiskSection(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        PlacedStructure room,
        Core.Containment.ScpDefinition scp,
        int x,
        ref float y)
    {
        var lines = ScpBreachRiskSummary.GetForRoom(world, room, scp);
        if (lines.Count == 0) return;

        y += UiScale.S(4);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "失效条件", new Vector2(x, y), UiTheme.TextSecondary);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
        foreach (var line in lines)
        {
            var color = line.Satisfied ? UiTheme.AccentGreen : UiTheme.AccentAmber;
            // The is-or pattern applies only to the label, so this reads: not satisfied, and the
            // label is one of the three named conditions. Those lines turn red.
            bool critical = !line.Satisfied && line.Label is "电力" or "视线轮班" or "临时收容";
            if (critical) color = UiTheme.AccentRed;
            DrawStatLine(sb, fonts, x, ref y, line.Label, line.Detail, color);
        }
    }

    /// <summary>
    /// Upgrade section. It is skipped for definitions without tiers unless an upgrade is already
    /// running. It shows running progress, a max-level note, or the next tier with its button. The
    /// button flag is raised even when the button is disabled, and UpdateActionButtons then reports
    /// CanUpgrade's reason on click.
    /// </summary>
    private void DrawUpgradeSection(
        SpriteBatch sb,
        FontSet fonts,
        UiHitTest hit,
        GameWorld world,
        PlacedStructure room,
        RoomDefinition def,
        Rectangle rect,
        int scrollY,
        ref float y)
    {
        // The next tier is fetched before the early return because both later branches use it.
        var nextTier = UpgradeSystem.GetNextTier(world, room);
        if (def.UpgradeTiers.Length == 0 && !room.IsUpgrading)
            return;

        y += UiScale.S(4);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "扩建升级", new Vector2(rect.X + UiScale.S(12), y),
            UiTheme.TextSecondary);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);

        // A running upgrade shows its target and then the shared progress block. The block is
        // indented only 12 scaled pixels, with a width reduced by 24, so it is wider than the text
        // column above.
        if (room.IsUpgrading && nextTier is not null)
        {
            var remaining = ConstructionSystem.GetRemainingWorkMinutes(room);
            var engineers = ConstructionSystem.CountActiveEngineersAtSite(world, room);
            var (upTargetW, upTargetH) = UpgradeSystem.GetTargetSize(room, nextTier);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb,
                $"扩建中 → {upTargetW}×{upTargetH} · 剩余工时 {UpgradeSystem.FormatDuration(remaining)} · 工程师 {engineers}",
                new Vector2(rect.X + UiScale.S(12), y), UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Small ?? fonts.Primary, 14) + UiScale.S(4);
            int barPad = UiScale.S(12);
            var barRect = rect.X + barPad;
            var barW = rect.Width - barPad * 2;
            DrawWorkProgressBlock(sb, fonts, world, room, rect, barRect, ref y, scrollY, barW, "扩建进度");
            return;
        }

        if (nextTier is null)
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "已达最高等级", new Vector2(rect.X + UiScale.S(12), y),
                UiTheme.TextMuted);
            return;
        }

        // Target size and cost come from the next tier. The duration shown is the tier's nominal
        // one, not the remaining work.
        var (targetW, targetH) = UpgradeSystem.GetTargetSize(room, nextTier);
        var (can, _) = UpgradeSystem.CanUpgrade(world, room, checkBalance: false);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
            $"目标 {targetW}×{targetH} · ¥{nextTier.Cost:N0} · 施工 {UpgradeSystem.FormatDuration(nextTier.DurationMinutes)}",
            new Vector2(rect.X + UiScale.S(12), y), UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(4);

        int upgradeBtnY = (int)y;
        _upgradeBtnRect = new Rectangle(rect.X + UiScale.S(12), upgradeBtnY, rect.Width - UiScale.S(24), UiScale.S(28));
        // The first check ignores the balance, and this one includes it. Both must pass, so a
        // shortage of either space or funds shows the same disabled label.
        var (spaceOk, _) = UpgradeSystem.CanUpgrade(world, room);
        bool active = can && spaceOk;
        _ui!.DrawButton(sb, fonts, _upgradeBtnRect, active ? "开始扩建" : "空间或资金不足", hit.Hover(_upgradeBtnRect), false, active, active ? UiTheme.AccentBlue : UiTheme.BgCard);
        _hasUpgradeButton = true;
    }

    /// <summary>
    /// Draws a header and the description wrapped to textW with no line limit. Each wrapped line
    /// advances by the 16-reference tiny line height, followed by a 4-pixel gap. A blank or
    /// whitespace description draws nothing and leaves y unchanged.
    /// </summary>
    private void DrawDescriptionSection(
        SpriteBatch sb,
        FontSet fonts,
        string description,
        int x,
        ref float y,
        int scrollY,
        int textW)
    {
        if (string.IsNullOrWhiteSpace(description))
            return;

        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "概述", new Vector2(x, y), UiTheme.TextAccent);
        UiText.AdvanceLine(ref y, fonts.Tiny ?? fonts.Primary, refPixels: 14);
        foreach (var line in UiText.WrapToLines(fonts.Tiny ?? fonts.Primary, description, textW, int.MaxValue))
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, line, new Vector2(x, y), UiTheme.TextMuted);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }

        y += UiScale.S(4);
    }

    /// <summary>
    /// Matches DrawDescriptionSection's spacing: header line, wrapped lines and a 4-pixel gap. For
    /// example, three wrapped lines give LineHeight(14) + 3 × LineHeight(16) + S(4). Blank text
    /// measures 0.
    /// </summary>
    private static int MeasureDescriptionHeight(FontSet fonts, string description, int textW)
    {
        if (string.IsNullOrWhiteSpace(description))
            return 0;

        var tiny = fonts.Tiny ?? fonts.Primary;
        int lines = UiText.WrapToLines(tiny, description, textW, int.MaxValue).Count;
        return UiText.LineHeight(tiny, 14) + lines * UiText.LineHeight(tiny, 16) + UiScale.S(4);
    }

    /// <summary>
    /// Function text for the four gate ids. Any other gate id gets a generic description.
    /// </summary>
    private static string GateDescription(string id) => id switch
    {
        "room.gate.a" => "主防护闸 · 设施↔地表 · 撤离集结",
        "room.gate.b" => "副防护闸 · 陆路副入口",
        "room.gate.c" => "应急防护闸 · 封锁仍可通行",
        "room.gate.d" => "深层防爆闸 · 地表↔深层捷径",
        _ => "重型防护闸口",
    };

    /// <summary>
    /// Power text for a room. A power bus charges 8 per powered connector in its link group, and
    /// other rooms use the effective draw from UpgradeSystem.
    /// </summary>
    private static string GetPowerDrawLabel(
        GameWorld world,
        RoomDefinition def,
        PlacedStructure room)
    {
        if (VerticalConnectorSystem.IsPowerBus(def))
        {
            if (!room.Powered) return "无";
            // Only powered connectors count. A bus without a link group counts as one, and the
            // count is raised to at least one, so a powered bus never reports zero. Three powered
            // connectors give "耗电 24（8×3 层）".
            int stack = room.LinkGroupId is { } g
                ? VerticalConnectorSystem.GetLinkedConnectors(world, g).Count(p => p.Item1.Powered)
                : 1;
            stack = Math.Max(1, stack);
            int totalStack = 8 * stack;
            return stack <= 1
                ? "耗电 8（单层）"
                : $"耗电 {totalStack}（8×{stack} 层）";
        }

        int powerDraw = UpgradeSystem.GetEffectivePowerDraw(def, room);
        // An unpowered generator shows "未供电" instead of its output figure. Negative draws on rooms
        // without the power source tag fall through to the plain label.
        if (powerDraw < 0 && def.Tags.HasFlag(RoomTags.PowerSource))
        {
            if (!room.Powered) return "未供电";
            if (MicroReactorSystem.IsMicroReactor(def))
                return PowerLabel(powerDraw) + "（独立源）";
            return PowerLabel(powerDraw);
        }

        return PowerLabel(powerDraw);
    }

    /// <summary>
    /// Positive values are consumption and negative values are generation shown as positive, so -40
    /// reads "发电 40". Zero reads "无".
    /// </summary>
    private static string PowerLabel(int powerDraw) => powerDraw switch
    {
        > 0 => $"耗电 {powerDraw}",
        < 0 => $"发电 {-powerDraw}",
        _ => "无",
    };

    /// <summary>
    /// Lists a label for every tag present, in the fixed order below, joined with " · ". A
    /// definition with none of these tags is called basic infrastructure.
    /// </summary>
    private static string TagLabel(RoomTags tags)
    {
        var parts = new List<string>();
        if (tags.HasFlag(RoomTags.PowerSource)) parts.Add("发电");
        if (tags.HasFlag(RoomTags.VerticalPowerLink)) parts.Add("输电");
        if (tags.HasFlag(RoomTags.Containment)) parts.Add("收容");
        if (tags.HasFlag(RoomTags.MemeticContainment)) parts.Add("模因");
        if (tags.HasFlag(RoomTags.BioSealedCorridor)) parts.Add("生物密封");
        if (tags.HasFlag(RoomTags.EvacuationBackup)) parts.Add("冗余疏散");
        if (tags.HasFlag(RoomTags.AcousticDampening)) parts.Add("声学阻尼");
        if (tags.HasFlag(RoomTags.ThrottleValve)) parts.Add("节流阀");
        if (tags.HasFlag(RoomTags.ConstructionShed)) parts.Add("施工工棚");
        if (tags.HasFlag(RoomTags.TemporaryContainment)) parts.Add("临时间");
        if (tags.HasFlag(RoomTags.Housing)) parts.Add("宿舍");
        if (tags.HasFlag(RoomTags.Food)) parts.Add("餐饮");
        if (tags.HasFlag(RoomTags.Medical)) parts.Add("医疗");
        if (tags.HasFlag(RoomTags.Storage)) parts.Add("仓储");
        if (tags.HasFlag(RoomTags.Production)) parts.Add("生产");
        if (tags.HasFlag(RoomTags.Research)) parts.Add("科研");
        if (tags.HasFlag(RoomTags.Security)) parts.Add("安保");
        if (tags.HasFlag(RoomTags.Management)) parts.Add("管理");
        if (tags.HasFlag(RoomTags.Cassie)) parts.Add("应急中枢");
        if (tags.HasFlag(RoomTags.VerticalConnector)) parts.Add("竖井");
        if (tags.HasFlag(RoomTags.Gate)) parts.Add("防护闸");
        if (tags.HasFlag(RoomTags.Helipad)) parts.Add("停机坪");
        if (tags.HasFlag(RoomTags.Evacuation)) parts.Add("撤离");
        if (tags.HasFlag(RoomTags.Shelter)) parts.Add("避难");
        if (tags.HasFlag(RoomTags.Checkpoint)) parts.Add("检查点");
        if (tags.HasFlag(RoomTags.WarheadResearch)) parts.Add("核弹科研");
        if (tags.HasFlag(RoomTags.WarheadSilo)) parts.Add("核弹井");
        return parts.Count > 0 ? string.Join(" · ", parts) : "基础设施";
    }

    /// <summary>
    /// Estimates the docked height of a finished room by adding a line height for each stat line
    /// DrawRoomContent would emit under matching conditions. It also adds fixed blocks for buttons:
    /// 38 scaled pixels for each relocation or door row and 32 for an upgrade or expansion button.
    /// The description is measured at a fixed 200 scaled-pixel wrap width, then an 8-pixel bottom
    /// margin is added.
    /// </summary>
    private static int MeasureRoomContentHeight(
        FontSet fonts,
        GameWorld world,
        PlacedStructure room,
        RoomDefinition def,
        SiteFloor floor,
        bool isGate,
        bool isCheckpoint)
    {
        int line = UiText.LineHeight(fonts.Small ?? fonts.Primary, 16);
        int height = UiScale.S(6);
        height += UiText.LineHeight(fonts.Body ?? fonts.Primary, 18);
        height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(6);
        height += MeasureDescriptionHeight(fonts, def.Description, UiScale.S(200));
        height += line * 6; // 楼层、尺寸、电力、能耗、维护、功能

        if (room.UpgradeLevel > 0) height += line;

        int staffRequired = UpgradeSystem.GetEffectiveStaffRequired(def, room);
        if (staffRequired > 0) height += line;
        if (world.Site.GetZoneMap(floor).GetRoomZone(room) != SiteZone.Unassigned)
            height += line * 2; // 区域 + 区占用

        if (def.Tags.HasFlag(RoomTags.Containment))
        {
            // Containment reserves three lines, or four when the definition has a containment
            // level.
            height += line * (def.ContainmentLevel > 0 ? 4 : 3);
            if (ContainmentSystem.IsTemporaryContainment(def) &&
                room.TempContainmentExpiresAtMinute > 0)
                height += line;
            if (!string.IsNullOrEmpty(room.AssignedScpId))
            {
                var scp = world.ScpRegistry.Get(room.AssignedScpId);
                // The breach section is counted only for a resolvable SCP. It is one header plus
                // one line per risk entry, even when the list is empty.
                if (scp is not null)
                {
                    height += UiScale.S(4);
                    height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
                    height += ScpBreachRiskSummary.GetForRoom(world, room, scp).Count * line;
                }
            }
            if (world.ActiveScpTransfer is not null &&
                (world.ActiveScpTransfer.SourceRoomId == room.InstanceId ||
                 world.ActiveScpTransfer.TargetRoomId == room.InstanceId))
                height += line;
            // Relocation rows use the same guards as DrawRelocateSection and
            // DrawTempRelocateSection.
            if (TempContainmentHelper.IsDedicatedContainment(def) &&
                !string.IsNullOrEmpty(room.AssignedScpId) &&
                world.ActiveScpTransfer?.SourceRoomId != room.InstanceId)
                height += UiScale.S(38);
            if (ContainmentSystem.IsTemporaryContainment(def) &&
                !string.IsNullOrEmpty(room.AssignedScpId) &&
                world.ActiveScpTransfer?.SourceRoomId != room.InstanceId)
                height += UiScale.S(38);
        }
        else if (def.Capacity > 0)
        {
            height += line;
        }
        if (room.DefinitionId == ObservationStaffSystem.ObservationRoomDefinitionId)
            height += line * 4;
        if (def.Tags.HasFlag(RoomTags.Cassie)) height += line * 2;
        if (VerticalConnectorSystem.IsPowerBus(def))
            height += line;
        else if (def.Tags.HasFlag(RoomTags.VerticalConnector) && room.LinkGroupId is not null)
            height += line;
        if (def.Tags.HasFlag(RoomTags.Shelter)) height += line;

        // A gate or checkpoint adds its function or junction line, its phase line, and the
        // door-button row.
        if (isGate) height += line * 2 + UiScale.S(38);
        else if (isCheckpoint) height += line * 2 + UiScale.S(38);
        if (def.Tags.HasFlag(RoomTags.Helipad)) height += line;
        if (def.Tags.HasFlag(RoomTags.Evacuation) && !def.Tags.HasFlag(RoomTags.Gate)) height += line;
        if (def.UpgradeTiers.Length > 0 || room.IsUpgrading)
        {
            height += UiScale.S(4);
            height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
            // A running upgrade adds one progress line. A level at or beyond the tier count adds
            // the max-level note. Otherwise it adds the cost line and the 32-pixel button.
            if (room.IsUpgrading)
                height += UiText.LineHeight(fonts.Small ?? fonts.Primary, 14) + UiScale.S(8);
            else if (room.UpgradeLevel >= def.UpgradeTiers.Length)
                height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
            else
                height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(32);
        }

        if (SiteExpansionSystem.SupportsSiteExpansion(room, def))
        {
            height += UiScale.S(4);
            height += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
            // Follows the three states of DrawSiteExpansionSection: expanding, no further tier, or
            // next tier with button.
            height += SiteExpansionSystem.IsExpanding(world)
                ? UiText.LineHeight(fonts.Small ?? fonts.Primary, 14)
                : SiteExpansionSystem.GetNextTier(world) is null
                    ? UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14)
                    : UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14) + UiScale.S(32);
        }

        return height + UiScale.S(8);
    }

    /// <summary>
    /// Observation room details. It finds the containment room this room is linked to on its floor,
    /// counts scientists on duty here, and counts observers for that linked containment. With no
    /// linked containment, the observer count stays 0 and the sight-line line is skipped.
    /// </summary>
    private void DrawObservationRoomSection(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        PlacedStructure room,
        SiteFloor floor,
        int x,
        ref float y)
    {
        var linked = ObservationStaffSystem.FindLinkedContainment(world, room, floor);
        // Both a missing link and a linked room with no assigned SCP show "未邻接收容单元". An unknown
        // SCP id falls back to the raw id.
        string linkedLabel = linked?.AssignedScpId is null
            ? "未邻接收容单元"
            : world.ScpRegistry.Get(linked.AssignedScpId)?.Name ?? linked.AssignedScpId;
        int scientists = ObservationStaffSystem.CountScientistsOnDuty(world, room.InstanceId);
        int observers = linked is null ? 0 : ObservationStaffSystem.CountObserversForContainment(world, linked);

        DrawStatLine(sb, fonts, x, ref y, "邻接", linkedLabel,
            linked is null ? UiTheme.AccentAmber : UiTheme.TextSecondary);
        DrawStatLine(sb, fonts, x, ref y, "轮班", scientists > 0 ? $"{scientists} 名研究员" : "无人值守",
            scientists > 0 ? UiTheme.AccentGreen : UiTheme.AccentRed);
        if (linked is not null)
            DrawStatLine(sb, fonts, x, ref y, "视线", observers > 0 ? "维持中" : "中断风险",
                observers > 0 ? UiTheme.AccentGreen : UiTheme.AccentRed);
        DrawStatLine(sb, fonts, x, ref y, "职能", "维持视线 · 加速异常研究 · 月拨款加成");
    }

    /// <summary>
    /// Lays out the open and close buttons side by side on one row near the bottom of rect, shifted
    /// by scrollY, independent of the y cursor. It records the checkpoint or gate mode that
    /// UpdateActionButtons uses to choose which door system receives the clicks.
    /// </summary>
    private void DrawDoorButtons(
        SpriteBatch sb,
        FontSet fonts,
        UiHitTest hit,
        Rectangle rect,
        PlacedStructure room,
        int scrollY,
        bool canOpen,
        bool canClose,
        bool isCheckpoint = false)
    {
        // The row sits 38 pixels above the bottom: a 28-pixel button plus a 10-pixel margin.
        int btnY = rect.Bottom - 38 - scrollY;
        _openBtnRect = new Rectangle(rect.X + 12, btnY, 108, 28);
        _closeBtnRect = new Rectangle(rect.X + 128, btnY, 108, 28);

        string openLabel = isCheckpoint ? "开启检查点" : "开启闸口";
        string closeLabel = isCheckpoint ? "关闭检查点" : "关闭闸口";

        _ui!.DrawButton(sb, fonts, _openBtnRect, openLabel, hit.Hover(_openBtnRect), false, canOpen, canOpen ? UiTheme.AccentGreen : UiTheme.BgCard);
        _ui!.DrawButton(sb, fonts, _closeBtnRect, closeLabel, hit.Hover(_closeBtnRect), false, canClose, canClose ? UiTheme.AccentRed : UiTheme.BgCard);

        _hasDoorButtons = true;
        _doorButtonsAreCheckpoint = isCheckpoint;
    }

    /// <summary>
    /// Any status other than Secure or Breach is shown as idle.
    /// </summary>
    private static string ContainmentLabel(ContainmentStatus status) => status switch
    {
        ContainmentStatus.Secure => "稳定",
        ContainmentStatus.Breach => "突破",
        _ => "空闲",
    };

    /// <summary>
    /// Colors pair with ContainmentLabel: green for secure, red for breach, muted for everything
    /// else.
    /// </summary>
    private static Color ContainmentColor(ContainmentStatus status) => status switch
    {
        ContainmentStatus.Secure => UiTheme.AccentGreen,
        ContainmentStatus.Breach => UiTheme.AccentRed,
        _ => UiTheme.TextMuted,
    };

    /// <summary>
    /// One label and value row. The label is in the muted tiny font at x, and the value is in the
    /// small font 56 scaled pixels to the right, nudged up one pixel. The cursor advances by the
    /// small font's 16-reference line height. The value color defaults to primary text.
    /// </summary>
    private void DrawStatLine(SpriteBatch sb, FontSet fonts, int x, ref float y, string label, string value,
        Color? valueColor = null)
    {
        var tiny = fonts.Tiny ?? fonts.Primary;
        var small = fonts.Small ?? fonts.Primary;
        tiny?.DrawText(sb, label, new Vector2(x, y), UiTheme.TextMuted);
        small?.DrawText(sb, value, new Vector2(x + UiScale.S(56), y - 1), valueColor ?? UiTheme.TextPrimary);
        UiText.AdvanceLine(ref y, small, refPixels: 16);
    }

    /// <summary>
    /// Geothermal efficiency as a rounded percent, so 0.456 shows "46%". Zero or less is red, below
    /// 0.5 is amber, and higher is green. Whether an engineer is on site is checked on the floor
    /// EmpAftermathSystem finds for this room.
    /// </summary>
    private void DrawGeothermalMaintenanceStats(SpriteBatch sb, FontSet fonts, GameWorld world, PlacedStructure room, int x, ref float y)
    {
        float eff = GeothermalMaintenanceSystem.GetEfficiency(world, room.InstanceId);
        int pct = (int)Math.Round(eff * 100f);
        var color = eff <= 0f ? UiTheme.AccentRed : eff < 0.5f ? UiTheme.AccentAmber : UiTheme.AccentGreen;
        DrawStatLine(sb, fonts, x, ref y, "地热效率", $"{pct}%", color);
        var floor = EmpAftermathSystem.FindFloor(world, room);
        bool staffed = GeothermalMaintenanceSystem.HasEngineerOnSite(world, room, floor);
        DrawStatLine(sb, fonts, x, ref y, "工程师驻站", staffed ? "在岗" : "缺员",
            staffed ? UiTheme.AccentGreen : UiTheme.AccentRed);
    }

    /// <summary>
    /// Adds lines only while the relay is disabled. Time until recovery is clamped at zero and
    /// shown in hours with one decimal, so 90 minutes reads "约 1.5 小时".
    /// </summary>
    private void DrawRelayOutageStats(SpriteBatch sb, FontSet fonts, GameWorld world, PlacedStructure room, int x, ref float y)
    {
        if (!EmpAftermathSystem.IsRelayDisabled(world, room.InstanceId))
            return;
        long until = EmpAftermathSystem.GetDisabledUntil(world, room.InstanceId);
        float hours = Math.Max(0L, until - world.GameMinute) / 60f;
        DrawStatLine(sb, fonts, x, ref y, "中继状态", "离线（EMP/跳闸）", UiTheme.AccentRed);
        DrawStatLine(sb, fonts, x, ref y, "预计恢复", $"约 {hours:F1} 小时", UiTheme.AccentAmber);
    }

    /// <summary>
    /// Nuclear maintenance status, checked in priority order: not registered with the power
    /// network, planned maintenance under way, forced shutdown, then the next due date. Only the
    /// first matching state is shown.
    /// </summary>
    private void DrawNuclearMaintenanceStats(SpriteBatch sb, FontSet fonts, GameWorld world, PlacedStructure room, int x, ref float y)
    {
        if (!world.PowerNetwork.Nuclear.TryGetValue(room.InstanceId, out var state))
        {
            DrawStatLine(sb, fonts, x, ref y, "核电检修", "未登记", UiTheme.TextMuted);
            return;
        }

        if (state.InMaintenanceUntilMinute > world.GameMinute)
        {
            long left = state.InMaintenanceUntilMinute - world.GameMinute;
            DrawStatLine(sb, fonts, x, ref y, "核电检修", "停堆中 · 剩余 " + FormatMinutes(left), UiTheme.AccentAmber);
            return;
        }

        if (state.ForcedShutdownUntilMinute > world.GameMinute)
        {
            long left = state.ForcedShutdownUntilMinute - world.GameMinute;
            DrawStatLine(sb, fonts, x, ref y, "核电检修", "强制停堆 · 剩余 " + FormatMinutes(left), UiTheme.AccentRed);
            return;
        }

        // Days until due use 1440-minute days and are rounded up, so 14520 minutes, about 10.08
        // days, shows "约 11 日". Seven days or less turns amber.
        float nextDays = (state.NextDueMinute - world.GameMinute) / 1440f;
        string sched = state.ScheduledStartMinute is not null ? "已排程" : "未排程";
        DrawStatLine(sb, fonts, x, ref y, "下次检修", $"约 {(int)Math.Ceiling(nextDays)} 日 · {sched}",
            nextDays <= 7 ? UiTheme.AccentAmber : UiTheme.TextSecondary);
    }

    /// <summary>
    /// Button to schedule a planned reactor shutdown. It is hidden for other definitions, for
    /// reactors missing from the power network, and while maintenance, a forced shutdown or an
    /// existing schedule is in place. The flag is raised even when the button is disabled, so a
    /// click still reaches TryScheduleMaintenance and its message.
    /// </summary>
    private void DrawNuclearScheduleSection(
        SpriteBatch sb, FontSet fonts, UiHitTest hit,
        GameWorld world, PlacedStructure room, Rectangle rect,
        int scrollY, ref float y)
    {
        if (room.DefinitionId != "room.power.nuclear")
            return;
        if (!world.PowerNetwork.Nuclear.TryGetValue(room.InstanceId, out var state))
            return;
        if (state.InMaintenanceUntilMinute > world.GameMinute ||
            state.ForcedShutdownUntilMinute > world.GameMinute ||
            state.ScheduledStartMinute is not null)
            return;

        y += UiScale.S(4);
        int schedBtnY = (int)y;
        _nuclearScheduleBtnRect = new Rectangle(rect.X + UiScale.S(12), schedBtnY, rect.Width - UiScale.S(24), UiScale.S(28));
        long minutesUntilDue = state.NextDueMinute - world.GameMinute;
        // Scheduling needs at least 10080 minutes, seven 1440-minute days, before the due minute.
        bool canSchedule = minutesUntilDue >= 10080;
        _ui!.DrawButton(sb, fonts, _nuclearScheduleBtnRect, canSchedule ? "排程停堆检修" : "已过排程窗口",
            hit.Hover(_nuclearScheduleBtnRect), false, canSchedule, canSchedule ? UiTheme.AccentAmber : UiTheme.BgCard);
        _hasNuclearScheduleButton = true;
        y += UiScale.S(32);
    }

    /// <summary>
    /// Silo maintenance status. GetOrCreate ensures a state exists for every silo instance, so
    /// there is no unregistered case. A deactivated warhead is reported first, then maintenance in
    /// progress, then the next due date.
    /// </summary>
    private void DrawWarheadSiloMaintenanceStats(SpriteBatch sb, FontSet fonts, GameWorld world,
        PlacedStructure room, int x, ref float y)
    {
        var state = WarheadSiloMaintenanceSystem.GetOrCreate(world, room.InstanceId);
        if (state.Deactivated)
        {
            DrawStatLine(sb, fonts, x, ref y, "弹头维护", "弹头已失效", UiTheme.AccentRed);
            return;
        }

        if (state.InMaintenanceUntilMinute > world.GameMinute)
        {
            long left = state.InMaintenanceUntilMinute - world.GameMinute;
            DrawStatLine(sb, fonts, x, ref y, "弹头维护", "检修中 · 剩余 " + FormatMinutes(left), UiTheme.AccentAmber);
            return;
        }

        float nextDays = (state.NextDueMinute - world.GameMinute) / 1440f;
        string sched = state.ScheduledStartMinute is not null ? "已排程" : "未排程";
        // An overdue date is shown as whole days rounded up, so -2.3 days reads "逾期 3 日".
        bool overdue = nextDays < 0;
        DrawStatLine(sb, fonts, x, ref y, "下次检修",
            overdue ? $"逾期 {(int)Math.Ceiling(-nextDays)} 日 · 误射风险" : $"约 {(int)Math.Ceiling(nextDays)} 日 · {sched}",
            overdue || nextDays <= 7 ? UiTheme.AccentAmber : UiTheme.TextSecondary);
    }

    /// <summary>
    /// Silo scheduling button. It is hidden while maintenance is under way, and also when a
    /// schedule exists on an active silo. A deactivated silo always offers a restoring check, even
    /// with a schedule set.
    /// </summary>
    private void DrawWarheadScheduleSection(
        SpriteBatch sb, FontSet fonts, UiHitTest hit,
        GameWorld world, PlacedStructure room, Rectangle rect,
        int scrollY, ref float y)
    {
        if (!WarheadSiloMaintenanceSystem.IsWarheadSilo(room.DefinitionId))
            return;
        var state = WarheadSiloMaintenanceSystem.GetOrCreate(world, room.InstanceId);
        if (state.InMaintenanceUntilMinute > world.GameMinute ||
            (state.ScheduledStartMinute is not null && !state.Deactivated))
            return;

        y += UiScale.S(4);
        int btnY = (int)y;
        _warheadScheduleBtnRect = new Rectangle(rect.X + UiScale.S(12), btnY, rect.Width - UiScale.S(24), UiScale.S(28));
        long minutesUntilDue = state.NextDueMinute - world.GameMinute;
        // A deactivated silo is exempt from the seven-day window that applies to active ones.
        bool canSchedule = state.Deactivated || minutesUntilDue >= 10080;
        _ui!.DrawButton(sb, fonts, _warheadScheduleBtnRect,
            state.Deactivated ? "排程恢复检修" : canSchedule ? "排程弹头检修" : "已过排程窗口",
            hit.Hover(_warheadScheduleBtnRect), false, canSchedule, canSchedule ? UiTheme.AccentAmber : UiTheme.BgCard);
        // This flag follows canSchedule rather than being raised unconditionally, so a disabled
        // silo button ignores clicks.
        _hasWarheadScheduleButton = canSchedule;
        y += UiScale.S(32);
    }

    /// <summary>
    /// Shows only the largest whole unit, truncated: 3000 minutes is "2 日", 150 is "2 小时", and 45
    /// is "45 分钟".
    /// </summary>
    private static string FormatMinutes(long minutes)
    {
        if (minutes >= 1440) return $"{minutes / 1440} 日";
        if (minutes >= 60) return $"{minutes / 60} 小时";
        return $"{minutes} 分钟";
    }

    /// <summary>
    /// Dotted line from the structure's anchor to the middle of the card's nearer side edge. The
    /// right edge is used when the card starts left of the anchor, the left edge otherwise. The
    /// number of dots follows the larger axis distance, so an anchor 16 pixels left of a vertically
    /// centered card gives 17 dots. Distances under 2 draw nothing.
    /// </summary>
    private void DrawConnector(SpriteBatch sb, Point anchor, Rectangle panel)
    {
        int panelX = panel.X < anchor.X ? panel.Right : panel.X;
        int panelY = panel.Y + panel.Height / 2;
        int steps = Math.Max(Math.Abs(panelX - anchor.X), Math.Abs(panelY - anchor.Y));
        if (steps < 2) return;

        for (int i = 0; i <= steps; i++)
        {
            float t = i / (float)steps;
            int px = (int)(anchor.X + (panelX - anchor.X) * t);
            int py = (int)(anchor.Y + (panelY - anchor.Y) * t);
            _ui!.Fill(sb, new Rectangle(px, py, 2, 2), UiTheme.BorderAccent * 0.7f);
        }
    }

    private static Rectangle GetPanelBounds(Rectangle mapViewport, int screenWidth, int screenHeight) =>
        mapViewport;

    /// <summary>
    /// Places the card 16 pixels right of the anchor, vertically centered on it, then flips it to
    /// the left side if it would cross the right margin. After that it clamps the card within an
    /// 8-pixel margin, top then bottom then left. For example, an anchor at (700, 300) in an
    /// 800-wide viewport with a 260-wide card first gives x = 716; since 976 exceeds 792, x becomes
    /// 424.
    /// </summary>
    private static Rectangle ClampPanel(Point anchor, int w, int h, Rectangle bounds)
    {
        int x = anchor.X + 16;
        int y = anchor.Y - h / 2;

        if (x + w > bounds.Right - 8)
            x = anchor.X - w - 16;
        if (y < bounds.Y + 8)
            y = bounds.Y + 8;
        if (y + h > bounds.Bottom - 8)
            y = bounds.Bottom - h - 8;
        if (x < bounds.X + 8)
            x = bounds.X + 8;

        return new Rectangle(x, y, w, h);
    }

    private void FillAccent(SpriteBatch sb, Rectangle rect, Color color)
    {
        _ui!.Fill(sb, new Rectangle(rect.X, rect.Y + 4, 3, rect.Height - 8), color);
    }
}
