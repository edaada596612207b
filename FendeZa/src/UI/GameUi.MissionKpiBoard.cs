/*
 * Draws two parts of the game's side panel: a labelled row of selectable chips for an enum value,
 * and the yearly mission KPI board. Both write downward from a shared y cursor passed by ref, and
 * each step moves it by a fixed or font-based height, so the caller can stack further content
 * below. The board reads only from the world and the mission, KPI, finance and negotiation
 * systems, and changes no game state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Simulation;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Steam;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Chip rectangles and their values come in from the caller. Chips and rects are paired by
    /// index, and the chip whose rect value equals the selected value is drawn as active.
    /// </summary>
    private void DrawFinanceChipRow<T>(
        SpriteBatch sb,
        FontSet fonts,
        int x, ref int y, int w,
        string label,
        (string Label, T Value)[] chips,
        T selected,
        List<(Rectangle Rect, T Value)> rects)
        where T : struct, Enum
    {
        // If no font is available the label is skipped, but y still advances, so the layout below
        // stays the same.
        SpriteFontBase? t = fonts.Tiny ?? fonts.Primary;
        t?.DrawText(sb, label, new Vector2(x + 8, y), UiTheme.TextMuted);
        y += UiScale.S(18);
        // The loop stops at the shorter of the two arrays, so extra chips or extra rects are
        // simply not drawn.
        for (int c = 0; c < chips.Length && c < rects.Count; c++)
        {
            (Rectangle cr, T val) = rects[c];
            string cl = chips[c].Label;
            // T is a generic enum, so == is not available and the default equality comparer is
            // used instead.
            bool active = EqualityComparer<T>.Default.Equals(selected, val);
            _ui.DrawCategoryChip(sb, fonts, cr, cl, active, _hit.Hover(cr));
        }
        // The row height is added once, whatever the number of chips, because all chips sit on one
        // line.
        y += UiScale.S(26);
    }

    private void DrawMissionKpiBoard(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world,
        ref int y,
        int w)
    {
        SpriteFontBase s = fonts.Small ?? fonts.Primary;
        SpriteFontBase tiny = fonts.Tiny ?? fonts.Primary;
        MissionKpiYearState kpi = world.KpiYear;
        RenewalContractState r = world.RenewalContract;
        // The year's success rate is used directly as the fill fraction of the green bar.
        float rate = MissionKpiSystem.GetYearSuccessRate(world);

        s?.DrawText(sb, "O5 年度 KPI 看板", new Vector2(body.X + 8, y), UiTheme.TextAccent);
        y += UiText.LineHeight(s, 22);
        tiny?.DrawText(sb, $"基金会年度 {kpi.YearIndex}（第 {world.GameDay} 日）· 完成 {kpi.CompletedCount} / 失败 {kpi.FailedCount}", new Vector2(body.X + 14, y), UiTheme.TextSecondary);
        y += UiText.LineHeight(tiny, 18);
        _ui.DrawProgressBar(sb, new Rectangle(body.X + 14, y, w - 28, UiScale.S(6)), rate, UiTheme.AccentGreen);
        y += UiScale.S(14);

        int renewPct = MissionKpiSystem.GetRenewalProgressPercent(r);
        string renewStatus;
        // When the track is inactive and the final reward has not been granted, it shows as not
        // active. Otherwise the milestone marks are shown, including after the track has finished.
        if (!r.IsActive && !r.FinalRewardGranted)
            renewStatus = "续约轨道：未激活";
        else
            renewStatus = $"续约轨道 M1{(r.M1Done ? "✓" : "○")} M2{(r.M2Done ? "✓" : "○")} M3{(r.M3Done ? "✓" : "○")} · {renewPct}%";

        tiny?.DrawText(sb, renewStatus, new Vector2(body.X + 14, y), UiTheme.TextMuted);
        y += UiText.LineHeight(tiny, 18);

        if (world.ActiveMission is { } am)
        {
            // Remaining minutes divided by 1440 gives whole days, rounded down. For example, 3000
            // minutes left shows as 2 days, and an overdue deadline shows as 0.
            int daysLeft = Math.Max(0, (int)((am.DeadlineMinute - world.GameMinute) / 1440L));
            // A target of zero or less gives an empty bar instead of a division by zero.
            float pct = am.TargetValue > 0 ? (float)am.Progress / am.TargetValue : 0f;
            tiny?.DrawText(sb, $"活跃合同：{am.Title} · 剩余 {daysLeft} 日 · {am.Progress}/{am.TargetValue}", new Vector2(body.X + 14, y), UiTheme.TextSecondary);
            y += UiText.LineHeight(tiny, 18);
            _ui.DrawProgressBar(sb, new Rectangle(body.X + 14, y, w - 28, UiScale.S(4)), pct, UiTheme.AccentBlue);
            y += UiScale.S(10);
        }

        if (!string.IsNullOrEmpty(world.ActiveMissionChainId))
        {
            MissionChainDefinition? chain = MissionChainRegistry.Get(world.ActiveMissionChainId);
            // If the registry has no entry for the chain id, the raw id is shown instead of a
            // display name.
            tiny?.DrawText(sb, $"进行中合同链：{chain?.DisplayName ?? world.ActiveMissionChainId} · 步骤 {world.ActiveMissionChainStep}", new Vector2(body.X + 14, y), UiTheme.TextMuted);
            y += UiText.LineHeight(tiny, 18);
        }
        if (world.CompletedMissionChainIds.Count > 0)
        {
            tiny?.DrawText(sb, "已完成链：" + string.Join("、", world.CompletedMissionChainIds), new Vector2(body.X + 14, y), UiTheme.TextMuted);
            y += UiText.LineHeight(tiny, 18);
        }

        tiny?.DrawText(sb, $"零突破：当前 {MissionSystem.GetDaysSinceLastBreach()} 日 · 年度最佳 {kpi.BestBreachStreak} 日", new Vector2(body.X + 14, y), UiTheme.TextMuted);
        y += UiText.LineHeight(tiny, 18);

        // At most six history records are shown, in list order. Each one adds a slightly shorter
        // line height.
        foreach (MissionHistoryRecord rec in world.MissionHistory.Take(6))
        {
            string mark = rec.Success ? "✓" : "✗";
            // The sign comes from Success. N0 adds thousands separators, so 12500 becomes
            // "+¥12,500".
            string delta = rec.Success ? $"+¥{rec.RewardOrPenalty:N0}" : $"-¥{rec.RewardOrPenalty:N0}";
            tiny?.DrawText(sb, $"  [{mark}] 第{rec.GameDay}日 · {rec.Title} · {delta}", new Vector2(body.X + 14, y), rec.Success ? UiTheme.AccentGreen : UiTheme.AccentRed);
            y += UiText.LineHeight(tiny, 16);
        }

        if (!string.IsNullOrEmpty(world.Finance.PeerRatingSummary))
        {
            tiny?.DrawText(sb, "同行 KPI：" + world.Finance.PeerRatingSummary, new Vector2(body.X + 14, y), UiTheme.TextMuted);
            y += UiText.LineHeight(tiny, 18);
        }

        // The negotiation line is shown only when the system returns a non-empty label.
        string negLabel = MissionNegotiationSystem.GetStatusLabel(world);
        if (!string.IsNullOrEmpty(negLabel))
        {
            tiny?.DrawText(sb, negLabel, new Vector2(body.X + 14, y), UiTheme.AccentAmber);
            y += UiText.LineHeight(tiny, 18);
        }
    }
}
