/*
 * Shows one mail message as a modal panel over the game screen, with a scrollable, word-wrapped
 * body and rows of choice buttons that depend on the kind of mail. Open stores the message and
 * marks the layout dirty. Draw wraps the body through EnsureLayout and then paints the panel.
 * Update hit-tests rectangles and reports a click as a MailReaderUpdateResult carrying the mail id
 * and the chosen action. Both methods get their rectangles from GetLayout, which also refills the
 * button lists, so the buttons clicked match the ones drawn. A button press only closes the
 * reader; the caller applies the choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Simulation;
using FendeZa.Core.MarshallCarter;
using FendeZa.Core.RegionalNetwork;
using FendeZa.UI.Mobile;
using FendeZa.Platform;

namespace FendeZa.UI;

/// <summary>
/// Holds the state of one open mail: scroll position, cached wrapped lines and the button
/// rectangles rebuilt by each layout pass. Initialize must run before Draw, because _ui stays unset
/// until then.
/// </summary>
public sealed class MailReaderOverlay
{
    /// <summary>
    /// Drag-to-scroll helper used only when GamePlatform.IsMobile is true. Open, Close and any
    /// touch outside the body reset it so a stale drag does not carry over.
    /// </summary>
    private readonly MobileSheetScroll _touchScroll = new();
    /// <summary>
    /// Assigned in Initialize; Draw dereferences it without a null check.
    /// </summary>
    private UiRenderer _ui = null!;
    /// <summary>
    /// The mail being shown; null means the overlay is closed, which IsOpen and every early return
    /// rely on.
    /// </summary>
    private MailMessage? _mail;
    /// <summary>
    /// Scroll position in pixels from the top of the wrapped body, clamped to 0..(_bodyHeight -
    /// body height) whenever Update changes it.
    /// </summary>
    private int _scrollOffset;
    /// <summary>
    /// Pixel height of one wrapped line. It stays 0 until the first EnsureLayout, so until then
    /// Update computes maxScroll as 0 and cannot scroll.
    /// </summary>
    private int _lineHeight;
    /// <summary>
    /// Total pixel height of the wrapped body, i.e. line count times _lineHeight; compared against
    /// the body rectangle's height to decide whether scrolling and the scrollbar are needed.
    /// </summary>
    private int _bodyHeight;
    /// <summary>
    /// Body text already split to the body width, cached so wrapping runs only when the mail or
    /// screen size changes rather than every frame.
    /// </summary>
    private List<string> _bodyLines = new();
    /// <summary>
    /// Set by Open so the next EnsureLayout rewraps even when the screen size is unchanged.
    /// </summary>
    private bool _needsLayout;
    /// <summary>
    /// Screen size of the last wrap; a change in either dimension forces a rewrap because the body
    /// width depends on it.
    /// </summary>
    private int _layoutScreenWidth;
    private int _layoutScreenHeight;

    // MC&D catalog buttons
    private List<(Rectangle rect, McdCatalogGoods item)> _mcdAcceptButtons = new();
    /// <summary>
    /// Rectangles for the generic choice families, filled by BuildExtraChoiceButtons and read by
    /// Update for clicks and by Draw for labels.
    /// </summary>
    private List<(Rectangle rect, MailReaderAction action, string label)> _extraChoiceButtons = new();
    /// <summary>
    /// Buttons for choices carried in MailMessage.ModMailChoices; each keeps the choice id that
    /// Update returns in ModMailChoiceId.
    /// </summary>
    private List<(Rectangle rect, string choiceId, string label)> _modMailChoiceButtons = new();
    /// <summary>
    /// Left at default (zero width) unless the mail is an unanswered MC&amp;D catalog, so the Width
    /// &gt; 0 checks in Update and Draw skip it.
    /// </summary>
    private Rectangle _mcdNegotiateButton;
    private Rectangle _mcdDeclineButton;

    /// <summary>
    /// True from Open until Close, including a Close triggered by any button press inside Update.
    /// </summary>
    public bool IsOpen => _mail != null;
    /// <summary>
    /// Null when closed, so callers can tell which message is on screen without reading the
    /// overlay's state.
    /// </summary>
    public string? OpenMailId => _mail?.Id;

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    /// <summary>
    /// Resets scrolling and the generic button lists for the new message; the MC&amp;D lists are
    /// rebuilt by the next GetLayout only when that mail is an unanswered catalog.
    /// </summary>
    public void Open(MailMessage mail)
    {
        _mail = mail;
        _scrollOffset = 0;
        // Forces EnsureLayout to rewrap even if the screen size matches the previous mail's wrap.
        _needsLayout = true;
        _extraChoiceButtons.Clear();
        _modMailChoiceButtons.Clear();
        _touchScroll.Reset();
    }

    /// <summary>
    /// Only clears the mail and the dirty flag; the cached lines and button lists stay until the
    /// next Open or layout pass.
    /// </summary>
    public void Close()
    {
        _mail = null;
        _needsLayout = false;
        _touchScroll.Reset();
    }

    /// <summary>
    /// Handles one frame of input. Checks run in a fixed order: Delete, Close, CI propaganda, UN,
    /// GOC ransom, GOC info-share, MC&amp;D, generic, mod choices, then scrolling. The first hit
    /// closes the reader and returns at once. Only Delete sets the second flag. Every returned
    /// action carries the mail id. A frame with no hit returns both flags false and action None.
    /// </summary>
    public MailReaderUpdateResult Update(UiHitTest hit, MouseState mouse, MouseState prevMouse, int screenWidth, int screenHeight)
    {
        if (!IsOpen)
        {
            return new MailReaderUpdateResult(false, false, null, MailReaderAction.None);
        }

        // Recomputed every frame, which also refreshes the button lists, so clicks test the same
        // rectangles Draw uses for the current screen size.
        var layout = GetLayout(screenWidth, screenHeight);

        if (hit.Click(layout.DeleteButton))
        {
            // The id is read before Close because Close nulls _mail.
            var id = _mail!.Id;
            Close();
            return new MailReaderUpdateResult(true, true, id, MailReaderAction.None);
        }

        if (hit.Click(layout.CloseButton))
        {
            Close();
            return new MailReaderUpdateResult(true, false, null, MailReaderAction.None);
        }

        // These buttons are placed whenever the mail is CI propaganda; the Width > 0 guards skip
        // hit-testing for rectangles GetLayout left at default.
        if (_mail!.IsCiPropaganda)
        {
            if (layout.VerifyButton.Width > 0 && hit.Click(layout.VerifyButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.VerifyPropaganda);
            }

            if (layout.ExecuteButton.Width > 0 && hit.Click(layout.ExecuteButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.ExecutePropaganda);
            }

            if (layout.ArchiveButton.Width > 0 && hit.Click(layout.ArchiveButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.ArchivePropaganda);
            }
        }

        // UN buttons still get rectangles after the choice is taken, and Draw shows them disabled,
        // but this guard makes clicks on them do nothing.
        if (_mail.IsUnDiplomaticContact && !_mail.UnChoiceTaken)
        {
            if (layout.UnCooperateButton.Width > 0 && hit.Click(layout.UnCooperateButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.UnCooperate);
            }

            if (layout.UnCoverUpButton.Width > 0 && hit.Click(layout.UnCoverUpButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.UnCoverUp);
            }

            if (layout.UnImmunityButton.Width > 0 && hit.Click(layout.UnImmunityButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.UnInvokeImmunity);
            }
        }

        // Same pattern as the UN block: rectangles exist for a ransom mail, but clicks count only
        // while GocRansomChoiceTaken is false.
        if (_mail.IsGocDiplomaticRansom && !_mail.GocRansomChoiceTaken)
        {
            if (layout.GocRansomPayButton.Width > 0 && hit.Click(layout.GocRansomPayButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.GocRansomPay);
            }

            if (layout.GocRansomDeclineButton.Width > 0 && hit.Click(layout.GocRansomDeclineButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.GocRansomDecline);
            }
        }

        // Three-way share choice, active only until GocInfoShareChoiceTaken is set.
        if (_mail.IsGocInfoShareProposal && !_mail.GocInfoShareChoiceTaken)
        {
            if (layout.GocInfoLimitedButton.Width > 0 && hit.Click(layout.GocInfoLimitedButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.GocInfoShareLimited);
            }

            if (layout.GocInfoDeepButton.Width > 0 && hit.Click(layout.GocInfoDeepButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.GocInfoShareDeep);
            }

            if (layout.GocInfoDeclineButton.Width > 0 && hit.Click(layout.GocInfoDeclineButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.GocInfoShareDecline);
            }
        }

        // MC&D catalog buttons
        if (_mail.IsMcdCatalog && !_mail.McdChoiceTaken)
        {
            // Each accept button is tied to the goods parsed from the catalog entry, and that
            // goods value is returned with the action.
            foreach (var (btn, goods) in _mcdAcceptButtons)
            {
                if (btn.Width > 0 && hit.Click(btn))
                {
                    var id = _mail.Id;
                    Close();
                    return new MailReaderUpdateResult(true, false, id, MailReaderAction.McdCatalogAccept, goods);
                }
            }

            if (_mcdNegotiateButton.Width > 0 && hit.Click(_mcdNegotiateButton))
            {
                var id = _mail.Id;
                Close();
                // Negotiation targets the first listed goods; with no parsed entries it returns
                // null goods instead.
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.McdCatalogNegotiate, _mcdAcceptButtons.Count > 0 ? _mcdAcceptButtons[0].item : null);
            }

            if (_mcdDeclineButton.Width > 0 && hit.Click(_mcdDeclineButton))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.McdCatalogDecline);
            }
        }

        // The list only holds buttons when the mail matched no higher-priority family in
        // GetLayout, and each entry already knows its action, so one loop covers every generic
        // family.
        foreach (var (btn, action, _) in _extraChoiceButtons)
        {
            if (btn.Width > 0 && hit.Click(btn))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, action);
            }
        }

        // Filled only when the mail has unanswered mod choices and no built-in family applies; the
        // returned ModMailChoiceId names which one was picked.
        foreach (var (btn, choiceId, _) in _modMailChoiceButtons)
        {
            if (btn.Width > 0 && hit.Click(btn))
            {
                var id = _mail.Id;
                Close();
                return new MailReaderUpdateResult(true, false, id, MailReaderAction.ModMailChoice, ModMailChoiceId: choiceId);
            }
        }

        // Scroll
        if (layout.Body.Contains(mouse.Position))
        {
            // Example: a 900 px body in a 300 px viewport gives maxScroll 600; a body shorter than
            // the viewport gives 0, which pins the offset at the top.
            var maxScroll = System.Math.Max(0, _bodyHeight - layout.Body.Height);
            // Wheel delta since the previous frame; a positive value means the wheel rolled up.
            var dw = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
            if (dw != 0)
            {
                // Integer steps of 120 per line: a delta of 120 with 20 px lines scrolls up 20 px,
                // −240 scrolls down 40 px, and a delta of 60 divides to 0 and does nothing.
                _scrollOffset = System.Math.Clamp(_scrollOffset - (dw / 120 * _lineHeight), 0, maxScroll);
            }
            else if (GamePlatform.IsMobile)
            {
                // The helper writes the new offset through the ref and is given maxScroll so it
                // can bound it.
                _touchScroll.Update(
                    layout.Body,
                    mouse,
                    prevMouse,
                    ref _scrollOffset,
                    maxScroll);
            }
        }
        else if (GamePlatform.IsMobile)
        {
            // Clears any drag in progress once the touch leaves the body, so the next touch starts
            // fresh.
            _touchScroll.Reset();
        }

        return new MailReaderUpdateResult(false, false, null, MailReaderAction.None);
    }

    /// <summary>
    /// Paints in order: dim backdrop, panel, subject, meta line, separator, visible body lines,
    /// scrollbar, choice buttons, then Delete and Close.
    /// </summary>
    public void Draw(SpriteBatch sb, FontSet fonts, UiHitTest hit, int screenWidth, int screenHeight)
    {
        if (_mail == null)
        {
            return;
        }

        // Rewraps the body before drawing if the mail or screen size changed; this is also where
        // _lineHeight and _bodyHeight get their values.
        EnsureLayout(fonts, screenWidth, screenHeight);

        // Full-screen black at alpha 160 dims the game behind the panel.
        _ui.Fill(
            sb,
            new Rectangle(0, 0, screenWidth, screenHeight),
            new Color(0, 0, 0, 160));

        var layout = GetLayout(screenWidth, screenHeight);
        var panel = layout.Panel;

        _ui.DrawPanel(sb, panel, UiTheme.BgPanel);

        // Each font falls back to fonts.Primary when its size is missing.
        var titleFont = fonts.Body ?? fonts.Primary;
        var metaFont = fonts.Tiny ?? fonts.Primary;
        var bodyFont = fonts.Small ?? fonts.Primary;
        var pad = UiScale.S(20);

        var headerY = panel.Y + pad;
        // Amber marks CI propaganda not yet verified; a PropagandaVerified of null or false both
        // count. Blue marks a pending choice as judged by HasPendingDiplomaticChoice. Anything
        // else uses the normal accent.
        var subjectColor = _mail.IsCiPropaganda && _mail.PropagandaVerified != true
            ? UiTheme.AccentAmber
            : HasPendingDiplomaticChoice(_mail)
                ? UiTheme.AccentBlue
                : UiTheme.TextAccent;
        UiText.DrawEllipsized(
            sb,
            titleFont,
            _mail.Subject,
            new Vector2(panel.X + pad, headerY),
            panel.Width - pad * 2,
            subjectColor);

        var headerMetaY = headerY + UiText.LineHeight(titleFont);
        // An empty or null sender shows a fixed system-notice label instead.
        var sender = string.IsNullOrEmpty(_mail.Sender) ? "系统通知" : _mail.Sender;
        // Game minutes converted to a 1-based day: minute 0 is day 1, minute 1439 still day 1,
        // minute 2880 day 3.
        var day = (int)(_mail.GameMinute / (24 * 60)) + 1;
        var meta = $"{sender} · 第 {day} 日";
        // Each applicable flag appends its own status suffix, so a mail with several flags shows
        // several suffixes in this order.
        if (_mail.IsCiPropaganda)
        {
            // Three states: verified as forged; verification pending when a due minute of 0 or
            // more is set; otherwise unverified.
            meta += _mail.PropagandaVerified == true
                ? " · 已核实为伪造"
                : _mail.PropagandaVerifyDueMinute >= 0 ? " · 核实中" : " · 未验证";
        }

        if (_mail.IsUnDiplomaticContact)
        {
            meta += _mail.UnChoiceTaken ? " · 已答复" : " · 待外交抉择";
        }

        if (_mail.IsGocDiplomaticRansom)
        {
            meta += _mail.GocRansomChoiceTaken ? " · 已答复" : " · 待 PSYCHE 赎金抉择";
        }

        if (_mail.IsGocInfoShareProposal)
        {
            meta += _mail.GocInfoShareChoiceTaken ? " · 已答复" : " · 待 PSYCHE 协议抉择";
        }

        if (_mail.IsMcdCatalog)
        {
            meta += _mail.McdChoiceTaken ? " · 已答复" : " · 待 MC&D 目录抉择";
        }

        UiText.DrawEllipsized(
            sb,
            metaFont,
            meta,
            new Vector2(panel.X + pad, headerMetaY),
            panel.Width - pad * 2,
            UiTheme.TextMuted);

        // Drawn 8 scaled pixels above the body, between the header and the text.
        _ui.DrawSeparator(sb, panel.X + pad, layout.Body.Y - UiScale.S(8), panel.Width - pad * 2);

        // Body（已换行缓存）
        if (_bodyLines.Count > 0 && bodyFont != null)
        {
            var firstLine = _scrollOffset / _lineHeight;
            var lineOffset = _scrollOffset % _lineHeight;
            var dy = layout.Body.Y - lineOffset;
            var lastLine = System.Math.Min(_bodyLines.Count, firstLine + layout.Body.Height / _lineHeight + 2);
            for (var i = firstLine; i < lastLine; i++)
            {
                // Skips lines lying wholly above the body; the line index still advances with dy.
                if (dy + _lineHeight < layout.Body.Y)
                {
                    dy += _lineHeight;
                    continue;
                }

                // Stops once a line would start below the body bottom.
                if (dy > layout.Body.Bottom)
                {
                    break;
                }

                var line = _bodyLines[i];
                // Blank lines from paragraph breaks take space but draw nothing.
                if (!string.IsNullOrEmpty(line))
                {
                    UiText.DrawCrisp(
                        sb,
                        bodyFont,
                        line,
                        new Vector2(layout.Body.X, dy),
                        UiTheme.TextSecondary);
                }

                dy += _lineHeight;
            }
        }

        // The scrollbar appears only when the body is taller than its viewport.
        var maxScroll = System.Math.Max(0, _bodyHeight - layout.Body.Height);
        if (maxScroll > 0)
        {
            var track = layout.ScrollTrack;
            _ui.Fill(sb, track, UiTheme.BgCard);
            // Thumb height is proportional to the visible fraction, e.g. 300 px track, 300 px
            // viewport and 900 px body give 100 px, with a minimum of 24 scaled pixels. The Max(1,
            // …) guards division by zero.
            var barHeight = System.Math.Max(UiScale.S(24), (track.Height * layout.Body.Height) / System.Math.Max(1, _bodyHeight));
            // Thumb moves over the free track in proportion to the offset: with a 100 px thumb on
            // a 300 px track and offset 300 of 600, it sits 100 px down.
            var barY = track.Y + (int)((track.Height - barHeight) * ((float)_scrollOffset / maxScroll));
            _ui.Fill(sb, new Rectangle(track.X, barY, track.Width, barHeight), UiTheme.AccentBlue);
        }

        // Verify stays enabled even after the propaganda action is taken; Execute and Archive
        // below are disabled then.
        if (layout.VerifyButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.VerifyButton,
                "向 O5 核实",
                hit.Hover(layout.VerifyButton), false,
                enabled: true,
                accent: UiTheme.AccentBlue);
        }

        if (layout.ExecuteButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.ExecuteButton,
                "执行指令",
                hit.Hover(layout.ExecuteButton), false,
                enabled: !_mail.PropagandaActionTaken,
                accent: UiTheme.AccentRed);
        }

        if (layout.ArchiveButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.ArchiveButton,
                "归档 CI 宣传",
                hit.Hover(layout.ArchiveButton), false,
                enabled: !_mail.PropagandaActionTaken,
                accent: UiTheme.AccentAmber);
        }

        // UN, GOC ransom and GOC info-share buttons are drawn disabled once their choice is taken;
        // their rectangles still exist because GetLayout places them by mail type alone.
        if (layout.UnCooperateButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.UnCooperateButton,
                "配合 UN 调查",
                hit.Hover(layout.UnCooperateButton), false,
                enabled: !_mail.UnChoiceTaken,
                accent: UiTheme.AccentBlue);
        }

        if (layout.UnCoverUpButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.UnCoverUpButton,
                "公关封口",
                hit.Hover(layout.UnCoverUpButton), false,
                enabled: !_mail.UnChoiceTaken,
                accent: UiTheme.AccentAmber);
        }

        if (layout.UnImmunityButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.UnImmunityButton,
                "援引外交豁免",
                hit.Hover(layout.UnImmunityButton), false,
                enabled: !_mail.UnChoiceTaken,
                accent: UiTheme.AccentRed);
        }

        if (layout.GocRansomPayButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.GocRansomPayButton,
                "支付协调金",
                hit.Hover(layout.GocRansomPayButton), false,
                enabled: !_mail.GocRansomChoiceTaken,
                accent: UiTheme.AccentAmber);
        }

        if (layout.GocRansomDeclineButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.GocRansomDeclineButton,
                "拒绝协议",
                hit.Hover(layout.GocRansomDeclineButton), false,
                enabled: !_mail.GocRansomChoiceTaken,
                accent: UiTheme.TextSecondary);
        }

        if (layout.GocInfoLimitedButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.GocInfoLimitedButton,
                "有限共享",
                hit.Hover(layout.GocInfoLimitedButton), false,
                enabled: !_mail.GocInfoShareChoiceTaken,
                accent: UiTheme.AccentBlue);
        }

        if (layout.GocInfoDeepButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.GocInfoDeepButton,
                "深度共享",
                hit.Hover(layout.GocInfoDeepButton), false,
                enabled: !_mail.GocInfoShareChoiceTaken,
                accent: UiTheme.AccentAmber);
        }

        if (layout.GocInfoDeclineButton.Width > 0)
        {
            _ui.DrawButton(
                sb,
                fonts,
                layout.GocInfoDeclineButton,
                "拒绝协议",
                hit.Hover(layout.GocInfoDeclineButton), false,
                enabled: !_mail.GocInfoShareChoiceTaken,
                accent: UiTheme.AccentRed);
        }

        // MC&D catalog buttons render
        if (_mail.IsMcdCatalog && !_mail.McdChoiceTaken)
        {
            foreach (var (btn, goods) in _mcdAcceptButtons)
            {
                if (btn.Width > 0)
                {
                    // The label joins a fixed accept prefix with the goods label from
                    // McdTradeSystem.
                    _ui.DrawButton(sb, fonts, btn, $"接受 · {McdTradeSystem.GetGoodsLabel(goods)}", hit.Hover(btn), false, enabled: true, accent: UiTheme.AccentAmber);
                }
            }

            if (_mcdNegotiateButton.Width > 0)
            {
                _ui.DrawButton(sb, fonts, _mcdNegotiateButton, "压价谈判", hit.Hover(_mcdNegotiateButton), false, enabled: true, accent: UiTheme.AccentBlue);
            }

            if (_mcdDeclineButton.Width > 0)
            {
                _ui.DrawButton(sb, fonts, _mcdDeclineButton, "拒绝并上报", hit.Hover(_mcdDeclineButton), false, enabled: true, accent: UiTheme.AccentRed);
            }
        }

        // The label stored at layout time is drawn, so Draw and Update need no per-family text
        // lookup.
        foreach (var (btn, _, label) in _extraChoiceButtons)
        {
            if (btn.Width > 0)
            {
                _ui.DrawButton(sb, fonts, btn, label, hit.Hover(btn), false, enabled: true, accent: UiTheme.AccentBlue);
            }
        }

        foreach (var (btn, _, label) in _modMailChoiceButtons)
        {
            if (btn.Width > 0)
            {
                _ui.DrawButton(sb, fonts, btn, label, hit.Hover(btn), false, enabled: true, accent: UiTheme.AccentAmber);
            }
        }

        // Delete and Close are always drawn and enabled, whatever kind of mail is open.
        _ui.DrawButton(
            sb,
            fonts,
            layout.DeleteButton,
            "删除",
            hit.Hover(layout.DeleteButton), false,
            enabled: true,
            accent: UiTheme.AccentRed);
        _ui.DrawButton(
            sb,
            fonts,
            layout.CloseButton,
            "关闭",
            hit.Hover(layout.CloseButton), false,
            enabled: true,
            accent: UiTheme.AccentBlue);
    }

    /// <summary>
    /// Rewraps only when Open has marked the layout dirty or the screen size differs from the
    /// cached one; otherwise the cached lines stay.
    /// </summary>
    public void EnsureLayout(FontSet fonts, int screenWidth, int screenHeight)
    {
        if (_mail == null)
        {
            return;
        }

        if (!_needsLayout && _layoutScreenWidth == screenWidth && _layoutScreenHeight == screenHeight)
        {
            return;
        }

        // The body width comes from the same platform layout Draw uses, so wrapped lines fit the
        // drawn rectangle.
        var layout = GetLayout(screenWidth, screenHeight);
        var bodyFont = fonts.Small ?? fonts.Primary;
        RebuildBodyLines(bodyFont, layout.Body.Width);
        _layoutScreenWidth = screenWidth;
        _layoutScreenHeight = screenHeight;
        // Cleared only after the wrap succeeds, so a closed reader (null mail, handled above)
        // leaves the flag untouched.
        _needsLayout = false;
    }

    private void RebuildBodyLines(SpriteFontBase bodyFont, int bodyWidth)
    {
        // With no mail or font, the cache is emptied and the line height gets a scaled 20 px
        // default, so later division by _lineHeight is not by zero.
        if (_mail == null || bodyFont == null)
        {
            _bodyLines = new List<string>();
            _lineHeight = UiScale.S(20);
            _bodyHeight = 0;
            return;
        }

        // Wraps the body to bodyWidth one paragraph at a time, and the line count then sets the
        // full scroll height.
        _bodyLines = UiText.WrapParagraphsToLines(bodyFont, _mail.Body, bodyWidth);
        _lineHeight = UiText.LineHeight(bodyFont);
        _bodyHeight = _bodyLines.Count * _lineHeight;
    }

    /// <summary>
    /// Chooses the taller panel and footer by mail type alone, without checking whether the choice
    /// was already taken. For a null mail each lifted test is false, including the Count comparison
    /// against null.
    /// </summary>
    private static bool HasChoiceFooter(MailMessage? mail) =>
        (mail?.IsCiPropaganda == true) ||
        (mail?.IsUnDiplomaticContact == true) ||
        (mail?.IsGocDiplomaticRansom == true) ||
        (mail?.IsGocInfoShareProposal == true) ||
        (mail?.ModMailChoices.Count > 0) ||
        (mail?.IsMcdCatalog == true) ||
        (mail?.IsCogContactMail == true) ||
        (mail?.IsCogInfiltrationMail == true) ||
        (mail?.IsCogIdeologyProposal == true) ||
        (mail?.IsFleshWhisperMail == true) ||
        (mail?.IsFleshCultContact == true) ||
        (mail?.IsFleshRitualProposal == true) ||
        (mail?.IsFleshConvergenceMail == true) ||
        (mail?.IsGocJointOpProposal == true) ||
        (mail?.IsAwcyInstallation == true) ||
        (mail?.IsSiteTransferProposal == true) ||
        (mail?.IsGocSupervisionProposal == true) ||
        (mail?.IsO5CouncilVoteProposal == true) ||
        (mail?.IsSiteSubDesignationProposal == true) ||
        (mail?.IsEpidemicQuarantine == true) ||
        (mail?.IsDreamMemeticOutbreak == true) ||
        (mail?.IsConvoyAmbushCrisis == true) ||
        (mail?.IsRealityRiftCrisis == true) ||
        (mail?.IsTimeLoopCrisis == true) ||
        (mail?.IsSisterSiteInboundProposal == true) ||
        (mail?.IsSisterSiteInboundEvent == true) ||
        (mail?.IsSiteMergeProposal == true) ||
        (mail?.IsSisterSiteLoanProposal == true) ||
        (mail?.IsJointBreachProposal == true) ||
        (mail?.IsBackupEvacuationProposal == true) ||
        (mail?.IsFactoryFeedingChoice == true);

    /// <summary>
    /// Decides only the subject colour. It checks each type together with its own taken flag, so a
    /// mail whose choice is already made returns to the normal colour.
    /// </summary>
    private static bool HasPendingDiplomaticChoice(MailMessage mail) =>
        (mail.ModMailChoices.Count > 0 && !mail.ModMailChoiceTaken) ||
        (mail.IsUnDiplomaticContact && !mail.UnChoiceTaken) ||
        (mail.IsGocDiplomaticRansom && !mail.GocRansomChoiceTaken) ||
        (mail.IsGocInfoShareProposal && !mail.GocInfoShareChoiceTaken) ||
        (mail.IsMcdCatalog && !mail.McdChoiceTaken) ||
        (mail.IsCogContactMail && !mail.CogChoiceTaken) ||
        (mail.IsCogInfiltrationMail && !mail.CogChoiceTaken) ||
        (mail.IsCogIdeologyProposal && !mail.CogChoiceTaken) ||
        (mail.IsFleshWhisperMail && !mail.FleshChoiceTaken) ||
        (mail.IsFleshCultContact && !mail.FleshChoiceTaken) ||
        (mail.IsFleshRitualProposal && !mail.FleshChoiceTaken) ||
        (mail.IsFleshConvergenceMail && !mail.FleshChoiceTaken) ||
        (mail.IsGocJointOpProposal && !mail.GocJointOpChoiceTaken) ||
        (mail.IsAwcyInstallation && !mail.AwcyChoiceTaken) ||
        (mail.IsSiteTransferProposal && !mail.SiteTransferChoiceTaken) ||
        (mail.IsGocSupervisionProposal && !mail.GocSupervisionChoiceTaken) ||
        (mail.IsO5CouncilVoteProposal && !mail.O5CouncilVoteChoiceTaken) ||
        (mail.IsSiteSubDesignationProposal && !mail.SiteSubDesignationChoiceTaken);

    /// <summary>
    /// Both platform layouts give the same set of rectangles, so Update and Draw stay independent
    /// of the platform.
    /// </summary>
    private MailReaderLayout GetLayout(int screenWidth, int screenHeight)
    {
        return GamePlatform.IsMobile
            ? GetMobileLayout(screenWidth, screenHeight)
            : GetDesktopLayout(screenWidth, screenHeight);
    }

    /// <summary>
    /// Fixed-size centred panel. Example, if UiScale.S returns its input: 1280x720 screen with a
    /// footer gives a 540x500 panel at (370,110), body from y 186 to 502, first button row at y
    /// 530, Delete and Close at y 574, ending exactly at the panel bottom of 610.
    /// </summary>
    private MailReaderLayout GetDesktopLayout(int screenWidth, int screenHeight)
    {
        var panelW = UiScale.S(540);
        // 60 extra scaled pixels of height for choice mail, which is the same amount added to
        // buttonRow below, so body height is the same either way.
        var panelH = UiScale.S(HasChoiceFooter(_mail) ? 500 : 440);
        var panel = new Rectangle(
            (screenWidth - panelW) / 2,
            (screenHeight - panelH) / 2,
            panelW,
            panelH);
        var pad = UiScale.S(20);
        var headerHeight = UiScale.S(76);
        var buttonRow = UiScale.S(HasChoiceFooter(_mail) ? 88 : 52);
        var trackW = UiScale.S(6);
        var bodyTop = panel.Y + headerHeight;
        var bodyBottom = panel.Bottom - buttonRow - pad;
        // Body width leaves room for the 6 px track and an 8 px gap: 540 − 40 − 6 − 8 = 486 at
        // scale 1.
        var body = new Rectangle(panel.X + pad, bodyTop, panel.Width - pad * 2 - trackW - UiScale.S(8), bodyBottom - bodyTop);
        var track = new Rectangle(body.Right + UiScale.S(4), body.Y, trackW, body.Height);
        var btnW = UiScale.S(120);
        var btnH = UiScale.S(36);
        // Buttons start 8 scaled px below the top of the footer; each family advances btnY so
        // Delete and Close land on the next free row.
        var btnY = panel.Bottom - buttonRow + UiScale.S(8);
        // Unused rectangles stay at default, with zero width, which marks them as absent for
        // Update and Draw.
        Rectangle verify = default;
        Rectangle execute = default;
        Rectangle archive = default;
        Rectangle unCooperate = default;
        Rectangle unCoverUp = default;
        Rectangle unImmunity = default;
        Rectangle gocRansomPay = default;
        Rectangle gocRansomDecline = default;
        Rectangle gocInfoLimited = default;
        Rectangle gocInfoDeep = default;
        Rectangle gocInfoDecline = default;
        // Families are exclusive and checked in priority order; a mail flagged for several gets
        // only the first family's buttons.
        if (_mail?.IsCiPropaganda == true)
        {
            verify = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            execute = new Rectangle(verify.Right + UiScale.S(8), btnY, btnW, btnH);
            archive = new Rectangle(execute.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsUnDiplomaticContact == true)
        {
            unCooperate = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            unCoverUp = new Rectangle(unCooperate.Right + UiScale.S(8), btnY, btnW, btnH);
            unImmunity = new Rectangle(unCoverUp.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsGocDiplomaticRansom == true)
        {
            gocRansomPay = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            gocRansomDecline = new Rectangle(gocRansomPay.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsGocInfoShareProposal == true)
        {
            gocInfoLimited = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            gocInfoDeep = new Rectangle(gocInfoLimited.Right + UiScale.S(8), btnY, btnW, btnH);
            gocInfoDecline = new Rectangle(gocInfoDeep.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsMcdCatalog == true && !_mail.McdChoiceTaken)
        {
            BuildMcdCatalogButtons(panel, pad, btnW, btnH, ref btnY);
        }
        else
        {
            // Also clears the generic and mod lists, so a mail with no family ends up with no
            // extra buttons.
            BuildExtraChoiceButtons(panel, pad, btnW, btnH, ref btnY);
        }

        // Delete and Close sit side by side at the left on whatever row the choice buttons left
        // free.
        var deleteButton = new Rectangle(panel.X + pad, btnY, btnW, btnH);
        var closeButton = new Rectangle(deleteButton.Right + UiScale.S(8), btnY, btnW, btnH);

        return new MailReaderLayout(
            panel,
            body,
            track,
            deleteButton,
            closeButton,
            verify,
            execute,
            archive,
            unCooperate,
            unCoverUp,
            unImmunity,
            gocRansomPay,
            gocRansomDecline,
            gocInfoLimited,
            gocInfoDeep,
            gocInfoDecline);
    }

    /// <summary>
    /// Panel fills the safe content area minus a 12 scaled px margin; buttons use the platform's
    /// minimum touch target, twice as wide as tall.
    /// </summary>
    private MailReaderLayout GetMobileLayout(int screenWidth, int screenHeight)
    {
        var safe = MobileSafeArea.GetContentRect(screenWidth, screenHeight);
        var outer = UiScale.S(12);
        var panelW = safe.Width - outer * 2;
        var panelH = safe.Height - outer * 2;
        var panel = new Rectangle(safe.X + outer, safe.Y + outer, panelW, panelH);
        var pad = UiScale.S(16);
        var headerHeight = UiScale.S(72);
        // A taller footer than desktop leaves room for an extra row of larger buttons.
        var buttonRow = UiScale.S(HasChoiceFooter(_mail) ? 120 : 56);
        var trackW = UiScale.S(6);
        var bodyTop = panel.Y + headerHeight;
        var bodyBottom = panel.Bottom - buttonRow - pad;
        var body = new Rectangle(panel.X + pad, bodyTop, panel.Width - pad * 2 - trackW - UiScale.S(8), bodyBottom - bodyTop);
        var track = new Rectangle(body.Right + UiScale.S(4), body.Y, trackW, body.Height);
        var btnW = MobileScreenLayout.MinTouchTarget * 2;
        var btnH = MobileScreenLayout.MinTouchTarget;
        var btnY = panel.Bottom - buttonRow + UiScale.S(8);
        Rectangle verify = default;
        Rectangle execute = default;
        Rectangle archive = default;
        Rectangle unCooperate = default;
        Rectangle unCoverUp = default;
        Rectangle unImmunity = default;
        Rectangle gocRansomPay = default;
        Rectangle gocRansomDecline = default;
        Rectangle gocInfoLimited = default;
        Rectangle gocInfoDeep = default;
        Rectangle gocInfoDecline = default;
        if (_mail?.IsCiPropaganda == true)
        {
            verify = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            execute = new Rectangle(verify.Right + UiScale.S(8), btnY, btnW, btnH);
            archive = new Rectangle(execute.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsUnDiplomaticContact == true)
        {
            unCooperate = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            unCoverUp = new Rectangle(unCooperate.Right + UiScale.S(8), btnY, btnW, btnH);
            unImmunity = new Rectangle(unCoverUp.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsGocDiplomaticRansom == true)
        {
            gocRansomPay = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            gocRansomDecline = new Rectangle(gocRansomPay.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsGocInfoShareProposal == true)
        {
            gocInfoLimited = new Rectangle(panel.X + pad, btnY, btnW, btnH);
            gocInfoDeep = new Rectangle(gocInfoLimited.Right + UiScale.S(8), btnY, btnW, btnH);
            gocInfoDecline = new Rectangle(gocInfoDeep.Right + UiScale.S(8), btnY, btnW, btnH);
            btnY += btnH + UiScale.S(8);
        }
        else if (_mail?.IsMcdCatalog == true && !_mail.McdChoiceTaken)
        {
            BuildMcdCatalogButtons(panel, pad, btnW, btnH, ref btnY);
        }
        else
        {
            BuildExtraChoiceButtons(panel, pad, btnW, btnH, ref btnY);
        }

        // Close and Delete are square icon-sized buttons aligned to the right edge, Close
        // outermost, on the row after the choice buttons.
        var closeButton = new Rectangle(panel.Right - pad - btnH, btnY, btnH, btnH);
        var deleteButton = new Rectangle(closeButton.X - UiScale.S(8) - btnH, btnY, btnH, btnH);

        return new MailReaderLayout(
            panel,
            body,
            track,
            deleteButton,
            closeButton,
            verify,
            execute,
            archive,
            unCooperate,
            unCoverUp,
            unImmunity,
            gocRansomPay,
            gocRansomDecline,
            gocInfoLimited,
            gocInfoDeep,
            gocInfoDecline);
    }

    /// <summary>
    /// Rebuilds the catalog buttons from the entry names, wrapping them across the panel, then adds
    /// a Negotiate and Decline row. btnY is returned advanced past everything placed.
    /// </summary>
    private void BuildMcdCatalogButtons(Rectangle panel, int pad, int btnW, int btnH, ref int btnY)
    {
        // Cleared first so a mail that fails the check below leaves no stale catalog buttons.
        _mcdAcceptButtons.Clear();
        _mcdNegotiateButton = default;
        _mcdDeclineButton = default;

        if (_mail == null || !_mail.IsMcdCatalog)
        {
            return;
        }

        var x = panel.X + pad;
        foreach (var itemName in _mail.McdCatalogEntries)
        {
            // Entries that are not McdCatalogGoods member names are skipped and get no button.
            if (Enum.TryParse<McdCatalogGoods>(itemName, out var goods))
            {
                // Accept buttons are 40 scaled px wider than normal to fit the goods name.
                var btn = new Rectangle(x, btnY, btnW + UiScale.S(40), btnH);
                _mcdAcceptButtons.Add((btn, goods));
                x = btn.Right + UiScale.S(8);

                // After placing a button, wraps when a normal-width button would no longer fit
                // before the right padding.
                if (x + btnW > panel.Right - pad)
                {
                    x = panel.X + pad;
                    btnY += btnH + UiScale.S(8);
                }
            }
        }

        // Moves below the last row of accept buttons; with no parsed goods, Negotiate and Decline
        // take the first row.
        if (_mcdAcceptButtons.Count > 0)
        {
            btnY += btnH + UiScale.S(8);
        }

        _mcdNegotiateButton = new Rectangle(panel.X + pad, btnY, btnW, btnH);
        _mcdDeclineButton = new Rectangle(_mcdNegotiateButton.Right + UiScale.S(8), btnY, btnW, btnH);
        btnY += btnH + UiScale.S(8);
    }

    /// <summary>
    /// Places buttons for the first unanswered generic family that matches the mail, checked in the
    /// order below, or else for mod choices. Writes the next free row back through btnY.
    /// </summary>
    private void BuildExtraChoiceButtons(Rectangle panel, int pad, int btnW, int btnH, ref int btnY)
    {
        _extraChoiceButtons.Clear();
        _modMailChoiceButtons.Clear();
        if (_mail == null)
        {
            return;
        }

        // Local x and y are captured by Add, so each call continues where the previous button
        // ended.
        var y = btnY;
        var x = panel.X + pad;

        // Buttons are placed left to right in list order. A button that would pass
        // the right padding moves to the next row at the left edge.
        void Add(string label, MailReaderAction action)
        {
            var btn = new Rectangle(x, y, btnW, btnH);
            if (btn.Right > panel.Right - pad)
            {
                y += btnH + UiScale.S(8);
                btn = new Rectangle(panel.X + pad, y, btnW, btnH);
            }

            x = btn.Right + UiScale.S(8);
            _extraChoiceButtons.Add((btn, action, label));
        }

        // Each branch applies only while its own taken flag is false; once answered, the branch is
        // skipped and the mail gets no generic buttons.
        if (_mail.IsCogContactMail && !_mail.CogChoiceTaken)
        {
            Add("归档", MailReaderAction.CogContactArchive);
            Add("安保标记", MailReaderAction.CogContactSecurityMark);
            Add("忽略", MailReaderAction.CogContactIgnore);
            // After each family, one row is added so Delete and Close go below the last choice
            // row.
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsCogInfiltrationMail && !_mail.CogChoiceTaken)
        {
            Add("调查", MailReaderAction.CogInfiltrationInvestigate);
            Add("压制", MailReaderAction.CogInfiltrationSuppress);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsCogIdeologyProposal && !_mail.CogChoiceTaken)
        {
            Add("接纳齿轮", MailReaderAction.CogIdeologyEmbrace);
            Add("拒绝", MailReaderAction.CogIdeologyReject);
            Add("上报 O5", MailReaderAction.CogIdeologyReportO5);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsFleshWhisperMail && !_mail.FleshChoiceTaken)
        {
            Add("无视", MailReaderAction.FleshWhisperDismiss);
            Add("加强巡逻", MailReaderAction.FleshWhisperPatrol);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsFleshCultContact && !_mail.FleshChoiceTaken)
        {
            Add("拒绝", MailReaderAction.FleshContactRefuse);
            Add("聆听", MailReaderAction.FleshContactListen);
            Add("献祭样本", MailReaderAction.FleshContactSacrifice);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsFleshRitualProposal && !_mail.FleshChoiceTaken)
        {
            Add("接受仪式", MailReaderAction.FleshRitualAccept);
            Add("清洗教派", MailReaderAction.FleshRitualPurge);
            Add("MTF 扫荡", MailReaderAction.FleshRitualMtfSweep);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsFleshConvergenceMail && !_mail.FleshChoiceTaken)
        {
            Add("血肉合成", MailReaderAction.FleshConvergenceEmbrace);
            Add("净化仪式", MailReaderAction.FleshConvergencePurify);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsGocJointOpProposal && !_mail.GocJointOpChoiceTaken)
        {
            Add("授权 QRF", MailReaderAction.GocJointOpAuthorize);
            Add("拒绝", MailReaderAction.GocJointOpDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsAwcyInstallation && !_mail.AwcyChoiceTaken)
        {
            Add("工程师拆除", MailReaderAction.AwcyDemolish);
            Add("封存样本", MailReaderAction.AwcyArchive);
            Add("公关掩盖", MailReaderAction.AwcyCoverUp);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsEpidemicQuarantine && !_mail.EpidemicChoiceTaken)
        {
            Add("标准检疫", MailReaderAction.EpidemicStandard);
            Add("加速净化", MailReaderAction.EpidemicAcceleratedPurge);
            Add("O5 生物特遣", MailReaderAction.EpidemicO5BioTeam);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsDreamMemeticOutbreak && !_mail.DreamMemeticChoiceTaken)
        {
            Add("强制休息令", MailReaderAction.DreamMemeticRest);
            Add("镇静协议", MailReaderAction.DreamMemeticSedation);
            Add("暂不处置", MailReaderAction.DreamMemeticNeglect);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsConvoyAmbushCrisis && !_mail.ConvoyAmbushChoiceTaken)
        {
            Add("MTF 护卫", MailReaderAction.ConvoyAmbushMtf);
            Add("改道绕行", MailReaderAction.ConvoyAmbushReroute);
            Add("放弃护卫", MailReaderAction.ConvoyAmbushAbandon);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsRealityRiftCrisis && !_mail.RealityRiftChoiceTaken)
        {
            Add("科研封补", MailReaderAction.RealityRiftResearch);
            Add("工程师应急", MailReaderAction.RealityRiftEngineer);
            Add("O5 稳定剂", MailReaderAction.RealityRiftO5Stabilizer);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsTimeLoopCrisis && !_mail.TimeLoopChoiceTaken)
        {
            Add("归档封存 152", MailReaderAction.TimeLoopArchive152);
            Add("中止 087 探索", MailReaderAction.TimeLoopAbort087);
            Add("伦理时间异常案", MailReaderAction.TimeLoopEthicsCase);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsSiteTransferProposal && !_mail.SiteTransferChoiceTaken)
        {
            Add("接受转运", MailReaderAction.SiteTransferAccept);
            Add("拒绝", MailReaderAction.SiteTransferDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsGocSupervisionProposal && !_mail.GocSupervisionChoiceTaken)
        {
            Add("接受监管", MailReaderAction.GocSupervisionAccept);
            Add("拒绝", MailReaderAction.GocSupervisionDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsO5CouncilVoteProposal && !_mail.O5CouncilVoteChoiceTaken)
        {
            Add("提交续任陈述", MailReaderAction.O5VoteRenewStatement);
            Add("请求观察期", MailReaderAction.O5VoteObservationPeriod);
            Add("弃权", MailReaderAction.O5VoteAbstain);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsSiteSubDesignationProposal && !_mail.SiteSubDesignationChoiceTaken)
        {
            // Five options usually need more than one row; Add's wrap moves the overflow to the
            // next line.
            Add("静默子午线", MailReaderAction.SubDesignationSilentMeridian);
            Add("深井观测站", MailReaderAction.SubDesignationDeepWell);
            Add("422 遗脉", MailReaderAction.SubDesignationLegacy422);
            Add("收容前线", MailReaderAction.SubDesignationContainmentFrontline);
            Add("保持默认", MailReaderAction.SubDesignationKeepDefault);
            y += btnH + UiScale.S(8);
        }
        // CROSS-SITE-NETWORK
        else if (_mail.IsSisterSiteInboundProposal && !_mail.SisterSiteInboundChoiceTaken)
        {
            Add("接受押运", MailReaderAction.SisterSiteInboundAccept);
            Add("拒绝", MailReaderAction.SisterSiteInboundDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsSisterSiteInboundEvent && !_mail.SisterSiteInboundEventChoiceTaken)
        {
            // The options depend on which inbound transfer event occurred; a kind with no case
            // adds no buttons, but the row below is still reserved.
            switch (_mail.SisterSiteInboundEventKind)
            {
                case InboundTransferEventKind.CiAmbush:
                    Add("MTF 护卫", MailReaderAction.InboundEventCiMtf);
                    Add("改道绕行", MailReaderAction.InboundEventCiReroute);
                    Add("放弃护卫", MailReaderAction.InboundEventCiAbandon);
                    break;
                case InboundTransferEventKind.ContainerAnomaly:
                    Add("工程师 stabilize", MailReaderAction.InboundEventContainerStabilize);
                    Add("接受风险", MailReaderAction.InboundEventContainerRisk);
                    break;
                case InboundTransferEventKind.MemeticLeak:
                    Add("反模因协议", MailReaderAction.InboundEventMemeticProtocol);
                    Add("加速通过", MailReaderAction.InboundEventMemeticRush);
                    break;
                case InboundTransferEventKind.GocCheckpoint:
                    Add("外交通行", MailReaderAction.InboundEventGocPass);
                    Add("绕行", MailReaderAction.InboundEventGocDetour);
                    break;
            }
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsSiteMergeProposal && !_mail.SiteMergeChoiceTaken)
        {
            Add("接受合并", MailReaderAction.SiteMergeAccept);
            Add("维持独立", MailReaderAction.SiteMergeDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsSisterSiteLoanProposal && !_mail.SisterSiteLoanChoiceTaken)
        {
            Add("接受借调", MailReaderAction.SisterSiteLoanAccept);
            Add("拒绝", MailReaderAction.SisterSiteLoanDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsJointBreachProposal && !_mail.JointBreachChoiceTaken)
        {
            Add("MTF 远程支援", MailReaderAction.JointBreachMtf);
            Add("共享情报", MailReaderAction.JointBreachIntel);
            Add("拒绝支援", MailReaderAction.JointBreachDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsBackupEvacuationProposal && !_mail.BackupEvacChoiceTaken)
        {
            Add("执行撤离", MailReaderAction.BackupEvacAccept);
            Add("拒绝", MailReaderAction.BackupEvacDecline);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.IsFactoryFeedingChoice && !_mail.FactoryFeedingChoiceTaken)
        {
            Add("恢复供奉产线", MailReaderAction.FactoryFeedBlessing);
            Add("维持封存诅咒", MailReaderAction.FactoryFeedCurse);
            y += btnH + UiScale.S(8);
        }
        else if (_mail.ModMailChoices.Count > 0 && !_mail.ModMailChoiceTaken)
        {
            BuildModMailChoiceButtons(panel, pad, btnW, btnH, ref y);
        }

        // Passes the advanced row back to the layout methods for placing Delete and Close.
        btnY = y;
    }

    /// <summary>
    /// Lays out one button per mod choice in list order, wrapping the same way as Add, and stores
    /// each choice's id and label.
    /// </summary>
    private void BuildModMailChoiceButtons(Rectangle panel, int pad, int btnW, int btnH, ref int y)
    {
        if (_mail == null)
        {
            return;
        }

        var x = panel.X + pad;
        foreach (var choice in _mail.ModMailChoices)
        {
            var btn = new Rectangle(
                x,
                y,
                btnW,
                btnH);
            // A button whose right edge passes the padding starts a new row at the left edge.
            if (btn.Right > panel.Right - pad)
            {
                y += btnH + UiScale.S(8);
                btn = new Rectangle(panel.X + pad, y, btnW, btnH);
            }

            x = btn.Right + UiScale.S(8);
            _modMailChoiceButtons.Add((btn, choice.Id, choice.Label));
        }

        // Always reserves the row after the last button, even when the last button wrapped onto
        // that row.
        y += btnH + UiScale.S(8);
    }

    /// <summary>
    /// Rectangles for one layout pass; any button not used by the current mail is left at default,
    /// with zero width.
    /// </summary>
    private readonly record struct MailReaderLayout(
        Rectangle Panel,
        Rectangle Body,
        Rectangle ScrollTrack,
        Rectangle DeleteButton,
        Rectangle CloseButton,
        Rectangle VerifyButton,
        Rectangle ExecuteButton,
        Rectangle ArchiveButton,
        Rectangle UnCooperateButton,
        Rectangle UnCoverUpButton,
        Rectangle UnImmunityButton,
        Rectangle GocRansomPayButton,
        Rectangle GocRansomDeclineButton,
        Rectangle GocInfoLimitedButton,
        Rectangle GocInfoDeepButton,
        Rectangle GocInfoDeclineButton);
}
