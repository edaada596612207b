/*
 * Shows a modal confirm dialog: it dims the screen, draws a panel with a title, a wrapped message
 * and two buttons, and reports which button was clicked. Update and Draw each rebuild the same
 * layout from the fonts, the screen size and the platform, so click areas match what is drawn
 * without any layout being stored. Both also publish the panel and button rectangles to the shared
 * layout scope. Initialize must run before Draw, and Open makes both methods active until Close is
 * called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Platform;
using FendeZa.UI.Layout;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

public sealed class ConfirmDialog
{
    private readonly UiHitTest _hit = new();
    /// <summary>
    /// Set only by Initialize, so calling Draw on an open dialog before Initialize dereferences
    /// null.
    /// </summary>
    private UiRenderer _ui = null!;
    private string _title = "";
    private string _message = "";

    public bool IsOpen { get; private set; }

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    public void Open(string title, string message)
    {
        _title   = title;
        _message = message;
        IsOpen   = true;
    }

    public void Close() => IsOpen = false;

    public ConfirmDialogResult Update(MouseState mouse, MouseState prevMouse,
                                  int screenWidth, int screenHeight, FontSet fonts)
    {
        if (!IsOpen) return ConfirmDialogResult.None;

        // Starts the hit-test frame with the current and previous mouse state before any click
        // check, so Click and Hover compare these two states.
        _hit.BeginFrame(mouse, prevMouse);

        var layout = BuildLayout(fonts, screenWidth, screenHeight);
        PublishRegions(layout, screenWidth, screenHeight);

        // Confirm is tested first, so it wins if the button rectangles overlap. Update never
        // closes the dialog, so the caller must call Close after acting on the result.
        if (_hit.Click(layout.ConfirmButton)) return ConfirmDialogResult.Confirmed;
        if (_hit.Click(layout.CancelButton))  return ConfirmDialogResult.Cancelled;

        return ConfirmDialogResult.None;
    }

    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (!IsOpen) return;

        // The translucent black fill covers the whole screen before the panel is drawn, so the
        // panel sits on top of the dimmed scene.
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 150));

        var layout = BuildLayout(fonts, screenWidth, screenHeight);
        PublishRegions(layout, screenWidth, screenHeight);

        var panel = layout.Panel;
        _ui.DrawPanel(sb, panel);

        var bodyFont = fonts.Body ?? fonts.Primary;
        var smallFont = fonts.Small ?? fonts.Primary;
        int pad = layout.Padding;
        int textWidth = layout.TextWidth;

        UiText.DrawEllipsized(sb, bodyFont, _title,
            new Vector2(panel.X + pad, panel.Y + UiScale.S(18)), textWidth, UiTheme.TextPrimary);

        // The message starts S(50) below the panel top, which is the same S(50) offset the layout
        // builders add when sizing the panel height.
        UiText.DrawWrappedParagraphs(sb, smallFont, new[] { _message },
            new Vector2(panel.X + pad, panel.Y + UiScale.S(50)), textWidth, UiTheme.TextSecondary,
            refLineHeight: 18);

        _ui.DrawButton(sb, fonts, layout.ConfirmButton, "确定",
            _hit.Hover(layout.ConfirmButton), false, accent: UiTheme.AccentGreen);
        _ui.DrawButton(sb, fonts, layout.CancelButton, "取消",
            _hit.Hover(layout.CancelButton), false, accent: UiTheme.TextMuted);
    }

    /// <summary>
    /// Update and Draw both call this, so the same three named regions are published twice per
    /// frame.
    /// </summary>
    private static void PublishRegions(ConfirmLayout layout, int screenWidth, int screenHeight)
    {
        var ctx = UiLayoutScope.Shared;
        ctx.Begin(new Rectangle(0, 0, screenWidth, screenHeight));
        ctx.Add("confirm.panel", layout.Panel, LayoutRegionKind.Panel);
        ctx.Add("confirm.ok", layout.ConfirmButton, LayoutRegionKind.Button);
        ctx.Add("confirm.cancel", layout.CancelButton, LayoutRegionKind.Button);
        ctx.End();
    }

    private ConfirmLayout BuildLayout(FontSet fonts, int screenWidth, int screenHeight)
    {
        if (GamePlatform.IsMobile)
            return BuildMobileLayout(fonts, screenWidth, screenHeight);

        int pad = UiScale.S(20);
        int desiredW = UiScale.S(400);
        int textWidth = desiredW - pad * 2;
        int bodyH = UiText.MeasureWrappedParagraphs(fonts.Small ?? fonts.Primary, new[] { _message }, textWidth, refLineHeight: 18);
        int buttonH = UiText.ButtonHeight(fonts.Small ?? fonts.Primary, 36);

        int buttonW = UiScale.S(120);
        // With S as identity, bodyH 36 and buttonH 36, the sum is 50+36+36+32=154, so the 160
        // minimum applies.
        int desiredH = System.Math.Max(UiScale.S(160), UiScale.S(50) + bodyH + buttonH + UiScale.S(32));

        // The panel is centred on the full screen; on a screen narrower than the desired width, X
        // becomes negative.
        var panel = new Rectangle((screenWidth - desiredW) / 2, (screenHeight - desiredH) / 2, desiredW, desiredH);
        var confirm = new Rectangle(panel.X + pad, panel.Bottom - pad - buttonH, buttonW, buttonH);
        var cancel = new Rectangle(panel.Right - pad - buttonW, confirm.Y, buttonW, buttonH);

        return new ConfirmLayout(panel, pad, textWidth, confirm, cancel);
    }

    private ConfirmLayout BuildMobileLayout(FontSet fonts, int screenWidth, int screenHeight)
    {
        var screen = MobileSafeArea.GetContentRect(screenWidth, screenHeight);
        int pad = UiScale.S(20);
        // The width is capped to fit inside the safe area. For a safe width of 400 at scale 1,
        // min(480, 360) gives 360, and the text width becomes 320.
        int desiredW = System.Math.Min(UiScale.S(480), screen.Width - pad * 2);
        int textWidth = desiredW - pad * 2;
        var smallFont = fonts.Small ?? fonts.Primary;
        int bodyH = UiText.MeasureWrappedParagraphs(smallFont, new[] { _message }, textWidth, refLineHeight: 18);
        int buttonH = System.Math.Max(MobileScreenLayout.MinTouchTarget, UiText.ButtonHeight(smallFont, 44));
        // For a width of 360, (360-40-12)/2 gives 154. For a width of 300 it gives 124, which is
        // raised to 140, and two 140-wide buttons in a 260-wide inner area overlap by 20.
        int buttonW = System.Math.Max(UiScale.S(140), (desiredW - pad * 2 - UiScale.S(12)) / 2);
        int desiredH = System.Math.Max(UiScale.S(180), UiScale.S(50) + bodyH + buttonH + UiScale.S(36));

        var panel = new Rectangle(
            screen.X + (screen.Width - desiredW) / 2,
            screen.Y + (screen.Height - desiredH) / 2,
            desiredW,
            desiredH);
        int actionY = panel.Bottom - pad - buttonH;
        var confirm = new Rectangle(panel.X + pad, actionY, buttonW, buttonH);
        var cancel = new Rectangle(panel.Right - pad - buttonW, actionY, buttonW, buttonH);

        return new ConfirmLayout(panel, pad, textWidth, confirm, cancel);
    }

    /// <summary>
    /// Carries the panel, padding, text width and button rectangles from the layout builders to
    /// Update and Draw.
    /// </summary>
    private readonly record struct ConfirmLayout(
        Rectangle Panel,
        int Padding,
        int TextWidth,
        Rectangle ConfirmButton,
        Rectangle CancelButton);
}
