/*
 * Draws the personnel tab from the current GameWorld each frame and reads world state without
 * changing it. A two-button toggle at the top chooses between the MTF panel, which DrawMtfPanel
 * draws, and the staffing view. The staffing view shows a horizontally scrolled recruitment pool,
 * hire buttons, quota, morale and policy rows, and then one card per staff member. Every row is
 * placed by advancing one running y coordinate, which starts shifted by _scrollOffset. Each
 * element is drawn only when IsVisible reports it inside the body, but y still advances, so later
 * rows keep their positions while scrolling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.Save;
using System;
using FendeZa.Core.Platform;
using FendeZa.Core.Localization;
using FendeZa.Core.Modding;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    private void DrawPersonnel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        // y starts 4 pixels below the body top and moves up by _scrollOffset, so vertical
        // scrolling shifts every row below it by the same amount.
        int y = body.Y + 4 - _scrollOffset;
        // Splits the width into two equal columns with a scaled gap of 8. For example, a body 408
        // wide at scale 1 gives colW 200, and the MTF button starts at body.X + 208.
        int colW = (body.Width - UiScale.S(8)) / 2;
        var btnStaff = new Rectangle(body.X, y, colW, UiScale.S(30));
        var btnMtf = new Rectangle(body.X + colW + UiScale.S(8), y, colW, UiScale.S(30));
        if (IsVisible(body, btnStaff))
            _ui.DrawButton(sb, fonts, btnStaff, "编制", _hit.Hover(btnStaff), !_personnelMtfMode, true,
                !_personnelMtfMode ? UiTheme.AccentBlue : UiTheme.BgCard);
        if (IsVisible(body, btnMtf))
            _ui.DrawButton(sb, fonts, btnMtf, "特遣队", _hit.Hover(btnMtf), _personnelMtfMode, true,
                _personnelMtfMode ? UiTheme.AccentBlue : UiTheme.BgCard);
        y += UiScale.S(38);

        // In MTF mode only the toggle and the MTF panel are drawn, and the return skips the whole
        // staffing view. y is passed by ref so the panel continues below the toggle.
        if (_personnelMtfMode)
        {
            DrawMtfPanel(sb, fonts, body, world, ref y);
            return;
        }

        // The pool row scrolls sideways by _personnelScrollX, separately from vertical scroll. The
        // hire buttons below reuse poolX, so they move with the pool.
        int poolX = body.X - _personnelScrollX;
        int cardW = UiScale.S(96);
        for (int i = 0; i < world.HrDeep.RecruitmentPool.Count; i++)
        {
            var cand = world.HrDeep.RecruitmentPool[i];
            // Cards sit at a fixed stride of cardW + S(4). At scale 1, card 2 starts at poolX +
            // 200.
            var card = new Rectangle(poolX + i * (cardW + UiScale.S(4)), y, cardW, UiScale.S(56));
            // Off-screen cards are skipped, and y does not change inside this loop, so the whole
            // pool takes a single row.
            if (!IsVisible(body, card)) continue;
            // A candidate counts as hireable only with quota room for its type and a balance that
            // covers the cost. Only the summary text colour shows this; the card itself is drawn
            // the same either way.
            bool canHire = StaffQuotaSystem.CanHire(world, cand.Type) && cand.HireCost <= world.Balance;
            _ui.DrawCard(sb, card, _hit.Hover(card), false);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, cand.Name, new Vector2(card.X + 6, card.Y + 4), UiTheme.TextPrimary);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, TypeLabel(cand.Type), new Vector2(card.X + 6, card.Y + UiScale.S(18)), UiTheme.TextMuted);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, RecruitmentPoolSystem.CandidateSummary(cand), new Vector2(card.X + 6, card.Y + UiScale.S(32)),
                canHire ? UiTheme.AccentGreen : UiTheme.TextMuted);
        }

        // Moves past the 56-high cards plus 4 of spacing, even when the pool is empty.
        y += UiScale.S(60);
        var hireD = new Rectangle(poolX, y, UiScale.S(68), UiScale.S(30));
        // Both the enabled flag and the colour of the D-class button come from
        // PersonnelCommands.CanHire.
        if (IsVisible(body, hireD))
            _ui.DrawButton(sb, fonts, hireD, "D级 +", _hit.Hover(hireD), false, PersonnelCommands.CanHire(world, PersonnelType.DClass),
                PersonnelCommands.CanHire(world, PersonnelType.DClass) ? UiTheme.AccentBlue : UiTheme.TextMuted);
        var hireL = new Rectangle(poolX + UiScale.S(72), y, UiScale.S(80), UiScale.S(30));
        if (IsVisible(body, hireL))
            _ui.DrawButton(sb, fonts, hireL, "契约工+", _hit.Hover(hireL), false, ContractorLaborSystem.CanHire(world),
                ContractorLaborSystem.CanHire(world) ? UiTheme.AccentAmber : UiTheme.TextMuted);
        y += UiScale.S(38);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, $"编制需求 {StaffQuotaSystem.GetTotalStaffRequired(world)} · 宿舍 {StaffQuotaSystem.GetHousedCount(world, false)}/{StaffQuotaSystem.GetHousingCapacity(world, false)}",
            new Vector2(body.X, y), UiTheme.TextMuted);
        y += UiScale.S(18);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, HeadcountAuthorizationSystem.Summary(world) + (HeadcountAuthorizationSystem.IsOverstaffed(world) ? " · 超编警告" : ""),
            new Vector2(body.X, y), HeadcountAuthorizationSystem.IsOverstaffed(world) ? UiTheme.AccentRed : UiTheme.TextSecondary);
        y += UiScale.S(18);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, $"站点士气 {world.SiteMorale:0}（{SiteMoraleSystem.MoraleLabel(world)}）",
            new Vector2(body.X, y), world.SiteMorale < 40 ? UiTheme.AccentRed : world.SiteMorale < 60 ? UiTheme.AccentAmber : UiTheme.AccentGreen);
        y += UiScale.S(18);
        // offerY records the row top before y moves on, so the hover tip that OfferRowTip sets up
        // lines up with this text row.
        int offerY = y;
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "工程组：需在岗工程师", new Vector2(body.X, y), UiTheme.TextMuted);
        OfferRowTip(body.X, offerY, body.Width, UiScale.S(18),
            "设施施工与扩建须工程师处于工作中并在工地附近。");
        y += UiScale.S(18);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, ShiftScheduleSystem.CoverageSummary(world), new Vector2(body.X, y), UiTheme.TextAccent);
        y += UiScale.S(16);
        (fonts.Small ?? fonts.Primary)?.DrawText(sb, "人事深化", new Vector2(body.X, y), UiTheme.TextPrimary);
        y += UiScale.S(20);
        int styleY = y;
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "主管风格：" + FendeZaReputationSystem.GetStyleLabel(world), new Vector2(body.X, y), UiTheme.TextSecondary);
        OfferRowTip(body.X, styleY, body.Width, UiScale.S(16), FendeZaReputationSystem.GetStyleDescription(world));
        y += UiScale.S(18);
        int famW = (body.Width - UiScale.S(8)) / 3;
        // Each button's column comes from its enum value cast to int, not from its array position.
        // famW sets aside width for two S(4) gaps, so three columns fit the body width.
        foreach (var pol in new[] { ("禁止家属", FamilyHousingPolicy.Prohibited), ("限制家属", FamilyHousingPolicy.Restricted), ("允许家属", FamilyHousingPolicy.Permitted) })
        {
            int idx = (int)pol.Item2;
            var btn = new Rectangle(body.X + idx * (famW + UiScale.S(4)), y, famW, UiScale.S(30));
            if (!IsVisible(body, btn)) continue;
            bool sel = world.HrDeep.FamilyHousingPolicy == pol.Item2;
            _ui.DrawButton(sb, fonts, btn, pol.Item1, _hit.Hover(btn), sel, true, sel ? UiTheme.AccentBlue : UiTheme.BgCard);
        }
        y += UiScale.S(38);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, ExpertConsultantSystem.GetStatusLabel(world), new Vector2(body.X, y), UiTheme.TextMuted);
        y += UiScale.S(18);
        // The consultant button and its 34 units of spacing appear only while CanAccept holds;
        // otherwise the rows below move up.
        if (ExpertConsultantSystem.CanAccept(world))
        {
            var expertBtn = new Rectangle(body.X, y, body.Width, UiScale.S(30));
            if (IsVisible(body, expertBtn))
                _ui.DrawButton(sb, fonts, expertBtn, "申请外聘模因顾问", _hit.Hover(expertBtn), false, true, UiTheme.AccentGreen);
            y += UiScale.S(34);
        }
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, RecruitmentPoolSystem.PoolSummary(world), new Vector2(body.X, y), UiTheme.TextMuted);
        y += UiScale.S(18);
        var refresh = new Rectangle(body.X, y, body.Width, UiScale.S(30));
        // The label carries a fixed price in its text, while CanManualRefresh alone decides the
        // enabled state and colour.
        if (IsVisible(body, refresh))
            _ui.DrawButton(sb, fonts, refresh, "刷新招募池（¥3,000）", _hit.Hover(refresh), false,
                RecruitmentPoolSystem.CanManualRefresh(world), RecruitmentPoolSystem.CanManualRefresh(world) ? UiTheme.AccentBlue : UiTheme.TextMuted);
        y += UiScale.S(34);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, PersonnelFileClassificationSystem.SiteSummary(world), new Vector2(body.X, y), UiTheme.TextAccent);
        y += UiScale.S(18);
        var shiftBtn = new Rectangle(body.X, y, body.Width, UiScale.S(26));
        // The button shows as selected and switches its label according to AutoShiftRotation.
        if (IsVisible(body, shiftBtn))
            _ui.DrawButton(sb, fonts, shiftBtn, world.AutoShiftRotation ? "自动轮班：开" : "自动轮班：关",
                _hit.Hover(shiftBtn), world.AutoShiftRotation, true, UiTheme.AccentBlue);
        y += UiScale.S(30);

        // Each staff card is 84 high with a stride of 88. Cards out of view still advance y, so a
        // visible card's position depends on its index in world.Personnel.
        foreach (var staff in world.Personnel)
        {
            var card = new Rectangle(body.X, y, body.Width, UiScale.S(84));
            if (!IsVisible(body, card)) { y += UiScale.S(88); continue; }
            _ui.DrawCard(sb, card, _hit.Hover(card), false);
            (fonts.Small ?? fonts.Primary)?.DrawText(sb, staff.Name, new Vector2(body.X + 12, card.Y + UiScale.S(8)), UiTheme.TextPrimary);
            _ui.DrawBadge(sb, fonts, new Vector2(body.X + 12, card.Y + UiScale.S(28)), TypeLabel(staff.Type), TypeColor(staff.Type));
            string spec = StaffSpecializationSystem.StaffTagLabel(staff);
            // Optional tags such as specialization, trauma and cross-floor status are drawn only
            // when their label is non-empty, each at its own fixed x offset on the same line.
            if (!string.IsNullOrEmpty(spec))
                _ui.DrawBadge(sb, fonts, new Vector2(body.X + UiScale.S(72), card.Y + UiScale.S(28)), spec, UiTheme.AccentPurple);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, StateLabel(staff.State), new Vector2(body.X + UiScale.S(120), card.Y + UiScale.S(32)), UiTheme.TextMuted);
            string trauma = TraumaChainSystem.TraumaLabel(staff);
            if (!string.IsNullOrEmpty(trauma))
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, trauma, new Vector2(body.X + UiScale.S(180), card.Y + UiScale.S(32)), UiTheme.AccentRed);
            string xf = CrossFloorDeploymentSystem.CrossFloorLabel(world, staff);
            if (!string.IsNullOrEmpty(xf))
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, xf, new Vector2(body.X + UiScale.S(260), card.Y + UiScale.S(32)), UiTheme.AccentAmber);
            if (staff.IsContractor)
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "契约工", new Vector2(body.X + UiScale.S(340), card.Y + UiScale.S(32)), UiTheme.AccentAmber);
            // MTF operatives and candidates show a percentage at x 120 instead of a
            // shift label at x 12: training progress for candidates, readiness for operatives.
            if (staff.Type is PersonnelType.Mtf or PersonnelType.MtfCandidate)
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, staff.Type == PersonnelType.MtfCandidate ? $"训练 {staff.MtfTrainingProgress:0}%" : $"就绪 {staff.MtfReadiness:0}%", new Vector2(body.X + UiScale.S(120), card.Y + UiScale.S(48)), UiTheme.TextAccent);
            else
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, ShiftScheduleSystem.ShiftLabel(staff.AssignedShift), new Vector2(body.X + UiScale.S(12), card.Y + UiScale.S(48)), UiTheme.TextSecondary);
            // The need bars fill the card width minus S(24) of margin, below the shift or MTF
            // line.
            DrawPersonnelNeedBars(sb, body.X + 12, card.Y + UiScale.S(60), body.Width - UiScale.S(24), staff);
            y += UiScale.S(88);
        }
    }
}
