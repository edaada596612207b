/*
 * Holds at most one triggered alert rule and, while one is set, draws a yellow-bordered panel near
 * the top centre with the rule's name, its condition description and two buttons. Draw recomputes
 * the button rectangles every frame and Update hit-tests against them, so Update always uses the
 * rectangles from the most recent Draw, and before the first Draw they are empty. Either button
 * clears the world's pending alert state through AlertRuleEvaluator and hides the popup. The
 * briefing button then also raises RequestOpenBriefing.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Simulation;
using FendeZa.Settings;

namespace FendeZa.UI;

/// <summary>自定义告警触发后的弹窗提示。</summary>
public sealed class AlertRulePopupOverlay
{
    private UiRenderer _ui = null!;
    /// <summary>
    /// A null value means the popup is hidden; Show replaces any rule already shown rather than
    /// queueing it.
    /// </summary>
    private AlertRuleDefinition? _pending;
    private Rectangle _panelRect;
    private Rectangle _dismissRect;
    private Rectangle _briefingRect;

    public bool IsVisible => _pending != null;

    public Action? RequestOpenBriefing { get; set; }

    /// <summary>
    /// Must run before Draw, because _ui starts as a null placeholder.
    /// </summary>
    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    public void Show(AlertRuleDefinition rule)
    {
        _pending = rule;
    }

    public void Dismiss()
    {
        _pending = null;
    }

    public void Update(UiHitTest hit, GameWorld world)
    {
        if (_pending == null) return;
        if (hit.Click(_dismissRect))
        {
            AlertRuleEvaluator.ClearPending(world);
            Dismiss();
            return;
        }
        // Dismiss runs before the callback, so the handler sees the popup already hidden and can
        // show another rule.
        if (hit.Click(_briefingRect))
        {
            AlertRuleEvaluator.ClearPending(world);
            Dismiss();
            RequestOpenBriefing?.Invoke();
        }
    }

    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (_pending == null) return;
        int w = UiScale.S(420);
        int h = UiScale.S(160);
        // The panel is centred horizontally, for example a 420-wide panel on a 1280-wide screen
        // spans x 430 to 850 when UiScale.S leaves values unchanged.
        _panelRect = new Rectangle(screenWidth / 2 - w / 2, UiScale.S(48), w, h);
        _ui.DrawPanel(sb, _panelRect, new Color(0, 0, 0, 230));
        DrawBorder(sb, _panelRect, Color.Yellow, UiScale.S(3));

        var title = fonts.Small ?? fonts.Primary;
        var body = fonts.Tiny ?? title;
        int pad = UiScale.S(16);
        int ty = _panelRect.Y + UiScale.S(14);
        title?.DrawText(sb, $"自定义告警 · {_pending.Name}", new Vector2(_panelRect.X + pad, ty), Color.Yellow);
        ty += UiScale.S(24);
        body?.DrawText(sb, _pending.Conditions.Describe(), new Vector2(_panelRect.X + pad, ty), Color.White);
        ty += UiScale.S(28);

        int bw = UiScale.S(100);
        int bh = UiScale.S(26);
        _briefingRect = new Rectangle(_panelRect.X + pad, ty, bw, bh);
        _dismissRect = new Rectangle(_panelRect.X + pad + bw + UiScale.S(10), ty, UiScale.S(80), bh);
        _ui.DrawButton(sb, fonts, _briefingRect, "前往简报", false, false, true, UiTheme.AccentBlue);
        _ui.DrawButton(sb, fonts, _dismissRect, "知道了", false, false, true, UiTheme.BgNavTab);
    }

    /// <summary>
    /// The four strips lie inside the rectangle's edges, so the border covers the panel's outer
    /// pixels instead of enlarging it.
    /// </summary>
    private void DrawBorder(SpriteBatch sb, Rectangle rect, Color color, int thickness)
    {
        _ui.DrawPanel(sb, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        _ui.DrawPanel(sb, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        _ui.DrawPanel(sb, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        _ui.DrawPanel(sb, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }
}
