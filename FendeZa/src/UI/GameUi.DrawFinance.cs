/*
 * Draws the scrolling finance panel in one top-to-bottom pass. A local y cursor starts shifted by
 * _scrollOffset and is passed by ref into row helpers, each of which advances it. The sections run
 * in a fixed order: difficulty banner, balance card, income and audit modifiers, operation score,
 * projected and actual expenses, waterfall, project budgets, a collapsible deep-finance status
 * list, action buttons, resources and D-class state, then logistics policies and per-anomaly
 * controls. Most clickable rectangles come from BuildFinanceLayout rather than from y, and y is
 * resynced to their bottoms; two rects are computed here and kept in fields. Text draws fall back
 * to the Primary font and are skipped when no font exists, while y still advances, so the layout
 * height does not depend on which fonts are loaded.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.MarshallCarter;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.RegionalNetwork;
using FendeZa.Core.Simulation;
namespace FendeZa.UI;
/// <summary>经济面板。</summary>
public sealed partial class GameUi
{
    /// <summary>
    /// Renders into body with no return value. Apart from drawing, it writes only
    /// _altTestToggleRect, _riotSuppressRect and the collapse flags passed by ref to
    /// DrawCollapseHeader. Sections stack in a fixed order, so adding a row anywhere pushes
    /// everything below it down.
    /// </summary>
    private void DrawFinance(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world)
    {
        // Subtracting _scrollOffset moves the whole stack upward. With body.Y = 100, S(4) = 4 and
        // an offset of 250, the first row starts at y = -146, and rows above the body are drawn
        // off its top.
        int y = body.Y + UiScale.S(4) - _scrollOffset;
        // The three banners are mutually exclusive and checked in priority order: KeterDirector,
        // then Archivist, then the daily-challenge flag. A Keter game with daily challenge enabled
        // shows only the Keter banner. When none applies, no space is reserved.
        if (world.Difficulty.Preset == DifficultyPreset.KeterDirector)
        {
            // The Tiny font is preferred, with Primary as fallback. The property pattern binds
            // only a non-null font, so with both null the text is skipped, but the advance below
            // still happens.
            if ((fonts.Tiny ?? fonts.Primary) is { } kt)
                kt.DrawText(
                    sb,
                    "Keter 主管 · 拨款 −15%",
                    new Vector2(body.X, y),
                    UiTheme.AccentAmber);
            // Each banner reserves the same 22 scaled units, so the balance card starts at the
            // same offset whichever banner is shown.
            y += UiScale.S(22);
        }
        else if (world.Difficulty.Preset == DifficultyPreset.Archivist)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } ar)
                ar.DrawText(
                    sb,
                    "档案员模式 · 叙事增强",
                    new Vector2(body.X, y),
                    UiTheme.AccentBlue);
            y += UiScale.S(22);
        }
        else if (world.Difficulty.DailyChallengeEnabled)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } dc)
                dc.DrawText(
                    sb,
                    $"每日挑战 · seed {world.Difficulty.GameSeed}",
                    new Vector2(body.X, y),
                    UiTheme.AccentPurple);
            y += UiScale.S(22);
        }

        // w is the full body width and is reused as the row width for every helper and separator
        // below.
        int w = body.Width;
        // The balance card is a 72-unit panel with the caption near its top and the large figure
        // below it. The 84-unit advance after it leaves a 12-unit gap before the income rows.
        _ui.DrawPanel(
            sb,
            new Rectangle(body.X, y, w, UiScale.S(72)),
            UiTheme.BgCard);
        // The caption and amount use an unscaled 14-pixel left inset, while vertical offsets are
        // scaled. The same 14 inset recurs for most indented text lines.
        if ((fonts.Tiny ?? fonts.Primary) is { } fl)
            fl.DrawText(
                sb,
                "当前余额",
                new Vector2(body.X + 14, y + UiScale.S(10)),
                UiTheme.TextMuted);
        // The title font falls back to Body, then to Primary, so the balance still appears when no
        // title font is loaded.
        if ((fonts.Title ?? fonts.Body ?? fonts.Primary) is { } fv)
            fv.DrawText(
                sb,
                $"¥{world.Balance:N0}",
                new Vector2(body.X + 14, y + UiScale.S(28)),
                UiTheme.AccentGreen);
        y += UiScale.S(84);

        // Both snapshots are computed once per draw. Several rows read them further down,
        // including the research estimate near the end of the panel.
        IncomeBreakdown income = IncomeBreakdownSystem.GetBreakdown(world);
        FacilityOperationScore score = FacilityOperationScore.Evaluate(world);

        // The row top is captured before DrawFinanceRow advances y, so the tip registered next is
        // anchored to the row just drawn, not the one after it. The same capture pattern is used
        // for resRy, expRy and netRy.
        int incRy = y;
        DrawFinanceRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "基金会拨款（月合计）",
            world.MonthlyIncome,
            UiTheme.AccentGreen,
            bold: false);
        // This tip spans the full width and a 22-unit height to match a main row. Tips on detail
        // lines use 16.
        OfferRowTip(
            body.X,
            incRy,
            w,
            UiScale.S(22),
            "月合计含周补给与月绩效；绩效再按审计系数加减。上限 ¥1,000,000。");
        // The weekly, monthly-grant and breakdown detail rows are always drawn, even when the
        // value is zero, so this block has a fixed height.
        DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "  周补给款（单次）", world.WeeklyIncome);
        DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "  月绩效拨款（单次）", world.MonthlyGrant);
        DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "  基础绩效池", income.BaseGrant);
        DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "  收容加成", income.ContainmentBonus);
        DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "  观察加成", income.ObservationBonus);
        // The research quota row's top is captured so its tip can explain how the quota is
        // estimated.
        int resRy = y;
        DrawFinanceDetailRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "  研究配额加成",
            income.ResearchQuotaBonus);
        OfferRowTip(
            body.X,
            resRy,
            w,
            UiScale.S(16),
            "研究配额按收容研究与实验室在研项目的月产出估算。");
        // The supply bonus and penalty rows appear only for strictly positive amounts. A zero or
        // negative value leaves neither a row nor a gap.
        if (income.SupplyBonus > 0m)
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  物资库存加成（月）",
                income.SupplyBonus);
        // The penalty is held as a positive amount and negated here so the row reads as a
        // deduction; a penalty of 5000 is passed as -5000.
        if (income.Penalty > 0m)
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  拨款下调（月）",
                -income.Penalty);
        // When the cap flag is set, a warning line with its own tip is inserted. The tip is
        // anchored at the current y, before the line-height advance, so it covers this line.
        if (income.IncomeCapped)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } cap)
                cap.DrawText(
                    sb,
                    "  已达月拨款上限",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            // The tip text repeats the ¥1,000,000 ceiling also quoted in the monthly-total tip
            // above; it is fixed text, not computed from world.
            OfferRowTip(
                body.X,
                y,
                w,
                UiScale.S(16),
                "基金会月拨款上限为 ¥1,000,000。");
            // UiText.LineHeight is given the font and a fallback value. Every text line in this
            // method advances y through such a call rather than by a fixed pixel count.
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 18);
        }

        // The audit multiplier line is always shown. Its label and colour both derive from
        // SiteAuditRating, through AuditSystem and AuditColor.
        if ((fonts.Tiny ?? fonts.Primary) is { } af)
            af.DrawText(
                sb,
                $"  × 审计 {AuditSystem.GetIncomeMultiplierLabel(world.SiteAuditRating)}",
                new Vector2(body.X + 14, y),
                AuditColor(world.SiteAuditRating));
        // The tip states the thresholds in words only. The actual multiplier comes from
        // AuditSystem, so the label and this text can differ if that system changes.
        OfferRowTip(
            body.X,
            y,
            w,
            UiScale.S(16),
            "审计≥80 拨款约 +8%；＜50 约 −15%。悬停各行可看更多口径。");
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 18);
        // The foundation review and headquarters audit lines are independent: either, both or
        // neither can appear, each adding one line.
        if (AuditSystem.IsUnderFoundationReview(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } frev)
                frev.DrawText(
                    sb,
                    "  × 审查中 −8%",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 18);
        }
        // The red headquarters line uses the team's live status label as its tip, so the tip text
        // follows the team's current state.
        if (HeadquartersAuditTeamSystem.IsActive(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } haud)
                haud.DrawText(
                    sb,
                    "  × 总部审计 · 申诉暂停",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentRed);
            OfferRowTip(
                body.X,
                y,
                w,
                UiScale.S(16),
                HeadquartersAuditTeamSystem.GetStatusLabel(world));
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 18);
        }
        // A small gap separates the income block from the operation score.
        y += UiScale.S(8);
        // The total score colour switches at 70: a score of 69 draws amber, and 70 or above draws
        // green.
        DrawFinanceRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "设施运营评分",
            score.TotalScore,
            score.TotalScore >= 70 ? UiTheme.AccentGreen : UiTheme.AccentAmber);
        // The six sub-scores are drawn through DrawFinanceScoreRow in a fixed order under the
        // total, with two-space indents in their labels marking them as children.
        DrawFinanceScoreRow(sb, fonts, body.X, ref y, w, "  审计", score.AuditScore);
        DrawFinanceScoreRow(sb, fonts, body.X, ref y, w, "  电力", score.PowerScore);
        DrawFinanceScoreRow(sb, fonts, body.X, ref y, w, "  收容", score.ContainmentScore);
        DrawFinanceScoreRow(sb, fonts, body.X, ref y, w, "  连通", score.ConnectivityScore);
        DrawFinanceScoreRow(sb, fonts, body.X, ref y, w, "  后勤", score.LogisticsScore);
        DrawFinanceScoreRow(sb, fonts, body.X, ref y, w, "  威胁", score.ThreatScore);
        // The KPI board receives body, world and y by ref, so whatever height it draws is added to
        // the cursor before the separator that follows.
        y += UiScale.S(8);
        DrawMissionKpiBoard(sb, fonts, body, world, ref y, w);

        // Separator spacing is asymmetric: 6 units above, 10 below. The same pattern, with
        // different sizes, separates later sections.
        y += UiScale.S(6);
        _ui.DrawSeparator(sb, body.X, y, w);
        y += UiScale.S(10);

        // The expense ratio is a fraction shown as a percentage with no decimals. A volatility of
        // 1.234 and a ratio of 0.372 display as "×1.23" and "37%".
        if ((fonts.Tiny ?? fonts.Primary) is { } flv)
            flv.DrawText(
                sb,
                $"  本月波动系数 ×{world.CurrentMonthVolatility:0.00} · 支出比例 {world.CurrentExpenseRatio * 100m:0}%",
                new Vector2(body.X + 14, y),
                UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 18);
        int expRy = y;
        // The expense headline uses the mid estimate. The min and max bounds are drawn as separate
        // rows after the MTF block.
        DrawFinanceRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "预计月支出（中位）",
            world.ProjectedExpenseMid,
            UiTheme.AccentRed,
            bold: false);
        // This tip explains what the mid estimate covers. Risk surcharges and MTF field costs
        // appear as their own rows below.
        OfferRowTip(
            body.X,
            expRy,
            w,
            UiScale.S(22),
            "维护、工资与电费为主；风险附加与 MTF 外勤另计。");
        // The maintenance, salary and power rows are unconditional. The risk surcharge,
        // depreciation and insurance rows below appear only when positive.
        DrawFinanceDetailRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "  设施维护",
            world.ProjectedMaintenanceExpense);
        DrawFinanceDetailRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "  人员工资",
            world.ProjectedSalaryExpense);
        DrawFinanceDetailRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "  电力成本",
            world.ProjectedPowerExpense);
        if (world.ProjectedRiskSurcharge > 0m)
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  潜在风险附加费",
                world.ProjectedRiskSurcharge);
        // Depreciation and insurance are read from the Finance sub-object's last recorded values,
        // unlike the Projected* fields on world used just above.
        if (world.Finance.LastDepreciationSurcharge > 0m)
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  资产折旧附加",
                world.Finance.LastDepreciationSurcharge);
        if (world.Finance.LastInsurancePremium > 0m)
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  保险保费（估）",
                world.Finance.LastInsurancePremium);
        // The expanded flag is a field passed by ref, so it persists across frames and the header
        // can change it. "fin-mtf" is the key passed to the header with its tooltip text.
        DrawCollapseHeader(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "MTF 明细",
            ref _financeMtfExpanded,
            "fin-mtf",
            "派遣、召回、弹药与演习等预计花费；展开查看分项。");
        // When collapsed, no MTF rows are drawn and no space is reserved. When expanded, dispatch,
        // recon and ammo resupply always show; recall, coordinated, vehicle and joint-exercise
        // rows show only when positive.
        if (_financeMtfExpanded)
        {
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  MTF 外勤（单次）",
                world.Finance.ProjectedMtfDispatchCost);
            // The recall cost also drives the amber colour of the recall label in the expanded
            // deep-finance list, so both places react to the same positive value.
            if (world.Finance.ProjectedMtfRecallCost > 0m)
                DrawFinanceDetailRow(
                    sb,
                    fonts,
                    body.X,
                    ref y,
                    w,
                    "  MTF 召回（单次）",
                    world.Finance.ProjectedMtfRecallCost);
            if (world.Finance.ProjectedMtfCoordinatedCost > 0m)
                DrawFinanceDetailRow(
                    sb,
                    fonts,
                    body.X,
                    ref y,
                    w,
                    "  MTF 协同（双编队）",
                    world.Finance.ProjectedMtfCoordinatedCost);
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  MTF 外勤侦察",
                world.Finance.ProjectedMtfReconCost);
            DrawFinanceDetailRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "  MTF 弹药补给",
                world.Finance.ProjectedMtfAmmoResupplyCost);
            if (world.Finance.ProjectedMtfVehicleSurcharge > 0m)
                DrawFinanceDetailRow(
                    sb,
                    fonts,
                    body.X,
                    ref y,
                    w,
                    "  MTF 载具附加费",
                    world.Finance.ProjectedMtfVehicleSurcharge);
            if (world.Finance.ProjectedMtfJointExerciseCost > 0m)
                DrawFinanceDetailRow(
                    sb,
                    fonts,
                    body.X,
                    ref y,
                    w,
                    "  MTF 联合演习",
                    world.Finance.ProjectedMtfJointExerciseCost);
        }
        // The expense range bounds sit outside the collapsible block, so they show whether or not
        // MTF detail is expanded.
        DrawFinanceDetailRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "  支出区间（低）",
            world.ProjectedExpenseMin);
        DrawFinanceDetailRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "  支出区间（高）",
            world.ProjectedExpenseMax);
        int netRy = y;
        // Zero counts as non-negative and draws green; any negative projected surplus draws red.
        DrawFinanceRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "预计本月净增",
            world.ProjectedMonthlySurplus,
            world.ProjectedMonthlySurplus >= 0m
                ? UiTheme.AccentGreen
                : UiTheme.AccentRed);
        // This tip is anchored to the surplus row via netRy. It explains that the weekly supply
        // income is already included and that the full monthly operating cost is charged at month
        // end.
        OfferRowTip(
            body.X,
            netRy,
            w,
            UiScale.S(22),
            "含已分散入账的周补给；月结时一次性扣除全月运营支出。");
        // Last month's actuals appear only once MonthlyExpenses is positive. The three-part
        // breakdown then appears if any one of maintenance, salary or power is positive, and in
        // that case all three rows are drawn, including zero ones.
        if (world.MonthlyExpenses > 0m)
        {
            DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "  上月实际支出", world.MonthlyExpenses);
            if (world.LastMaintenanceExpense > 0m ||
                world.LastSalaryExpense > 0m ||
                world.LastPowerExpense > 0m)
            {
                DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "    维护", world.LastMaintenanceExpense);
                DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "    工资", world.LastSalaryExpense);
                DrawFinanceDetailRow(sb, fonts, body.X, ref y, w, "    电力", world.LastPowerExpense);
            }

            // The actual risk surcharge has its own positive-only check, independent of the
            // breakdown condition above.
            if (world.Finance.LastRiskSurcharge > 0m)
                DrawFinanceDetailRow(
                    sb,
                    fonts,
                    body.X,
                    ref y,
                    w,
                    "    风险附加费",
                    world.Finance.LastRiskSurcharge);
        }

        y += UiScale.S(8);
        // Unlike the row helpers, the waterfall section takes y by value and returns the new
        // cursor, which is assigned back here.
        y = DrawFinanceWaterfallSection(sb, fonts, body, world, y, w);

        y += UiScale.S(12);
        _ui.DrawSeparator(sb, body.X, y, w);
        y += UiScale.S(10);

        // The section heading uses the Small font with a 22 fallback line height, a step larger
        // than the Tiny status lines.
        if ((fonts.Small ?? fonts.Primary) is { } bh)
            bh.DrawText(
                sb,
                "项目预算与风险",
                new Vector2(body.X + 8, y),
                UiTheme.TextSecondary);
        y += UiText.LineHeight(fonts.Small ?? fonts.Primary, 22);
        // The research budget row is followed by its two subpool lines, conventional then warhead.
        // Each line turns amber when IsSubpoolOverBudget reports that subpool over budget.
        DrawFinanceBudgetRow(sb, fonts, body.X, ref y, w, ProjectBudgetCategory.Research, world);
        if ((fonts.Tiny ?? fonts.Primary) is { } budConv)
            budConv.DrawText(
                sb,
                $"  {ProjectBudgetSystem.GetConventionalSubpoolLabel(world)}",
                new Vector2(body.X + UiScale.S(14), y),
                ProjectBudgetSystem.IsSubpoolOverBudget(world, warhead: false)
                    ? UiTheme.AccentAmber
                    : UiTheme.TextMuted);
        // Each subpool line advances y on its own, so both take space even when no font is
        // available to draw them.
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        if ((fonts.Tiny ?? fonts.Primary) is { } budW)
            budW.DrawText(
                sb,
                $"  {ProjectBudgetSystem.GetWarheadSubpoolLabel(world)}",
                new Vector2(body.X + UiScale.S(14), y),
                ProjectBudgetSystem.IsSubpoolOverBudget(world, warhead: true)
                    ? UiTheme.AccentAmber
                    : UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        // The construction and MTF budget rows follow without subpool lines.
        DrawFinanceBudgetRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            ProjectBudgetCategory.Construction,
            world);
        DrawFinanceBudgetRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            ProjectBudgetCategory.Mtf,
            world);
        // The quota-tax colour comes from recomputing the monthly tax: amber for any positive tax,
        // muted otherwise.
        if ((fonts.Tiny ?? fonts.Primary) is { } quotaTax)
            quotaTax.DrawText(
                sb,
                ContainmentQuotaTaxSystem.GetStatusLabel(world),
                new Vector2(body.X + 14, y),
                ContainmentQuotaTaxSystem.ComputeMonthlyTax(world) > 0m
                    ? UiTheme.AccentAmber
                    : UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        // Multipliers at or above 0.999 are treated as no reduction. Otherwise the shortfall is
        // truncated to whole percent: a multiplier of 0.9 gives 1 − 0.9 ≈ 0.1000000, times 100 ≈
        // 10.0000024, cast to 10, and displayed as "−10%".
        if (world.Finance.BudgetPerformanceMultiplier < 0.999f)
        {
            int botPct = (int)((1f - world.Finance.BudgetPerformanceMultiplier) * 100f);
            if ((fonts.Tiny ?? fonts.Primary) is { } bud)
                bud.DrawText(
                    sb,
                    $"  预算超支 · 月绩效系数 −{botPct}%",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The last overspend penalty and the leak-fine total each show only for positive amounts,
        // formatted with N0.
        if (world.Finance.LastBudgetOverspendPenalty > 0m)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } bp)
                bp.DrawText(
                    sb,
                    $"  上月预算超支下调 ¥{world.Finance.LastBudgetOverspendPenalty:N0}",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        if (world.Finance.LastLeakFineTotal > 0m)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } lf)
                lf.DrawText(
                    sb,
                    $"  本月泄密罚款累计 ¥{world.Finance.LastLeakFineTotal:N0}",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }

        y += UiScale.S(12);
        _ui.DrawSeparator(sb, body.X, y, w);
        y += UiScale.S(10);

        // The second collapsible section uses the same ref-flag mechanism as the MTF header, with
        // key "fin-deep".
        DrawCollapseHeader(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "财政深化",
            ref _financeDeepExpanded,
            "fin-deep",
            "姐妹站、保险、折旧与赞助等扩展状态；仅生效项会在折叠时保留短警报。");
        
        // These four labels are read before the branch because both the collapsed and expanded
        // views use them.
        string sisLine = SisterSiteInboundTransferSystem.GetStatusLabel(world);
        string extraLine = ExternalBreachContagionSystem.GetStatusLabel(world);
        string bankLine = BankruptcyReorganizationSystem.GetStatusLabel(world);
        string raceLine = ResearchRaceCrisisSystem.GetStatusLabel(world);
        
        // This local function captures sb, fonts, body and y. Because it closes over the local y,
        // each call moves the outer cursor. Null or empty text returns before any advance, so a
        // status system can hide its line by returning an empty string. A missing font still
        // advances y.
        void drawStatusLine(string? text, Color col)
        {
            if (string.IsNullOrEmpty(text)) return;
            if ((fonts.Tiny ?? fonts.Primary) is { } sl)
                sl.DrawText(sb, text, new Vector2(body.X, y), col);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 18);
        }

        // The collapsed view keeps only the bankruptcy, external contagion and research-race lines
        // in amber, followed by the sister-site transfer in blue. Empty labels vanish, so with
        // nothing active this view adds no height.
        if (!_financeDeepExpanded)
        {
            drawStatusLine(bankLine, UiTheme.AccentAmber);
            drawStatusLine(extraLine, UiTheme.AccentAmber);
            drawStatusLine(raceLine, UiTheme.AccentAmber);
            if (!string.IsNullOrEmpty(sisLine))
                drawStatusLine(sisLine, UiTheme.AccentBlue);
        }
        else
        {
            // The expanded view lists every status in a fixed order. The sister-site transfer,
            // external contagion, bankruptcy and research-race lines reuse the labels read before
            // the branch; the others are fetched here.
            string peerSiteLine = PeerSiteRatingSystem.GetStatusLabel(world);
            string hrLineExp = SisterSitePersonnelLoanSystem.GetStatusLabel(world);
            drawStatusLine(peerSiteLine, UiTheme.TextMuted);
            drawStatusLine(sisLine, UiTheme.AccentBlue);
            drawStatusLine(hrLineExp, UiTheme.TextMuted);
            drawStatusLine(extraLine, UiTheme.AccentAmber);
            // The merge bonus line appears only once the merge has been accepted, and shows the
            // bonus from SiteMergeSystem with N0 formatting.
            if (world.RegionalNetwork.MergeAccepted)
            {
                drawStatusLine(
                    $"编制合并 · 月拨款 +¥{SiteMergeSystem.GetMergeIncomeBonus(world):N0}",
                    UiTheme.TextMuted);
            }
            // PeerRatingSummary is drawn only when non-empty.
            if (!string.IsNullOrEmpty(world.Finance.PeerRatingSummary))
                drawStatusLine(world.Finance.PeerRatingSummary, UiTheme.TextMuted);
            drawStatusLine(
                O5SpecialGrantSystem.GetStatusLabel(world),
                UiTheme.TextMuted);
            drawStatusLine(
                InsuranceClaimsSystem.GetStatusLabel(world),
                UiTheme.TextMuted);
            // The surprise-audit and MC&D lines turn amber whenever the matching hidden debt is
            // positive, and are muted otherwise.
            drawStatusLine(
                SurpriseAuditSystem.GetStatusLabel(world),
                world.Logistics.HiddenBlackMarketDebt > 0m
                    ? UiTheme.AccentAmber
                    : UiTheme.TextMuted);
            drawStatusLine(
                McdExposureSystem.GetStatusLabel(world),
                world.MarshallCarter.HiddenMcdDebt > 0m
                    ? UiTheme.AccentAmber
                    : UiTheme.TextMuted);
            drawStatusLine(
                AssetDepreciationSystem.GetStatusLabel(world),
                UiTheme.TextMuted);
            // Up to three oldest-structure summaries are requested, each prefixed with a bullet.
            // An empty sequence adds nothing.
            foreach (string line in AssetDepreciationSystem.GetOldestStructureSummaries(
                         world,
                         3))
                drawStatusLine("· " + line, UiTheme.TextMuted);
            drawStatusLine(
                MtfCostForecastSystem.GetDispatchLabel(world),
                UiTheme.TextMuted);
            drawStatusLine(
                MtfCostForecastSystem.GetRecallLabel(world),
                world.Finance.ProjectedMtfRecallCost > 0m
                    ? UiTheme.AccentAmber
                    : UiTheme.TextMuted);
            // In the expanded view the bankruptcy line sits after the MTF labels rather than
            // first, as it does in the collapsed view.
            drawStatusLine(
                bankLine,
                UiTheme.AccentAmber);
            drawStatusLine(
                PerformanceAppealSystem.GetStatusLabel(world),
                UiTheme.AccentAmber);
            // The sponsorship line is green while ActiveSponsorship has a value. The collaboration
            // line below is green when a collaboration is active, amber when only an offer is
            // pending, and muted otherwise.
            drawStatusLine(
                ResearchSponsorshipSystem.GetStatusLabel(world),
                world.Finance.ActiveSponsorship.HasValue
                    ? UiTheme.AccentGreen
                    : UiTheme.TextMuted);
            drawStatusLine(
                CollaborativeResearchSystem.GetStatusLabel(world),
                world.Finance.CollaborationActive
                    ? UiTheme.AccentGreen
                    : world.Finance.CollaborationOfferPending
                        ? UiTheme.AccentAmber
                        : UiTheme.TextMuted);
            drawStatusLine(raceLine, UiTheme.AccentAmber);
        }

        // Two equal buttons share the width with a 16-unit gutter. With w = 400 and S(16) = 16,
        // each is 192 wide and the claim button starts at body.X + 208. Integer division drops any
        // odd pixel.
        int act = (w - UiScale.S(16)) / 2;
        int ah = UiScale.S(32);
        Rectangle insRect = new(body.X, y, act, ah);
        Rectangle claimRect = new(
            body.X + act + UiScale.S(16),
            y,
            act,
            ah);
        // Each button's enabled state comes from the insurance system's Can* checks; hover comes
        // from _hit.Hover on the same rectangle.
        _ui.DrawButton(
            sb,
            fonts,
            insRect,
            "切换保险策略",
            InsuranceClaimsSystem.CanSwitchPolicy(world),
            _hit.Hover(insRect));
        _ui.DrawButton(
            sb,
            fonts,
            claimRect,
            "提交理赔",
            InsuranceClaimsSystem.CanSubmitClaims(world),
            _hit.Hover(claimRect));
        // y resumes 6 units below the button pair.
        y = insRect.Bottom + UiScale.S(6);
        // The action rectangles come from BuildFinanceLayout, not from the local y. y is moved to
        // each drawn rect's bottom afterwards, so drawing follows whatever positions the layout
        // produced. An empty rectangle means the layout left that control out.
        FinanceLayout actionLayout = BuildFinanceLayout(body, world, true);
        if (actionLayout.AppealSubmitRect != Rectangle.Empty)
        {
            _ui.DrawButton(
                sb,
                fonts,
                actionLayout.AppealSubmitRect,
                "提交绩效申诉",
                PerformanceAppealSystem.CanSubmit(world),
                _hit.Hover(actionLayout.AppealSubmitRect));
            y = actionLayout.AppealSubmitRect.Bottom + UiScale.S(6);
        }
        // The sponsorship chips need both an acceptable offer and at least one laid-out rectangle.
        // The chips are drawn unselected, and y advances by a fixed 26 units rather than from the
        // chip bottoms.
        if (ResearchSponsorshipSystem.CanAcceptOffer(world)
            && actionLayout.SponsorshipRects.Count > 0)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } spLbl)
                spLbl.DrawText(
                    sb,
                    "研究赞助签约",
                    new Vector2(body.X + 8, y),
                    UiTheme.TextMuted);
            y += UiScale.S(18);
            // Each layout entry pairs a rectangle with its department, and the chip text is that
            // department's short label.
            foreach ((Rectangle rect, ResearchSponsorshipDepartment dept) in
                     actionLayout.SponsorshipRects)
            {
                _ui.DrawCategoryChip(
                    sb,
                    fonts,
                    rect,
                    ResearchSponsorshipSystem.GetDepartmentShortLabel(dept),
                    false,
                    _hit.Hover(rect));
            }
            y += UiScale.S(26);
        }
        // The collaboration header appears if either button was laid out. Accept is enabled
        // through CanAcceptOffer, and terminate only while a collaboration is active.
        if (actionLayout.CollaborationAcceptRect != Rectangle.Empty
            || actionLayout.CollaborationTerminateRect != Rectangle.Empty)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } colLbl)
                colLbl.DrawText(
                    sb,
                    "外部协作研究",
                    new Vector2(body.X + 8, y),
                    UiTheme.TextMuted);
            y += UiScale.S(18);
            if (actionLayout.CollaborationAcceptRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    actionLayout.CollaborationAcceptRect,
                    "接受协作协议",
                    CollaborativeResearchSystem.CanAcceptOffer(world),
                    _hit.Hover(actionLayout.CollaborationAcceptRect));
                // After each collaboration button, y jumps to that rect's bottom plus 6, so the
                // second button's bottom decides where the separator goes when both exist.
                y = actionLayout.CollaborationAcceptRect.Bottom + UiScale.S(6);
            }
            if (actionLayout.CollaborationTerminateRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    actionLayout.CollaborationTerminateRect,
                    "终止协作协议",
                    world.Finance.CollaborationActive,
                    _hit.Hover(actionLayout.CollaborationTerminateRect));
                y = actionLayout.CollaborationTerminateRect.Bottom + UiScale.S(6);
            }
        }

        y += UiScale.S(12);
        _ui.DrawSeparator(sb, body.X, y, w);
        y += UiScale.S(10);

        // Each resource row gets a label, the current amount and two integer arguments whose use
        // is up to DrawResourceRow. Water, rations and medical supplies each pass their own pair.
        DrawResourceRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "净水",
            world.CleanWater,
            20,
            10);
        DrawResourceRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "口粮",
            world.FoodRations,
            30,
            15);
        DrawResourceRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "医疗耗材",
            world.Logistics.MedicalSupplies,
            25,
            12);
        // The general supplies count is plain text, not a resource row, so the two integer
        // arguments do not apply to it.
        if ((fonts.Tiny ?? fonts.Primary) is { } supLbl)
            supLbl.DrawText(
                sb,
                $"综合补给 {world.Supplies}（工坊/MTF 通用物资）",
                new Vector2(body.X + 14, y),
                UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        // The water-crisis warning appears only while the logistics flag is set.
        if (world.Logistics.WaterCrisisActive)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } wc)
                wc.DrawText(
                    sb,
                    "水循环：异常 — D 级动荡加剧",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The unrest line appears at 40 and above and is rounded with F0: a pressure of 47.6 shows
        // "48%", and 39.9 shows nothing.
        if (world.Logistics.DClassUnrestPressure >= 40f)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } du)
                du.DrawText(
                    sb,
                    $"D 级动荡压力：{world.Logistics.DClassUnrestPressure:F0}%",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The D-class source, background summary and alternative-testing toggle all require ethics
        // approval. The source line turns red when NeedsSourceDeclaration reports that a
        // declaration is needed.
        if (world.DClassEthicsApproved)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } dsrc)
                dsrc.DrawText(
                    sb,
                    $"D 级来源：{DClassSourceSystem.GetSourceLabel(world.Logistics.DClassSource)} — {DClassSourceSystem.GetSourceDetail(world)}",
                    new Vector2(body.X + 14, y),
                    DClassSourceSystem.NeedsSourceDeclaration(world)
                        ? UiTheme.AccentRed
                        : UiTheme.TextMuted);
            // The source line and background summary each take one Tiny line, whether or not a
            // font is available.
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if ((fonts.Tiny ?? fonts.Primary) is { } bgLine)
                bgLine.DrawText(
                    sb,
                    DClassSpecializationSystem.GetBackgroundSummary(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // The toggle exists only with the named tech unlocked, and its rectangle is kept in
            // _altTestToggleRect. Both else branches reset that field to Rectangle.Empty, so a
            // rect from an earlier frame is not left describing a button that is no longer drawn.
            if (world.UnlockedTechs.Contains("tech.dclass.alternative.testing"))
            {
                _altTestToggleRect = new Rectangle(
                    body.X + 14,
                    y,
                    w - 28,
                    UiScale.S(32));
                // The label and the colour both reflect AlternativeTestingEnabled, switching
                // between the on and off wording and between green and muted.
                _ui.DrawButton(
                    sb,
                    fonts,
                    _altTestToggleRect,
                    world.DClassTest.AlternativeTestingEnabled
                        ? "远程替身测试：开"
                        : "远程替身测试：关",
                    _hit.Hover(_altTestToggleRect),
                    world.DClassTest.AlternativeTestingEnabled,
                    true,
                    world.DClassTest.AlternativeTestingEnabled
                        ? UiTheme.AccentGreen
                        : UiTheme.TextMuted);
                // The toggle spans the width minus a 14-unit inset on each side, and y continues 6
                // units below it.
                y = _altTestToggleRect.Bottom + UiScale.S(6);
            }
            else
                _altTestToggleRect = Rectangle.Empty;
        }
        else
            _altTestToggleRect = Rectangle.Empty;
        // At most three pending tests are listed. Take(3).ToList builds the list once, so Count
        // and the loop see the same items.
        var pendingTests = DClassTestScheduleSystem.GetPendingTests(world).Take(3).ToList();
        if (pendingTests.Count > 0)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } testHdr)
                testHdr.DrawText(
                    sb,
                    "待测 SCP：",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // Each entry is a three-part tuple. The first element is discarded, and name and hint
            // form the bullet line, indented 8 units further than the header.
            foreach ((string _, string name, string hint) in pendingTests)
            {
                if ((fonts.Tiny ?? fonts.Primary) is { } testLine)
                    testLine.DrawText(
                        sb,
                        $"· {name} — {hint}",
                        new Vector2(body.X + 22, y),
                        UiTheme.TextSecondary);
                y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            }
        }
        // During a riot, the suppression button is laid out here at full width just below the
        // progress line and stored in _riotSuppressRect. With no riot, the field is cleared to
        // Rectangle.Empty.
        if (world.Logistics.DClassRiotActive)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } riot)
                riot.DrawText(
                    sb,
                    $"D 级暴动进行中 · 镇压进度 {world.Logistics.RiotSuppressionProgress:F0}%",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentRed);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // The progress value is rounded with F0 in the line above, so 62.5 and 63.4 both read
            // as whole percentages.
            _riotSuppressRect = new Rectangle(body.X, y, w, UiScale.S(32));
            _ui.DrawButton(
                sb,
                fonts,
                _riotSuppressRect,
                "部署镇压",
                DClassRiotSystem.CanDeploySuppression(world),
                _hit.Hover(_riotSuppressRect));
            y = _riotSuppressRect.Bottom + UiScale.S(6);
        }
        else
            _riotSuppressRect = Rectangle.Empty;
        // Equal 8-unit gaps sit on both sides of this separator, tighter than the earlier section
        // breaks.
        y += UiScale.S(8);
        _ui.DrawSeparator(sb, body.X, y, w);
        y += UiScale.S(8);

        if ((fonts.Small ?? fonts.Primary) is { } rp)
            rp.DrawText(
                sb,
                "后勤政策",
                new Vector2(body.X + 8, y),
                UiTheme.TextSecondary);
        y += UiText.LineHeight(fonts.Small ?? fonts.Primary, 22);
        // A second BuildFinanceLayout call, with the same arguments as actionLayout, supplies the
        // logistics rectangles.
        FinanceLayout logLayout = BuildFinanceLayout(body, world, true);

        // The chip rows pair each label with an enum value, mark the one equal to the current
        // setting, and use the matching rectangles from the layout. The helper advances y.
        DrawFinanceChipRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "口粮配给",
            new (string Label, RationLevel Value)[]
            {
                ("标准", RationLevel.Standard),
                ("紧缩", RationLevel.Austerity),
                ("战时", RationLevel.Wartime)
            },
            world.Logistics.RationLevel,
            logLayout.RationRects);
        // The convoy status and building-materials lines are always shown, one Tiny line each.
        if ((fonts.Tiny ?? fonts.Primary) is { } sc)
            sc.DrawText(
                sb,
                SupplyConvoySystem.GetStatusLabel(world),
                new Vector2(body.X + 14, y),
                UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        if ((fonts.Tiny ?? fonts.Primary) is { } bm)
            bm.DrawText(
                sb,
                $"建材库存 {world.Logistics.BuildingMaterials}",
                new Vector2(body.X + 14, y),
                UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        // Hazardous waste shows stockpile over capacity, for example "12/50", and only when the
        // stockpile is positive.
        if (world.Logistics.HazardousWasteStockpile > 0)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } hw)
                hw.DrawText(
                    sb,
                    $"有害废物 {world.Logistics.HazardousWasteStockpile}/{world.Logistics.HazardousWasteCapacity}",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The cold-chain and medical-priority warnings each depend on their own logistics flag and
        // may both appear.
        if (world.Logistics.ColdChainDisrupted)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } cc)
                cc.DrawText(
                    sb,
                    "冷链：中断 — 生物样本科研暂停",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        if (world.Logistics.MedicalPriorityActive)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } mp)
                mp.DrawText(
                    sb,
                    "医疗优先级：突破高峰 — 倾向安保/MTF",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The 914 controls appear only while 914 is contained: target chips, approval status, the
        // ethics and research sign buttons, dial chips, and optionally the O5 Very Fine button.
        if (Scp914OutputSystem.Is914Contained(world))
        {
            DrawFinanceChipRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "914 产出",
                new (string Label, Scp914OutputTarget Value)[]
                {
                    ("科研", Scp914OutputTarget.Research),
                    ("医疗", Scp914OutputTarget.Medical),
                    ("MTF", Scp914OutputTarget.Mtf)
                },
                world.Logistics.Scp914Target,
                logLayout.Scp914Rects);
            // The approval status line sits between the target chips and the sign buttons.
            if ((fonts.Tiny ?? fonts.Primary) is { } sc914a)
                sc914a.DrawText(
                    sb,
                    $"914 审批：{Scp914ApprovalSystem.GetApprovalStatusLabel(world)}",
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // Each sign button is drawn only if the layout produced its rectangle. Its label
            // switches to the signed wording once the matching flag is set.
            if (logLayout.Scp914EthicsRect != Rectangle.Empty)
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp914EthicsRect,
                    world.Scp914Approval.EthicsSigned ? "伦理已签" : "伦理签署",
                    _hit.Hover(logLayout.Scp914EthicsRect),
                    world.Scp914Approval.EthicsSigned,
                    !world.Scp914Approval.EthicsSigned);
            if (logLayout.Scp914ResearchRect != Rectangle.Empty)
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp914ResearchRect,
                    world.Scp914Approval.ResearchSigned ? "科研已签" : "科研签署",
                    _hit.Hover(logLayout.Scp914ResearchRect),
                    world.Scp914Approval.ResearchSigned,
                    !world.Scp914Approval.ResearchSigned);
            // The two sign buttons sit side by side, so the cursor continues below whichever
            // bottom is lower.
            y = Math.Max(
                    logLayout.Scp914EthicsRect.Bottom,
                    logLayout.Scp914ResearchRect.Bottom)
                + UiScale.S(6);
            // The dial options come from the layout's dial rectangles, so the chip row shows
            // exactly the dials the layout placed, labelled through GetDialLabel.
            DrawFinanceChipRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "914 档位",
                logLayout.Scp914DialRects
                    .Select(d => (Scp914OutputSystem.GetDialLabel(d.Dial), d.Dial))
                    .ToArray(),
                world.Logistics.Scp914Dial,
                logLayout.Scp914DialRects);
            // The Very Fine button is drawn only when laid out, and its label changes once O5
            // approval is recorded.
            if (logLayout.Scp914VeryFineO5Rect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp914VeryFineO5Rect,
                    world.Logistics.Scp914VeryFineO5Approved
                        ? "O5 已批 Very Fine"
                        : "O5 批准 Very Fine",
                    _hit.Hover(logLayout.Scp914VeryFineO5Rect),
                    world.Logistics.Scp914VeryFineO5Approved,
                    !world.Logistics.Scp914VeryFineO5Approved);
                y = logLayout.Scp914VeryFineO5Rect.Bottom + UiScale.S(6);
            }
        }
        if (Scp294OrderSystem.Is294Contained(world))
        {
            // With no pending order, the chip row treats Water as the selected recipe.
            DrawFinanceChipRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "294 配方",
                logLayout.Scp294RecipeRects
                    .Select(r => (Scp294OrderSystem.GetRecipeLabel(r.Recipe), r.Recipe))
                    .ToArray(),
                world.Logistics.Scp294PendingOrder?.Recipe ?? Scp294RecipeId.Water,
                logLayout.Scp294RecipeRects);
            // The order status line follows the recipe chips and reports the current order through
            // GetOrderStatusLabel.
            if ((fonts.Tiny ?? fonts.Primary) is { } o294lbl)
                o294lbl.DrawText(
                    sb,
                    $"294 订单：{Scp294OrderSystem.GetOrderStatusLabel(world)}",
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // The research and ethics buttons are drawn as a pair whenever the research rectangle
            // exists, and y continues below the lower of the two.
            if (logLayout.Scp294ResearchRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp294ResearchRect,
                    "294 科研签",
                    _hit.Hover(logLayout.Scp294ResearchRect),
                    false,
                    true);
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp294EthicsRect,
                    "294 伦理签",
                    _hit.Hover(logLayout.Scp294EthicsRect),
                    false,
                    true);
                y = Math.Max(
                        logLayout.Scp294ResearchRect.Bottom,
                        logLayout.Scp294EthicsRect.Bottom)
                    + UiScale.S(6);
            }
        }
        if (Scp178GogglesSystem.Is178Contained(world))
        {
            // The goggles label is green above 2 in stock and amber at 2 or below: 3 draws green,
            // 2 amber.
            if ((fonts.Tiny ?? fonts.Primary) is { } o178lbl)
                o178lbl.DrawText(
                    sb,
                    $"178 护目镜：{Scp178GogglesSystem.GetMeasureComplianceLabel(world)}",
                    new Vector2(body.X + 14, y),
                    world.Logistics.Scp178GogglesStock > 2
                        ? UiTheme.AccentGreen
                        : UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The 500 policy chips are drawn regardless of containment, with the remaining pill count
        // in the label. The ledger summary below requires 500 to be contained.
        DrawFinanceChipRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            $"500 政策（余 {world.Logistics.Scp500RemainingPills}）",
            new (string Label, Scp500Policy Value)[]
            {
                ("危急", Scp500Policy.ReserveCritical),
                ("通用", Scp500Policy.General),
                ("O5批", Scp500Policy.DenyExceptO5)
            },
            world.Logistics.Scp500Policy,
            logLayout.Scp500Rects);
        if (Scp500AllocationSystem.Is500Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } s500)
                s500.DrawText(
                    sb,
                    Scp500AllocationSystem.GetLedgerSummary(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The 261 block has a caption, one button per coin amount from the layout, a status line,
        // and a review button when laid out.
        if (Scp261VendingSystem.Is261Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } v261lbl)
                v261lbl.DrawText(
                    sb,
                    "261 投币",
                    new Vector2(body.X + 14, y),
                    UiTheme.TextMuted);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // Each coin button shows its amount and is marked when the pending product was bought
            // with that amount. With no pending product, the null-conditional yields null, which
            // never equals a coin.
            foreach ((Rectangle rect, int coin) in logLayout.Scp261CoinRects)
                _ui.DrawButton(
                    sb,
                    fonts,
                    rect,
                    $"¥{coin}",
                    _hit.Hover(rect),
                    world.Scp261.PendingProduct?.CoinAmount == coin);
            // After the coin buttons, y moves below the last one's bottom; with no coin rects it
            // stays unchanged.
            y = logLayout.Scp261CoinRects.Count > 0
                ? logLayout.Scp261CoinRects[^1].Rect.Bottom + UiScale.S(6)
                : y;
            if ((fonts.Tiny ?? fonts.Primary) is { } v261st)
                v261st.DrawText(
                    sb,
                    Scp261VendingSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // The review button's final flag is true only when a pending product exists and has
            // not been reviewed.
            if (logLayout.Scp261ReviewRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp261ReviewRect,
                    "审查产物",
                    _hit.Hover(logLayout.Scp261ReviewRect),
                    false,
                    world.Scp261.PendingProduct is { Reviewed: false });
                y = logLayout.Scp261ReviewRect.Bottom + UiScale.S(6);
            }
        }
        // The 207 block shows a status line and, when laid out, research and ethics sign buttons.
        // Each label switches once its flag is signed.
        if (Scp207ColaSystem.Is207Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } c207)
                c207.DrawText(
                    sb,
                    Scp207ColaSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.Scp207ResearchRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp207ResearchRect,
                    world.Scp207.ResearchSigned ? "科研已签" : "207 科研签",
                    _hit.Hover(logLayout.Scp207ResearchRect),
                    world.Scp207.ResearchSigned,
                    !world.Scp207.ResearchSigned);
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp207EthicsRect,
                    world.Scp207.EthicsSigned ? "伦理已签" : "207 伦理签",
                    _hit.Hover(logLayout.Scp207EthicsRect),
                    world.Scp207.EthicsSigned,
                    !world.Scp207.EthicsSigned);
                y = Math.Max(
                        logLayout.Scp207ResearchRect.Bottom,
                        logLayout.Scp207EthicsRect.Bottom)
                    + UiScale.S(6);
            }
        }
        // The 109 toggle label follows SupplementEnabled, and its last flag is the inverse of
        // SupplementPaused.
        if (Scp109CanteenSystem.Is109Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } c109)
                c109.DrawText(
                    sb,
                    Scp109CanteenSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.Scp109ToggleRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp109ToggleRect,
                    world.Scp109.SupplementEnabled ? "109 补水 ON" : "109 补水 OFF",
                    _hit.Hover(logLayout.Scp109ToggleRect),
                    world.Scp109.SupplementEnabled,
                    !world.Scp109.SupplementPaused);
                y = logLayout.Scp109ToggleRect.Bottom + UiScale.S(6);
            }
        }
        // The 001 factory line is shown once a factory is assigned, and turns amber in Blessing
        // feeding mode.
        if (Scp001ExFactorySystem.IsFactoryAssigned(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } e001)
                e001.DrawText(
                    sb,
                    Scp001ExFactorySystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    world.Scp001ExFactory.FeedingMode == FactoryFeedingMode.Blessing
                        ? UiTheme.AccentAmber
                        : UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // Nomenclature pressure below 40 keeps the line in the secondary colour: 39 is secondary,
        // 40 is amber.
        if (Scp4000NamingSystem.Is4000ContainedSecure(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } n4000)
                n4000.DrawText(
                    sb,
                    Scp4000NamingSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    world.Scp4000Naming.NomenclaturePressure < 40
                        ? UiTheme.TextSecondary
                        : UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The 135 frequency chips come from the layout's frequency rects and are labelled through
        // GetFrequencyLabel, followed by the status line.
        if (Scp135MusicLightSystem.Is135Contained(world))
        {
            DrawFinanceChipRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "135 光频",
                logLayout.Scp135FreqRects
                    .Select(f => (Scp135MusicLightSystem.GetFrequencyLabel(f.Frequency), f.Frequency))
                    .ToArray(),
                world.Scp135.Frequency,
                logLayout.Scp135FreqRects);
            if ((fonts.Tiny ?? fonts.Primary) is { } c135)
                c135.DrawText(
                    sb,
                    Scp135MusicLightSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The 398 add-guest and clear-list buttons are drawn as a pair whenever the add rect
        // exists.
        if (Scp398TeaServiceSystem.Is398Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } c398)
                c398.DrawText(
                    sb,
                    Scp398TeaServiceSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.Scp398AddGuestRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp398AddGuestRect,
                    "添加科研茶叙",
                    _hit.Hover(logLayout.Scp398AddGuestRect),
                    false,
                    true);
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp398ClearGuestsRect,
                    "清空名单",
                    _hit.Hover(logLayout.Scp398ClearGuestsRect),
                    false,
                    true);
                y = Math.Max(
                        logLayout.Scp398AddGuestRect.Bottom,
                        logLayout.Scp398ClearGuestsRect.Bottom)
                    + UiScale.S(6);
            }
        }
        // The 102 and 198 blocks share a shape: a status line, plus a rescue button with fixed
        // enabled flags when the layout placed one.
        if (Scp102ApartmentSystem.Is102Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } c102)
                c102.DrawText(
                    sb,
                    Scp102ApartmentSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.Scp102RescueRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp102RescueRect,
                    "102 MTF 搜救",
                    _hit.Hover(logLayout.Scp102RescueRect),
                    false,
                    true);
                y = logLayout.Scp102RescueRect.Bottom + UiScale.S(6);
            }
        }
        // The 1875 block has steam-speed chips, a status line, a full-speed button whose label
        // depends on ethics approval, and chess buttons when laid out.
        if (Scp1875ChessMailSystem.Is1875Contained(world))
        {
            DrawFinanceChipRow(
                sb,
                fonts,
                body.X,
                ref y,
                w,
                "1875 蒸汽",
                logLayout.Scp1875SteamRects
                    .Select(s => (Scp1875ChessMailSystem.GetSpeedLabel(s.Speed), s.Speed))
                    .ToArray(),
                world.Scp1875.SteamSpeed,
                logLayout.Scp1875SteamRects);
            if ((fonts.Tiny ?? fonts.Primary) is { } c1875)
                c1875.DrawText(
                    sb,
                    Scp1875ChessMailSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.Scp1875FullSpeedRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp1875FullSpeedRect,
                    world.Scp1875.FullSpeedEthicsApproved ? "启动 Full" : "伦理批 Full",
                    _hit.Hover(logLayout.Scp1875FullSpeedRect),
                    false,
                    true);
                y = logLayout.Scp1875FullSpeedRect.Bottom + UiScale.S(6);
            }
            // Chess buttons are labelled by index: 0 is A, 1 is B, and any other index is C. y
            // then moves below the last chess button.
            if (logLayout.Scp1875ChessRects.Count > 0)
            {
                if ((fonts.Tiny ?? fonts.Primary) is { } chLbl)
                    chLbl.DrawText(
                        sb,
                        "1875 棋局",
                        new Vector2(body.X + 14, y),
                        UiTheme.TextMuted);
                y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
                foreach ((Rectangle rect, int idx) in logLayout.Scp1875ChessRects)
                    _ui.DrawButton(
                        sb,
                        fonts,
                        rect,
                        idx == 0 ? "A" : idx == 1 ? "B" : "C",
                        _hit.Hover(rect),
                        false,
                        true);
                y = logLayout.Scp1875ChessRects[^1].Rect.Bottom + UiScale.S(6);
            }
        }
        if (Scp198DoorSystem.Is198Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } c198)
                c198.DrawText(
                    sb,
                    Scp198DoorSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.Scp198RescueRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp198RescueRect,
                    "198 MTF 搜救",
                    _hit.Hover(logLayout.Scp198RescueRect),
                    false,
                    true);
                y = logLayout.Scp198RescueRect.Bottom + UiScale.S(6);
            }
        }
        // The 1162 vault button appears only when laid out, below the mirror status line.
        if (Scp1162MirrorSystem.Is1162Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } m1162)
                m1162.DrawText(
                    sb,
                    Scp1162MirrorSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.Scp1162VaultRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.Scp1162VaultRect,
                    "1162 收入 vault",
                    _hit.Hover(logLayout.Scp1162VaultRect),
                    false,
                    true);
                y = logLayout.Scp1162VaultRect.Bottom + UiScale.S(6);
            }
        }
        // The 220 status line turns red while a leak is active.
        if (Scp220GasLampSystem.Is220Contained(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } g220)
                g220.DrawText(
                    sb,
                    Scp220GasLampSystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    world.Scp220.LeakActive ? UiTheme.AccentRed : UiTheme.TextSecondary);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }
        // The infested cell count is fetched once and used for both the condition and the text.
        // The line appears only for a positive count.
        int pipeInfested = Scp015PipeSpreadSystem.GetInfestedCellCount(world);
        if (pipeInfested > 0)
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } pipeW)
                pipeW.DrawText(
                    sb,
                    $"管道/缝管污染：{pipeInfested} 格（015+221 联合 seal）",
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        }

        // The airdrop, black-market and MC&D buttons are each drawn only when laid out. Their
        // enabled states come from CanRequest, CanPurchase, and whether any MC&D entry is pending.
        if (logLayout.AirdropRect != Rectangle.Empty)
        {
            _ui.DrawButton(
                sb,
                fonts,
                logLayout.AirdropRect,
                "申请紧急空投",
                EmergencyAirdropSystem.CanRequest(world),
                _hit.Hover(logLayout.AirdropRect));
        }
        if (logLayout.BlackMarketRect != Rectangle.Empty)
        {
            _ui.DrawButton(
                sb,
                fonts,
                logLayout.BlackMarketRect,
                "黑市采购",
                BlackMarketSystem.CanPurchase(world),
                _hit.Hover(logLayout.BlackMarketRect));
        }
        if (logLayout.McdContactRect != Rectangle.Empty)
        {
            // The MC&D label names the goods of the entry at _mcdGoodsIndex, capped at the last
            // entry: with index 5 and three pending entries, entry 2 is used. With no pending
            // entries, the generic contact label shows and the button is disabled.
            var _mcdPending = world.MarshallCarter.PendingEntries;
            string _mcdLabel = _mcdPending.Count > 0
                ? $"MC&D · {McdTradeSystem.GetGoodsLabel(_mcdPending[Math.Min(_mcdGoodsIndex, _mcdPending.Count - 1)].Goods)}"
                : "MC&D 联络";
            _ui.DrawButton(
                sb,
                fonts,
                logLayout.McdContactRect,
                _mcdLabel,
                _mcdPending.Count > 0,
                _hit.Hover(logLayout.McdContactRect));
        }
        // y goes below the lowest of the three button bottoms, with all three compared regardless
        // of which were drawn.
        y = Math.Max(
                logLayout.AirdropRect.Bottom,
                Math.Max(
                    logLayout.BlackMarketRect.Bottom,
                    logLayout.McdContactRect.Bottom))
            + UiScale.S(6);
        // While an inventory discrepancy is active, this shows a status line, the investigate and
        // write-off buttons when laid out, and possibly a reason the investigation cannot start.
        if (InventoryAuditDiscrepancySystem.IsActive(world))
        {
            if ((fonts.Tiny ?? fonts.Primary) is { } audLbl)
                audLbl.DrawText(
                    sb,
                    InventoryAuditDiscrepancySystem.GetStatusLabel(world),
                    new Vector2(body.X + 14, y),
                    UiTheme.AccentAmber);
            y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            if (logLayout.AuditInvestigateRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.AuditInvestigateRect,
                    "启动联合调查",
                    InventoryAuditDiscrepancySystem.CanStartInvestigation(world),
                    _hit.Hover(logLayout.AuditInvestigateRect));
            }
            if (logLayout.AuditWriteOffRect != Rectangle.Empty)
            {
                _ui.DrawButton(
                    sb,
                    fonts,
                    logLayout.AuditWriteOffRect,
                    "账实核销",
                    InventoryAuditDiscrepancySystem.CanWriteOff(world),
                    _hit.Hover(logLayout.AuditWriteOffRect));
            }
            y = Math.Max(
                    logLayout.AuditInvestigateRect.Bottom,
                    logLayout.AuditWriteOffRect.Bottom)
                + UiScale.S(6);
            // The reason line shows only when an investigation cannot start and none is already
            // running, and only when the reason text is non-empty. It uses a 14 line-height
            // fallback.
            if (!InventoryAuditDiscrepancySystem.CanStartInvestigation(world)
                && !world.Logistics.AuditInvestigating)
            {
                string auditLocked =
                    InventoryAuditDiscrepancySystem.GetUnavailableReason(world);
                if (!string.IsNullOrEmpty(auditLocked))
                {
                    if ((fonts.Tiny ?? fonts.Primary) is { } auL)
                        auL.DrawText(
                            sb,
                            auditLocked,
                            new Vector2(body.X + 14, y),
                            UiTheme.TextMuted);
                    y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
                }
            }
        }
        // The airdrop lock reason is shown whenever a request is not possible and a reason exists,
        // independent of the audit block above.
        if (!EmergencyAirdropSystem.CanRequest(world))
        {
            string lockReason = EmergencyAirdropSystem.GetUnavailableReason(world);
            if (!string.IsNullOrEmpty(lockReason))
            {
                if ((fonts.Tiny ?? fonts.Primary) is { } airL)
                    airL.DrawText(
                        sb,
                        lockReason,
                        new Vector2(body.X + 14, y),
                        UiTheme.TextMuted);
                y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 14);
            }
        }
        y += UiScale.S(6);
        // The research estimate caption and row close the panel. They reuse the IncomeBreakdown
        // computed at the top rather than querying again.
        if ((fonts.Tiny ?? fonts.Primary) is { } res)
            res.DrawText(
                sb,
                "研究月产出估算（收容异常 + 在研项目，影响配额加成）",
                new Vector2(body.X + 14, y),
                UiTheme.TextMuted);
        y += UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
        DrawFinanceScoreRow(
            sb,
            fonts,
            body.X,
            ref y,
            w,
            "月产出估算",
            income.EstimatedResearchMonthly);

        // The closing audit-coefficient line repeats the multiplier label with a 4-unit top
        // offset. y is not advanced after it because nothing follows.
        string auditLine = AuditSystem.GetIncomeMultiplierLabel(world.SiteAuditRating);
        if ((fonts.Tiny ?? fonts.Primary) is { } al)
            al.DrawText(
                sb,
                $"当前审计系数：{auditLine}",
                new Vector2(body.X + 14, y + UiScale.S(4)),
                AuditColor(world.SiteAuditRating));
    }
}
