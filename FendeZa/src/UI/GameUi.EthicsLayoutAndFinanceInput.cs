/*
 * Builds the click targets for the ethics panel and applies clicks on the finance panel to the
 * game world. BuildEthicsLayout walks a running y coordinate down the panel body. It reserves a
 * scaled rectangle for each control the current world state calls for, and tags each rectangle
 * with the staff member, case, statement or resolution it acts on. UpdateFinance rebuilds the
 * finance layout with scrolling applied and runs the waterfall update. It then hit-tests each
 * rectangle with _hit.Click, calls the matching system and reports the outcome through SetStatus
 * for four seconds. Both methods read or change state shared across the class, such as
 * _scrollOffset, _selectedEthicsCaseId, _blackMarketGoods and _mcdGoodsIndex.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FontStashSharp;
using FendeZa.Core.Modding;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.ChaosInsurgency;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;
using FendeZa.Core.MarshallCarter;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Sections are stacked strictly in order, so each rectangle's position depends on every
    /// section above it. Adding, removing or resizing a section moves all later rectangles.
    /// applyScroll decides whether the rectangles are shifted by the current scroll offset.
    /// </summary>
    private EthicsLayout BuildEthicsLayout(Rectangle body, GameWorld world, bool applyScroll)
    {
        // Start 4 scaled pixels below the body top, less the scroll offset when requested. For
        // example, with body.Y 100, a scale of 1 and _scrollOffset 30, y starts at 74.
        int y = body.Y + UiScale.S(4) - (applyScroll ? _scrollOffset : 0);
        int w = body.Width;
        var layout = new EthicsLayout { StartY = y, RequestDClassRect = Rectangle.Empty };

        // Skip 96 scaled pixels of header space before the first control.
        y += UiScale.S(96);
        // The advisor button appears when a request is possible or an advisor is already active.
        // It sits 18 pixels below y, and the section takes 62 pixels in total. Without it, only a
        // 22-pixel gap is reserved.
        if (EthicsAdvisorSystem.CanRequest(world) || world.HrDeep.EthicsAdvisor.Active)
        {
            layout.AdvisorRequestRect = new Rectangle(body.X, y + UiScale.S(18), w, UiScale.S(36));
            y += UiScale.S(62);
        }
        else
        {
            y += UiScale.S(22);
        }

        // The veto button is reserved only while a high-risk technology is active.
        if (EthicsResearchVetoSystem.FindActiveHighRiskTech(world) != null)
        {
            layout.ResearchVetoRect = new Rectangle(body.X, y, w, UiScale.S(36));
            y += UiScale.S(44);
        }

        // The three CI buttons sit at offsets 40, 76 and 112, each 32 tall and spaced 36 apart.
        // The poison button at 148 exists only when a poison is active, which makes y advance by
        // 192 instead of 156, an extra 36.
        layout.CiBackgroundRect = new Rectangle(body.X, y + UiScale.S(40), w, UiScale.S(32));
        layout.CiCommRect = new Rectangle(body.X, y + UiScale.S(76), w, UiScale.S(32));
        layout.CiInterrogationRect = new Rectangle(body.X, y + UiScale.S(112), w, UiScale.S(32));
        if (world.CiInsurgency.ActivePoison != null)
        {
            layout.CiPoisonInvestigateRect = new Rectangle(body.X, y + UiScale.S(148), w, UiScale.S(32));
            y += UiScale.S(192);
        }
        else
        {
            y += UiScale.S(156);
        }

        // At most three low-mental-health staff get a leave-order button. Each button is 34 tall
        // on a 38-pixel step and keyed by the staff Id.
        foreach (StaffMember staff in EthicsMandatoryLeaveSystem.GetLowMentalStaff(world).Take(3))
        {
            layout.LeaveOrderRects.Add((new Rectangle(body.X, y, w, UiScale.S(34)), staff.Id));
            y += UiScale.S(38);
        }

        // Once D-class ethics is approved, two toggles replace the request button, so this section
        // takes 96 pixels instead of 48.
        if (world.DClassEthicsApproved)
        {
            layout.ToggleDClassRect = new Rectangle(body.X, y, w, UiScale.S(36));
            y += UiScale.S(48);
            layout.ToggleVolunteerRect = new Rectangle(body.X, y, w, UiScale.S(36));
            y += UiScale.S(48);
        }
        else
        {
            layout.RequestDClassRect = new Rectangle(body.X, y, w, UiScale.S(36));
            y += UiScale.S(48);
        }

        y += UiScale.S(22);
        // Pending cases are listed earliest deadline first. OrderBy is stable, so cases with equal
        // deadlines keep the order GetPendingCases returned.
        var pending = EthicsSystem.GetPendingCases(world)
            .OrderBy(c => c.DeadlineMinute)
            .ToList();
        foreach (EthicsCase item in pending)
        {
            layout.CaseSelectRects.Add((new Rectangle(body.X, y, w, UiScale.S(40)), item.Id));
            y += UiScale.S(44);
        }

        // The selection is looked up only among pending cases. If _selectedEthicsCaseId names a
        // case that is no longer pending, no detail controls are built.
        EthicsCase? selected = pending.FirstOrDefault(c => c.Id == _selectedEthicsCaseId);
        if (selected != null)
        {
            // Reserve 88 pixels for the selected case's detail text before its controls.
            y += UiScale.S(88);
            if (selected.RequiresHearing)
            {
                // Hearing cases list one button per available statement, each keyed by both the
                // case Id and the statement.
                foreach (EthicsHearingStatement statement in EthicsSystem.GetAvailableStatements(selected))
                {
                    layout.StatementRects.Add((new Rectangle(body.X, y, w, UiScale.S(34)), selected.Id, statement));
                    y += UiScale.S(38);
                }

                // A chosen statement gets 22 extra pixels below the statement list.
                if (selected.SelectedStatement.HasValue)
                {
                    y += UiScale.S(22);
                }
            }

            // The HR confirmation button appears only for work-injury cases that HR has not yet
            // confirmed.
            if (selected.Type == EthicsCaseType.WorkInjuryDetermination &&
                !WorkInjuryDeterminationSystem.IsHrConfirmed(selected.Id))
            {
                layout.HrConfirmRect = new Rectangle(body.X, y, w, UiScale.S(34));
                y += UiScale.S(38);
            }

            if (selected.Type == EthicsCaseType.CiInfiltrationReview)
            {
                // Up to six eligible staff are offered as suspects, followed by an 8-pixel gap.
                foreach (StaffMember suspect in CiHelper.EligibleStaff(world).Take(6))
                {
                    layout.CiAccuseRects.Add((new Rectangle(body.X, y, w, UiScale.S(32)), suspect.Id));
                    y += UiScale.S(36);
                }

                y += UiScale.S(8);
            }

            // showResolutions only affects spacing here: a rectangle is added for every resolution
            // either way. When a statement is selected, each resolution gets 14 extra pixels above
            // it. For example, two resolutions after a chosen statement advance y by 2 × (14 + 38)
            // = 104.
            bool showResolutions = !selected.RequiresHearing || selected.SelectedStatement.HasValue;
            foreach (EthicsResolution resolution in EthicsSystem.GetAvailableResolutions(selected))
            {
                if (showResolutions)
                {
                    if (selected.SelectedStatement.HasValue)
                    {
                        y += UiScale.S(14);
                    }
                }

                layout.ResolutionRects.Add((new Rectangle(body.X, y, w, UiScale.S(34)), selected.Id, resolution));
                y += UiScale.S(38);
            }
        }

        return layout;
    }

    /// <summary>
    /// The layout is rebuilt on every call with scrolling applied, so the hit rectangles follow the
    /// current scroll position. Every handler below is checked in turn within the same call.
    /// </summary>
    private void UpdateFinance(Rectangle body, GameWorld world)
    {
        FinanceLayout layout = BuildFinanceLayout(body, world, true);
        UpdateFinanceWaterfall(layout, world);

        foreach ((Rectangle rect, RationLevel level) in layout.RationRects)
        {
            if (_hit.Click(rect))
            {
                // The ration level is assigned directly, with no system call or validation.
                world.Logistics.RationLevel = level;
                SetStatus($"口粮配给：{RationLevelSystem.GetLabel(level)}", 4f);
            }
        }

        foreach ((Rectangle rect, Scp914OutputTarget target) in layout.Scp914Rects)
        {
            if (_hit.Click(rect))
            {
                // The previous target is kept so that OnTargetChanged runs only on a real change.
                // Clicking the current target again only refreshes the status text.
                Scp914OutputTarget previous = world.Logistics.Scp914Target;
                world.Logistics.Scp914Target = target;
                if (previous != target)
                {
                    Scp914ApprovalSystem.OnTargetChanged(world, target);
                }

                SetStatus($"SCP-914 产出倾向：{Scp914OutputSystem.GetTargetLabel(target)}", 4f);
            }
        }

        // Buttons with an Empty rectangle are skipped before hit-testing. Because of
        // short-circuiting, the Try call runs only when the button was clicked, and the status
        // appears only if signing succeeded.
        if (layout.Scp914EthicsRect != Rectangle.Empty &&
            _hit.Click(layout.Scp914EthicsRect) &&
            Scp914ApprovalSystem.TrySignEthics(world))
        {
            SetStatus("伦理委员会已签署 914 运行许可。", 4f);
        }

        if (layout.Scp914ResearchRect != Rectangle.Empty &&
            _hit.Click(layout.Scp914ResearchRect) &&
            Scp914ApprovalSystem.TrySignResearch(world))
        {
            SetStatus("科研主管已签署 914 运行许可。", 4f);
        }

        foreach ((Rectangle rect, Scp914Dial dial) in layout.Scp914DialRects)
        {
            if (_hit.Click(rect))
            {
                // Unlike the output target, OnDialChanged is called on every dial click, even when
                // the same dial is chosen again.
                world.Logistics.Scp914Dial = dial;
                Scp914ApprovalSystem.OnDialChanged(world, dial);
                SetStatus($"SCP-914 档位：{Scp914OutputSystem.GetDialLabel(dial)}", 4f);
            }
        }

        if (layout.Scp914VeryFineO5Rect != Rectangle.Empty &&
            _hit.Click(layout.Scp914VeryFineO5Rect) &&
            Scp914ApprovalSystem.TryApproveVeryFineO5(world))
        {
            SetStatus("O5 已批准 Very Fine 批次。", 4f);
        }

        foreach ((Rectangle rect, Scp294RecipeId recipe) in layout.Scp294RecipeRects)
        {
            // The order is placed only on a click. A failed TryPlaceOrder leaves no status
            // message.
            if (_hit.Click(rect) && Scp294OrderSystem.TryPlaceOrder(world, recipe))
            {
                SetStatus($"294 订单：{Scp294OrderSystem.GetRecipeLabel(recipe)}", 4f);
            }
        }

        if (layout.Scp294ResearchRect != Rectangle.Empty &&
            _hit.Click(layout.Scp294ResearchRect) &&
            Scp294OrderSystem.TryApproveResearch(world))
        {
            SetStatus("294 科研已签。", 4f);
        }

        if (layout.Scp294EthicsRect != Rectangle.Empty &&
            _hit.Click(layout.Scp294EthicsRect) &&
            Scp294OrderSystem.TryApproveEthics(world))
        {
            SetStatus("294 伦理已签。", 4f);
        }

        foreach ((Rectangle rect, Scp500Policy policy) in layout.Scp500Rects)
        {
            if (_hit.Click(rect))
            {
                world.Logistics.Scp500Policy = policy;
                SetStatus($"SCP-500 政策：{Scp500AllocationSystem.GetPolicyLabel(policy)}", 4f);
            }
        }

        foreach ((Rectangle rect, int cost) in layout.Scp261CoinRects)
        {
            // Each coin button carries its own cost from the layout. A new Random is created for
            // every vend attempt, and nothing is reported when vending fails.
            if (_hit.Click(rect) && Scp261VendingSystem.TryVend(world, cost, new Random()))
            {
                SetStatus($"261 投币 ¥{cost} 出货", 4f);
            }
        }

        if (layout.Scp261ReviewRect != Rectangle.Empty &&
            _hit.Click(layout.Scp261ReviewRect) &&
            Scp261VendingSystem.TryReviewProduct(world))
        {
            SetStatus("261 产物已审查", 4f);
        }

        if (layout.Scp207ResearchRect != Rectangle.Empty &&
            _hit.Click(layout.Scp207ResearchRect) &&
            Scp207ColaSystem.TrySignResearch(world))
        {
            SetStatus("207 科研签批", 4f);
        }

        if (layout.Scp207EthicsRect != Rectangle.Empty &&
            _hit.Click(layout.Scp207EthicsRect) &&
            Scp207ColaSystem.TrySignEthics(world))
        {
            SetStatus("207 伦理签批", 4f);
        }

        foreach ((Rectangle rect, Scp1875SteamSpeed speed) in layout.Scp1875SteamRects)
        {
            if (_hit.Click(rect) && Scp1875ChessMailSystem.TrySetSteamSpeed(world, speed))
            {
                SetStatus($"1875 蒸汽：{Scp1875ChessMailSystem.GetSpeedLabel(speed)}", 4f);
            }
        }

        if (layout.Scp1875FullSpeedRect != Rectangle.Empty &&
            _hit.Click(layout.Scp1875FullSpeedRect))
        {
            // A click first tries the ethics approval. Only if that returns false does it try to
            // switch the steam speed to Full, so one click does at most one of the two.
            if (Scp1875ChessMailSystem.TryApproveFullSpeed(world))
            {
                SetStatus("1875 Full 伦理批准", 4f);
            }
            else if (Scp1875ChessMailSystem.TrySetSteamSpeed(world, Scp1875SteamSpeed.Full))
            {
                SetStatus("1875 全速运转", 4f);
            }
        }

        foreach ((Rectangle rect, int index) in layout.Scp1875ChessRects)
        {
            if (_hit.Click(rect) && Scp1875ChessMailSystem.TryAnswerChess(world, index))
            {
                // Index 0 maps to A and 1 to B; any other index is shown as C.
                string option = index switch
                {
                    0 => "A",
                    1 => "B",
                    _ => "C"
                };
                SetStatus($"1875 棋局应答：{option}", 4f);
            }
        }

        if (layout.Scp198RescueRect != Rectangle.Empty &&
            _hit.Click(layout.Scp198RescueRect) &&
            Scp198DoorSystem.TryLaunchRescue(world))
        {
            SetStatus("198 MTF 搜救已派遣", 4f);
        }

        if (layout.Scp1162VaultRect != Rectangle.Empty &&
            _hit.Click(layout.Scp1162VaultRect) &&
            Scp1162MirrorSystem.TryVaultAll(world))
        {
            SetStatus("1162 伸出物已收入 vault", 4f);
        }

        if (layout.Scp109ToggleRect != Rectangle.Empty &&
            _hit.Click(layout.Scp109ToggleRect) &&
            Scp109CanteenSystem.TryToggleSupplement(world))
        {
            SetStatus(Scp109CanteenSystem.GetStatusLabel(world), 4f);
        }

        foreach ((Rectangle rect, Scp135Frequency frequency) in layout.Scp135FreqRects)
        {
            if (_hit.Click(rect) && Scp135MusicLightSystem.TrySetFrequency(world, frequency))
            {
                SetStatus($"135 光频：{Scp135MusicLightSystem.GetFrequencyLabel(frequency)}", 4f);
            }
        }

        if (layout.Scp398AddGuestRect != Rectangle.Empty &&
            _hit.Click(layout.Scp398AddGuestRect))
        {
            // The first candidate, in personnel order, is a non-evacuated D-class who is not
            // already a tea guest. If no one qualifies or TryAddGuest fails, no message is shown.
            StaffMember? candidate = world.Personnel.FirstOrDefault(p =>
                !p.Evacuated &&
                p.Type == PersonnelType.DClass &&
                !world.Scp398.TeaGuests.Any(g => g.PersonId == p.Id));
            if (candidate != null && Scp398TeaServiceSystem.TryAddGuest(world, candidate.Id, false))
            {
                SetStatus($"398 茶叙：已添加 {candidate.Name}", 4f);
            }
        }

        if (layout.Scp398ClearGuestsRect != Rectangle.Empty &&
            _hit.Click(layout.Scp398ClearGuestsRect))
        {
            // The guest list is cleared directly on the world state, with no system call.
            world.Scp398.TeaGuests.Clear();
            SetStatus("398 茶叙名单已清空", 4f);
        }

        if (layout.Scp102RescueRect != Rectangle.Empty &&
            _hit.Click(layout.Scp102RescueRect) &&
            Scp102ApartmentSystem.TryLaunchRescue(world))
        {
            SetStatus("102 MTF 搜救已派遣", 4f);
        }

        if (layout.AirdropRect != Rectangle.Empty &&
            _hit.Click(layout.AirdropRect))
        {
            if (EmergencyAirdropSystem.TryRequest(world))
            {
                SetStatus("O5 已批准紧急空投。", 4f);
            }
            else
            {
                SetStatus(EmergencyAirdropSystem.GetUnavailableReason(world), 4f);
            }
        }

        if (layout.BlackMarketRect != Rectangle.Empty &&
            _hit.Click(layout.BlackMarketRect))
        {
            // The goods type advances before the purchase, so each click tries the next of the
            // three goods, wrapping from 2 back to 0. This relies on the BlackMarketGoods values
            // being numbered 0 to 2.
            _blackMarketGoods = (BlackMarketGoods)(((int)_blackMarketGoods + 1) % 3);
            if (BlackMarketSystem.TryPurchase(world, _blackMarketGoods))
            {
                SetStatus($"黑市采购完成：{BlackMarketSystem.GetGoodsLabel(_blackMarketGoods)}", 4f);
            }
            else
            {
                SetStatus(BlackMarketSystem.GetUnavailableReason(world), 4f);
            }
        }

        if (layout.McdContactRect != Rectangle.Empty &&
            _hit.Click(layout.McdContactRect))
        {
            var pending = world.MarshallCarter.PendingEntries;
            // With no pending entries, the modulo below would divide by zero, so the empty case is
            // handled first.
            if (pending.Count == 0)
            {
                SetStatus("当前无待处理 MC&D 目录。", 4f);
            }
            else
            {
                // The index advances before use and wraps by the current count, which keeps it in
                // range even if the list has shrunk. For example, with index 0 and three entries,
                // entry 1 is tried, then 2, then 0.
                _mcdGoodsIndex = (_mcdGoodsIndex + 1) % pending.Count;
                McdCatalogGoods goods = pending[_mcdGoodsIndex].Goods;
                if (McdTradeSystem.TryAcceptFromFinance(world, goods, out string? mcdMessage))
                {
                    SetStatus($"MC&D 交易完成：{McdTradeSystem.GetGoodsLabel(goods)}", 4f);
                }
                else
                {
                    // Fall back to a generic message when the trade system gives no reason.
                    SetStatus(mcdMessage ?? "无法交易。", 4f);
                }
            }
        }

        if (layout.AuditInvestigateRect != Rectangle.Empty &&
            _hit.Click(layout.AuditInvestigateRect))
        {
            if (InventoryAuditDiscrepancySystem.TryStartInvestigation(world))
            {
                SetStatus("安保与财务联合调查已启动。", 4f);
            }
            else
            {
                SetStatus(InventoryAuditDiscrepancySystem.GetUnavailableReason(world), 4f);
            }
        }

        if (layout.AuditWriteOffRect != Rectangle.Empty &&
            _hit.Click(layout.AuditWriteOffRect))
        {
            if (InventoryAuditDiscrepancySystem.TryWriteOff(world))
            {
                SetStatus("库存账实已强行核销。", 4f);
            }
            else
            {
                SetStatus(InventoryAuditDiscrepancySystem.GetUnavailableReason(world), 4f);
            }
        }

        if (layout.InsuranceSwitchRect != Rectangle.Empty &&
            _hit.Click(layout.InsuranceSwitchRect))
        {
            if (InsuranceClaimsSystem.TrySwitchPolicy(world))
            {
                SetStatus(
                    $"保险策略：{InsuranceClaimsSystem.GetPolicyLabel(world.Finance.InsurancePolicy)}",
                    4f);
            }
            else
            {
                // Any failure of TrySwitchPolicy is reported as the cooldown message.
                SetStatus("保险策略切换冷却中。", 4f);
            }
        }

        if (layout.InsuranceSubmitRect != Rectangle.Empty &&
            _hit.Click(layout.InsuranceSubmitRect))
        {
            if (InsuranceClaimsSystem.TrySubmitClaims(world))
            {
                SetStatus("理赔批次已提交。", 4f);
            }
            else
            {
                // Any failure of TrySubmitClaims gets the same message, which covers both a short
                // balance and no pending claims.
                SetStatus("无法提交理赔（余额不足或无待赔项）。", 4f);
            }
        }

        if (layout.AppealSubmitRect != Rectangle.Empty &&
            _hit.Click(layout.AppealSubmitRect))
        {
            if (PerformanceAppealSystem.TrySubmit(world))
            {
                SetStatus("绩效申诉材料已提交。", 4f);
            }
            else
            {
                SetStatus(PerformanceAppealSystem.GetUnavailableReason(world), 4f);
            }
        }

        foreach ((Rectangle rect, ResearchSponsorshipDepartment dept) in layout.SponsorshipRects)
        {
            if (_hit.Click(rect))
            {
                // Each sponsorship button is tied to one department, and any failure shows the
                // same generic message.
                if (ResearchSponsorshipSystem.TryAccept(world, dept))
                {
                    SetStatus(
                        $"已签约 {ResearchSponsorshipSystem.GetDepartmentLabel(dept)}。",
                        4f);
                }
                else
                {
                    SetStatus("无法签约研究赞助协议。", 4f);
                }
            }
        }

        if (layout.CollaborationAcceptRect != Rectangle.Empty &&
            _hit.Click(layout.CollaborationAcceptRect))
        {
            if (CollaborativeResearchSystem.TryAccept(world))
            {
                SetStatus("已签署外部协作研究协议。", 4f);
            }
            else
            {
                SetStatus("无法接受协作研究邀约。", 4f);
            }
        }

        if (layout.CollaborationTerminateRect != Rectangle.Empty &&
            _hit.Click(layout.CollaborationTerminateRect))
        {
            if (CollaborativeResearchSystem.TryTerminate(world))
            {
                SetStatus("外部协作研究协议已终止。", 4f);
            }
            else
            {
                SetStatus("当前无生效中的协作协议。", 4f);
            }
        }

        // This rectangle and the alternative-testing toggle come from class fields, not from the
        // finance layout. They are hit-tested with whatever rectangle was last stored there.
        if (_riotSuppressRect != Rectangle.Empty &&
            _hit.Click(_riotSuppressRect))
        {
            if (DClassRiotSystem.TryDeploySuppression(world))
            {
                SetStatus("安保镇压部署已执行。", 4f);
            }
            else
            {
                // Every failure of TryDeploySuppression is reported as needing at least two
                // on-duty guards.
                SetStatus("镇压需要至少 2 名当班安保。", 4f);
            }
        }

        if (_altTestToggleRect != Rectangle.Empty &&
            _hit.Click(_altTestToggleRect))
        {
            // The flag is flipped directly on the world state, and the status text reflects its
            // new value.
            world.DClassTest.AlternativeTestingEnabled = !world.DClassTest.AlternativeTestingEnabled;
            SetStatus(world.DClassTest.AlternativeTestingEnabled
                ? "远程替身测试已启用。"
                : "远程替身测试已关闭。", 4f);
        }
    }
}
