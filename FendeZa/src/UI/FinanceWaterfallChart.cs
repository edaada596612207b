/*
 * Draws a card panel with a waterfall chart of finance steps, with a zero line across the middle
 * and every height scaled against the largest amount or running total. Steps are walked left to
 * right, carrying the previous running total so each Income or Expense bar starts where the last
 * one ended. Each drawn step gets a signed amount under the chart and a short label above it. An
 * empty array shows only a placeholder message.
 */
namespace FendeZa.UI;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Simulation;

/// <summary>
/// Draws a waterfall of monthly finance steps: an Opening step only sets the running total and shifts
/// x by half a bar, Income and Expense bars span from the previous to the new running total, and
/// Net bars sit centred on the zero line.
/// </summary>
public static class FinanceWaterfallChart
{
    public const int ChartHeight = 140;

    public static void Draw(SpriteBatch sb, FontSet fonts, UiRenderer ui, Rectangle rect, WaterfallStep[] steps)
    {
        ui.DrawPanel(sb, rect, UiTheme.BgCard);

        // The fallback can still be null, and every text call uses ?. so bars still draw without a
        // font.
        var tiny = fonts.Tiny ?? fonts.Primary;
        if (steps.Length == 0)
        {
            tiny?.DrawText(sb, "完成首次月结后可用历史瀑布图。",
                new Vector2(rect.X + UiScale.S(10), rect.Y + UiScale.S(12)), UiTheme.TextMuted);
            return;
        }

        // Counting running totals as well as amounts keeps every level within half the chart
        // height. The empty case returned above, so Max always has elements.
        var maxAbs = steps.Max(s => Math.Max(Math.Abs(s.Amount), Math.Abs(s.RunningTotal)));
        // This guards the divisions below against all-zero data.
        if (maxAbs <= 0) maxAbs = 1;

        var top = rect.Y + UiScale.S(24);
        var bottom = rect.Bottom - UiScale.S(28);
        var chartHeight = Math.Max(UiScale.S(40), bottom - top);
        var zeroY = top + chartHeight / 2;

        ui.Fill(sb, new Rectangle(rect.X + UiScale.S(8), zeroY, rect.Width - UiScale.S(16), 1), UiTheme.Border);

        // Bars share the width less S(24) evenly, but are never narrower than S(18).
        var barWidth = Math.Max(UiScale.S(18), (rect.Width - UiScale.S(24)) / Math.Max(steps.Length, 1));
        var x = rect.X + UiScale.S(12);
        decimal running = 0;

        foreach (var step in steps)
        {
            if (step.Kind == WaterfallStepKind.Opening)
            {
                running = step.RunningTotal;
                x += barWidth / 2;
                continue;
            }

            // Only Net bars use this height; Income and Expense bars take their extent from the
            // running totals.
            var barHeight = (int)(Math.Abs((double)step.Amount) / (double)maxAbs * (chartHeight / 2 - UiScale.S(4)));
            barHeight = Math.Max(step.Kind == WaterfallStepKind.Net ? UiScale.S(6) : 2, barHeight);

            Color color = step.Kind switch
            {
                WaterfallStepKind.Income => UiTheme.AccentGreen,
                WaterfallStepKind.Expense => UiTheme.AccentRed,
                WaterfallStepKind.Net => step.Amount >= 0 ? UiTheme.AccentGreen : UiTheme.AccentRed,
                _ => UiTheme.TextMuted
            };

            // Screen y grows downward, so positive totals sit above zeroY. With maxAbs 1000 and
            // chartHeight 100, a running total of 500 maps to zeroY - 25 and a new total of 800
            // maps to zeroY - 40, giving a 15-pixel bar.
            var startY = zeroY - (int)((double)running / (double)maxAbs * (chartHeight / 2));
            var endY = zeroY - (int)((double)step.RunningTotal / (double)maxAbs * (chartHeight / 2));
            var barTop = Math.Min(startY, endY);
            var barBottom = Math.Max(startY, endY);
            if (step.Kind == WaterfallStepKind.Net)
            {
                barTop = zeroY - barHeight / 2;
                barBottom = zeroY + barHeight / 2;
            }

            // Math.Max keeps a step that leaves the total unchanged visible as a 2-pixel strip.
            var bar = new Rectangle(x, barTop, barWidth - UiScale.S(2), Math.Max(2, barBottom - barTop));
            ui.Fill(sb, bar, color);

            if (step.Amount != 0)
            {
                // N0 already prints the minus sign, so only non-negative amounts get an explicit
                // plus.
                var label = step.Amount >= 0 ? $"+{step.Amount:N0}" : $"{step.Amount:N0}";
                tiny?.DrawText(sb, label, new Vector2(x, bottom + UiScale.S(2)), color);
            }

            var shortLabel = step.Label.Length > 6 ? step.Label[..6] : step.Label;
            tiny?.DrawText(sb, shortLabel, new Vector2(x, rect.Y + UiScale.S(6)), UiTheme.TextMuted);

            running = step.RunningTotal;
            x += barWidth;
        }
    }
}
