/*
 * Draws the ethics and compliance panel from the current GameWorld. It shows the site audit card,
 * the advisor and veto buttons, the Chaos Insurgency internal-review block, low-mental staff, the
 * D-class controls and test archive, pending and resolved ethics cases, and the detail view of the
 * selected case. BuildEthicsLayout supplies the scrolled start position and every button
 * rectangle. A local y cursor, advanced by fixed UiScale steps, places only the text and list rows
 * in between. Whether each control is enabled comes from the world or from the ethics systems at
 * draw time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    private void DrawEthics(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        // applyScroll: true makes StartY already include the scroll offset. Buttons are drawn at
        // the rectangles in this layout, never at y, so changing a y step here moves text rows but
        // not the buttons.
        var layout = BuildEthicsLayout(body, world, applyScroll: true);
        var y = layout.StartY;
        var w = body.Width;
        // Tiny and Small fall back to Primary. Because every DrawText goes through ?., a null font
        // skips that text but still advances y.
        var tiny = fonts.Tiny ?? fonts.Primary;
        var small = fonts.Small ?? fonts.Primary;

        // The card is 88 scaled pixels tall, and y later moves by 96, which leaves an 8-pixel gap
        // below it.
        _ui.DrawPanel(sb, new Rectangle(body.X, y, w, UiScale.S(88)), UiTheme.BgCard);
        tiny?.DrawText(sb, "站点合规", new Vector2(body.X + 12, y + UiScale.S(8)), UiTheme.TextMuted);
        small?.DrawText(sb, $"审计 {world.SiteAuditRating}/100 · 训诫 {EthicsSystem.GetCensureLabel(world.EthicsCensureLevel)}",
            new Vector2(body.X + 12, y + UiScale.S(26)), AuditColor(world.SiteAuditRating));
        // An active investigation takes precedence over office status, so the research multiplier
        // only appears during the investigation period.
        var research = EthicsSystem.IsUnderInvestigation(world)
            ? $"伦理调查期 · 研究产出 ×{EthicsSystem.GetResearchMultiplier(world):0.00}"
            : EthicsSystem.HasEthicsOffice(world)
                ? "伦理办公室：已建（通电）"
                : "伦理办公室：未建";
        tiny?.DrawText(sb, research, new Vector2(body.X + 12, y + UiScale.S(46)), UiTheme.TextSecondary);
        tiny?.DrawText(sb, EthicsPublicDisciplineSystem.GetStatusLabel(world), new Vector2(body.X + 12, y + UiScale.S(62)), UiTheme.TextMuted);
        // Foundation review and the headquarters audit team share the same line at offset 78. When
        // both hold, only the review message is drawn.
        if (AuditSystem.IsUnderFoundationReview(world))
        {
            tiny?.DrawText(sb, "基金会审查中 · 拨款 -8%", new Vector2(body.X + 12, y + UiScale.S(78)), UiTheme.AccentRed);
        }
        else if (HeadquartersAuditTeamSystem.IsActive(world))
        {
            tiny?.DrawText(sb, $"{HeadquartersAuditTeamSystem.GetStatusLabel(world)} · 违规扣分加倍",
                new Vector2(body.X + 12, y + UiScale.S(78)), UiTheme.AccentRed);
        }

        y += UiScale.S(96);
        tiny?.DrawText(sb, EthicsAdvisorSystem.GetStatusLabel(world), new Vector2(body.X, y), UiTheme.TextSecondary);
        y += UiScale.S(18);

        // The advisor button exists only when the layout created a rectangle for it. Its enabled
        // state and its colour both come from CanRequest, which is evaluated twice.
        if (layout.AdvisorRequestRect is { } advisorBtn)
        {
            _ui.DrawButton(sb, fonts, advisorBtn, "申请伦理顾问驻场", _hit.Hover(advisorBtn), false,
                EthicsAdvisorSystem.CanRequest(world), EthicsAdvisorSystem.CanRequest(world) ? UiTheme.AccentBlue : UiTheme.TextMuted);
            y += UiScale.S(44);
        }

        if (layout.ResearchVetoRect is { } vetoBtn)
        {
            _ui.DrawButton(sb, fonts, vetoBtn, "提请研究否决审查", _hit.Hover(vetoBtn), false, true, UiTheme.AccentAmber);
            y += UiScale.S(44);
        }

        // A zero-width rectangle marks the CI block as hidden. Its heading, pressure text, bar and
        // review line are drawn above the button, at offsets of 36, 20, 12 and 4 scaled pixels.
        if (layout.CiBackgroundRect is { } ciBgBtn && ciBgBtn.Width > 0)
        {
            var tier = CiInfiltrationPressureSystem.GetTier(world);
            small?.DrawText(sb, "混沌分裂者内部审查", new Vector2(body.X, ciBgBtn.Y - UiScale.S(36)), UiTheme.TextSecondary);
            tiny?.DrawText(sb, $"渗透 {world.CiInfiltrationPressure:0}/100 · {CiInfiltrationPressureSystem.GetTierLabel(tier)}",
                new Vector2(body.X, ciBgBtn.Y - UiScale.S(20)), UiTheme.TextMuted);
            // The bar fills pressure / 100 and turns red from 60 upward. For example, a pressure
            // of 72 fills 0.72 of the width in red, while 59 stays amber.
            _ui.DrawProgressBar(sb, new Rectangle(body.X, ciBgBtn.Y - UiScale.S(12), w, UiScale.S(5)),
                world.CiInfiltrationPressure / 100f, world.CiInfiltrationPressure >= 60f ? UiTheme.AccentRed : UiTheme.AccentAmber);
            // A negative LastReviewStartedMinute means no review has ever started, and the
            // days-since text is shown only otherwise. While a review runs, the mode name replaces
            // both.
            var reviewLine = world.CiInsurgency.ActiveReview == CiReviewMode.None
                ? $"上次审查：{(world.CiInsurgency.LastReviewStartedMinute < 0 ? "从未" : $"{CiInternalReviewSystem.GetDaysSinceLastReview(world)} 日前")}"
                : $"审查进行中：{world.CiInsurgency.ActiveReview}";
            tiny?.DrawText(sb, reviewLine, new Vector2(body.X, ciBgBtn.Y - UiScale.S(4)), UiTheme.TextMuted);
            _helpTip.Offer(_hit, new Rectangle(body.X, ciBgBtn.Y - UiScale.S(4), w, UiScale.S(16)),
                CiInternalReviewSystem.GetFalseKillRiskHint(world));

            // A single CanStartReview result gates all three review buttons, so they are always
            // enabled or disabled together.
            var canCi = CiInternalReviewSystem.CanStartReview(world, out var ciReason);
            _ui.DrawButton(sb, fonts, ciBgBtn, "背景复核（2日）", _hit.Hover(ciBgBtn), false, canCi, canCi ? UiTheme.AccentBlue : UiTheme.TextMuted);
            if (layout.CiCommRect is { } ciCommBtn)
                _ui.DrawButton(sb, fonts, ciCommBtn, "通讯监控（4日）", _hit.Hover(ciCommBtn), false, canCi, canCi ? UiTheme.AccentBlue : UiTheme.TextMuted);
            if (layout.CiInterrogationRect is { } ciIqBtn)
                _ui.DrawButton(sb, fonts, ciIqBtn, "隔离审讯（伦理案）", _hit.Hover(ciIqBtn), false, canCi, canCi ? UiTheme.AccentRed : UiTheme.TextMuted);
            if (layout.CiPoisonInvestigateRect is { } poisonBtn)
            {
                // ciReason is reused for the poison check's reason, which replaces the one from
                // CanStartReview; only the bool result is used here.
                var canPoison = CiSupplyPoisonSystem.CanStartInvestigation(world, out ciReason);
                _ui.DrawButton(sb, fonts, poisonBtn, "启动供应链溯源（4日）", _hit.Hover(poisonBtn), false,
                    canPoison, canPoison ? UiTheme.AccentAmber : UiTheme.TextMuted);
            }
            // y resumes below the lowest of the poison, interrogation or background button,
            // whichever exists first in that order. The communications button's bottom is not
            // considered.
            y = (layout.CiPoisonInvestigateRect?.Bottom ?? layout.CiInterrogationRect?.Bottom ?? ciBgBtn.Bottom) + UiScale.S(12);
        }

        // At most three low-mental staff are listed, in the order GetLowMentalStaff returns them.
        var lowMentalStaff = EthicsMandatoryLeaveSystem.GetLowMentalStaff(world).Take(3).ToList();
        if (lowMentalStaff.Count > 0)
        {
            small?.DrawText(sb, "低 mental 人员", new Vector2(body.X, y), UiTheme.TextSecondary);
            y += UiScale.S(20);
            foreach (var staff in lowMentalStaff)
            {
                tiny?.DrawText(sb, $"· {staff.Name} — mental {staff.MentalState:0}", new Vector2(body.X + 8, y), UiTheme.AccentAmber);
                y += UiScale.S(16);
            }
            y += UiScale.S(4);
        }

        // Leave buttons come from the layout as rect and staff id pairs. An id no longer present
        // in Personnel is skipped without advancing y.
        foreach (var (leaveRect, staffId) in layout.LeaveOrderRects)
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == staffId);
            if (staff is null)
                continue;

            _ui.DrawButton(sb, fonts, leaveRect, $"强制休假 · {staff.Name}", _hit.Hover(leaveRect), false, true, UiTheme.AccentAmber);
            y += UiScale.S(40);
        }

        if (world.DClassEthicsApproved)
        {
            // A missing toggle rectangle becomes Rectangle.Empty and is not drawn. y still
            // advances by 48 either way.
            var dBtn = layout.ToggleDClassRect ?? Rectangle.Empty;
            if (dBtn != Rectangle.Empty)
            {
                _ui.DrawButton(sb, fonts, dBtn,
                    world.DClassLaborEnabled ? "D 级测试劳务：开" : "D 级测试劳务：关",
                    _hit.Hover(dBtn),
                    world.DClassLaborEnabled,
                    true,
                    world.DClassLaborEnabled ? UiTheme.AccentAmber : UiTheme.TextMuted);
            }

            y += UiScale.S(48);
            if (layout.ToggleVolunteerRect is { } volBtn)
            {
                var on = world.DClassTest.VolunteerTestingEnabled;
                // Volunteer testing can only be switched when the audit rating is 80 or higher.
                // Below that the button is disabled and its label states the requirement instead
                // of on or off.
                var canVol = world.SiteAuditRating >= 80;
                _ui.DrawButton(sb, fonts, volBtn,
                    canVol ? (on ? "编内自愿测试：开" : "编内自愿测试：关") : "编内自愿测试：须审计 ≥80",
                    _hit.Hover(volBtn),
                    on,
                    canVol,
                    on ? UiTheme.AccentRed : UiTheme.TextMuted);
                y += UiScale.S(48);
            }
        }
        else
        {
            var reqBtn = layout.RequestDClassRect;
            // While an approval is pending, the request button stays visible but disabled, with a
            // pending label.
            var label = world.DClassApprovalPending ? "D 级申请审查中…" : "提交 D 级伦理申请";
            var canReq = !world.DClassApprovalPending;
            _ui.DrawButton(sb, fonts, reqBtn, label, _hit.Hover(reqBtn), false, canReq,
                canReq ? UiTheme.AccentAmber : UiTheme.TextMuted);

            y += UiScale.S(48);
        }

        if (world.DClassEthicsApproved)
        {
            var capStatus = EthicsSystem.GetDClassEthicsCapStatus(world);
            // The cap line turns amber once the D-class count reaches or exceeds the approved cap,
            // not only when it goes over.
            var capHit = EthicsSystem.GetDClassCount(world) >= world.EthicsApprovedDClassCap;
            tiny?.DrawText(sb, capStatus, new Vector2(body.X, y), capHit ? UiTheme.AccentAmber : UiTheme.TextMuted);
            y += UiScale.S(22);
        }

        // Only schedule entries whose status text contains the overdue marker are shown, limited
        // to the first two. The first tuple element is ignored.
        var pending = DClassTestScheduleSystem.GetPendingTests(world).Where(t => t.Item3.Contains("逾期")).Take(2).ToList();
        if (pending.Count > 0)
        {
            tiny?.DrawText(sb, "测试日程逾期：", new Vector2(body.X, y), UiTheme.AccentRed);
            y += UiScale.S(18);
            foreach (var (_, scpName, status) in pending)
            {
                tiny?.DrawText(sb, $"· {scpName} — {status}", new Vector2(body.X + 8, y), UiTheme.TextMuted);
                y += UiScale.S(16);
            }
            y += UiScale.S(8);
        }

        // The archive is sorted newest day first and cut to ten records. It is drawn only while
        // D-class labor is enabled, even if records exist.
        var archive = world.DClassTest.Archive.OrderByDescending(r => r.Day).Take(10).ToList();
        if (archive.Count > 0 && world.DClassLaborEnabled)
        {
            small?.DrawText(sb, "测试档案（最近）", new Vector2(body.X, y), UiTheme.TextSecondary);
            y += UiScale.S(22);
            foreach (var record in archive)
            {
                var scpName = world.ScpRegistry.Get(record.ScpId)?.Name ?? record.ScpId;
                var compliance = record.IsolationCompliant ? "合规" : "不合规";
                // "RemoteProxy" and "VolunteerStaff" get their own labels, and any other
                // TestMethod value is shown as D-class.
                var method = record.TestMethod == "RemoteProxy" ? "替身" : record.TestMethod == "VolunteerStaff" ? "编内" : "D级";
                var extra = $"第{record.Day}日 · {scpName} · {record.Outcome} · {method} · {compliance}";
                if (record.SkillMatched) extra += " · 技能匹配";
                if (record.AnomalyTriggered) extra += " · 异常化";
                tiny?.DrawText(sb, extra, new Vector2(body.X + 8, y), record.IsolationCompliant ? UiTheme.TextMuted : UiTheme.AccentAmber);
                y += UiScale.S(16);
            }
            y += UiScale.S(8);
        }

        small?.DrawText(sb, "待办审查案", new Vector2(body.X, y), UiTheme.TextSecondary);
        y += UiScale.S(22);

        // Cases are ordered by deadline, so the most urgent appear first.
        var pendingCases = EthicsSystem.GetPendingCases(world).OrderBy(c => c.DeadlineMinute).ToList();
        if (pendingCases.Count == 0)
        {
            tiny?.DrawText(sb, "暂无待办案件。", new Vector2(body.X + 8, y + UiScale.S(8)), UiTheme.TextMuted);
            y += UiScale.S(32);
        }
        else
        {
            foreach (var c in pendingCases)
            {
                // Remaining minutes are divided by 1440 per day and truncated, then clamped at
                // zero. For example, 5000 minutes left gives 3 days (not urgent), 2000 gives 1
                // (urgent), and a passed deadline gives 0.
                var daysLeft = Math.Max(0, (int)((c.DeadlineMinute - world.GameMinute) / 1440L));
                var urgent = daysLeft <= 2;
                var rowRect = new Rectangle(body.X, y, w, UiScale.S(40));
                // Rows outside the body are not drawn, but y still advances by 44 so later rows
                // keep their positions.
                if (IsVisible(body, rowRect))
                {
                    var selected = c.Id == _selectedEthicsCaseId;
                    _ui.DrawListRow(sb, fonts, rowRect, c.Title,
                        $"剩余 {daysLeft} 天 · {EthicsSystem.GetResolutionLabel(c.Resolution)}",
                        selected, _hit.Hover(rowRect),
                        urgent ? UiTheme.AccentRed : UiTheme.AccentAmber);
                }
                y += UiScale.S(44);
            }
        }

        // The selection is looked up only among pending cases, so the detail view disappears once
        // the selected case is resolved.
        var selectedCase = pendingCases.FirstOrDefault(c => c.Id == _selectedEthicsCaseId);
        if (selectedCase is not null)
        {
            y += UiScale.S(8);
            _ui.DrawPanel(sb, new Rectangle(body.X, y, w, UiScale.S(72)), UiTheme.BgCard, false);
            tiny?.DrawText(sb, selectedCase.Description, new Vector2(body.X + 10, y + UiScale.S(8)), UiTheme.TextSecondary);
            y += UiScale.S(80);

            if (selectedCase.RequiresHearing)
            {
                small?.DrawText(sb, "听证陈述（必选）", new Vector2(body.X, y), UiTheme.TextSecondary);
                y += UiScale.S(22);
                foreach (var statement in EthicsSystem.GetAvailableStatements(selectedCase))
                {
                    var rowRect = new Rectangle(body.X, y, w, UiScale.S(34));
                    if (IsVisible(body, rowRect))
                    {
                        // The statement button is highlighted when it matches the case's
                        // SelectedStatement, which is compared by equality.
                        var on = selectedCase.SelectedStatement == statement;
                        _ui.DrawButton(sb, fonts, rowRect, EthicsSystem.GetStatementLabel(statement),
                            _hit.Hover(rowRect), on, true, on ? UiTheme.AccentAmber : UiTheme.AccentBlue);
                    }
                    y += UiScale.S(38);
                }
            }

            if (selectedCase.Type == EthicsCaseType.CiInfiltrationReview)
            {
                small?.DrawText(sb, "指认嫌疑人", new Vector2(body.X, y), UiTheme.TextSecondary);
                y += UiScale.S(22);
                // Accusation buttons come from the layout. A missing staff member is skipped
                // without moving y, while an off-screen one still advances y by 36.
                foreach (var (accuseRect, staffId) in layout.CiAccuseRects)
                {
                    var staff = world.Personnel.FirstOrDefault(p => p.Id == staffId);
                    if (staff is null)
                        continue;
                    if (!IsVisible(body, accuseRect))
                    {
                        y += UiScale.S(36);
                        continue;
                    }

                    // The suspicion level is appended to the label only from 40 upward, so lower
                    // suspicion is not revealed.
                    var label = staff.SleeperSuspicionLevel >= 40
                        ? $"指认 · {staff.Name}（嫌疑 {staff.SleeperSuspicionLevel}）"
                        : $"指认 · {staff.Name}";
                    var selected = world.CiInsurgency.PendingAccusationPersonId == staffId;
                    _ui.DrawButton(sb, fonts, accuseRect, label, _hit.Hover(accuseRect), selected, true,
                        selected ? UiTheme.AccentRed : UiTheme.AccentBlue);
                    y += UiScale.S(36);
                }
            }

            // The HR confirmation button is drawn only if the layout created it and it is visible.
            // It does not move y.
            if (layout.HrConfirmRect is { } hrRect && IsVisible(body, hrRect))
                _ui.DrawButton(sb, fonts, hrRect, "HR 确认工伤材料", _hit.Hover(hrRect), false, true, UiTheme.AccentAmber);

            // Cases without a hearing can be resolved immediately, while hearing cases need a
            // statement chosen first. The "委员会回应" heading appears only in the second situation.
            var canResolve = !selectedCase.RequiresHearing || selectedCase.SelectedStatement is not null;
            if (selectedCase.RequiresHearing && selectedCase.SelectedStatement is not null)
            {
                y += UiScale.S(4);
                small?.DrawText(sb, "委员会回应", new Vector2(body.X, y), UiTheme.TextSecondary);
                y += UiScale.S(22);
            }

            foreach (var option in EthicsSystem.GetAvailableResolutions(selectedCase))
            {
                var rowRect = new Rectangle(body.X, y, w, UiScale.S(34));
                if (IsVisible(body, rowRect))
                {
                    // The outcome preview needs a selected statement, so a case without a hearing
                    // and without a statement shows no hint. The hint sits 14 scaled pixels above
                    // the button's top edge.
                    if (canResolve && selectedCase.SelectedStatement is not null)
                    {
                        var hint = EthicsSystem.GetOutcomePreviewWithPrecedent(world, selectedCase, selectedCase.SelectedStatement, option);
                        tiny?.DrawText(sb, hint, new Vector2(body.X + 4, y - UiScale.S(14)), UiTheme.TextMuted);
                    }

                    _ui.DrawButton(sb, fonts, rowRect, EthicsSystem.GetResolutionLabel(option),
                        _hit.Hover(rowRect), false, canResolve, canResolve ? UiTheme.AccentBlue : UiTheme.TextMuted);
                }
                y += UiScale.S(38);
            }
        }

        // At most five resolved cases are listed, in the order GetResolvedCases returns them.
        var recentResolved = EthicsSystem.GetResolvedCases(world).Take(5).ToList();
        if (recentResolved.Count > 0)
        {
            y += UiScale.S(12);
            small?.DrawText(sb, "最近结案", new Vector2(body.X, y), UiTheme.TextMuted);
            y += UiScale.S(22);
            foreach (var c in recentResolved)
            {
                var rowRect = new Rectangle(body.X, y, w, UiScale.S(28));
                if (IsVisible(body, rowRect))
                {
                    // A stored statement is appended after the resolution label, and cases without
                    // one show no suffix.
                    var suffix = c.SelectedStatement is { } statement
                        ? $" · {EthicsSystem.GetStatementLabel(statement)}"
                        : "";
                    tiny?.DrawText(sb, $"{c.Title} · {EthicsSystem.GetResolutionLabel(c.Resolution)}{suffix}",
                        new Vector2(body.X + 8, y + UiScale.S(6)), UiTheme.TextMuted);
                }
                y += UiScale.S(32);
            }
        }
    }
}
