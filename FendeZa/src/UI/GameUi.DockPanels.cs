/*
 * Runs the desktop dock panels: the right-top briefing column, the right-bottom mail and event-log
 * sections, and the left department and inspect panels. Each Update method hit-tests clicks
 * through _hit, and the matching Draw method lays out the same rows with the same offsets. The y
 * arithmetic in an Update/Draw pair and in its max-scroll method must therefore agree. The
 * scroll-offset fields are shared by drawing, hit testing and HandleScrollInRect, which clamps
 * them to the max-scroll values computed here. UpdateBriefing handles the crisis decision buttons,
 * whose rects are kept in fields, before it handles the mail list.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Platform;
using FendeZa.Platform.Steam;
using FendeZa.UI.Desktop;
using Microsoft.Xna.Framework;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Handles the monitoring-wall toggle first, then the log buttons, then the room-risk and
    /// bookmark panels. The last two start at a fixed S(200) below the body top and share topY by
    /// ref, so each one begins where the previous one ended.
    /// </summary>
    private void UpdateRightTopBriefingPanel(Rectangle body, GameWorld world)
    {
        // An empty rect is skipped, so the toggle cannot be hit while the button has no rect.
        if (!_monitoringWallBtnRect.IsEmpty && _hit.Click(_monitoringWallBtnRect))
            ToggleMonitoringWall(world);

        UpdateRightBottomLogButtons(world);
        int pad = UiScale.S(14);
        int topY = body.Y + UiScale.S(200);
        UpdateRoomRiskPanel(world, body, pad, ref topY);
        UpdateMapBookmarkPanel(world, body, pad, ref topY);
    }

    private void UpdateRightBottomMailPanel(Rectangle body, GameWorld world)
    {
        // A click taken by the bulk toolbar ends the update here, so the same click cannot also
        // open a mail row under the toolbar.
        if (UpdateMailBulkActions(body, world, body.Y + UiScale.S(4), body.Width - UiScale.S(8)))
            return;

        int x = body.X + UiScale.S(4);
        int w = body.Width - UiScale.S(8);
        // Rows start below the toolbar and move up by the scroll offset; DrawMails uses the same
        // formula, so the rows drawn and the rows clicked line up.
        int y = body.Y + UiScale.S(4) + GetMailToolbarHeight() - _rightBottomMailScrollOffset;
        foreach (var mail in GetMailsNewestFirst(world))
        {
            var rowRect = new Rectangle(x, y, w, UiScale.S(40));
            // Rows scrolled outside the body are not clickable, even though their rects still
            // exist.
            if (IsVisible(body, rowRect) && _hit.Click(rowRect))
            {
                // Marking the mail read before opening it removes the unread dot on the next draw.
                mail.IsRead = true;
                _selectedMailId = mail.Id;
                OpenMailReader(mail);
            }
            // The row pitch is 44: a 40-high row plus a 4 gap, the same as in DrawMails and
            // GetRightBottomMailMaxScroll.
            y += UiScale.S(44);
        }
    }

    /// <summary>
    /// Scrolls only while the cursor is inside body; wheel movement elsewhere is ignored.
    /// </summary>
    private static void HandleScrollInRect(Rectangle body, MouseState mouse, MouseState prevMouse, ref int scrollOffset, int maxScroll)
    {
        if (!body.Contains(mouse.Position))
            return;
        int scrollDelta = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
        if (scrollDelta == 0)
            return;
        // Integer division by 120 counts whole notches, so a delta of 60 moves nothing. At scale
        // 1, offset 100 with delta +240 gives 100 - 2*36 = 28. The result is clamped to
        // 0..maxScroll, so with maxScroll 0 the offset stays at 0.
        scrollOffset = Math.Clamp(scrollOffset - (scrollDelta / 120) * UiScale.S(36), 0, maxScroll);
    }

    /// <summary>
    /// This is the content height minus the visible height, floored at 0; a positive result turns
    /// on the scroll hint and scrolling.
    /// </summary>
    private int GetRightTopBriefingMaxScroll(Rectangle body, GameWorld world) =>
        Math.Max(0, GetDesktopBriefingDockHeight(world) - body.Height);

    /// <summary>
    /// Sums the heights that DrawRightTopBriefingPanel advances y by, block by block and in the
    /// same conditions. A block added to the draw without being added here leaves its bottom beyond
    /// the scroll range.
    /// </summary>
    private int GetDesktopBriefingDockHeight(GameWorld world)
    {
        // This is the 4 of top padding that the draw adds to its starting y.
        int height = UiScale.S(4);
        // Two stat-card rows of 58 each, the 8 gap between them and the 16 after the second row.
        height += UiScale.S(58) * 2 + UiScale.S(8) + UiScale.S(16);
        // This is the same condition the draw uses for the renewal block, so its height counts
        // only while the block is shown.
        if (world.RenewalContract.IsActive && !world.RenewalContract.FinalRewardGranted)
            height += GetBriefingRenewalBlockHeight() + UiScale.S(8);
        if (world.ActiveMission != null)
            height += GetBriefingMissionBlockHeight() + UiScale.S(8);
        height += GetBriefingBreachPanelBlockHeight(world);
        // The threat radar line, the two personnel lines, and the room-risk and bookmark toggles
        // with their lists when expanded, as RoomRiskPanel and MapBookmarkPanel draw them.
        height += UiScale.S(16) + UiScale.S(16) + UiScale.S(18) + UiScale.S(28) + UiScale.S(28);
        if (_roomRiskPanelExpanded)
        {
            int risks = RoomRiskRankingQuery.GetRanked(world, topN: 20).Count;
            // The list is capped at 12 rows even though 20 risks are ranked. At scale 1, 15 risks
            // add 18 + 12*34 + 8 = 434, and none add 18 + 20 = 38 for the empty line.
            height += UiScale.S(18) + (risks == 0 ? UiScale.S(20) : Math.Min(12, risks) * UiScale.S(34) + UiScale.S(8));
        }
        if (_mapBookmarkPanel.IsExpanded && _gameSettings is not null)
        {
            int bookmarks = _gameSettings.MapBookmarks.Count;
            // Each bookmark row is 30 plus a 4 gap. Three bookmarks add 30 + 3*34 = 132 at scale
            // 1, and with null settings nothing is added.
            height += UiScale.S(30) + (bookmarks == 0 ? UiScale.S(20) : bookmarks * (UiScale.S(30) + UiScale.S(4)));
        }
        // The monitoring wall adds its 72-high block and a 12 gap only when the wall is available.
        if (MonitoringWallQuery.IsWallAvailable(world))
            height += UiScale.S(72) + UiScale.S(12);
        height += GetBriefingFacilityProtocolBlockHeight(world);
        height += GetBriefingVerticalLinkBlockHeight();
        height += GetBriefingZoneStatusBlockHeight();
        height += GetBriefingCassieStatusBlockHeight(world);
        // This is the bottom padding, so the last block can scroll fully into view.
        height += UiScale.S(8);
        return height;
    }

    /// <summary>
    /// This is the shared button height for a nominal height of 28, used by the mail toolbar height
    /// below.
    /// </summary>
    private static int UiBtnH => UiText.ButtonHeight(null!, 28);

    /// <summary>
    /// The toolbar takes one button height plus an 8 gap before the first mail row.
    /// </summary>
    private static int GetMailToolbarHeight() => UiBtnH + UiScale.S(8);

    private static int GetRightBottomMailMaxScroll(Rectangle body, GameWorld world)
    {
        // At scale 1, ten mails need 4 + toolbar + 10*44 + 8. Only the part beyond body.Height is
        // scrollable.
        int totalHeight = UiScale.S(4) + GetMailToolbarHeight() + world.Mails.Count * UiScale.S(44) + UiScale.S(8);
        return Math.Max(0, totalHeight - body.Height);
    }

    private static int GetRightBottomLogMaxScroll(Rectangle body, GameWorld world)
    {
        // Reserves 20 above the rows for the log header, then 44 per event, matching the pitch in
        // DrawRightBottomLogSection.
        int totalHeight = UiScale.S(4)
                          + UiScale.S(20)
                          + world.EventLog.Count * UiScale.S(44)
                          + UiScale.S(8);
        return Math.Max(0, totalHeight - body.Height);
    }

    /// <summary>
    /// Draws the nav tabs, the header and the clipped active panel, then adds a scroll hint for the
    /// tabs listed below.
    /// </summary>
    private void DrawLeftTopDepartmentPanel(SpriteBatch sb, FontSet fonts, GameWorld world, BuildController build, ModLoader modLoader, DesktopScreenLayout layout)
    {
        if (layout.LeftTopContentBody.Width <= 0)
            return;

        var navItems = GetNavItemsForPlatform();
        // The active tab is mapped to the left-panel tab, which drives both the highlight and the
        // panel drawn.
        var leftPanelTab = GetDesktopLeftPanelTab(ActiveTab);
        for (int i = 0; i < navItems.Length; i++)
        {
            var (tab, label) = navItems[i];
            var tabRect = layout.GetNavTabRect(i);
            if (tabRect.Width <= 0)
                continue;
            _ui.DrawNavTab(sb, fonts, tabRect, label, leftPanelTab == tab, _hit.Hover(tabRect));
        }
        // The enum name is the fallback when no nav item matches the tab.
        string currentPanelName = leftPanelTab.ToString();
        foreach (var (tab, label) in navItems)
            if (tab == leftPanelTab) { currentPanelName = label; break; }
        _ui.DrawContentHeader(sb, fonts, layout.LeftTopContentHeader, currentPanelName, GetSubtitle(world, build));
        WithPanelScissor(sb, layout.LeftTopContentBody, () =>
        {
            DrawActivePanel(sb, fonts, layout.LeftTopContentBody, world, build, modLoader, leftPanelTab);
        });
        // The help bar is drawn after the clipped panel, so it lies over the panel content.
        _helpTip.DrawBar(_ui, sb, fonts, layout.LeftTopContentBody);

        // Only the listed tabs can show a scroll hint; any other tab gets none here.
        switch (ActiveTab)
        {
            case DepartmentTab.Briefing:
            case DepartmentTab.Build:
            case DepartmentTab.Personnel:
            case DepartmentTab.Containment:
            case DepartmentTab.Finance:
            case DepartmentTab.Cassie:
            case DepartmentTab.Research:
                {
                    // Mobile checks the raw ActiveTab, while desktop checks the mapped tab. A
                    // Briefing panel never shows the hint here.
                    var panelTab = FendeZa.Platform.GamePlatform.IsMobile ? ActiveTab : GetDesktopLeftPanelTab(ActiveTab);
                    if (panelTab != DepartmentTab.Briefing && GetPanelMaxScroll(layout.LeftTopContentBody, world, modLoader) > 0)
                        DrawScrollHint(sb, fonts, layout.LeftTopContentBody);
                }
                break;
        }
    }

    private void DrawLeftBottomInspectPanel(SpriteBatch sb, FontSet fonts, GameWorld world, DesktopScreenLayout layout)
    {
        var body = layout.LeftBottomBody;
        // Draws nothing when either side is at most 24 scaled pixels.
        if (body.Width <= UiScale.S(24) || body.Height <= UiScale.S(24))
            return;

        WithPanelScissor(sb, body, () => DrawInspect(sb, fonts, body, world));
        if (GetInspectMaxScroll(fonts, body, world) > 0)
            DrawScrollHint(sb, fonts, body);
    }

    /// <summary>
    /// Draws the docked inspector. As in GetInspectMaxScroll, an entity selection wins over a room
    /// selection; with neither, both panels draw nothing.
    /// </summary>
    private void DrawInspect(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        if (_entityInspect.HasSelection)
            _entityInspect.DrawDocked(sb, fonts, world, _hit, body, _inspectScrollY);
        else
            _roomInspect.DrawDocked(sb, fonts, _hit, world, body, _inspectScrollY);
    }

    private void DrawRightTopBriefingPanel(SpriteBatch sb, FontSet fonts, GameWorld world, DesktopScreenLayout layout)
    {
        // The briefing column is skipped when it is 24 scaled pixels wide or less.
        var body = layout.RightTopContent;
        if (body.Width <= UiScale.S(24))
            return;

        WithPanelScissor(sb, body, () =>
        {
            // Content starts 4 below the top and moves up by the scroll offset, matching the 4
            // counted first in GetDesktopBriefingDockHeight.
            int y = body.Y + UiScale.S(4) - _rightTopScrollOffset;
            int x = body.X + UiScale.S(4);
            int innerW = body.Width - UiScale.S(8);
            var briefingContent = new Rectangle(x, body.Y, innerW, body.Height);
            // Two cards share the row with an 8 gap. With innerW 300 at scale 1, each card is 146
            // wide and the second starts at x + 154.
            int half = (innerW - UiScale.S(8)) / 2;
            int statH = UiScale.S(58);
            int roaming = ScpBreachQuery.CountRoamingEntities(world);
            int inPlaceFailures = ScpBreachQuery.CountInPlaceFailures(world);
            // Roaming entities take precedence, so when both counts are non-zero only the roaming
            // count is shown beside the level.
            string threatValue = roaming > 0
                ? $"{world.SiteThreatLevel} / 10 · {roaming} 失控实体"
                : inPlaceFailures > 0
                    ? $"{world.SiteThreatLevel} / 10 · {inPlaceFailures} 失效物品"
                    : world.SiteThreatLevel + " / 10";
            // Any roaming entity or in-place failure forces red; otherwise the colour follows the
            // threat level.
            Color threatColor = roaming > 0 || inPlaceFailures > 0
                ? UiTheme.AccentRed
                : ThreatColor(world.SiteThreatLevel);
            _ui.DrawStatCard(sb, fonts, new Rectangle(x, y, half, statH), "威胁", threatValue, threatColor);
            _ui.DrawStatCard(sb, fonts, new Rectangle(x + half + UiScale.S(8), y, half, statH), "审计", FormatAuditStatLabel(world), AuditColor(world.SiteAuditRating));
            y += statH + UiScale.S(8);
            // Equal generated and consumed power still shows green.
            _ui.DrawStatCard(sb, fonts, new Rectangle(x, y, half, statH), "电力", world.PowerGenerated + " / " + world.PowerConsumed, world.PowerGenerated >= world.PowerConsumed ? UiTheme.AccentGreen : UiTheme.AccentRed);
            _ui.DrawStatCard(sb, fonts, new Rectangle(x + half + UiScale.S(8), y, half, statH), "人员", world.Personnel.Count + " / 编" + StaffQuotaSystem.GetTotalStaffRequired(world), UiTheme.AccentPurple);
            y += statH + UiScale.S(16);
            if (world.RenewalContract.IsActive && !world.RenewalContract.FinalRewardGranted)
            {
                // The block is given a zero-height rect and returns the height it drew; the 8 gap
                // matches the dock-height sum.
                y += DrawBriefingRenewalBlock(sb, fonts, new Rectangle(x, y, innerW, 0), world, x) + UiScale.S(8);
            }

            if (world.ActiveMission != null)
            {
                y += DrawBriefingMissionBlock(sb, fonts, new Rectangle(x, y, innerW, 0), world, x) + UiScale.S(8);
            }

            // These panels take y by ref and advance it themselves. The order must stay the same
            // as the heights in GetDesktopBriefingDockHeight.
            DrawActiveBreachPanel(sb, fonts, briefingContent, world, ref y);

            DrawThreatRadarStatus(sb, fonts, briefingContent, world, ref y);
            DrawPersonnelVitalsSummary(sb, fonts, briefingContent, world, ref y);
            // The two sections return the new y instead of taking it by ref.
            y = DrawRoomRiskSection(sb, fonts, briefingContent, world, y);
            y = DrawMapBookmarkSection(sb, fonts, briefingContent, world, y);
            DrawObservationMonitoringPanel(sb, fonts, briefingContent, world, ref y);
            DrawFacilityProtocolPanel(sb, fonts, briefingContent, world, ref y);
            DrawVerticalLinkPanel(sb, fonts, briefingContent, world, ref y);
            DrawZoneStatusPanel(sb, fonts, briefingContent, world, ref y);
            DrawCassieStatusPanel(sb, fonts, briefingContent, world, ref y);
        });
        // The hint is drawn outside the scissor, after the content, whenever there is anything to
        // scroll.
        if (GetRightTopBriefingMaxScroll(body, world) > 0)
            DrawScrollHint(sb, fonts, body);
    }

    private void DrawRightBottomCommPanel(SpriteBatch sb, FontSet fonts, GameWorld world, DesktopScreenLayout layout)
    {
        var body = layout.RightBottomContent;
        if (body.Width <= UiScale.S(24))
            return;

        var mailBody = layout.RightBottomMailContent;
        var logBody = layout.RightBottomLogContent;
        // The divider is drawn only when both sections have height. It sits on the mail section's
        // bottom edge, inset 8 on each side.
        if (mailBody.Height > 0 && logBody.Height > 0)
        {
            _ui.Fill(sb, new Rectangle(
                    body.X + UiScale.S(8),
                    mailBody.Bottom,
                    body.Width - UiScale.S(16),
                    UiScale.S(1)),
                UiTheme.BorderSubtle);
        }

        DrawRightBottomMailSection(sb, fonts, world, mailBody);
        DrawRightBottomLogSection(sb, fonts, world, logBody);
    }

    /// <summary>
    /// Too small a section is skipped outright, scroll hint included.
    /// </summary>
    private void DrawRightBottomMailSection(SpriteBatch sb, FontSet fonts, GameWorld world, Rectangle body)
    {
        if (body.Width <= UiScale.S(24) || body.Height <= UiScale.S(24))
            return;

        WithPanelScissor(sb, body, () => DrawMails(sb, fonts, body, world));
        if (GetRightBottomMailMaxScroll(body, world) > 0)
            DrawScrollHint(sb, fonts, body);
    }

    /// <summary>
    /// Draws the standalone mail list newest first, below the bulk toolbar. The row layout must
    /// match UpdateRightBottomMailPanel and GetRightBottomMailMaxScroll, or a click will land on a
    /// different mail from the one drawn there.
    /// </summary>
    private void DrawMails(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        int x = body.X + UiScale.S(4);
        int w = body.Width - UiScale.S(8);
        int y = body.Y + UiScale.S(4) + GetMailToolbarHeight() - _rightBottomMailScrollOffset;
        // As in the briefing mail list, the tutorial glow goes to the first unread mail only.
        bool tutorialHighlight = ShouldHighlightTutorialMail(world);
        bool usedHelloHighlight = false;
        foreach (var mail in GetMailsNewestFirst(world))
        {
            var row = new Rectangle(x, y, w, UiScale.S(40));
            // Hidden rows still advance y, so the visible rows keep the same positions that the
            // click handling uses.
            if (!IsVisible(body, row))
            {
                y += UiScale.S(44);
                continue;
            }
            // An empty sender leaves just the subject as the title.
            string title = string.IsNullOrEmpty(mail.Sender) ? mail.Subject : mail.Sender + " · " + mail.Subject;
            // The preview is trimmed to the row width minus 32.
            string preview = GetMailPreview(fonts, mail.Body, w - UiScale.S(32));
            // Unread mails get a dot prefix. A row is highlighted when it is open in the reader or
            // selected.
            _ui.DrawListRow(sb, fonts, row, (mail.IsRead ? "" : "● ") + title, preview,
                _mailReader.OpenMailId == mail.Id || _selectedMailId == mail.Id, _hit.Hover(row));
            if (tutorialHighlight && !usedHelloHighlight && !mail.IsRead)
            {
                // The sine is mapped from -1..1 to 0..1 and completes one cycle per 2π/5 of
                // _mailHighlightTimer.
                float pulse = (MathF.Sin(_mailHighlightTimer * 5f) + 1f) * 0.5f;
                // The border is at least 2 pixels wide even at small scales.
                _ui.Border(sb, row, Color.Lerp(UiTheme.AccentAmber, UiTheme.AccentGreen, pulse), Math.Max(2, UiScale.S(2)));
                usedHelloHighlight = true;
            }
            y += UiScale.S(44);
        }

        // The toolbar stays at the top while the rows scroll, and is drawn last so it sits above
        // them; its x matches the hit rects UpdateMailBulkActions builds.
        DrawMailToolbar(sb, fonts, world, x, body.Y + UiScale.S(4), w);
    }

    private void DrawRightBottomLogSection(SpriteBatch sb, FontSet fonts, GameWorld world, Rectangle body)
    {
        if (body.Width <= UiScale.S(24) || body.Height <= UiScale.S(24))
            return;

        WithPanelScissor(sb, body, () =>
        {
            int x = body.X + UiScale.S(4);
            int w = body.Width - UiScale.S(8);
            // The header is drawn first and advances y, then the rows follow at a 44 pitch.
            int y = body.Y + UiScale.S(4) - _rightBottomLogScrollOffset;
            DrawRightBottomLogHeader(sb, fonts, body, x, ref y);
            foreach (var e in world.EventLog)
            {
                var rowRect = new Rectangle(x, y, w, UiScale.S(40));
                if (!IsVisible(body, rowRect))
                {
                    y += UiScale.S(44);
                    continue;
                }

                // Warning maps to amber, Critical to red, and any other severity to blue.
                Color accent = e.Severity switch
                {
                    Core.Events.GameEventSeverity.Warning => UiTheme.AccentAmber,
                    Core.Events.GameEventSeverity.Critical => UiTheme.AccentRed,
                    _ => UiTheme.AccentBlue
                };
                // Log rows are never shown as selected or hovered, since they take no clicks here.
                _ui.DrawListRow(sb, fonts, rowRect, e.Title, e.Message, false, false, accent);
                y += UiScale.S(44);
            }
        });
        if (GetRightBottomLogMaxScroll(body, world) > 0)
            DrawScrollHint(sb, fonts, body);
    }

    /// <summary>
    /// Checks each decision button in a fixed order. The first one clicked is handled and the
    /// method returns, so one click settles at most one decision and never reaches the mail list.
    /// </summary>
    private void UpdateBriefing(Rectangle body, GameWorld world)
    {
        // A rect equal to Rectangle.Empty is skipped, so a button without a rect cannot be hit.
        if (_reorgAcceptRect != Rectangle.Empty && _hit.Click(_reorgAcceptRect))
        {
            // A status is shown only when the accept succeeds; the click is still consumed when it
            // fails.
            if (BankruptcyReorganizationSystem.TryAccept(world))
                SetStatus("已接受 O5 缩编重组方案。", 4f);
            return;
        }

        if (_reorgDeclineRect != Rectangle.Empty && _hit.Click(_reorgDeclineRect))
        {
            if (BankruptcyReorganizationSystem.TryDecline(world))
                SetStatus("已拒绝缩编重组方案。", 4f);
            return;
        }

        if (_downgradeAcceptRect != Rectangle.Empty && _hit.Click(_downgradeAcceptRect))
        {
            if (MissionDowngradeSystem.TryAccept(world))
                SetStatus("已接受 O5 合同缩编续命方案。", 4f);
            return;
        }

        if (_downgradeDeclineRect != Rectangle.Empty && _hit.Click(_downgradeDeclineRect))
        {
            if (MissionDowngradeSystem.TryDecline(world))
                SetStatus("已拒绝合同缩编续命方案。", 4f);
            return;
        }

        if (_negotiationAcceptRect != Rectangle.Empty && _hit.Click(_negotiationAcceptRect))
        {
            if (MissionNegotiationSystem.TryAccept(world))
                SetStatus("已接受 O5 违约谈判宽限方案。", 4f);
            return;
        }

        if (_negotiationDeclineRect != Rectangle.Empty && _hit.Click(_negotiationDeclineRect))
        {
            if (MissionNegotiationSystem.TryDecline(world))
                SetStatus("已拒绝违约谈判，合同按标准违约结算。", 4f);
            return;
        }

        if (_strikePayRect != Rectangle.Empty && _hit.Click(_strikePayRect))
        {
            // On failure the reason from the system is shown, with a fixed fallback when it is
            // null.
            if (PayrollStrikeSystem.TryResolve(world, StrikeResolutionChoice.EmergencyPay, out var reason))
                SetStatus("罢工已通过紧急拨款化解。", 4f);
            else
                SetStatus(reason ?? "无法化解罢工。", 4f);
            return;
        }

        if (_strikeArbRect != Rectangle.Empty && _hit.Click(_strikeArbRect))
        {
            if (PayrollStrikeSystem.TryResolve(world, StrikeResolutionChoice.O5Arbitration, out var reason))
                SetStatus("O5 仲裁已结束罢工。", 4f);
            else
                SetStatus(reason ?? "无法仲裁。", 4f);
            return;
        }

        if (_strikeForceRect != Rectangle.Empty && _hit.Click(_strikeForceRect))
        {
            if (PayrollStrikeSystem.TryResolve(world, StrikeResolutionChoice.ForcedResume, out var reason))
                SetStatus("强制复工令已发布。", 4f);
            else
                SetStatus(reason ?? "无法发布。", 4f);
            return;
        }

        if (_securityAuditSubmitRect != Rectangle.Empty && _hit.Click(_securityAuditSubmitRect))
        {
            // auto is false: this is the player's own submission, not the one forced at the deadline.
            if (RandomSecurityAuditSystem.TrySubmitReport(world, auto: false))
                SetStatus("编内安保合规报告已提交。", 4f);
            else
                SetStatus("无法提交合规报告。", 4f);
            return;
        }

        if (_breachDrillRect != Rectangle.Empty && _hit.Click(_breachDrillRect))
        {
            // When scheduling fails, the system's unavailable reason is shown as the status.
            if (BreachSimulationDrillSystem.TrySchedule(world))
                SetStatus("突破模拟演习已排程，安保正在集结。", 4f);
            else
                SetStatus(BreachSimulationDrillSystem.GetUnavailableReason(world), 4f);
            return;
        }

        // The briefing toolbar sits at a computed header offset and spans the full body width,
        // unlike the standalone list, which insets it by 4.
        if (UpdateMailBulkActions(body, world, body.Y + GetBriefingMailHeaderOffset(body, world), body.Width))
            return;

        int y = GetBriefingMailListStartY(body, world, true);
        foreach (var mail in GetMailsNewestFirst(world))
        {
            // Briefing rows span the full body width, with the same 40 height and 44 pitch as the
            // standalone list.
            var rowRect = new Rectangle(body.X, y, body.Width, UiScale.S(40));
            if (IsVisible(body, rowRect) && _hit.Click(rowRect))
            {
                mail.IsRead = true;
                _selectedMailId = mail.Id;
                OpenMailReader(mail);
            }
            y += UiScale.S(44);
        }
    }

    /// <summary>
    /// Both mail lists open mail through this one method.
    /// </summary>
    private void OpenMailReader(MailMessage mail)
    {
        _mailReader.Open(mail);
    }
}
