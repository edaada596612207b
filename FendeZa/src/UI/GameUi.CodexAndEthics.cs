/*
 * Draws the briefing codex list with an optional detail box, builds one-line mail previews,
 * decides whether tutorial mail should be highlighted, and runs the ethics panel's scroll sizing
 * and click handling. Codex drawing advances a shared y cursor by ref and keeps the inline
 * selection in _selectedCodexId, while entries needing the memetic reader go to _memeticReader
 * instead. UpdateEthics takes hit rectangles from BuildEthicsLayout with scroll applied, sends
 * each click to the matching ethics, HR, advisor, internal-review or leave system, and reports the
 * result through SetStatus. MeasureEthicsContentHeight sums fixed scaled heights per section and
 * row so GetEthicsMaxScroll can clamp scrolling.
 */
namespace FendeZa.UI;

using System;
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using CodexEntryDef = FendeZa.Core.Simulation.CodexEntryDef;
using CodexDisplayMode = FendeZa.Core.Simulation.CodexDisplayMode;
using NarrativeCodexCatalog = FendeZa.Core.Simulation.NarrativeCodexCatalog;

public sealed partial class GameUi
{
    private void DrawBriefingCodexPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        // Used both for the unlocked/total header count and for the per-entry discovered check.
        var unlocked = world.NarrativeCampaign.UnlockedCodexIds;
        var f = fonts.Tiny ?? fonts.Primary;
        f?.DrawText(sb, $"档案库 · 已解锁 {unlocked.Count}/{NarrativeCodexCatalog.All.Count}", new Vector2(body.X, y), UiTheme.TextSecondary);
        y += UiScale.S(20);
        foreach (var entry in NarrativeCodexCatalog.All)
        {
            const int rowH = 36;
            var r = new Rectangle(body.X, y, body.Width, UiScale.S(rowH));
            // Off-screen rows still advance y by rowH + 4 = 40 scaled, the same step as drawn
            // rows, so rows further down keep their scrolled positions.
            if (!IsVisible(body, r)) { y += UiScale.S(rowH + 4); continue; }
            var discovered = unlocked.Contains(entry.Id);
            // Undiscovered entries hide their title and show UnlockHint as the subtitle in place
            // of the classification.
            var title = discovered ? entry.Title : "[DATA EXPUNGED]";
            // The suffix is added only for non-Standard display modes; Standard entries get an
            // empty string.
            var classification = entry.DisplayMode != CodexDisplayMode.Standard ? $" · {entry.Classification}" : "";
            _ui.DrawListRow(sb, fonts, r, title, discovered ? entry.Classification + classification : entry.UnlockHint,
                selected: _selectedCodexId == entry.Id,
                hovered: _hit.Hover(r),
                indicator: null);
            // Clicks on undiscovered rows do nothing.
            if (_hit.Click(r) && discovered)
            {
                // Reader entries open the memetic reader and clear the selection, so no inline box
                // is drawn for them; Standard entries toggle selection, and a second click on the
                // same row deselects it.
                if (NarrativeCodexCatalog.RequiresMemeticReader(entry) || entry.DisplayMode != CodexDisplayMode.Standard)
                {
                    _memeticReader.Open(world, entry);
                    _selectedCodexId = null;
                }
                else
                {
                    _selectedCodexId = _selectedCodexId == entry.Id ? null : entry.Id;
                }
            }
            y += UiScale.S(40);
        }
        if (_selectedCodexId != null)
        {
            var detail = NarrativeCodexCatalog.Get(_selectedCodexId);
            // Unlock and Standard mode are checked again, so a missing or stale selection draws
            // nothing.
            if (detail != null && unlocked.Contains(detail.Id) && detail.DisplayMode == CodexDisplayMode.Standard)
            {
                y += UiScale.S(4);
                // The box has a fixed scaled height and the body text is cut at 8 wrapped lines.
                var boxH = UiScale.S(120);
                var box = new Rectangle(body.X, y, body.Width, boxH);
                if (IsVisible(body, box))
                {
                    _ui.DrawPanel(sb, box, UiTheme.BgCard, true, true);
                    var pad = UiScale.S(8);
                    UiText.DrawWrapped(sb, fonts.Small ?? fonts.Primary, detail.Body,
                        new Rectangle(box.X + pad, box.Y + pad, box.Width - pad * 2, box.Height - pad * 2),
                        UiTheme.TextSecondary, maxLines: 8);
                }
                // y advances even when the box is off-screen, keeping later layout stable.
                y += boxH + UiScale.S(8);
            }
        }
    }

    /// <summary>One-line preview for mail list (newlines collapsed, ellipsized).</summary>
    private static string GetMailPreview(FontSet fonts, string body, float maxWidth)
    {
        var f = fonts.Tiny ?? fonts.Primary;
        // Without any font the raw body is returned, without flattening or ellipsizing.
        if (f == null) return body;
        // For example "Hi\nthere\r" becomes "Hi there" before ellipsizing to maxWidth.
        var flat = body.Replace('\n', ' ').Replace('\r', ' ').Trim();
        return UiText.Ellipsize(f, flat, maxWidth);
    }

    private bool ShouldHighlightTutorialMail(GameWorld world)
    {
        if (_tutorial == null || !_tutorial.IsActive(world)) return false;
        var track = _tutorial.ActiveTrack;
        var step = TutorialCatalog.GetTrackStep(world, track);
        var steps = TutorialCatalog.GetSteps(track);
        // An index outside the active track's step list, such as past its last step, means nothing
        // to highlight.
        if (step < 0 || step >= steps.Count) return false;
        return steps[step].Trigger == TutorialTrigger.MailOpened;
    }

    private int GetEthicsMaxScroll(Rectangle body, GameWorld world, FontSet? fonts)
    {
        var content = MeasureEthicsContentHeight(world, fonts!);
        // For example content 900 and body height 600 allow 300 of scroll; content shorter than
        // the body gives 0.
        return Math.Max(0, content - body.Height);
    }

    private int MeasureEthicsContentHeight(GameWorld world, FontSet fonts)
    {
        var small = fonts?.Tiny ?? fonts?.Primary!;
        var mid = fonts?.Small ?? fonts?.Primary!;
        var pending = EthicsSystem.GetPendingCases(world).ToList();
        // Only the first five resolved cases are counted.
        var resolved = EthicsSystem.GetResolvedCases(world).Take(5).ToList();
        var content = UiScale.S(4);
        // Fixed scaled blocks for the top sections; the optional lines below add height only when
        // their condition holds.
        content += UiScale.S(96);
        content += UiScale.S(84);
        if (EthicsResearchVetoSystem.FindActiveHighRiskTech(world) != null) content += UiScale.S(44);
        // At most three low-mental staff rows, 38 scaled each.
        content += EthicsMandatoryLeaveSystem.GetLowMentalStaff(world).Take(3).Count() * UiScale.S(38);
        content += UiScale.S(48);
        if (world.DClassEthicsApproved) content += UiScale.S(22);
        content += UiText.LineHeight(mid, 20) + UiScale.S(6);
        content += pending.Count * UiScale.S(44);
        // The selected case adds height only while it is still pending.
        var selected = pending.FirstOrDefault(c => c.Id == _selectedEthicsCaseId);
        if (selected != null)
        {
            content += UiScale.S(88);
            if (selected.RequiresHearing)
            {
                // Hearing cases add a 22 header plus 38 per statement; three statements give 22 +
                // 114 = 136 scaled.
                content += UiScale.S(22) + EthicsSystem.GetAvailableStatements(selected).Length * UiScale.S(38);
            }
            if (selected.RequiresHearing)
            {
                if (selected.SelectedStatement.HasValue)
                {
                    // A chosen statement adds one 20-high line.
                    content += UiScale.S(20);
                }
            }
            content += EthicsSystem.GetAvailableResolutions(selected).Length * UiScale.S(38);
        }
        if (resolved.Count > 0)
        {
            // The resolved header is counted only when at least one resolved case exists.
            content += UiScale.S(12) + UiText.LineHeight(mid, 20);
            content += resolved.Count * UiScale.S(32);
        }
        content += UiScale.S(16) + UiText.LineHeight(small, 16);
        return content;
    }

    private void UpdateEthics(Rectangle body, GameWorld world)
    {
        // applyScroll: true so hit rectangles line up with the scrolled content the user sees.
        var layout = BuildEthicsLayout(body, world, applyScroll: true);
        if (_hit.Click(layout.RequestDClassRect))
        {
            // When the request fails, the message tells an existing approval apart from a request
            // still in progress.
            if (EthicsSystem.RequestDClassApproval(world))
                SetStatus("已提交 D 级测试劳务伦理申请。", 4);
            else if (world.DClassEthicsApproved)
                SetStatus("D 级测试劳务已获伦理批准。", 4);
            else
                SetStatus("已有进行中的 D 级伦理申请。", 4);
        }
        // The toggle rectangles are nullable; a null one is skipped, so no click is handled for
        // it.
        if (layout.ToggleDClassRect is { } tl && _hit.Click(tl))
        {
            EthicsSystem.SetDClassLaborEnabled(world, !world.DClassLaborEnabled);
            SetStatus(world.DClassLaborEnabled ? "D 级测试劳务已启用。" : "D 级测试劳务已关闭。", 4);
        }
        if (layout.ToggleVolunteerRect is { } vr && _hit.Click(vr))
        {
            world.DClassTest.VolunteerTestingEnabled = !world.DClassTest.VolunteerTestingEnabled;
            SetStatus(world.DClassTest.VolunteerTestingEnabled ? "编内自愿测试已启用。" : "编内自愿测试已关闭。", 4);
        }
        foreach (var (rect, caseId) in layout.CaseSelectRects)
        {
            // Rows scrolled outside the body cannot be clicked; clicking the selected case again
            // clears the selection.
            if (!IsVisible(body, rect)) continue;
            if (_hit.Click(rect))
                _selectedEthicsCaseId = _selectedEthicsCaseId == caseId ? null : caseId;
        }
        foreach (var (rect, caseId, statement) in layout.StatementRects)
        {
            if (!IsVisible(body, rect)) continue;
            if (_hit.Click(rect) && EthicsSystem.SetHearingStatement(world, caseId, statement))
                SetStatus("已选陈述：" + EthicsSystem.GetStatementLabel(statement), 4);
        }
        foreach (var (rect, caseId, resolution) in layout.ResolutionRects)
        {
            if (!IsVisible(body, rect)) continue;
            if (_hit.Click(rect))
            {
                // A successful resolution clears the selection; on failure a message appears only
                // when a hearing case still has no statement, and other failures leave the status
                // unchanged.
                if (EthicsSystem.ResolveCase(world, caseId, resolution))
                {
                    _selectedEthicsCaseId = null;
                    SetStatus("已回应：" + EthicsSystem.GetResolutionLabel(resolution), 4);
                }
                else
                {
                    var pending = EthicsSystem.GetPendingCases(world).FirstOrDefault(c => c.Id == caseId);
                    if (pending?.RequiresHearing == true && pending.SelectedStatement == null)
                        SetStatus("请先选择听证陈述。", 4);
                }
            }
        }
        // HR confirmation acts on whichever ethics case is currently selected and needs a
        // selection to run.
        if (layout.HrConfirmRect is { } hrr && IsVisible(body, hrr) && _hit.Click(hrr) && _selectedEthicsCaseId != null)
        {
            if (WorkInjuryDeterminationSystem.TryHrConfirm(world, _selectedEthicsCaseId))
                SetStatus("HR 已确认工伤材料。", 4);
            else
                SetStatus("无法确认（案件无效或已确认）。", 4);
        }
        if (layout.AdvisorRequestRect is { } ar && _hit.Click(ar))
        {
            if (EthicsAdvisorSystem.TryRequest(world))
                SetStatus("伦理顾问已驻场。", 4);
            else
                SetStatus("无法申请伦理顾问（须伦理办公室通电且处于调查期或有重案）。", 4);
        }
        if (layout.ResearchVetoRect is { } rv && _hit.Click(rv))
        {
            if (EthicsResearchVetoSystem.TryRequestVeto(world))
                SetStatus("已提请研究伦理否决审查。", 4);
            else
                SetStatus("无进行中的高危研究课题。", 4);
        }

        if (layout.CiBackgroundRect is { } cibg && _hit.Click(cibg))
        {
            if (CiInternalReviewSystem.TryStartBackgroundCheck(world))
                SetStatus("已启动背景复核。", 4);
            else
                SetStatus("无法启动内部审查（冷却/编制/审计不足）。", 4);
        }
        if (layout.CiCommRect is { } cicomm && _hit.Click(cicomm))
        {
            if (CiInternalReviewSystem.TryStartCommMonitoring(world))
                SetStatus("已部署通讯监控。", 4);
            else
                SetStatus("无法启动通讯监控（需安保+工程）。", 4);
        }
        if (layout.CiInterrogationRect is { } ciint && _hit.Click(ciint))
        {
            if (CiInternalReviewSystem.TryOpenInterrogation(world))
                SetStatus("已开启隔离审讯伦理案。", 4);
            else
                SetStatus("无法开启隔离审讯。", 4);
        }
        if (layout.CiPoisonInvestigateRect is { } cipv && _hit.Click(cipv))
        {
            // On failure the system's out message is shown when present, otherwise a default text.
            if (CiSupplyPoisonSystem.TryStartInvestigation(world, out var bg))
                SetStatus("已启动供应链溯源。", 4);
            else
                SetStatus(bg ?? "无法启动溯源。", 4);
        }
        foreach (var (rect, sid) in layout.CiAccuseRects)
        {
            // Only successful accusations report a status; the user then still has to confirm the
            // accusation to close the case.
            if (_hit.Click(rect) && CiInternalReviewSystem.TryAccuse(world, sid))
                SetStatus("已指认嫌疑人，请选择「确认指认」结案。", 4);
        }
        foreach (var (lrect, sid) in layout.LeaveOrderRects)
        {
            if (_hit.Click(lrect))
            {
                // Leave orders target the staff id bound to each clicked row.
                if (EthicsMandatoryLeaveSystem.TryOrderLeave(world, sid))
                    SetStatus("已下达强制休假令。", 4);
                else
                    SetStatus("无法对该人员下达休假。", 4);
            }
        }
    }
}
