/*
 * Draws the ranked list of rooms by containment risk into a sidebar body area and reports which
 * row was clicked. DrawList gets the ranking from RoomRiskRankingQuery and lays the rows out
 * downward from the given y. It returns the y below its last drawn element, so the caller can keep
 * stacking content under it. TierLabel and the colour switch map the same four tiers to a badge
 * label and a badge colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public static class RoomRiskPanel
{
    public static int DrawList(
        SpriteBatch sb,
        FontSet? fonts,
        UiRenderer ui,
        Rectangle body,
        GameWorld world,
        int y,
        int padX,
        UiHitTest hit,
        out ClickResult? clicked)
    {
        clicked = null;
        var smallFont = fonts?.Tiny ?? fonts?.Primary;
        var bodyFont = fonts?.Small ?? fonts?.Primary;

        smallFont?.DrawText(sb, "全区收容风险排序 (F6)",
            new Vector2(body.X + padX, y), UiTheme.TextSecondary);
        y += UiScale.S(18);

        // Twenty entries are requested, but only the first twelve are drawn below. An empty result
        // draws a single muted line instead of rows.
        var ranked = RoomRiskRankingQuery.GetRanked(world, topN: 20);
        if (ranked.Count == 0)
        {
            smallFont?.DrawText(sb, "无已分配 SCP 的收容单元。", new Vector2(body.X + padX, y), UiTheme.TextMuted);
            return y + UiScale.S(20);
        }

        foreach (var entry in ranked.Take(12))
        {
            var rowH = UiScale.S(34);
            var rowRect = new Rectangle(body.X + padX, y, body.Width - padX * 2, rowH);
            // The click is tested for each row before the row is drawn. clicked keeps the last row
            // that reports a click and stays null when no row does.
            if (hit.Click(rowRect))
                clicked = new ClickResult(entry.RoomId, entry.Floor);

            var tierColor = entry.Tier switch
            {
                RoomRiskTier.Critical => UiTheme.AccentRed,
                RoomRiskTier.High => new Color(255, 120, 40),
                RoomRiskTier.Medium => UiTheme.AccentAmber,
                _ => UiTheme.AccentGreen
            };

            var badgeRect = new Rectangle(rowRect.X, rowRect.Y + UiScale.S(6), UiScale.S(36), UiScale.S(18));
            ui.DrawPanel(sb, badgeRect, tierColor, shadow: true);
            smallFont?.DrawText(sb, TierLabel(entry.Tier),
                new Vector2(badgeRect.X + UiScale.S(4), badgeRect.Y + UiScale.S(2)), Color.White);

            bodyFont?.DrawText(sb, entry.DisplayName,
                new Vector2(rowRect.X + UiScale.S(44), rowRect.Y + UiScale.S(2)), UiTheme.TextPrimary);
            smallFont?.DrawText(sb,
                $"{SiteFloorHelper.GetDisplayName(entry.Floor)} · {entry.TopIssueLabel}",
                new Vector2(rowRect.X + UiScale.S(44), rowRect.Y + UiScale.S(18)), UiTheme.TextSecondary);

            // Each row moves y down by one scaled 34-unit step. If UiScale.S returns its argument
            // unchanged, three rows add 102, and the method then returns y plus 8.
            y += rowH;
        }

        return y + UiScale.S(8);
    }

    private static string TierLabel(RoomRiskTier tier) => tier switch
    {
        RoomRiskTier.Critical => "危急",
        RoomRiskTier.High => "高",
        RoomRiskTier.Medium => "中",
        _ => "低"
    };

    public sealed record ClickResult(Guid RoomId, SiteFloor Floor);
}
