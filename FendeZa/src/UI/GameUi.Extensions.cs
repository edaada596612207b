/*
 * Draws the scrollable briefing sidebar: site stat cards, panels for pending O5 and crisis
 * decisions, the event log, and a tabbed area that shows either the mail list, the codex or the
 * regional map. Layout runs top to bottom on a running y coordinate. It starts at the body top
 * minus the scroll offset, and each sub-panel receives it by ref and advances it by its own
 * height. DrawBriefingFull calls DrawBriefingSiteStatus first and resumes from the position that
 * call stores in _briefingSiteStatusEndY, so the site status section must run before that field is
 * read in a frame. Button rectangles are stored in fields while drawing, and tab clicks are read
 * through _hit in the same pass.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FontStashSharp;
using FendeZa.Core.Events;
using FendeZa.Core.RegionalNetwork;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

/// <summary>
/// O5 挑战邮件（缩编 / 降级 / 违约）可操作按钮 — 拜访简报侧栏。
/// </summary>
public sealed partial class GameUi
{
    /// <summary>
    /// Bottom y of the site status section from the most recent DrawBriefingSiteStatus call, with
    /// the scroll offset already applied; DrawBriefingFull resumes layout from here.
    /// </summary>
    private int _briefingSiteStatusEndY;

    /// <summary>
    /// Lays out two rows of two stat cards, then each decision panel whose system reports a pending
    /// choice, stacked with an S(8) gap. It then draws the drill, vertical link, zone and Cassie
    /// panels and records where it stopped.
    /// </summary>
    private void DrawBriefingSiteStatus(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        int y = body.Y + 4 - _scrollOffset;
        // Two equal columns with an S(8) gutter; for example, a 300-pixel body at scale 1 gives
        // half = 146, so the right card spans X+154 to X+300.
        int half = (body.Width - UiScale.S(8)) / 2;
        int rowH = UiScale.S(58);
        int activeThreats = ScpBreachQuery.CountRoamingEntities(world);
        int inPlaceThreats = ScpBreachQuery.CountInPlaceFailures(world);
        // Roaming entities take precedence over in-place failures: with 2 roaming and 3 in-place,
        // the card reads "level / 10 · 2 失控实体" and the in-place count is not shown. With neither,
        // only the level appears.
        string threatSub = activeThreats > 0
            ? $"{world.SiteThreatLevel} / 10 · {activeThreats} 失控实体"
            : inPlaceThreats > 0 ? $"{world.SiteThreatLevel} / 10 · {inPlaceThreats} 失效物品" : world.SiteThreatLevel + " / 10";
        // Either kind of threat forces red; otherwise the colour depends on the threat level
        // alone.
        Color threatColor = activeThreats > 0 || inPlaceThreats > 0 ? UiTheme.AccentRed : ThreatColor(world.SiteThreatLevel);
        _ui.DrawStatCard(sb, fonts, new Rectangle(body.X, y, half, rowH), "威胁", threatSub, threatColor);
        // While a foundation review is active, the fixed review text replaces the grant multiplier
        // label.
        string auditLine = AuditSystem.IsUnderFoundationReview(world)
            ? $"{world.SiteAuditRating} / 100 · 审查中 -8%"
            : $"{world.SiteAuditRating} / 100 · 拨款{AuditSystem.GetIncomeMultiplierLabel(world.SiteAuditRating)}";
        _ui.DrawStatCard(sb, fonts, new Rectangle(body.X + half + UiScale.S(8), y, half, rowH), "审计",
            auditLine, AuditColor(world.SiteAuditRating));
        y += rowH + UiScale.S(8);
        // Green when generated is greater than or equal to consumed, so an exact balance counts as
        // green.
        _ui.DrawStatCard(sb, fonts, new Rectangle(body.X, y, half, rowH), "电力",
            world.PowerGenerated + " / " + world.PowerConsumed,
            world.PowerGenerated >= world.PowerConsumed ? UiTheme.AccentGreen : UiTheme.AccentRed);
        // Current personnel count against the total required by StaffQuotaSystem.
        _ui.DrawStatCard(sb, fonts, new Rectangle(body.X + half + UiScale.S(8), y, half, rowH), "人员",
            world.Personnel.Count + " / 编" + StaffQuotaSystem.GetTotalStaffRequired(world), UiTheme.AccentPurple);
        y += rowH + UiScale.S(16);

        // 破产重组简报按钮
        _reorgAcceptRect = Rectangle.Empty;
        // Every decision button rect, including the drill rect, is reset each frame before the
        // panels are drawn. A panel skipped this frame therefore leaves its rect Empty instead of
        // keeping bounds from an earlier frame.
        _reorgDeclineRect = Rectangle.Empty;
        _downgradeAcceptRect = Rectangle.Empty;
        _downgradeDeclineRect = Rectangle.Empty;
        _negotiationAcceptRect = Rectangle.Empty;
        _negotiationDeclineRect = Rectangle.Empty;
        _strikePayRect = Rectangle.Empty;
        _strikeArbRect = Rectangle.Empty;
        _strikeForceRect = Rectangle.Empty;
        _securityAuditSubmitRect = Rectangle.Empty;
        _breachDrillRect = Rectangle.Empty;
        // The panel is shown when the system allows either answer, not only when it allows
        // acceptance.
        if (BankruptcyReorganizationSystem.CanAccept(world) || BankruptcyReorganizationSystem.CanDecline(world))
        {
            int bh = UiScale.S(72);
            Rectangle br = new Rectangle(body.X, y, body.Width, bh);
            _ui.DrawPanel(sb, br, UiTheme.BgCard);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb, "财政危机 — O5 缩编重组方案",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(6)), UiTheme.AccentRed);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "裁减 2 名编内人员 · 审计 -10 · 6 个月缓冲 · 月拨款 -15%",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(26)), UiTheme.TextMuted);
            // Two buttons share the width: bw = (W − S(20)) / 2, with accept at X+S(6) and decline
            // at X+S(10)+bw, leaving an S(4) gap. For W = 300 at scale 1, bw = 140, so accept
            // spans 6–146 and decline spans 150–290; both sit S(44) below the panel top.
            int bw = (body.Width - UiScale.S(20)) / 2;
            _reorgAcceptRect = new Rectangle(body.X + UiScale.S(6), y + UiScale.S(44), bw, UiScale.S(24));
            _reorgDeclineRect = new Rectangle(body.X + UiScale.S(10) + bw, y + UiScale.S(44), bw, UiScale.S(24));
            _ui.DrawButton(sb, fonts, _reorgAcceptRect, "接受缩编", true, _hit.Hover(_reorgAcceptRect), true);
            _ui.DrawButton(sb, fonts, _reorgDeclineRect, "拒绝", true, _hit.Hover(_reorgDeclineRect), true);
            // Step past the panel and an S(8) gap so the next panel stacks directly below.
            y += bh + UiScale.S(8);
        }

        // 维度降级简报按钮（续命）
        if (MissionDowngradeSystem.CanAccept(world) || MissionDowngradeSystem.CanDecline(world))
        {
            int dh = UiScale.S(72);
            Rectangle dr = new Rectangle(body.X, y, body.Width, dh);
            _ui.DrawPanel(sb, dr, UiTheme.BgCard);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb, "O5 合同降级 — 缩编续命",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(6)), UiTheme.AccentRed);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "裁 1 人 · 编制 -1 · 期限 +7 日 · 审计 -8 · 月拨款 -¥5,000",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(26)), UiTheme.TextMuted);
            // Same two-button split as the reorganization panel.
            int dw = (body.Width - UiScale.S(20)) / 2;
            _downgradeAcceptRect = new Rectangle(body.X + UiScale.S(6), y + UiScale.S(44), dw, UiScale.S(24));
            _downgradeDeclineRect = new Rectangle(body.X + UiScale.S(10) + dw, y + UiScale.S(44), dw, UiScale.S(24));
            _ui.DrawButton(sb, fonts, _downgradeAcceptRect, "接受续命", true, _hit.Hover(_downgradeAcceptRect), true);
            _ui.DrawButton(sb, fonts, _downgradeDeclineRect, "拒绝", true, _hit.Hover(_downgradeDeclineRect), true);
            y += dh + UiScale.S(8);
        }

        // Same 72-high two-button layout, gated by MissionNegotiationSystem's accept and decline
        // checks.
        if (MissionNegotiationSystem.CanAccept(world) || MissionNegotiationSystem.CanDecline(world))
        {
            int nh = UiScale.S(72);
            Rectangle nr = new Rectangle(body.X, y, body.Width, nh);
            _ui.DrawPanel(sb, nr, UiTheme.BgCard);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb, "O5 违约谈判 — 审计换宽限",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(6)), UiTheme.AccentAmber);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "审计 -12 · 月拨款 -¥3,000 · 期限 +5 日 · 48 小时内决定",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(26)), UiTheme.TextMuted);
            int nw = (body.Width - UiScale.S(20)) / 2;
            _negotiationAcceptRect = new Rectangle(body.X + UiScale.S(6), y + UiScale.S(44), nw, UiScale.S(24));
            _negotiationDeclineRect = new Rectangle(body.X + UiScale.S(10) + nw, y + UiScale.S(44), nw, UiScale.S(24));
            _ui.DrawButton(sb, fonts, _negotiationAcceptRect, "接受宽限", true, _hit.Hover(_negotiationAcceptRect), true);
            _ui.DrawButton(sb, fonts, _negotiationDeclineRect, "拒绝", true, _hit.Hover(_negotiationDeclineRect), true);
            y += nh + UiScale.S(8);
        }

        // A single CanResolve check gates all three strike options together.
        if (FendeZa.Core.RandomCrises.PayrollStrikeSystem.CanResolve(world))
        {
            int strikeH = UiScale.S(72);
            Rectangle sr = new Rectangle(body.X, y, body.Width, strikeH);
            _ui.DrawPanel(sb, sr, UiTheme.BgCard);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb, "停薪罢工 — 化解方案",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(6)), UiTheme.AccentRed);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "紧急拨款 ¥25,000 · O5 仲裁 · 强制复工令",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(26)), UiTheme.TextMuted);
            // Three buttons: sw = (W − S(24)) / 3 with S(2) gaps between them. For W = 300 at
            // scale 1, sw = 92, giving spans 6–98, 100–192 and 194–286.
            int sw = (body.Width - UiScale.S(24)) / 3;
            _strikePayRect = new Rectangle(body.X + UiScale.S(6), y + UiScale.S(44), sw, UiScale.S(24));
            _strikeArbRect = new Rectangle(body.X + UiScale.S(8) + sw, y + UiScale.S(44), sw, UiScale.S(24));
            _strikeForceRect = new Rectangle(body.X + UiScale.S(10) + sw * 2, y + UiScale.S(44), sw, UiScale.S(24));
            _ui.DrawButton(sb, fonts, _strikePayRect, "紧急拨款", true, _hit.Hover(_strikePayRect), true);
            _ui.DrawButton(sb, fonts, _strikeArbRect, "O5 仲裁", true, _hit.Hover(_strikeArbRect), true);
            _ui.DrawButton(sb, fonts, _strikeForceRect, "强制复工", true, _hit.Hover(_strikeForceRect), true);
            y += strikeH + UiScale.S(8);
        }

        if (FendeZa.Core.RandomCrises.RandomSecurityAuditSystem.CanSubmitReport(world))
        {
            int auditH = UiScale.S(56);
            Rectangle ar = new Rectangle(body.X, y, body.Width, auditH);
            _ui.DrawPanel(sb, ar, UiTheme.BgCard);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb, "编内安保抽查 — 合规报告",
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(6)), UiTheme.AccentBlue);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, FendeZa.Core.RandomCrises.RandomSecurityAuditSystem.GetStatusLabel(world),
                new Vector2(body.X + UiScale.S(10), y + UiScale.S(26)), UiTheme.TextMuted);
            // The single full-width button keeps an S(6) margin on each side; the status line
            // above comes from the audit system rather than fixed text.
            _securityAuditSubmitRect = new Rectangle(body.X + UiScale.S(6), y + UiScale.S(40), body.Width - UiScale.S(12), UiScale.S(24));
            _ui.DrawButton(sb, fonts, _securityAuditSubmitRect, "提交合规报告", true, _hit.Hover(_securityAuditSubmitRect), true);
            y += auditH + UiScale.S(8);
        }

        // From here on, each panel takes y by ref and advances it itself.
        DrawBreachDrillPanel(sb, fonts, body, world, ref y);

        DrawVerticalLinkPanel(sb, fonts, body, world, ref y);
        DrawZoneStatusPanel(sb, fonts, body, world, ref y);
        DrawCassieStatusPanel(sb, fonts, body, world, ref y);
        // Stored for DrawBriefingFull, which continues layout from this point.
        _briefingSiteStatusEndY = y;
    }

    /// <summary>简报页可滚动内容区（状态、事件列表、按钮）。</summary>
    private void DrawBriefingFull(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        // Site status is drawn first with its own local y, which it stores when it finishes.
        DrawBriefingSiteStatus(sb, fonts, body, world);
        int y = body.Y + 4 - _scrollOffset;
        int rowH = UiScale.S(58);
        // Continue below everything the site status section drew.
        y = _briefingSiteStatusEndY;

        // Drawn only while the contract is active and its final reward has not been granted; y
        // advances by the returned value plus an S(8) gap.
        if (world.RenewalContract.IsActive && !world.RenewalContract.FinalRewardGranted)
            y += DrawBriefingRenewalBlock(sb, fonts, body, world, UiScale.S(14)) + UiScale.S(8);

        if (world.ActiveMission != null)
        {
            // The float height is truncated to int when added to y.
            float mH = DrawBriefingMissionBlock(sb, fonts, body, world, UiScale.S(14));
            y += (int)mH + UiScale.S(8);
        }

        DrawActiveBreachPanel(sb, fonts, body, world, ref y);
        DrawFacilityProtocolPanel(sb, fonts, body, world, ref y);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "事件日志", new Vector2(body.X, y), UiTheme.TextSecondary);
        y += UiScale.S(20);
        // At most the first four entries of the event log are listed.
        foreach (GameEvent evt in world.EventLog.Take(4))
        {
            Rectangle row2 = new Rectangle(body.X, y, body.Width, UiScale.S(40));
            // Rows outside the visible body are not drawn but still advance y by the same S(44)
            // step, so the rows below keep the positions they would have if everything were drawn.
            if (!IsVisible(body, row2))
            {
                y += UiScale.S(44);
                continue;
            }
            // Critical is red, Warning is amber, and any other severity is blue.
            Color sev = evt.Severity == GameEventSeverity.Critical ? UiTheme.AccentRed
                : evt.Severity == GameEventSeverity.Warning ? UiTheme.AccentAmber : UiTheme.AccentBlue;
            _ui.DrawListRow(sb, fonts, row2, evt.Title, evt.Message, false, false, sev);
            y += UiScale.S(44);
        }

        y += UiScale.S(8);
        // Three S(56)-wide tabs separated by S(6). The map tab's rect is always computed but is
        // only drawn and clicked once the regional map is unlocked.
        Rectangle mailTabRect = new Rectangle(body.X, y, UiScale.S(56), UiScale.S(24));
        Rectangle codexTabRect = new Rectangle(mailTabRect.Right + UiScale.S(6), y, UiScale.S(56), UiScale.S(24));
        Rectangle mapTabRect = new Rectangle(codexTabRect.Right + UiScale.S(6), y, UiScale.S(56), UiScale.S(24));
        bool mapUnlocked = RegionalMapSystem.IsUnlocked(world);
        // Mail is the active tab whenever neither the codex flag nor the map flag is set.
        _ui.DrawButton(sb, fonts, mailTabRect, "邮件", _hit.Hover(mailTabRect), !_briefingShowCodex && !_briefingShowRegionalMap, true,
            !_briefingShowCodex && !_briefingShowRegionalMap ? UiTheme.AccentBlue : UiTheme.BgNavTab);
        _ui.DrawButton(sb, fonts, codexTabRect, "档案库", _hit.Hover(codexTabRect), _briefingShowCodex && !_briefingShowRegionalMap, true,
            _briefingShowCodex && !_briefingShowRegionalMap ? UiTheme.AccentBlue : UiTheme.BgNavTab);
        if (mapUnlocked)
            _ui.DrawButton(sb, fonts, mapTabRect, "区域图", _hit.Hover(mapTabRect), _briefingShowRegionalMap, true,
                _briefingShowRegionalMap ? UiTheme.AccentBlue : UiTheme.BgNavTab);
        // Clicks are handled after the tabs are drawn. The content below therefore switches in
        // this frame, while the tab highlight catches up on the next frame.
        if (_hit.Click(mailTabRect))
        {
            _briefingShowCodex = false;
            _briefingShowRegionalMap = false;
        }
        if (_hit.Click(codexTabRect))
        {
            _briefingShowCodex = true;
            _briefingShowRegionalMap = false;
        }
        if (mapUnlocked && _hit.Click(mapTabRect))
        {
            _briefingShowCodex = false;
            _briefingShowRegionalMap = true;
        }
        y += UiScale.S(28);

        // The map and codex views return early, so the mail list below is drawn only when neither
        // view is taken.
        if (_briefingShowRegionalMap && mapUnlocked)
        {
            DrawBriefingRegionalMapPanel(sb, fonts, body, world, ref y);
            return;
        }

        if (_briefingShowCodex)
        {
            DrawBriefingCodexPanel(sb, fonts, body, world, ref y);
            return;
        }

        // The header shows the unread count only when at least one mail is unread.
        int unread = world.Mails.Count(m => !m.IsRead);
        string mailHeader = unread > 0 ? $"邮件 ● {unread} 未读" : "邮件";
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, mailHeader, new Vector2(body.X, y), UiTheme.TextSecondary);
        y += UiScale.S(20);
        // The toolbar and its S(24) row are added only when there is at least one mail.
        if (world.Mails.Count > 0)
        {
            DrawMailToolbar(sb, fonts, world, body.X, y, body.Width);
            y += UiScale.S(24);
        }

        // When the tutorial highlight applies, only the first unread mail that is actually drawn
        // gets the pulsing border, and usedHelloHighlight blocks later unread rows. Hidden rows
        // skip this check, so the border moves to the next visible unread mail when the first one
        // is scrolled out of view.
        bool tutorialHighlight = ShouldHighlightTutorialMail(world);
        bool usedHelloHighlight = false;
        foreach (MailMessage mail in GetMailsNewestFirst(world))
        {
            Rectangle row = new Rectangle(body.X, y, body.Width, UiScale.S(40));
            if (!IsVisible(body, row))
            {
                y += UiScale.S(44);
                continue;
            }
            // With no sender, the subject is shown alone.
            string title = string.IsNullOrEmpty(mail.Sender) ? mail.Subject : mail.Sender + " · " + mail.Subject;
            // The preview is fitted to the body width minus S(32).
            string preview = GetMailPreview(fonts, mail.Body, body.Width - UiScale.S(32));
            _ui.DrawListRow(sb, fonts, row, (mail.IsRead ? "" : "● ") + title, preview,
                _mailReader.OpenMailId == mail.Id || _selectedMailId == mail.Id, _hit.Hover(row));
            if (tutorialHighlight && !usedHelloHighlight && !mail.IsRead)
            {
                // Maps the sine from −1..1 to 0..1; for example, sin = 0 gives pulse 0.5, a colour
                // halfway between amber and green. The cycle repeats every 2π/5 ≈ 1.26 units of
                // _mailHighlightTimer.
                float pulse = (MathF.Sin(_mailHighlightTimer * 5f) + 1f) * 0.5f;
                Color glow = Color.Lerp(UiTheme.AccentAmber, UiTheme.AccentGreen, pulse);
                // The border is at least 2 pixels thick even when S(2) scales below that.
                _ui.Border(sb, row, glow, Math.Max(2, UiScale.S(2)));
                usedHelloHighlight = true;
            }
            y += UiScale.S(44);
        }
    }

    /// <summary>简报区域图面板：节点状态与姊妹站点动态。</summary>
    private void DrawBriefingRegionalMapPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world,
        ref int y)
    {
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "区域总部宏观图 · 抽象节点（非第二模拟）",
            new Vector2(body.X, y), UiTheme.TextSecondary);
        y += UiScale.S(20);
        // Only one tooltip is kept, so if several rows report hover, the last one wins. It is
        // drawn after all rows and does not advance y, so it overlaps whatever lies below the
        // hovered row.
        string? hoverTip = null;
        Vector2 hoverTipPos = Vector2.Zero;
        foreach (string nodeId in RegionalMapSystem.GetAllNodeIds())
        {
            RegionalNodeStatus status = RegionalMapSystem.GetNodeStatus(world, nodeId);
            string statusLabel = RegionalMapSystem.GetNodeStatusLabel(status);
            // Any status outside the four listed falls back to the primary text colour.
            Color statusColor = status switch
            {
                RegionalNodeStatus.Crisis => UiTheme.AccentRed,
                RegionalNodeStatus.GocWatch => UiTheme.AccentAmber,
                RegionalNodeStatus.TransferActive => UiTheme.AccentBlue,
                RegionalNodeStatus.Operational => UiTheme.AccentGreen,
                _ => UiTheme.TextPrimary
            };
            // Rows are S(36) high on an S(40) step, leaving an S(4) gap.
            Rectangle row = new Rectangle(body.X, y, body.Width, UiScale.S(36));
            _ui.DrawListRow(sb, fonts, row, nodeId, statusLabel, false, _hit.Hover(row), statusColor);
            if (_hit.Hover(row))
            {
                hoverTip = RegionalMapSystem.GetNodeTooltip(world, nodeId);
                // The tooltip anchors S(2) below the hovered row and S(8) in from the left edge.
                hoverTipPos = new Vector2(body.X + UiScale.S(8), row.Bottom + UiScale.S(2));
            }
            y += UiScale.S(40);
        }
        if (hoverTip != null)
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, hoverTip, hoverTipPos, UiTheme.TextMuted);

        string? lineA = SisterSiteInboundTransferSystem.GetStatusLabel(world);
        string? lineB = ExternalBreachContagionSystem.GetStatusLabel(world);
        string? lineC = SisterSitePersonnelLoanSystem.GetStatusLabel(world);
        // Each sister-site status line is drawn only when non-null and non-empty, and each one
        // drawn adds S(18) to y.
        if (!string.IsNullOrEmpty(lineA))
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, lineA, new Vector2(body.X, y), UiTheme.AccentBlue);
            y += UiScale.S(18);
        }
        if (!string.IsNullOrEmpty(lineB))
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, lineB, new Vector2(body.X, y), UiTheme.AccentAmber);
            y += UiScale.S(18);
        }
        if (!string.IsNullOrEmpty(lineC))
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, lineC, new Vector2(body.X, y), UiTheme.TextSecondary);
            y += UiScale.S(18);
        }
    }
}
