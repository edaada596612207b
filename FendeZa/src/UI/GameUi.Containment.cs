/*
 * Draws the containment tab: an SOP export button, an optional procedure panel for the selected
 * SCP, and then stacked sections for roaming entities, in-place object failures, newly reported
 * SCPs, pending SCPs, the catalog, any active transfer and the containment rooms. Everything is
 * laid out down a single y cursor that starts at the body top minus the scroll offset. Most rows
 * advance y by a fixed 44-unit pitch whether or not they are drawn, so offscreen rows still keep
 * later rows in place. Button rectangles are written to fields during the draw for
 * UpdateContainment to hit-test. Clicks on the procedures toggle are handled here in the draw
 * itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>Object classes from least to most severe, as ScpDefinition.ObjectClass names them.</summary>
    private static readonly string[] ObjectClassSeverity = ["Safe", "Euclid", "Keter", "Thaumiel"];

    /// <summary>
    /// The catalog rows as DrawContainment draws them and UpdateContainment hit-tests them: the
    /// listed SCPs by object class descending by severity (a class not in ObjectClassSeverity sorts
    /// below Safe), then threat level descending, then name ascending. The order is stable from
    /// frame to frame, which row hit-testing relies on.
    /// </summary>
    private static IEnumerable<ScpDefinition> GetContainmentCatalog(GameWorld world) =>
        world.ScpRegistry.All.Values
            .Where(scp => IsScpListedInContainment(world, scp.Id))
            .OrderByDescending(scp => Array.IndexOf(ObjectClassSeverity, scp.ObjectClass))
            .ThenByDescending(scp => scp.ThreatLevel)
            .ThenBy(scp => scp.Name);

    /// <summary>
    /// Draws at y the action button that UpdateContainment hit-tests under a selected roaming or
    /// failed row, and returns the height it takes there: none when the row is not selected.
    /// </summary>
    private int DrawSelectedRowAction(SpriteBatch sb, FontSet fonts, Rectangle body, int y, string? scpId, string label, bool busy, Color accent)
    {
        // Unselected rows return 0 so the caller's y does not move; a selected row returns 32,
        // which is the 28-unit button plus a 4-unit gap.
        if (_selectedScpId != scpId)
            return 0;
        var button = new Rectangle(body.X + UiScale.S(12), y, body.Width - UiScale.S(24), UiScale.S(28));
        // The height is returned even when the button is offscreen, so rows below stay aligned
        // while scrolling.
        if (IsVisible(body, button))
            _ui.DrawButton(sb, fonts, button, label, _hit.Hover(button), busy, enabled: true, accent: accent);
        return UiScale.S(32);
    }

    private void DrawContainment(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        int y = body.Y + UiScale.S(4) - _scrollOffset;
        int w = body.Width;
        // Cleared every frame so a button from an earlier frame cannot be hit-tested once the
        // selection changes, the SCP no longer has an entity or room, or the panel scrolls out of
        // view.
        _scpProcedureBtnRect = _scpCordonBtnRect = Rectangle.Empty;

        var sopExport = new Rectangle(body.X + UiScale.S(12), y, w - UiScale.S(24), UiScale.S(28));
        // The export rectangle is stored before the visibility check, so it is set even when the
        // button is not drawn.
        _sopExportBtnRect = sopExport;
        if (IsVisible(body, sopExport))
        {
            _ui.DrawButton(sb, fonts, sopExport, "导出 SOP 摘要", _hit.Hover(sopExport), false, enabled: true, accent: UiTheme.AccentPurple);
        }

        // 28-unit button plus an 8-unit gap.
        y += UiScale.S(36);

        // The panel appears only when the selected id resolves in the registry; otherwise the
        // section is skipped and y does not move.
        if (_selectedScpId != null && world.ScpRegistry.Get(_selectedScpId) is { } selected)
        {
            bool entityPresent = world.ScpEntities.Any(e =>
                string.Equals(e.ScpDefinitionId, _selectedScpId, StringComparison.Ordinal));
            bool roomPresent = world.GetAllRooms()
                .Any(r => string.Equals(r.AssignedScpId, _selectedScpId, StringComparison.Ordinal));

            var font = fonts.Tiny ?? fonts.Primary;
            int innerWidth = w - UiScale.S(24);
            // The height is measured before any drawing and sizes both the background and the y
            // advance, so each step drawn below needs a matching part in
            // MeasureScpProcedureBlockHeight.
            int blockHeight = MeasureScpProcedureBlockHeight(font, selected, innerWidth, world, entityPresent || roomPresent, entityPresent);
            var panelRect = new Rectangle(body.X, y, w, blockHeight);
            // When the panel is offscreen, nothing inside it is drawn and the procedure and cordon
            // rectangles stay Empty.
            if (IsVisible(body, panelRect))
            {
                _ui.DrawPanel(sb, panelRect, UiTheme.BgCard);

                int inner = y + UiScale.S(8);
                font?.DrawText(sb, selected.Name, new Vector2(body.X + UiScale.S(12), inner), UiTheme.TextAccent);
                inner += UiScale.S(18);

                var toggleRect = new Rectangle(body.X + UiScale.S(12), inner, innerWidth, UiScale.S(20));
                string toggleLabel = (_containmentProceduresExpanded ? "▾ " : "▸ ") + "收容规程";
                font?.DrawText(sb, toggleLabel, new Vector2(toggleRect.X, toggleRect.Y), UiTheme.TextSecondary);
                // The click flips the state before the check below, so the sections drawn next
                // already follow the new value.
                if (_hit.Click(toggleRect))
                    _containmentProceduresExpanded = !_containmentProceduresExpanded;
                inner += UiScale.S(22);

                if (_containmentProceduresExpanded)
                {
                    // The behaviour and movement summaries are capped at two wrapped lines each;
                    // the unlock status and full procedures below are not capped.
                    foreach (string line in UiText.WrapToLines(font,
                                 NarrativeCatalog.GetBehaviorProcedureSummary(selected.BehaviorFlags),
                                 innerWidth, maxLines: 2))
                    {
                        font?.DrawText(sb, line, new Vector2(body.X + UiScale.S(12), inner), UiTheme.TextSecondary);
                        inner += UiText.LineHeight(font);
                    }

                    inner += UiScale.S(4);
                    foreach (string line in UiText.WrapToLines(font,
                                 NarrativeCatalog.GetMovementProcedureSummary(selected.MovementKind),
                                 innerWidth, maxLines: 2))
                    {
                        font?.DrawText(sb, line, new Vector2(body.X + UiScale.S(12), inner), UiTheme.TextMuted);
                        inner += UiText.LineHeight(font);
                    }

                    inner += UiScale.S(4);
                    foreach (string line in UiText.WrapToLines(font,
                                 ContainmentMeasureHelper.FormatUnlockStatus(world, selected.Id),
                                 innerWidth))
                    {
                        // Unlock lines are green once the protocol is unlocked and amber until
                        // then.
                        font?.DrawText(sb, line, new Vector2(body.X + UiScale.S(12), inner),
                            ContainmentMeasureHelper.IsProtocolUnlocked(world, selected.Id)
                                ? UiTheme.AccentGreen
                                : UiTheme.AccentAmber);
                        inner += UiText.LineHeight(font);
                    }

                    // The "full procedures" heading and text appear only when the definition has
                    // non-blank procedure text.
                    if (!string.IsNullOrWhiteSpace(selected.ContainmentProcedures))
                    {
                        inner += UiScale.S(4);
                        font?.DrawText(sb, "完整规程", new Vector2(body.X + UiScale.S(12), inner), UiTheme.TextAccent);
                        inner += UiScale.S(18);
                        foreach (string line in UiText.WrapToLines(font, selected.ContainmentProcedures, innerWidth))
                        {
                            font?.DrawText(sb, line, new Vector2(body.X + UiScale.S(12), inner), UiTheme.TextMuted);
                            inner += UiText.LineHeight(font);
                        }
                    }
                }
                else
                {
                    // The collapsed state shows a single hint line in place of the expanded
                    // sections.
                    string summaryHint = ContainmentMeasureHelper.IsProtocolUnlocked(world, selected.Id)
                        ? "规程已解锁 · 点开查看"
                        : "规程未完全解锁 · 点开查看";
                    font?.DrawText(sb, summaryHint, new Vector2(body.X + UiScale.S(12), inner), UiTheme.TextMuted);
                    inner += UiText.LineHeight(font);
                }

                // A live entity takes precedence: when the SCP has both an entity and an assigned
                // room, only the procedure and cordon buttons appear, not the seal/reset button.
                if (entityPresent)
                {
                    inner += UiScale.S(6);
                    var dismantle = new Rectangle(body.X + UiScale.S(12), inner, innerWidth, UiScale.S(28));
                    _scpProcedureBtnRect = dismantle;
                    // Busy only when the running recontainment targets this SCP; the button stays
                    // enabled and only its label and busy look change.
                    bool busy = world.ActiveRecontainment?.ScpDefinitionId == selected.Id;
                    _ui.DrawButton(sb, fonts, dismantle,
                        busy ? "收容规程进行中…" : "执行收容规程",
                        _hit.Hover(dismantle), busy, enabled: true, accent: UiTheme.AccentRed);
                    // 28-unit button plus a 6-unit gap.
                    inner += UiScale.S(34);
                    float permBonus = ScpRecontainFailureSystem.GetPermanentThreatBonus(world, selected.Id);
                    // The 0.01 threshold hides a zero or negligible bonus; a bonus of 2.0 is shown
                    // as "+2.0".
                    if (permBonus > 0.01f)
                    {
                        font?.DrawText(sb, $"重收容抗性 +{permBonus:0.0}", new Vector2(body.X + UiScale.S(12), inner),
                            UiTheme.AccentAmber);
                        inner += UiScale.S(18);
                    }

                    var tempCell = new Rectangle(body.X + UiScale.S(12), inner, innerWidth, UiScale.S(28));
                    _scpCordonBtnRect = tempCell;
                    _ui.DrawButton(sb, fonts, tempCell, "部署临时封锁圈", _hit.Hover(tempCell),
                        false, enabled: true, accent: UiTheme.AccentBlue);
                }
                else if (roomPresent)
                {
                    inner += UiScale.S(6);
                    var remove = new Rectangle(body.X + UiScale.S(12), inner, innerWidth, UiScale.S(28));
                    _scpProcedureBtnRect = remove;
                    // Busy follows the active object recovery rather than recontainment, because
                    // this branch covers room-held SCPs.
                    bool busy = world.ActiveObjectRecovery?.ScpDefinitionId == selected.Id;
                    _ui.DrawButton(sb, fonts, remove, busy ? "封存/复位进行中…" : "封存/复位",
                        _hit.Hover(remove), busy, enabled: true, accent: UiTheme.AccentAmber);
                }
            }

            // The y advance happens even when the panel was not drawn, so the catalog keeps the
            // same position while scrolled.
            y += blockHeight + UiScale.S(8);
        }

        var headerFont = fonts.Tiny ?? fonts.Primary;
        headerFont?.DrawText(sb, "SCP 目录", new Vector2(body.X, y),
            UiTheme.TextSecondary);
        y += UiScale.S(18);

        // The header and the trailing 8-unit gap are drawn only when at least one entity is
        // roaming.
        var roaming = ScpBreachQuery.GetRoamingEntities(world).ToList();
        if (roaming.Count > 0)
        {
            var loosFont = fonts.Tiny ?? fonts.Primary;
            loosFont?.DrawText(sb, "检疫区 / 游荡中异常", new Vector2(body.X, y),
                UiTheme.AccentRed);
            y += UiScale.S(18);

            foreach (var entity in roaming)
            {
                var scp = world.ScpRegistry.Get(entity.ScpDefinitionId);
                // Shown one-based: 0 elapsed days reads as day 1.
                int looseElapsed = BreachEscalationSystem.GetLooseDays(world, entity);
                var row = new Rectangle(body.X, y, w, UiScale.S(40));
                // A selected row has its button under it, below the row's 44.
                y += DrawSelectedRowAction(sb, fonts, body, y + UiScale.S(44), entity.ScpDefinitionId, "执行收容规程",
                    world.ActiveRecontainment?.ScpDefinitionId == entity.ScpDefinitionId, UiTheme.AccentRed);
                // The action height has already been added before this check, so a selected row
                // that is offscreen still reserves room for its button.
                if (!IsVisible(body, row))
                {
                    y += UiScale.S(44);
                    continue;
                }

                _ui.DrawListRow(sb, fonts, row,
                    scp?.Name ?? entity.ScpDefinitionId,
                    $"游荡中 · 失控第 {looseElapsed + 1} 天",
                    _selectedScpId == entity.ScpDefinitionId,
                    _hit.Hover(row),
                    UiTheme.AccentRed);
                y += UiScale.S(44);
            }

            y += UiScale.S(8);
        }

        var failures = ScpBreachQuery.GetInPlaceFailures(world).ToList();
        if (failures.Count > 0)
        {
            var failFont = fonts.Tiny ?? fonts.Primary;
            failFont?.DrawText(sb, "失效物品 / 原位收容失效", new Vector2(body.X, y),
                UiTheme.AccentAmber);
            y += UiScale.S(18);

            foreach (var room in failures)
            {
                // The empty-string fallback gives Get a non-null key when no SCP is assigned; the
                // row name then falls back to the id or "?".
                var scp = world.ScpRegistry.Get(room.AssignedScpId ?? "");
                var row = new Rectangle(body.X, y, w, UiScale.S(40));
                y += DrawSelectedRowAction(sb, fonts, body, y + UiScale.S(44), room.AssignedScpId, "封存/复位",
                    world.ActiveObjectRecovery?.ScpDefinitionId == room.AssignedScpId, UiTheme.AccentAmber);
                if (!IsVisible(body, row))
                {
                    y += UiScale.S(44);
                    continue;
                }

                // Any kind not listed here gets the generic in-place failure label.
                string kindLabel = room.ObjectFailureKind switch
                {
                    ObjectFailureKind.Theft => "失窃",
                    ObjectFailureKind.Leak => "产物失控",
                    ObjectFailureKind.Accident => "精炼事故",
                    ObjectFailureKind.Malfunction => "装置失效",
                    ObjectFailureKind.InfectionZone => "样本泄漏",
                    ObjectFailureKind.MemeticEscalation => "模因升级",
                    ObjectFailureKind.NetworkInfiltration => "系统渗透",
                    ObjectFailureKind.HostPossession => "宿主转化",
                    ObjectFailureKind.WearerRogue => "佩戴者失控",
                    ObjectFailureKind.ZoneDebuff => "zone debuff",
                    ObjectFailureKind.MemeticMisfire => "微模因",
                    ObjectFailureKind.RescueFailed => "搜救失败",
                    _ => "原位失效"
                };

                _ui.DrawListRow(sb, fonts, row,
                    scp?.Name ?? room.AssignedScpId ?? "?",
                    $"{kindLabel} · 原位失效",
                    _selectedScpId == room.AssignedScpId,
                    _hit.Hover(row),
                    UiTheme.AccentAmber);
                y += UiScale.S(44);
            }

            y += UiScale.S(8);
        }

        // Reported rows have no action button under them, unlike the roaming and failure rows.
        var reportedIds = GetNewlyReportedScpIds(world).ToList();
        if (reportedIds.Count > 0)
        {
            var reportFont = fonts.Tiny ?? fonts.Primary;
            reportFont?.DrawText(sb, "新上报异常", new Vector2(body.X, y),
                UiTheme.AccentAmber);
            y += UiScale.S(18);

            foreach (string reportedId in reportedIds)
            {
                var scp = world.ScpRegistry.Get(reportedId);
                var row = new Rectangle(body.X, y, w, UiScale.S(40));
                if (!IsVisible(body, row))
                {
                    y += UiScale.S(44);
                    continue;
                }

                int daysReport = ScpReportSystem.GetDaysSinceReport(world, reportedId);
                var nextOverdueDays = ScpReportSystem.GetDaysUntilNextOverdueTier(world, reportedId);
                // A GOC lock replaces the countdown; when there is no next tier and no lock, the
                // hint is empty. For example, 3 days to the next tier gives " · 3 天后下一级预警".
                string overdueHint = world.GocLockedScpIds.Contains(reportedId)
                    ? " · GOC 关注"
                    : nextOverdueDays is { } untilNext
                        ? $" · {untilNext} 天后下一级预警"
                        : "";

                _ui.DrawListRow(sb, fonts, row,
                    scp?.Name ?? reportedId,
                    $"待研究收容 · 上报第 {daysReport} 天{overdueHint}",
                    _selectedScpId == reportedId,
                    _hit.Hover(row),
                    UiTheme.AccentAmber);
                y += UiScale.S(44);
            }

            y += UiScale.S(8);
        }

        // Only ids that resolve in the registry are listed.
        foreach (string pendingId in world.PendingScpIds.Where(id => world.ScpRegistry.Get(id) != null))
        {
            var scp = world.ScpRegistry.Get(pendingId);
            var row = new Rectangle(body.X, y, w, UiScale.S(40));
            if (!IsVisible(body, row))
            {
                y += UiScale.S(44);
                continue;
            }

            string typeHint = scp is null
                ? pendingId
                : world.RoomRegistry.GetRoom(scp.DedicatedRoomId)?.Name ?? scp.DedicatedRoomId;

            string subtitle = scp is null
                ? pendingId
                : $"待收容 · 需建造 {typeHint} · 首选 {SiteZoneHelper.GetDisplayName(scp.PreferredZone)}";

            _ui.DrawListRow(sb, fonts, row,
                scp?.Name ?? pendingId,
                subtitle,
                _selectedScpId == pendingId,
                _hit.Hover(row),
                UiTheme.AccentAmber);
            y += UiScale.S(44);
        }

        // Catalog rows come in the stable order from GetContainmentCatalog, which row hit-testing
        // relies on.
        foreach (var scp in GetContainmentCatalog(world))
        {
            var row = new Rectangle(body.X, y, w, UiScale.S(40));
            if (!IsVisible(body, row))
            {
                y += UiScale.S(44);
                continue;
            }

            bool isSelected = _selectedScpId == scp.Id;
            bool assigned = world.GetAllRooms().Any(r =>
                string.Equals(r.AssignedScpId, scp.Id, StringComparison.Ordinal));
            bool pending = world.PendingScpIds.Contains(scp.Id);
            // Only one note is shown: the placement zone if a room holds the SCP, else "pending
            // assignment" if it is pending, else the GOC note, else nothing.
            string zoneNote = assigned
                ? $" · {SiteZoneHelper.GetDisplayName(SiteZoneHelper.GetPlacementZone(world, scp.Id))}"
                : pending
                    ? " · 待分配"
                    : world.GocLockedScpIds.Contains(scp.Id)
                        ? " · GOC 关注"
                        : "";

            // The display name passes through the cognitive-hazard filter, while the subtitle
            // shows the raw class, threat and required level.
            _ui.DrawListRow(sb, fonts, row,
                CognitiveHazardUiSystem.FilterDisplayName(world, scp.Id, scp.Name),
                $"{scp.ObjectClass} · 威胁 {scp.ThreatLevel} · 需等级 {scp.RequiredContainmentLevel}{zoneNote}",
                isSelected,
                _hit.Hover(row),
                ClassColor(scp.ObjectClass));
            y += UiScale.S(44);
        }

        y += UiScale.S(8);

        // Shown only while a transfer is active and its SCP resolves; the text compares assigned
        // escorts with required security, for example 1/2.
        if (world.ActiveScpTransfer is { } transfer &&
            world.ScpRegistry.Get(transfer.ScpId) is { } transferScp)
        {
            var panel = new Rectangle(body.X, y, w, UiScale.S(36));
            if (IsVisible(body, panel))
            {
                _ui.DrawPanel(sb, panel, UiTheme.BgCard);
                var tf = fonts.Tiny ?? fonts.Primary;
                tf?.DrawText(sb,
                    $"押送进行中 · {transferScp.Name} · 安保 {transfer.EscortStaffIds.Count}/{transfer.RequiredSecurity}",
                    new Vector2(body.X + UiScale.S(12), y + UiScale.S(10)), UiTheme.AccentAmber);
            }

            // 36-unit panel plus a 4-unit gap, added even when the panel is offscreen.
            y += UiScale.S(40);
        }

        var roomsHeader = fonts.Tiny ?? fonts.Primary;
        roomsHeader?.DrawText(sb, "收容室", new Vector2(body.X, y),
            UiTheme.TextSecondary);
        y += UiScale.S(18);

        foreach (var room in world.GetAllRooms())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            // A missing definition makes the expression null and then true, so rooms without a
            // definition are skipped along with non-containment rooms; after this, def is
            // non-null.
            if (!def?.Tags.HasFlag(RoomTags.Containment) ?? true)
                continue;

            string scpName = room.AssignedScpId is null
                ? "空闲"
                : Scp2521TextBanSystem.FilterScpName(world, room.AssignedScpId,
                    world.ScpRegistry.Get(room.AssignedScpId)?.Name ?? "?");
            bool tempHint = def.Tags.HasFlag(RoomTags.TemporaryContainment);
            string detail = $"{scpName} · {room.ContainmentStatus}";
            // Remaining time appears only for temporary rooms with a positive expiry. It is
            // clamped at zero: expiry 700 at minute 650 shows 50, and expiry 600 at minute 650
            // shows 0.
            if (tempHint && room.TempContainmentExpiresAtMinute > 0)
            {
                long remainM = Math.Max(0L, room.TempContainmentExpiresAtMinute - world.GameMinute);
                detail += $" · 剩余 {remainM} 分钟";
            }

            // Only Secure and Breach have distinct colours. Every other status uses the muted
            // colour.
            Color statusColor = room.ContainmentStatus switch
            {
                ContainmentStatus.Secure => UiTheme.AccentGreen,
                ContainmentStatus.Breach => UiTheme.AccentRed,
                _ => UiTheme.TextMuted
            };

            // The name and status text are built before the visibility check, but drawing is
            // skipped for offscreen rows.
            var row = new Rectangle(body.X, y, w, UiScale.S(40));
            if (!IsVisible(body, row))
            {
                y += UiScale.S(44);
                continue;
            }

            // Room rows are never shown as selected, and they are coloured by their containment
            // status.
            _ui.DrawListRow(sb, fonts, row,
                def.Name,
                detail,
                false,
                _hit.Hover(row),
                statusColor);
            y += UiScale.S(44);
        }
    }
}
