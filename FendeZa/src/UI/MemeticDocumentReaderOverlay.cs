/*
 * Shows a modal reader for one codex entry over a dimmed screen, with an acknowledgement gate that
 * some entries put in front of their text. Open picks the entry and decides whether the gate
 * applies. Update and Draw each rebuild the same layout from the screen size, so hit areas and
 * drawn rectangles match. While gated, only the acknowledge and close buttons react, and closing
 * without acknowledging lowers every staff member's mental state. Past the gate the body scrolls
 * by mouse wheel or, on mobile, by touch drag, and the shown text is filtered or cut short
 * according to the entry's display mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

public sealed class MemeticDocumentReaderOverlay
{
    /// <summary>
    /// Set by Initialize and used by Draw, so Initialize must run before the first Draw.
    /// </summary>
    private UiRenderer _ui = null!;
    private readonly MobileSheetScroll _touchScroll = new();
    private CodexEntryDef? _entry;
    private GameWorld? _world;
    private int _scrollOffset;
    private bool _isOpen;
    /// <summary>
    /// True while the acknowledgement screen replaces the body; acknowledging or closing clears it.
    /// </summary>
    private bool _awaitingAck;

    public bool IsOpen => _isOpen;

    public void Initialize(Texture2D pixel) => _ui = new UiRenderer(pixel);

    public void Open(GameWorld world, CodexEntryDef entry)
    {
        _world = world;
        _entry = entry;
        _isOpen = true;
        _scrollOffset = 0;
        // The acknowledgement is stored on the campaign, not per entry, so after one
        // acknowledgement every later gated entry opens straight to its body.
        _awaitingAck = NarrativeCodexCatalog.RequiresMemeticReader(entry) &&
                       !world.NarrativeCampaign.MemeticReaderAcknowledged;
    }

    public void Close(bool acknowledged)
    {
        // The penalty applies only when a gated entry is dismissed unacknowledged; any other close
        // just resets state.
        if (_world != null && _entry != null && _awaitingAck && !acknowledged)
            ApplyUnacknowledgedPenalty(_world);
        _isOpen = false;
        _entry = null;
        _world = null;
        _awaitingAck = false;
        _scrollOffset = 0;
        // The touch scroll state is reset as well, so the next opened entry starts from a clean
        // drag state.
        _touchScroll.Reset();
    }

    public bool Update(
        UiHitTest hit,
        KeyboardState kb,
        KeyboardState prevKb,
        MouseState mouse,
        MouseState prevMouse,
        int screenWidth,
        int screenHeight)
    {
        // Returns true on every frame the overlay is open, even when nothing is hit, and false
        // only when it is closed.
        if (!_isOpen || _entry == null || _world == null)
            return false;

        var layout = GetLayout(screenWidth, screenHeight);
        if (hit.Click(layout.CloseButton))
        {
            // Closing while the gate is up passes acknowledged as false, which makes Close apply
            // the penalty.
            Close(acknowledged: !_awaitingAck);
            return true;
        }

        if (_awaitingAck)
        {
            if (hit.Click(layout.AckButton))
            {
                _world.NarrativeCampaign.MemeticReaderAcknowledged = true;
                _awaitingAck = false;
            }

            // While gated, scrolling is skipped entirely.
            return true;
        }

        if (layout.Body.Contains(mouse.Position))
        {
            // The scroll limit comes from the estimated height of the raw body; a body shorter
            // than the viewport gives 0, which pins the offset at the top.
            int maxScroll = Math.Max(0, MeasureContentHeight(_entry, layout.Body.Width) - layout.Body.Height);
            int scrollStep = UiScale.S(24);
            int wheel = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
            if (wheel != 0)
            {
                // Wheel deltas count in whole 120-unit notches: a delta of 240 moves two steps of
                // S(24), while a delta of 60 rounds to zero and does nothing. A positive delta
                // lowers the offset, so earlier text comes into view.
                _scrollOffset = Math.Clamp(
                    _scrollOffset - (wheel / 120 * scrollStep),
                    0,
                    maxScroll);
            }
            else if (GamePlatform.IsMobile)
            {
                // Touch drag is used only on frames with no wheel movement, and only when the
                // pointer is inside the body.
                _touchScroll.Update(layout.Body, mouse, prevMouse, ref _scrollOffset, maxScroll);
            }
        }

        return true;
    }

    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (!_isOpen || _entry == null || _world == null)
            return;

        var layout = GetLayout(screenWidth, screenHeight);
        _ui.Fill(sb, layout.Backdrop, new Color(0, 0, 0, 200));
        _ui.DrawPanel(sb, layout.Panel, UiTheme.BgPanel);

        // Fonts fall back in pairs; if a font is still null, the null-conditional DrawText call
        // draws nothing.
        var font = fonts.Primary ?? fonts.Small;
        var tiny = fonts.Tiny ?? fonts.Primary;
        // Classified and redacted entries get a red header; all others get amber.
        var accent = _entry.DisplayMode is CodexDisplayMode.Classified or CodexDisplayMode.Redacted
            ? UiTheme.AccentRed
            : UiTheme.AccentAmber;

        font?.DrawText(
            sb,
            "[CLASSIFIED] 模因文档阅读器",
            new Vector2(layout.Panel.X + UiScale.S(16), layout.Panel.Y + UiScale.S(12)),
            accent);
        tiny?.DrawText(
            sb,
            $"{_entry.Classification} · {_entry.Title}",
            new Vector2(layout.Panel.X + UiScale.S(16), layout.Panel.Y + UiScale.S(34)),
            UiTheme.TextMuted);

        // The gate screen replaces the body and shows the close button in a muted colour.
        if (_awaitingAck)
        {
            DrawAckScreen(sb, fonts, layout);
            _ui.DrawButton(sb, fonts, layout.CloseButton, "取消", false, false, true, UiTheme.TextMuted);
            return;
        }

        DrawDocumentBody(sb, fonts, layout);
        _ui.DrawButton(sb, fonts, layout.CloseButton, "关闭", false, false, true, UiTheme.AccentBlue);
    }

    private void DrawAckScreen(SpriteBatch sb, FontSet fonts, ReaderLayout layout)
    {
        var font = fonts.Small ?? fonts.Primary;
        string prompt =
            "本档案含 Level 4+ 认知危害内容。\n" +
            "本人确认已完成模因抗性培训 L1，\n" +
            "并理解强行关闭可能造成全站 mental 轻微下降。";
        UiText.DrawWrapped(
            sb,
            font,
            prompt,
            new Rectangle(
                layout.Body.X + UiScale.S(12),
                layout.Body.Y + UiScale.S(24),
                layout.Body.Width - UiScale.S(24),
                layout.Body.Height - UiScale.S(80)),
            UiTheme.TextSecondary,
            0,
            8);
        _ui.DrawButton(sb, fonts, layout.AckButton, "确认阅读", false, false, true, UiTheme.AccentGreen);
    }

    private void DrawDocumentBody(SpriteBatch sb, FontSet fonts, ReaderLayout layout)
    {
        var font = fonts.Small ?? fonts.Primary;
        // The text is prepared again on every draw, so changes to the world's filter or memory
        // state show up at once.
        string text = PrepareBodyText(_world!, _entry!);
        _ui.DrawPanel(sb, layout.Body, UiTheme.BgCard, false);
        // The wrap rectangle is moved up by the scroll offset and extended by the estimated
        // content height, so lines below the viewport are still laid out.
        UiText.DrawWrapped(
            sb,
            font,
            text,
            new Rectangle(
                layout.Body.X + UiScale.S(12),
                layout.Body.Y + UiScale.S(8) - _scrollOffset,
                layout.Body.Width - UiScale.S(24),
                layout.Body.Height + MeasureContentHeight(_entry!, layout.Body.Width)),
            UiTheme.TextSecondary,
            0,
            999);

        // The bars are drawn after the text so they cover it.
        if (_entry!.DisplayMode == CodexDisplayMode.Redacted)
            DrawRedactionBars(sb, layout.Body);
    }

    private static string PrepareBodyText(GameWorld world, CodexEntryDef entry)
    {
        string raw = entry.Body;
        // Only these two display modes change the text; every other mode shows the body as stored.
        if (entry.DisplayMode == CodexDisplayMode.Memetic2521)
            raw = Scp2521TextBanSystem.FilterDisplayText(world, raw);

        if (entry.DisplayMode == CodexDisplayMode.Memetic055)
        {
            // Clearness 1.5 gives clarity 0.5, so a 200-character body shows its first 100
            // characters plus the decay notice. Clearness 0 still shows 15% (30 characters), and 3
            // or more shows everything without the notice.
            float clarity = Math.Clamp(world.Scp055Memory.Clearness / 3f, 0.15f, 1f);
            int fragmentLength = Math.Max(1, (int)(raw.Length * clarity));
            raw = raw[..fragmentLength] +
                  (fragmentLength < raw.Length ? "\n\n[记忆衰减 — 请完成 055 相关研究以恢复]" : "");
        }

        return raw;
    }

    private static int MeasureContentHeight(CodexEntryDef entry, int width)
    {
        // A rough estimate: newline-separated segments plus one extra line per width/8 characters.
        // A 400-character body with three newlines at width 560 gives 4 + 400/70 = 9 lines, and
        // the result never falls below S(120).
        int lines = entry.Body.Split('\n').Length + entry.Body.Length / Math.Max(1, width / 8);
        return Math.Max(UiScale.S(120), lines * UiScale.S(18));
    }

    private void DrawRedactionBars(SpriteBatch sb, Rectangle clip)
    {
        // Seeding from the entry Id's hash makes the bar widths the same on every frame for the
        // same entry.
        var rng = new Random(_entry!.Id.GetHashCode());
        for (int i = 0; i < 6; i++)
        {
            // Six bars sit S(36) apart and shift with the scroll offset modulo S(200); a bar that
            // would land outside the body is skipped.
            int y = clip.Y + UiScale.S(20 + i * 36) - (_scrollOffset % UiScale.S(200));
            if (y < clip.Y || y > clip.Bottom - UiScale.S(12)) continue;
            int width = clip.Width - UiScale.S(40) - rng.Next(UiScale.S(80));
            _ui.Fill(sb, new Rectangle(clip.X + UiScale.S(16), y, width, UiScale.S(14)), UiTheme.BgDeep);
        }
    }

    private static void ApplyUnacknowledgedPenalty(GameWorld world)
    {
        // Returns early once the campaign is acknowledged, so no penalty can follow an
        // acknowledgement.
        if (world.NarrativeCampaign.MemeticReaderAcknowledged)
            return;

        float reduction = MemeticFirewallSystem.GetMentalReductionMultiplier(world);
        // Each person loses 0.5 scaled by the firewall multiplier, floored at 0, so a multiplier
        // of 0.6 costs 0.3.
        foreach (var m in world.Personnel)
            m.MentalState = Math.Max(0f, m.MentalState - (0.5f * reduction));
    }

    private static ReaderLayout GetLayout(int screenWidth, int screenHeight)
    {
        // The panel is capped at S(640) by S(480) and shrinks to keep margins on small screens.
        // With S returning its input, an 800×600 screen gives a centred 640×480 panel at (80,60).
        int w = Math.Min(UiScale.S(640), screenWidth - UiScale.S(48));
        int h = Math.Min(UiScale.S(480), screenHeight - UiScale.S(80));
        var panel = new Rectangle((screenWidth - w) / 2, (screenHeight - h) / 2, w, h);
        // The body leaves a header strip above it and room for the buttons below. The close button
        // sits in the bottom-right corner, and the acknowledge button is centred above it.
        return new ReaderLayout(
            new Rectangle(0, 0, screenWidth, screenHeight),
            panel,
            new Rectangle(panel.X + UiScale.S(12), panel.Y + UiScale.S(56), w - UiScale.S(24), h - UiScale.S(108)),
            new Rectangle(panel.Right - UiScale.S(92), panel.Bottom - UiScale.S(44), UiScale.S(72), UiScale.S(32)),
            new Rectangle(
                panel.X + (w - UiScale.S(140)) / 2,
                panel.Bottom - UiScale.S(100),
                UiScale.S(140),
                UiScale.S(36)));
    }

    private readonly record struct ReaderLayout(
        Rectangle Backdrop,
        Rectangle Panel,
        Rectangle Body,
        Rectangle CloseButton,
        Rectangle AckButton);
}
