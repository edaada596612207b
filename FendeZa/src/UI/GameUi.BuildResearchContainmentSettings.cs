/*
 * Handles each frame's clicks for the build, research, containment and settings panels, and for
 * the SCP-012 audio prompt. Each Update method rebuilds rectangles from the panel body, UiScale
 * sizes and the shared _scrollOffset, and tests them with _hit.Click. It then calls the matching
 * game system and reports the result through SetStatus. The rows and gaps here must advance y
 * exactly as the drawing code does, or a click lands on a different row than the one on screen.
 * Selections carry over between frames in fields such as _buildCategory, _selectedBuildIndex,
 * _selectedScpId and _zonePaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Platform;
using FendeZa.Settings;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// The three mode buttons are tested before the zone-paint early return, so demolish, zone
    /// toggle and cancel still respond while painting. Only after that does the method choose
    /// between the zone panel and the category tabs with the item list.
    /// </summary>
    private void UpdateBuild(Rectangle body, GameWorld world, BuildController build)
    {
        var demolishButton = GetBuildDemolishRect(body);
        var zoneButton = GetBuildZoneRect(body);
        var cancelButton = GetBuildCancelRect(body);

        if (_hit.Click(demolishButton))
        {
            // Demolish leaves zone painting first, so painting and demolishing are never active
            // together. The null-conditional lets the build panel work when no zone painter
            // exists.
            _zonePaint?.Exit();
            build.EnterDemolishMode();
            SetStatus("拆除模式 — 点击设施（按类型回收 10%–30% 造价）", 4f);
        }

        if (_hit.Click(zoneButton))
        {
            if (_zonePaint?.IsActive == true)
            {
                _zonePaint.Exit();
                SetStatus("已退出区域划分。", 4f);
            }
            else
            {
                // Any pending building or demolish selection is cancelled before painting starts.
                // Painting always begins with the LightContainment brush.
                build.Cancel();
                _zonePaint?.Enter(SiteZone.LightContainment);
                SetStatus("区域划分 — 选择分区后在地图上涂抹", 4f);
            }
        }

        if (_hit.Click(cancelButton))
        {
            _zonePaint?.Exit();
            build.Cancel();
            SetStatus("已取消建造。", 4f);
        }

        // While painting, the zone panel takes the list area instead of the category tabs and
        // build list, which are not hit-tested at all this frame.
        if (_zonePaint?.IsActive == true)
        {
            UpdateZonePaintPanel(body, world);
            return;
        }

        var categoryRects = GetBuildCategoryRects(body);
        for (int i = 0; i < categoryRects.Count; i++)
        {
            if (_hit.Click(categoryRects[i]))
            {
                // Changing category resets the scroll, so the new list starts at its top.
                _buildCategory = i;
                _scrollOffset = 0;
            }
        }

        var listArea = GetBuildListArea(body);
        var items = GetBuildItems(world, BuildCategories[_buildCategory]);
        // Rows are 48 tall on a 52 pitch, shifted up by the scroll. For example, with S(52)=52 and
        // _scrollOffset 104, row 2 starts exactly at listArea.Y.
        int y = listArea.Y - _scrollOffset;
        for (int i = 0; i < items.Count; i++)
        {
            var rowRect = new Rectangle(body.X, y, body.Width, UiScale.S(48));
            // Hidden rows still advance y, so the rows after them keep their drawn positions.
            if (!IsVisible(listArea, rowRect))
            {
                y += UiScale.S(52);
                continue;
            }

            y += UiScale.S(52);
            // A row takes clicks only on its part inside the list area, not under the buttons
            // below it.
            if (_hit.Click(Rectangle.Intersect(rowRect, listArea)))
            {
                var item = items[i];
                // The disabled reason is checked before the tech lock, so a row that fails both
                // shows its own reason. A refused row continues to the next item without selecting
                // anything.
                if (item.DisabledReason != null)
                {
                    SetStatus(item.DisabledReason, 4f);
                    continue;
                }

                if (!world.IsTechUnlocked(item.UnlockTechId))
                {
                    SetStatus("该设施尚未解锁。", 4f);
                    continue;
                }

                // The stored index is the row's position in the current category's list, not an
                // item id, so it refers to a different item after the category changes.
                _selectedBuildIndex = i;
                build.SelectBuild(item.Id, item.IsCorridor);
                SetStatus($"已选择: {item.Name}", 4f);
            }
        }
    }

    /// <summary>
    /// Lays out a two-column grid of zone brushes, a row of three brush sizes, one certification
    /// button per uncertified zone, and an optional deep assessment button. The layout starts 16
    /// below the list top and scrolls with _scrollOffset.
    /// </summary>
    private void UpdateZonePaintPanel(Rectangle body, GameWorld world)
    {
        var listArea = GetBuildListArea(body);
        int y = listArea.Y + UiScale.S(16) - _scrollOffset;
        int btnH = UiScale.S(30);
        int gap = UiScale.S(6);
        // Two columns split the width around one gap. For example, a width of 300 with a gap of 6
        // gives buttons 147 wide, with the second column at X+153.
        int halfW = (body.Width - gap) / 2;

        for (int i = 0; i < ZonePaintOptions.Length; i++)
        {
            // Options fill the grid row by row. Option 3 lands in column 1 of row 1.
            int col = i % 2;
            int row = i / 2;
            var rect = new Rectangle(body.X + col * (halfW + gap), y + row * (btnH + gap), halfW, btnH);
            if (!IsVisible(listArea, rect))
                continue;
            if (_hit.Click(rect))
            {
                _zonePaint?.SelectZone(ZonePaintOptions[i].Zone);
                SetStatus($"当前笔刷：{ZonePaintOptions[i].Label}", 4f);
            }
        }

        // The row count rounds up, so 5 options take 3 rows.
        int rows = (ZonePaintOptions.Length + 1) / 2;
        y += rows * (btnH + gap) + UiScale.S(12);

        // 笔刷尺寸 1×1 — 3×3
        for (int s = 1; s <= 3; s++)
        {
            // Size s gets a 52-wide button on a 56 pitch. Sizes 1, 2 and 3 start at offsets 0, 56
            // and 112 before scaling.
            var rect = new Rectangle(body.X + (s - 1) * UiScale.S(56), y, UiScale.S(52), UiScale.S(28));
            if (!IsVisible(listArea, rect))
                continue;
            if (_hit.Click(rect))
            {
                _zonePaint?.SetBrushSize(s);
                SetStatus($"笔刷大小：{s}×{s}", 4f);
            }
        }
        // The section advances 52 although its buttons are 28 tall, which leaves space before the
        // certification buttons.
        y += UiScale.S(52);

        // 认证按钮
        var floor = world.Site.ViewFloor;
        // Only Light and Heavy containment on the viewed floor can be certified. A zone already
        // certified gets no button, and the buttons below move up to fill its place.
        var certifiable = new[] { SiteZone.LightContainment, SiteZone.HeavyContainment }
            .Where(z => !SectorCertificationSystem.IsCertified(world, floor, z));

        foreach (var zone in certifiable)
        {
            var rect = new Rectangle(body.X, y, body.Width, btnH);
            if (!IsVisible(listArea, rect))
            {
                // A hidden certification button still advances y, so later buttons stay in place.
                y += btnH + gap;
                continue;
            }

            if (_hit.Click(rect))
            {
                // The result only changes the status text. A refused request is reported as
                // failing the condition check.
                bool ok = SectorCertificationSystem.TryRequestCertification(world, floor, zone);
                SetStatus(ok
                    ? $"{SiteZoneHelper.GetShortName(zone)} 分区认证已提交。"
                    : "分区认证未通过条件检查。", 4f);
            }
            y += btnH + gap;
        }

        // 深层结构评估
        if (floor == SiteFloor.Deep && world.UnlockedTechs.Contains("tech.deep.foundation"))
        {
            // This button exists only on the Deep floor once the deep foundation tech is unlocked.
            // When TryStartAssessment returns false, no status is shown.
            var rect = new Rectangle(body.X, y, body.Width, btnH);
            if (IsVisible(listArea, rect) && _hit.Click(rect))
            {
                if (DeepStructuralAssessmentSystem.TryStartAssessment(world))
                    SetStatus("深层 HCZ 承重评估已启动。", 4f);
            }
            y += btnH + gap;
        }
    }

    private void UpdateResearch(Rectangle body, GameWorld world)
    {
        // Scroll is clamped before any tree rectangle is read, so the export and dependency
        // buttons are tested at in-range positions.
        _researchTree.ClampScroll(body, world);
        if (_hit.Click(_researchTree.ExportButtonRect))
        {
            // A click on the export button returns early, so the research tree does not also
            // handle that click this frame.
            if (ResearchLogExportService.TryExport(world, GamePlatform.GameDataRoot, out var path, out var error))
            {
                SetStatus($"科研日志已导出：{path}", 4f);
                // Outside mobile, the folder holding the log is opened through the shell. A
                // failure to open it is swallowed because the export itself has already succeeded.
                if (!GamePlatform.IsMobile)
                {
                    try
                    {
                        var dir = System.IO.Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(dir))
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dir, UseShellExecute = true });
                    }
                    catch
                    {
                        // ignore shell open failure
                    }
                }
            }
            else
            {
                SetStatus($"导出失败：{error}", 4f);
            }

            return;
        }

        // The tree gets a status callback and a research-started callback. The callback notifies
        // the tutorial only when tutorial actions exist.
        _researchTree.Update(body, world, _hit,
            msg => SetStatus(msg, 4f),
            () =>
            {
                if (_tutorialActions != null)
                    _tutorial?.OnResearchStarted(world, _tutorialActions);
            });

        if (_hit.Click(_researchTree.DependencyButtonRect))
            ToggleResearchDependencyOverlay(world);
    }

    private void UpdateContainment(Rectangle body, GameWorld world, BuildController build)
    {
        // Sections follow DrawContainment's order: SOP export, selected SCP card, roaming
        // entities, in-place failures, newly reported SCPs, pending SCPs, catalog, transfer, then
        // containment rooms. Each section moves y by the same amounts as the drawing, even when it
        // is empty or scrolled out of view.
        int y = body.Y + UiScale.S(4) - _scrollOffset;
        int w = body.Width;

        var sopRect = new Rectangle(body.X + 12, y, w - 24, UiScale.S(28));
        // This frame's SOP button rectangle is kept in a field as well as tested here.
        _sopExportBtnRect = sopRect;
        if (IsVisible(body, sopRect) && _hit.Click(sopRect))
        {
            if (ContainmentSopExportService.TryExport(world, GamePlatform.GameDataRoot, out var path, out var sopErr))
            {
                SetStatus($"SOP 已导出：{path}", 4f);
                if (!GamePlatform.IsMobile)
                {
                    try
                    {
                        var dir = System.IO.Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(dir))
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dir, UseShellExecute = true });
                    }
                    catch
                    {
                        // ignore
                    }
                }

                // After a successful export, an alert with the saved path is shown in addition to
                // the status line.
                GamePlatform.ShowAlert($"SOP 摘要已保存至：\n{path}\n\n可用浏览器或 Markdown 编辑器打开并打印。", "SOP 导出");
            }
            else
            {
                SetStatus(sopErr ?? "SOP 导出失败。", 4f);
            }
        }
        // This is the 28-high SOP button plus 8 of spacing.
        y += UiScale.S(36);

        if (_selectedScpId != null)
        {
            var def = world.ScpRegistry.Get(_selectedScpId);
            if (def != null)
            {
                // A loose entity takes priority over an object failure. The card offers either the
                // recontainment and cordon buttons or the recover button, never both.
                bool isLooseSelected = world.ScpEntities.Any(e => e.IsLoose && e.ScpDefinitionId == _selectedScpId);
                bool hasFailure = world.GetAllRooms().Any(r =>
                    r.AssignedScpId == _selectedScpId && r.ObjectFailureKind != ObjectFailureKind.None);
                // The card is measured with DrawContainment's presence flags, so it takes the same height.
                bool entityPresent = world.ScpEntities.Any(e => e.ScpDefinitionId == _selectedScpId);
                bool roomPresent = world.GetAllRooms().Any(r => r.AssignedScpId == _selectedScpId);

                // The width is kept at least 1, so a very narrow body never gives a zero or
                // negative width to the measurement.
                int reservedW = Math.Max(1, body.Width - UiScale.S(24));
                // The Tiny font is used when present, with Primary as the fallback.
                SpriteFontBase procFont = _currentFonts?.Tiny ?? _currentFonts?.Primary;
                int procH = MeasureScpProcedureBlockHeight(
                    procFont,
                    def,
                    reservedW,
                    world,
                    entityPresent || roomPresent,
                    isLooseEntity: entityPresent);

                if (isLooseSelected)
                {
                    // The card's buttons are hit-tested where DrawContainment last drew them.
                    var breachBtn = _scpProcedureBtnRect;
                    if (IsVisible(body, breachBtn) && _hit.Click(breachBtn))
                    {
                        // A second click does not restart a recontainment that is already running
                        // for this SCP.
                        if (world.ActiveRecontainment?.ScpDefinitionId != _selectedScpId)
                        {
                            var (ok, err) = ManualRecontainmentSystem.TryStart(world, _selectedScpId);
                            SetStatus(ok ? "收容规程已启动，安保正在押送。" : err ?? "无法启动收容规程。", 4f);
                        }
                    }

                    var isolateBtn = _scpCordonBtnRect;
                    if (IsVisible(body, isolateBtn) && _hit.Click(isolateBtn))
                    {
                        // FirstOrDefault on a tuple sequence returns (null, default) when nothing
                        // matches, so original is null when no room holds this SCP. A roaming
                        // breach frees the room; the loose entity keeps it as ContainmentRoomId.
                        var looseRoomId = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == _selectedScpId)?.ContainmentRoomId;
                        var (original, _) = world.GetAllRoomsWithFloor().FirstOrDefault(p => p.Item1.AssignedScpId == _selectedScpId || p.Item1.InstanceId == looseRoomId);
                        if (original == null)
                        {
                            SetStatus("无法定位失控异常原收容单元。", 4f);
                        }
                        else
                        {
                            // The cordon is placed around the room found above, whether the room
                            // still holds the SCP or is only recorded as the entity's
                            // ContainmentRoomId.
                            var (ok, err) = TemporaryIsolationZoneSystem.TryDeployAroundRoom(world, original);
                            SetStatus(ok ? "临时封锁圈部署已开始。" : err ?? "无法部署封锁圈。", 4f);
                        }
                    }
                }
                else if (hasFailure)
                {
                    var recoverBtn = _scpProcedureBtnRect;
                    if (IsVisible(body, recoverBtn) && _hit.Click(recoverBtn))
                    {
                        // A recovery already running for this SCP is not started again.
                        if (world.ActiveObjectRecovery?.ScpDefinitionId != _selectedScpId)
                        {
                            var (ok, err) = ManualRecontainmentSystem.TryRecoverObject(world, _selectedScpId);
                            SetStatus(ok ? "封存/复位已启动，安保正在进驻。" : err ?? "无法启动封存/复位。", 4f);
                        }
                    }
                }

                // The card's measured height plus 8 moves y past the card. This happens whether or
                // not any button was clicked.
                y += procH + UiScale.S(8);
            }
        }
        y += UiScale.S(18);

        // The extra 18 of header space is added only when at least one entity is roaming.
        var roamingSccps = ScpBreachQuery.GetRoamingEntities(world).ToList();
        if (roamingSccps.Count > 0)
        {
            y += UiScale.S(18);
            foreach (var sccp in roamingSccps)
            {
                var sccpRect = new Rectangle(body.X, y, w, UiScale.S(40));
                if (IsVisible(body, sccpRect) && _hit.Click(sccpRect))
                {
                    SelectContainmentScp(sccp.ScpDefinitionId);
                    SetStatus($"已选择失控 {world.ScpRegistry.Get(sccp.ScpDefinitionId)?.Name} — 点击「执行收容规程」", 4f);
                }

                y += UiScale.S(44);
                // The execute button appears only under the selected roaming entry. Its 32 pushes
                // every row below that entry down.
                if (_selectedScpId == sccp.ScpDefinitionId)
                {
                    var targetBtn = new Rectangle(body.X + 12, y, w - 24, UiScale.S(28));
                    if (IsVisible(body, targetBtn) && _hit.Click(targetBtn))
                    {
                        if (world.ActiveRecontainment?.ScpDefinitionId != sccp.ScpDefinitionId)
                        {
                            var (ok, err) = ManualRecontainmentSystem.TryStart(world, sccp.ScpDefinitionId);
                            SetStatus(ok ? "收容规程已启动，安保正在押送。" : err ?? "无法启动收容规程。", 4f);
                        }
                    }

                    y += UiScale.S(32);
                }
            }

            y += UiScale.S(8);
        }

        // 已收容但失控 / 无限制失效 / 事件失效（需封存/复位）
        var inPlaceFailures = ScpBreachQuery.GetInPlaceFailures(world).ToList();
        if (inPlaceFailures.Count > 0)
        {
            y += UiScale.S(18);
            foreach (var failed in inPlaceFailures)
            {
                // The ! asserts that each room this query returns has an assigned SCP; the value
                // is not checked here.
                var scpId = failed.AssignedScpId!;
                var failedRect = new Rectangle(body.X, y, w, UiScale.S(40));
                if (IsVisible(body, failedRect) && _hit.Click(failedRect))
                {
                    SelectContainmentScp(scpId);
                    SetStatus($"已选择失效 {world.ScpRegistry.Get(scpId)?.Name} — 点击「封存/复位」", 4f);
                }

                y += UiScale.S(44);
                // As with roaming rows, only the selected failure gets a recover button, which
                // adds 32 below it.
                if (_selectedScpId == scpId)
                {
                    var recoverBtn = new Rectangle(body.X + 12, y, w - 24, UiScale.S(28));
                    if (IsVisible(body, recoverBtn) && _hit.Click(recoverBtn))
                    {
                        if (world.ActiveObjectRecovery?.ScpDefinitionId != scpId)
                        {
                            var (ok, err) = ManualRecontainmentSystem.TryRecoverObject(world, scpId);
                            SetStatus(ok ? "封存/复位已启动，安保正在进驻。" : err ?? "无法启动封存/复位。", 4f);
                        }
                    }

                    y += UiScale.S(32);
                }
            }

            y += UiScale.S(8);
        }

        // Newly reported rows only select the SCP and point the player to research; nothing is
        // built or assigned from them.
        var reportedIds = GetNewlyReportedScpIds(world).ToList();
        if (reportedIds.Count > 0)
        {
            y += UiScale.S(18);
            foreach (var reportedId in reportedIds)
            {
                var reportedRect = new Rectangle(body.X, y, w, UiScale.S(40));
                if (IsVisible(body, reportedRect) && _hit.Click(reportedRect))
                {
                    SelectContainmentScp(reportedId);
                    SetStatus($"已选择 {world.ScpRegistry.Get(reportedId)?.Name ?? reportedId} — 请先在科研页研究", 4f);
                }

                y += UiScale.S(44);
            }

            y += UiScale.S(8);
        }

        // Every pending SCP that DrawContainment lists takes a row; only those whose capture
        // research is unlocked can be clicked. Clicking one also selects a matching build.
        foreach (var pendingId in world.PendingScpIds.Where(id => world.ScpRegistry.Get(id) != null).ToList())
        {
            var pendingRect = new Rectangle(body.X, y, w, UiScale.S(40));
            // A pending row is clickable only when its capture research is unlocked. Locked rows
            // still take their 44 of height.
            if (IsVisible(body, pendingRect) && ResearchVisibility.IsScpCaptureUnlocked(world, pendingId) && _hit.Click(pendingRect))
            {
                SelectContainmentScp(pendingId);
                // Selecting a pending SCP also picks a build option suited to housing it.
                SelectBuildForScp(world, build, pendingId);
            }

            y += UiScale.S(44);
        }

        // The catalog in DrawContainment's order, so each click lands on the row drawn there.
        var listed = GetContainmentCatalog(world).ToList();

        // Each catalog row only selects its SCP.
        foreach (var scp in listed)
        {
            var itemRect = new Rectangle(body.X, y, w, UiScale.S(40));
            if (IsVisible(body, itemRect) && _hit.Click(itemRect))
            {
                SelectContainmentScp(scp.Id);
                SetStatus($"已选择 {scp.Name}", 4f);
            }

            y += UiScale.S(44);
        }

        y += UiScale.S(8);
        // The transfer panel that DrawContainment shows above the rooms.
        if (world.ActiveScpTransfer is { } transfer && world.ScpRegistry.Get(transfer.ScpId) != null)
            y += UiScale.S(40);
        y += UiScale.S(18);

        // Only rooms whose definition has the Containment tag get a row. Rooms with other tags, or
        // with no definition, take no space.
        foreach (var room in world.GetAllRooms())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null || !def.Tags.HasFlag(RoomTags.Containment))
                continue;

            var roomRect = new Rectangle(body.X, y, w, UiScale.S(40));
            // y moves on before the click is handled, so a refused click does not leave the next
            // row hit-tested at this one's place.
            y += UiScale.S(44);
            if (IsVisible(body, roomRect) && _hit.Click(roomRect))
            {
                // Clicking a room with no SCP selected does nothing.
                if (_selectedScpId != null)
                {
                    var existing = world.GetAllRooms().Any(r => r.AssignedScpId == _selectedScpId);
                    // Assignment is refused when the SCP is already housed in another room and is
                    // not still pending. Clicking the room that already holds it falls through to
                    // TryAssignScp. The continue is safe because y has already advanced.
                    if (existing && !world.PendingScpIds.Contains(_selectedScpId) && room.AssignedScpId != _selectedScpId)
                    {
                        SetStatus("该 SCP 已收容于其他单元。", 4f);
                        continue;
                    }

                    var (ok, error) = ContainmentSystem.TryAssignScp(world, room.InstanceId, _selectedScpId);
                    if (ok)
                    {
                        // On success the SCP leaves the pending list, so its pending row
                        // disappears from the next frame's layout.
                        world.PendingScpIds.Remove(_selectedScpId);
                        SetStatus("SCP 已分配至收容室。", 4f);
                    }
                    else
                    {
                        SetStatus(error ?? "分配失败。", 4f);
                    }
                }
            }
        }
    }

    private void UpdateSettings(Rectangle body, Action onSave, Action onLoad, GameWorld world)
    {
        // Every button comes from the scrolled layout, so the drawn settings and these hit
        // rectangles share one source.
        var layout = GetSettingsLayout(body, _scrollOffset);

        if (_hit.Click(layout.SaveRect))
        {
            onSave();
            SetStatus("游戏已保存。", 4f);
        }

        if (_hit.Click(layout.LoadRect))
        {
            // Loading is allowed only when the difficulty rules permit a manual load. Otherwise
            // the Ironman message is shown instead.
            if (DifficultyModifierSystem.CanManualLoad(world))
                onLoad();
            else
                SetStatus("Ironman 模式：禁止读档回溯。", 4f);
        }

        if (_hit.Click(layout.Speed1Rect))
        {
            // The speed buttons set a fixed scale of 1, 2 or 3 rather than cycling.
            world.TimeScale = 1f;
            SetStatus("时间倍速：1x", 4f);
        }

        if (_hit.Click(layout.Speed2Rect))
        {
            world.TimeScale = 2f;
            SetStatus("时间倍速：2x", 4f);
        }

        if (_hit.Click(layout.Speed3Rect))
        {
            world.TimeScale = 3f;
            SetStatus("时间倍速：3x", 4f);
        }

        if (_hit.Click(layout.LaborRect))
        {
            // The labor toggle flips only after ethics approval. Without approval it only shows
            // the message, and with approval it shows no status.
            if (world.DClassEthicsApproved)
                EthicsSystem.SetDClassLaborEnabled(world, !world.DClassLaborEnabled);
            else
                SetStatus("D 级测试劳务须先在伦理面板申请批准。", 4f);
        }

        // The visual toggles respond only when visual settings exist. Only the cognitive filter
        // toggle is also copied into _gameSettings and raises OnSettingsChanged.
        if (_visualSettings != null)
        {
            if (_hit.Click(layout.ScreenFxRect))
            {
                _visualSettings.ScreenEffectsEnabled = !_visualSettings.ScreenEffectsEnabled;
                SetStatus(_visualSettings.ScreenEffectsEnabled ? "屏幕特效：开" : "屏幕特效：关", 4f);
            }

            if (_hit.Click(layout.CognitiveFxRect))
            {
                _visualSettings.CognitiveHazardEffectsEnabled = !_visualSettings.CognitiveHazardEffectsEnabled;
                if (_gameSettings != null)
                {
                    _gameSettings.CognitiveHazardEffectsEnabled = _visualSettings.CognitiveHazardEffectsEnabled;
                    OnSettingsChanged?.Invoke();
                }

                SetStatus(_visualSettings.CognitiveHazardEffectsEnabled ? "认知滤镜：开" : "认知滤镜：关", 4f);
            }

            if (_hit.Click(layout.MapLegendRect))
            {
                _visualSettings.MapLegendVisible = !_visualSettings.MapLegendVisible;
                SetStatus(_visualSettings.MapLegendVisible ? "地图图例：显示" : "地图图例：隐藏", 4f);
            }
        }

        // Each tutorial restart needs _tutorialActions. The Click comes first in the condition, so
        // it is evaluated even when the actions are missing.
        if (_hit.Click(layout.RestartTutorialRect) && _tutorialActions != null)
        {
            _tutorial?.Restart(world, _tutorialActions, TutorialTrack.Basic);
            SetStatus("新手教程已重新开始。", 4f);
        }

        if (_hit.Click(layout.RestartMtfTutorialRect) && _tutorialActions != null)
        {
            _tutorial?.Restart(world, _tutorialActions, TutorialTrack.MtfAdvanced);
            SetStatus("MTF 进阶教程已重新开始。", 4f);
        }

        if (_hit.Click(layout.RestartEthicsTutorialRect) && _tutorialActions != null)
        {
            _tutorial?.Restart(world, _tutorialActions, TutorialTrack.EthicsAdvanced);
            SetStatus("伦理进阶教程已重新开始。", 4f);
        }

        if (_gameSettings != null && _hit.Click(layout.UiScaleRect))
        {
            // Moves the UI scale one step forward, then raises OnSettingsChanged.
            _gameSettings.CycleUiScale(1);
            OnSettingsChanged?.Invoke();
            SetStatus($"界面缩放：{_gameSettings.UiScalePercent}%", 4f);
        }

        if (_gameSettings != null)
        {
            if (_hit.Click(layout.MasterVolumeRect))
            {
                // Each click moves the volume to the next quarter step, wrapping from full back to
                // zero.
                _gameSettings.MasterVolume = CycleVolumeStep(_gameSettings.MasterVolume);
                OnSettingsChanged?.Invoke();
                SetStatus($"主音量：{FormatVolumePercent(_gameSettings.MasterVolume)}", 4f);
            }

            if (_hit.Click(layout.AmbientVolumeRect))
            {
                _gameSettings.AmbientVolume = CycleVolumeStep(_gameSettings.AmbientVolume);
                OnSettingsChanged?.Invoke();
                SetStatus($"环境底噪：{FormatVolumePercent(_gameSettings.AmbientVolume)}", 4f);
            }

            if (_hit.Click(layout.Scp096SilenceRect))
            {
                _gameSettings.Scp096SilenceCueEnabled = !_gameSettings.Scp096SilenceCueEnabled;
                OnSettingsChanged?.Invoke();
                SetStatus(_gameSettings.Scp096SilenceCueEnabled ? "096 静默前兆：开" : "096 静默前兆：关", 4f);
            }

            if (_hit.Click(layout.MemeticAudioSafeRect))
            {
                // Turning safe mode on only opens the confirmation dialog and marks the request as
                // pending; the setting itself is not changed here. Turning it off takes effect at
                // once.
                if (!_gameSettings.MemeticResearchAudioSafeModeEnabled)
                {
                    _pendingMemeticSafeModeEnable = true;
                    _memeticAudioConfirm.Open(
                        "模因研究音频安全",
                        "启用后，SCP-012 模因课题进行时将静默全部游戏音频（含 CASSIE 与站点底噪），以降低 meta 认知不适。建议使用耳机并关闭外放。");
                }
                else
                {
                    _gameSettings.MemeticResearchAudioSafeModeEnabled = false;
                    OnSettingsChanged?.Invoke();
                    SetStatus("模因研究音频安全：关", 4f);
                }
            }

            if (_hit.Click(layout.ZoneAmbientRect))
            {
                _gameSettings.ZoneAmbientEnabled = !_gameSettings.ZoneAmbientEnabled;
                OnSettingsChanged?.Invoke();
                SetStatus(_gameSettings.ZoneAmbientEnabled ? "分区环境底噪：开" : "分区环境底噪：关", 4f);
            }

            if (_hit.Click(layout.GateDoorSfxRect))
            {
                _gameSettings.GateDoorSfxEnabled = !_gameSettings.GateDoorSfxEnabled;
                OnSettingsChanged?.Invoke();
                SetStatus(_gameSettings.GateDoorSfxEnabled ? "GATE 音效：开" : "GATE 音效：关", 4f);
            }

            if (_hit.Click(layout.AlertPriorityMixRect))
            {
                _gameSettings.AlertPriorityMixEnabled = !_gameSettings.AlertPriorityMixEnabled;
                OnSettingsChanged?.Invoke();
                SetStatus(_gameSettings.AlertPriorityMixEnabled ? "警报混音：开" : "警报混音：关", 4f);
            }
        }

        // Information-control settings are handled last, with the same layout.
        UpdateInformationControlSettings(body, world, layout);
    }

    /// <summary>
    /// Finds the step within 0.02 of the current value and returns the next one, wrapping from 1.0
    /// to 0. A value between steps returns 1. For example, 0.51 gives 0.75, while 0.3 matches no
    /// step and gives 1.
    /// </summary>
    private static float CycleVolumeStep(float current)
    {
        float[] steps = [0f, 0.25f, 0.50f, 0.75f, 1.00f];
        for (int i = 0; i < steps.Length; i++)
        {
            if (Math.Abs(current - steps[i]) < 0.02f)
                return steps[(i + 1) % steps.Length];
        }

        return 1f;
    }

    private static string FormatVolumePercent(float volume)
    {
        // Scales to a percentage and rounds to an integer. For example, 0.25 is shown as 25%.
        return $"{(int)Math.Round(volume * 100)}%";
    }

    /// <summary>
    /// Opens the SCP-012 warning only on the frame research becomes active, and only when safe mode
    /// is off and the prompt has not been acknowledged. While any confirmation is open, the method
    /// returns before updating _was012ResearchActive, so the rising-edge check is not consumed
    /// until the dialog closes.
    /// </summary>
    private void UpdateMemeticAudioPrompts(GameWorld world, MouseState mouse, MouseState prevMouse, int screenWidth, int screenHeight, FontSet fonts)
    {
        if (_gameSettings == null || _memeticAudioConfirm.IsOpen)
            return;

        bool active = MemeticResearchAudioPolicy.Is012ResearchActive(world);
        if (active && !_was012ResearchActive
            && !_gameSettings.MemeticResearchAudioSafeModeEnabled
            && !_gameSettings.MemeticResearchAudioPromptAcknowledged)
        {
            _memeticAudioConfirm.Open(
                "SCP-012 模因研究进行中",
                "012 乐谱课题可能引发认知不适。可在设置中启用「模因研究音频安全」以静默游戏音频。建议关闭外放并使用耳机。");
        }

        // The state is remembered, so the prompt does not reopen every frame while research stays
        // active.
        _was012ResearchActive = active;
    }
}
