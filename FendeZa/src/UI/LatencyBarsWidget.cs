/*
 * Maps a latency to a lit-bar count and a colour, then draws four bars in which the lit ones take
 * the colour and the rest stay muted.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.UI;

/// <summary>延迟信号条 4/3/2/1。</summary>
public static class LatencyBarsWidget
{
    public static void Draw(UiRenderer ui, SpriteBatch sb, int x, int y, int barWidth, int barHeight, int gap,
        int? latencyMs)
    {
        // Thresholds are inclusive; e.g. 120 ms fails ≤ 100 but meets ≤ 200, giving 2 bars, while
        // null gives none.
        var activeBars = latencyMs switch
        {
            null => 0,
            <= 50 => 4,
            <= 100 => 3,
            <= 200 => 2,
            _ => 1
        };

        var color = latencyMs switch
        {
            null => UiTheme.TextMuted,
            <= 50 => UiTheme.AccentGreen,
            <= 100 => UiTheme.AccentGreen,
            <= 200 => UiTheme.AccentAmber,
            _ => UiTheme.AccentRed
        };

        for (var i = 0; i < 4; i++)
        {
            var on = i < activeBars;
            // Each bar is 2 scaled pixels shorter than the one before, so the leftmost is tallest;
            // the y offset keeps all bottoms aligned.
            var h = barHeight - i * UiScale.S(2);
            var bar = new Rectangle(
                x + i * (barWidth + gap),
                y + (barHeight - h),
                barWidth,
                h);
            ui.Fill(sb, bar, on ? color : UiTheme.TextMuted);
        }
    }
}
