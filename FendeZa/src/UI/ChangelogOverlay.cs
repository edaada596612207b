/*
 * Shows the changelog markdown as a modal overlay with one page per version section, a scrollable
 * body and newer/older navigation. Open resets the overlay and forces a rebuild; Draw calls
 * EnsureLayout, which rereads and lays out the file only when the screen size, file path or file
 * write time has changed. Update works on the pages from the last EnsureLayout and handles close,
 * page changes by button or arrow key, and wheel or touch scrolling. Update and Draw both take
 * their rectangles from GetLayout, so hit areas match what is drawn, and on mobile the panel fills
 * the safe area.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Platform;
using FendeZa.UI.Markdown;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

public sealed class ChangelogOverlay
{
    /// <summary>
    /// Drives touch dragging of the body on mobile; it is reset on close and whenever the pointer
    /// leaves the body.
    /// </summary>
    private readonly MobileSheetScroll _touchScroll = new();
    /// <summary>
    /// One entry per version section, with wrapped lines and precomputed heights, rebuilt wholesale
    /// by EnsureLayout.
    /// </summary>
    private readonly List<ChangelogVersionPage> _pages = new();
    /// <summary>
    /// Assigned by Initialize, which must run before the first Draw.
    /// </summary>
    private UiRenderer _ui = null!;
    private int _pageIndex;
    /// <summary>
    /// Pixel offset into the current page, kept within 0 and ContentHeight minus the body height.
    /// </summary>
    private int _scrollOffset;
    private bool _isOpen;
    private readonly record struct ChangelogLayout(
        Rectangle Panel,
        Rectangle Body,
        Rectangle ScrollTrack,
        Rectangle PrevButton,
        Rectangle NextButton,
        Rectangle CloseButton);
    /// <summary>
    /// The screen size, path and write time recorded at the last rebuild; EnsureLayout skips work
    /// while all of them still match.
    /// </summary>
    private int _layoutScreenWidth;
    private int _layoutScreenHeight;
    private bool _needsLayout;
    private string? _loadedPath;
    private DateTime _loadedWriteUtc;
    public bool IsOpen => _isOpen;

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    /// <summary>
    /// Returns to the first page at the top, and sets _needsLayout and clears the recorded source
    /// so the next EnsureLayout rebuilds.
    /// </summary>
    public void Open()
    {
        _isOpen = true;
        _pageIndex = 0;
        _scrollOffset = 0;
        _needsLayout = true;
        _loadedPath = null;
        _loadedWriteUtc = DateTime.MinValue;
    }

    public void Close()
    {
        _isOpen = false;
        _scrollOffset = 0;
        _touchScroll.Reset();
    }

    /// <summary>
    /// Returns false only when closed, so the caller can route input elsewhere; while open it
    /// returns true and the overlay takes all input.
    /// </summary>
    public bool Update(UiHitTest hit, KeyboardState kb, KeyboardState prevKb,
        MouseState mouse, MouseState prevMouse, int screenWidth, int screenHeight)
    {
        if (!_isOpen)
        {
            return false;
        }

        var layout = GetLayout(screenWidth, screenHeight);
        // Close is checked first and returns at once, so the same click cannot also change the
        // page.
        if (hit.Click(layout.CloseButton))
        {
            Close();
            return true;
        }

        if (_pages.Count > 0)
        {
            // A key counts only on the frame it goes down, down now and up last frame, so holding
            // Left moves just one page; else-if allows at most one page change per frame.
            if (hit.Click(layout.PrevButton) || (kb.IsKeyDown(Keys.Left) && prevKb.IsKeyUp(Keys.Left)))
            {
                GoToPage(_pageIndex - 1, layout);
            }
            else if (hit.Click(layout.NextButton) || (kb.IsKeyDown(Keys.Right) && prevKb.IsKeyUp(Keys.Right)))
            {
                GoToPage(_pageIndex + 1, layout);
            }
        }

        // 滚轮滚动
        if (layout.Body.Contains(mouse.Position))
        {
            if (CurrentPage is { } page)
            {
                var step = UiScale.S(28);
                var maxScroll = Math.Max(0, page.ContentHeight - layout.Body.Height);
                var wheelDelta = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
                if (wheelDelta != 0)
                {
                    // A positive wheel delta scrolls toward the top. Integer division by 120 drops
                    // partial notches: a delta of 240 with a step of 28 lowers the offset by 56,
                    // and a delta of 60 moves nothing.
                    _scrollOffset = Math.Clamp(_scrollOffset - wheelDelta / 120 * step, 0, maxScroll);
                }
                else if (GamePlatform.IsMobile)
                {
                    // Touch dragging runs only on frames with no wheel movement.
                    _touchScroll.Update(layout.Body, mouse, prevMouse, ref _scrollOffset, maxScroll);
                }
            }
        }
        else if (GamePlatform.IsMobile)
        {
            // Resetting when the pointer is outside the body stops an earlier drag from carrying
            // on later.
            _touchScroll.Reset();
        }

        return true;
    }

    public void Draw(SpriteBatch sb, FontSet fonts, UiHitTest hit, int screenWidth, int screenHeight)
    {
        if (!_isOpen)
        {
            return;
        }

        EnsureLayout(fonts, screenWidth, screenHeight);

        // Alpha 170 dims the whole screen behind the panel.
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 170));

        var layout = GetLayout(screenWidth, screenHeight);
        _ui.DrawPanel(sb, layout.Panel, UiTheme.BgPanel);

        // Missing sizes fall back to Primary; the null-conditional calls below allow Primary
        // itself to be null.
        var titleFont = fonts.Title ?? fonts.Primary;
        var bodyFont = fonts.Body ?? fonts.Primary;
        var primary = fonts.Primary;
        var small = fonts.Small ?? fonts.Primary;
        var tiny = fonts.Tiny ?? fonts.Primary;
        var pad = UiScale.S(20);
        titleFont?.DrawText(sb, "更新日志", new Vector2(layout.Panel.X + pad, layout.Panel.Y + pad), UiTheme.TextAccent);
        if (CurrentPage is { } versionPage)
        {
            UiText.DrawEllipsized(sb, bodyFont, versionPage.Title,
                new Vector2(layout.Panel.X + pad, layout.Panel.Y + pad + UiScale.S(28)),
                layout.Panel.Width - pad * 2, UiTheme.AccentBlue);
        }

        _ui.DrawSeparator(sb, layout.Panel.X + pad, layout.Body.Y - UiScale.S(8), layout.Panel.Width - pad * 2);

        var paragraphColor = UiTheme.TextSecondary;
        var headingColor = UiTheme.TextPrimary;
        var quoteColor = UiTheme.AccentAmber;
        var codeColor = UiTheme.AccentBlue;
        var labelColor = UiTheme.TextPrimary;
        var accent = UiTheme.TextAccent;

        if (CurrentPage is { Lines.Count: > 0 } page)
        {
            // Drawing starts above the body by the scroll offset. Lines that end above the body
            // are skipped but still add their height, partly visible lines are drawn, and the
            // first line that starts below the bottom ends the loop.
            var drawY = layout.Body.Y - _scrollOffset;
            for (var i = 0; i < page.Lines.Count; i++)
            {
                var lineHeight = page.LineHeights[i];
                if (drawY + lineHeight < layout.Body.Y)
                {
                    drawY += lineHeight;
                    continue;
                }

                if (drawY > layout.Body.Bottom)
                {
                    break;
                }

                // This font choice must match the one in EnsureLayout, or drawn lines would not
                // fit the precomputed LineHeights.
                var lineFont = page.Lines[i].BlockKind switch
                {
                    MarkdownBlockKind.DocumentTitle => titleFont,
                    MarkdownBlockKind.Heading2 => bodyFont,
                    MarkdownBlockKind.Heading3 => primary,
                    _ => small
                };

                MarkdownRenderer.DrawLine(
                    sb,
                    lineFont,
                    page.Lines[i],
                    new Vector2(layout.Body.X, drawY),
                    paragraphColor,
                    headingColor,
                    quoteColor,
                    codeColor,
                    labelColor,
                    accent);
                drawY += lineHeight;
            }
        }
        else if (_pages.Count == 0)
        {
            var emptyText = "未找到 CHANGELOG.md";
            small?.DrawText(sb, emptyText, new Vector2(layout.Body.X, layout.Body.Y), UiTheme.TextMuted);
            small?.DrawText(sb, ChangelogLoader.GetChangelogPath(), new Vector2(layout.Body.X, layout.Body.Y + UiText.LineHeight(small, 20)), UiTheme.TextMuted * 0.85f);
        }

        var maxChangelogScroll = CurrentPage is { } scrollPage
            ? Math.Max(0, scrollPage.ContentHeight - layout.Body.Height)
            : 0;

        if (maxChangelogScroll > 0)
        {
            var track = layout.ScrollTrack;
            _ui.Fill(sb, track, UiTheme.BgCard);
            // Thumb height is the visible fraction of the track, at least S(24). A 300-pixel
            // track, 300-pixel body and 900-pixel content give 100. An offset of 300 out of a
            // maximum of 600 then puts the thumb halfway through the remaining 200, 100 below the
            // track top.
            var thumbHeight = Math.Max(UiScale.S(24), track.Height * layout.Body.Height / Math.Max(1, CurrentPage!.ContentHeight));
            var thumbY = track.Y + (int)((track.Height - thumbHeight) * ((float)_scrollOffset / maxChangelogScroll));
            _ui.Fill(sb, new Rectangle(track.X, thumbY, track.Width, thumbHeight), UiTheme.AccentBlue);
        }

        // 版本页码
        if (_pages.Count > 0)
        {
            var pageLabel = $"{_pageIndex + 1} / {_pages.Count}";
            var countSize = tiny?.MeasureString(pageLabel) ?? Vector2.Zero;
            tiny?.DrawText(sb, pageLabel, new Vector2(layout.Panel.Right - pad - countSize.X, layout.Panel.Bottom - UiScale.S(44)), UiTheme.TextMuted);

            // At either end the matching button is drawn disabled; GoToPage also clamps the index.
            var canPrev = _pageIndex > 0;
            var canNext = _pageIndex < _pages.Count - 1;
            _ui.DrawButton(sb, fonts, layout.PrevButton, "◀ 较新", hit.Hover(layout.PrevButton), false, canPrev, UiTheme.TextSecondary);
            _ui.DrawButton(sb, fonts, layout.NextButton, "较旧 ▶", hit.Hover(layout.NextButton), false, canNext, UiTheme.TextSecondary);
        }
        _ui.DrawButton(sb, fonts, layout.CloseButton, "关闭", hit.Hover(layout.CloseButton), false, true, UiTheme.AccentBlue);
    }

    /// <summary>
    /// Rebuilds pages only when forced or when the screen size, path or file write time changed
    /// since the last rebuild. Line wrapping depends on body width, so a resize alone is enough to
    /// trigger a rebuild.
    /// </summary>
    public void EnsureLayout(FontSet fonts, int screenWidth, int screenHeight)
    {
        if (!_isOpen)
        {
            return;
        }

        var path = ChangelogLoader.GetChangelogPath();
        var writeUtc = ChangelogLoader.GetLastWriteUtc(path);
        if (!_needsLayout
            && _layoutScreenWidth == screenWidth
            && _layoutScreenHeight == screenHeight
            && string.Equals(_loadedPath, path, StringComparison.OrdinalIgnoreCase)
            && _loadedWriteUtc == writeUtc)
        {
            return;
        }

        // TryRead overwrites path with its own out value, and that value is what gets recorded
        // below.
        if (!ChangelogLoader.TryRead(out var markdown, out path))
        {
            // An unreadable file yields no blocks and no pages, which leads Draw to show the
            // not-found message.
            markdown = string.Empty;
        }

        var layout = GetLayout(screenWidth, screenHeight);
        var titleFont = fonts.Title ?? fonts.Primary;
        var bodyFont = fonts.Body ?? fonts.Primary;
        var primary = fonts.Primary;
        var small = fonts.Small ?? fonts.Primary;

        _pages.Clear();

        var blocks = MarkdownParser.ParseBlocks(markdown);
        var versionSections = MarkdownParser.SplitVersionSections(blocks);
        // Content with no version headings becomes one page under a fixed title.
        if (versionSections.Count == 0 && blocks.Count > 0)
        {
            versionSections.Add(new ChangelogVersionSection { Title = "更新记录", Blocks = blocks });
        }

        foreach (var section in versionSections)
        {
            // Version heading blocks are dropped from the body because the section title is
            // already drawn in the header.
            var bodyBlocks = section.Blocks
                .Where(b => !MarkdownParser.IsVersionHeadingBlock(b))
                .ToList();
            var lines = MarkdownLayout.BuildLines(
                titleFont,
                bodyFont,
                primary,
                small,
                bodyBlocks,
                layout.Body.Width);

            var heights = new List<int>();
            var contentHeight = 0;
            for (var i = 0; i < lines.Count; i++)
            {
                var lineFont = lines[i].BlockKind switch
                {
                    MarkdownBlockKind.DocumentTitle => titleFont,
                    MarkdownBlockKind.Heading2 => bodyFont,
                    MarkdownBlockKind.Heading3 => primary,
                    _ => small
                };
                // Heights are stored per line so Draw can skip off-screen lines without measuring,
                // and ContentHeight drives scroll limits and the thumb.
                var h = MarkdownLayout.LineHeight(lineFont, lines[i].BlockKind);
                heights.Add(h);
                contentHeight += h;
            }

            _pages.Add(new ChangelogVersionPage
            {
                Title = section.Title,
                Lines = lines,
                LineHeights = heights,
                ContentHeight = contentHeight
            });
        }

        // The page count may shrink on reload, so the index is clamped; with zero pages it becomes
        // 0 and CurrentPage is null.
        _pageIndex = System.Math.Clamp(_pageIndex, 0, System.Math.Max(0, _pages.Count - 1));
        var maxScroll = CurrentPage?.ContentHeight ?? 0;
        // Content 900 with a body of 300 allows offsets 0 to 600; content shorter than the body
        // pins the offset to 0.
        _scrollOffset = Math.Clamp(_scrollOffset, 0, Math.Max(0, maxScroll - layout.Body.Height));

        _loadedPath = path;
        _loadedWriteUtc = writeUtc;
        _layoutScreenWidth = screenWidth;
        _layoutScreenHeight = screenHeight;
        _needsLayout = false;
    }

    /// <summary>
    /// Null when there are no pages or the index is out of range, which callers treat as nothing to
    /// draw or scroll.
    /// </summary>
    private ChangelogVersionPage? CurrentPage =>
        _pages.Count != 0 && _pageIndex >= 0 && _pageIndex < _pages.Count ? _pages[_pageIndex] : null;

    /// <summary>
    /// Clamps to a valid page; staying on the same page returns early and keeps the scroll
    /// position, while a real change starts the new page at the top.
    /// </summary>
    private void GoToPage(int index, ChangelogLayout layout)
    {
        if (_pages.Count == 0)
        {
            return;
        }

        var next = System.Math.Clamp(index, 0, _pages.Count - 1);
        if (next == _pageIndex)
        {
            return;
        }

        _pageIndex = next;
        _scrollOffset = 0;
    }

    /// <summary>
    /// On desktop the panel is centred, at most 620 by 520 scaled, with at least 24 on each side
    /// and 48 above and below. With S(n) equal to n, an 800 by 600 screen gives a 620 by 504 panel
    /// at (90, 48). The body then runs from y 132 to 480 (panel bottom 552 minus the 52 footer and
    /// 20 padding). The body width leaves room for the 6-wide track and an 8 gap, and the track
    /// sits 4 to the right of the body.
    /// </summary>
    private static ChangelogLayout GetLayout(int screenWidth, int screenHeight)
    {
        if (GamePlatform.IsMobile)
        {
            return GetMobileLayout(screenWidth, screenHeight);
        }

        var panelWidth = System.Math.Min(UiScale.S(620), screenWidth - UiScale.S(48));
        var panelHeight = System.Math.Min(UiScale.S(520), screenHeight - UiScale.S(96));
        var panelX = (screenWidth - panelWidth) / 2;
        var panelY = (screenHeight - panelHeight) / 2;
        var panel = new Rectangle(panelX, panelY, panelWidth, panelHeight);

        var pad = UiScale.S(20);
        var headerHeight = UiScale.S(84);
        var footerHeight = UiScale.S(52);
        var trackWidth = UiScale.S(6);
        var bodyY = panel.Y + headerHeight;
        var bodyBottom = panel.Bottom - footerHeight - pad;
        var body = new Rectangle(panel.X + pad, bodyY, panel.Width - pad * 2 - trackWidth - UiScale.S(8), bodyBottom - bodyY);
        var scrollTrack = new Rectangle(body.Right + UiScale.S(4), body.Y, trackWidth, body.Height);

        // Prev and next sit side by side on the left of the footer, and close is right-aligned.
        var buttonY = panel.Bottom - footerHeight + UiScale.S(8);
        var buttonHeight = UiScale.S(36);
        var prevButton = new Rectangle(panel.X + pad, buttonY, UiScale.S(96), buttonHeight);
        var nextButton = new Rectangle(prevButton.Right + UiScale.S(8), buttonY, UiScale.S(96), buttonHeight);
        var closeButton = new Rectangle(panel.Right - pad - UiScale.S(120), buttonY, UiScale.S(120), buttonHeight);
        return new ChangelogLayout(panel, body, scrollTrack, prevButton, nextButton, closeButton);
    }

    /// <summary>
    /// On mobile the panel fills the safe content area less a 12 margin. The nav buttons are
    /// MinTouchTarget tall, and close is a MinTouchTarget square so every button stays large enough
    /// to tap.
    /// </summary>
    private static ChangelogLayout GetMobileLayout(int screenWidth, int screenHeight)
    {
        var safe = MobileSafeArea.GetContentRect(screenWidth, screenHeight);
        var margin = UiScale.S(12);
        var panel = new Rectangle(
            safe.X + margin,
            safe.Y + margin,
            safe.Width - margin * 2,
            safe.Height - margin * 2);

        var pad = UiScale.S(16);
        var headerHeight = UiScale.S(72);
        var footerHeight = UiScale.S(56);
        var trackWidth = UiScale.S(6);
        var bodyY = panel.Y + headerHeight;
        var bodyBottom = panel.Bottom - footerHeight - pad;
        var body = new Rectangle(panel.X + pad, bodyY, panel.Width - pad * 2 - trackWidth - UiScale.S(8), bodyBottom - bodyY);
        var scrollTrack = new Rectangle(body.Right + UiScale.S(4), body.Y, trackWidth, body.Height);

        var touch = Mobile.MobileScreenLayout.MinTouchTarget;
        var buttonY = panel.Bottom - footerHeight + UiScale.S(8);
        var navWidth = UiScale.S(96);
        var prevButton = new Rectangle(panel.X + pad, buttonY, navWidth, touch);
        var nextButton = new Rectangle(prevButton.Right + UiScale.S(8), buttonY, navWidth, touch);
        var closeSize = Mobile.MobileScreenLayout.MinTouchTarget;
        var closeButton = new Rectangle(panel.Right - pad - closeSize, buttonY, closeSize, closeSize);
        return new ChangelogLayout(panel, body, scrollTrack, prevButton, nextButton, closeButton);
    }
}
