/*
 * Shows a modal wall of CCTV feeds over the game and turns a click on a feed into a room-focus
 * request. Open proceeds only when MonitoringWallQuery reports the wall available. While open,
 * Update re-queries the feed list every frame, and Draw lays out one primary feed plus up to two
 * secondary feeds. Secondaries go in a side column on wide screens, or in a row below on mobile
 * and narrow ones. Draw rebuilds the close-button and feed hit rectangles that the next Update
 * tests, so clicks register only after a Draw, and Draw does nothing until Initialize has created
 * the renderers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.UI.Mobile;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.Rendering;

namespace FendeZa.UI;

/// <summary>监控墙 — OBS-CCTV-1（OSF-119）。</summary>
public sealed class MonitoringWallOverlay
{
    private readonly MobileSheetScroll _touchScroll = new();
    /// <summary>
    /// Filled by Draw in drawing order, primary first and then the secondaries, and cleared by
    /// Close; Update walks it in that same order.
    /// </summary>
    private readonly List<Rectangle> _feedHitRects = new();
    /// <summary>
    /// Never null: Close resets it to an empty array, so callers can test Count without a null
    /// check.
    /// </summary>
    private IReadOnlyList<CctvFeedDescriptor> _currentFeeds = Array.Empty<CctvFeedDescriptor>();
    private UiRenderer _ui = null!;
    private CctvFeedRenderer? _feeds;
    private GameWorld? _world;
    private bool _isOpen;
    /// <summary>
    /// The layouts compare this against feed positions to decide which card is drawn as selected;
    /// Open resets it to 0.
    /// </summary>
    private int _selectedFeedIndex;
    /// <summary>
    /// Set by Draw; until the first Draw it is an empty rectangle at the origin, so no click can
    /// hit it.
    /// </summary>
    private Rectangle _closeRect;
    private Rectangle _panelRect;

    public bool IsOpen => _isOpen;
    public Action<Guid, SiteFloor>? RequestFocusRoom { get; set; }

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
        _feeds = new CctvFeedRenderer(pixel);
    }

    public void Open(GameWorld world)
    {
        // When no wall is available the call returns before touching any state, so the overlay
        // stays as it was.
        if (!MonitoringWallQuery.IsWallAvailable(world))
            return;

        _world = world;
        _currentFeeds = MonitoringWallQuery.GetFeeds(world);
        _isOpen = true;
        _selectedFeedIndex = 0;
        _touchScroll.Reset();
    }

    public void Close()
    {
        _isOpen = false;
        _world = null;
        _currentFeeds = Array.Empty<CctvFeedDescriptor>();
        _feedHitRects.Clear();
        _touchScroll.Reset();
    }

    public void Toggle(GameWorld world)
    {
        if (_isOpen)
            Close();
        else
            Open(world);
    }

    /// <summary>
    /// Steps run in a fixed order. Feed-renderer time advances and the feed list refreshes first,
    /// then closing wins over feed clicks, and at most one feed click is handled per call. Clicks
    /// go through UiHitTest; the mouse states and screen size are not read here.
    /// </summary>
    public void Update(GameTime time, UiHitTest hit, KeyboardState kb, KeyboardState prevKb, MouseState mouse, MouseState prevMouse, int screenWidth, int screenHeight)
    {
        if (!_isOpen || _world == null)
            return;

        _feeds?.Update((float)time.ElapsedGameTime.TotalSeconds);
        // Re-queried every frame so feeds that appear or vanish in the world show without
        // reopening the overlay.
        _currentFeeds = MonitoringWallQuery.GetFeeds(_world);

        // Escape acts only on the frame it goes down (down now, up last frame), so holding the key
        // does not close again after a reopen.
        if (hit.Click(_closeRect) || (kb.IsKeyDown(Keys.Escape) && prevKb.IsKeyUp(Keys.Escape)))
        {
            Close();
            return;
        }

        // Bounded by both counts because the rectangles come from the previous Draw and the feed
        // list may have shrunk since then. The first clicked rectangle sets the selection and
        // forwards its feed's room id and floor.
        for (var i = 0; i < _feedHitRects.Count && i < _currentFeeds.Count; i++)
        {
            if (!hit.Click(_feedHitRects[i]))
                continue;

            _selectedFeedIndex = i;
            var feed = _currentFeeds[i];
            RequestFocusRoom?.Invoke(feed.ContainmentRoomId, feed.Floor);
            return;
        }
    }

    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (!_isOpen || _world == null || _currentFeeds.Count == 0 || _feeds == null)
            return;

        // Dims the whole screen with black at alpha 180 of 255 behind the panel.
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 180));

        // The panel is capped at 720 by 420 scaled units, keeping a margin of 20 per side
        // horizontally and 30 vertically. With S as identity, a 1280 by 720 screen gives 720 by
        // 420 at (280, 150); a 600-wide screen shrinks the width to 560.
        var panelWidth = Math.Min(screenWidth - UiScale.S(40), UiScale.S(720));
        var panelHeight = Math.Min(screenHeight - UiScale.S(60), UiScale.S(420));
        var panelX = (screenWidth - panelWidth) / 2;
        var panelY = (screenHeight - panelHeight) / 2;
        _panelRect = new Rectangle(panelX, panelY, panelWidth, panelHeight);
        _ui.DrawPanel(sb, _panelRect, UiTheme.BgPanel, true);

        var headerH = UiScale.S(34);
        var headerRect = new Rectangle(_panelRect.X, _panelRect.Y, _panelRect.Width, headerH);
        _ui.Fill(sb, headerRect, UiTheme.BgNavTab);
        (fonts.Body ?? fonts.Primary)?.DrawText(sb, "监控墙 · OBS-CCTV", new Vector2(_panelRect.X + UiScale.S(12), _panelRect.Y + UiScale.S(8)), UiTheme.TextPrimary);

        _closeRect = new Rectangle(_panelRect.Right - UiScale.S(36), _panelRect.Y + UiScale.S(6), UiScale.S(28), UiScale.S(22));
        _ui.DrawButton(sb, fonts, _closeRect, "×", false, false, true, UiTheme.TextMuted);

        // Leaves room for the header plus 8 above, 10 on each side, and 58 at the bottom for the
        // status line drawn 42 above the panel bottom.
        var content = new Rectangle(
            _panelRect.X + UiScale.S(10),
            _panelRect.Y + headerH + UiScale.S(8),
            _panelRect.Width - UiScale.S(20),
            _panelRect.Height - headerH - UiScale.S(58));

        _feedHitRects.Clear();
        // Takes the first feed flagged primary, or feed 0 when none is flagged; the Count check
        // above guarantees that feed 0 exists.
        var primary = _currentFeeds.FirstOrDefault(f => f.IsPrimary) ?? _currentFeeds[0];
        var secondary = _currentFeeds.Where(f => !f.IsPrimary).ToList();

        // Even on desktop, the stacked layout is used when the content area is under 480 scaled
        // units wide.
        var useMobileLayout = GamePlatform.IsMobile || content.Width < UiScale.S(480);
        if (useMobileLayout)
            DrawMobileLayout(sb, fonts, content, primary, secondary);
        else
            DrawDesktopLayout(sb, fonts, content, primary, secondary);

        var statusY = _panelRect.Bottom - UiScale.S(42);
        var statusText = BuildStatusLine(primary, secondary);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, statusText, new Vector2(_panelRect.X + UiScale.S(12), statusY), UiTheme.TextSecondary);
    }

    private void DrawDesktopLayout(SpriteBatch sb, FontSet fonts, Rectangle content, CctvFeedDescriptor primary, List<CctvFeedDescriptor> secondary)
    {
        var gap = UiScale.S(6);
        // The side column gets a third of the width left after two gaps, with a minimum of 120,
        // and the primary view takes the rest on the left. A content width of 700 with gap 6 gives
        // a 229 column and a 465 primary, with the column starting 471 from the left edge.
        var leftWidth = Math.Max(UiScale.S(120), (content.Width - gap * 2) / 3);
        var rightWidth = content.Width - leftWidth - gap;
        var halfHeight = (content.Height - gap) / 2;

        var primaryRect = new Rectangle(content.X, content.Y, rightWidth, content.Height);
        _feedHitRects.Add(primaryRect);
        _feeds!.DrawFeed(sb, fonts, _world!, primary, primaryRect, _selectedFeedIndex == 0);

        var sideX = content.X + rightWidth + gap;
        for (var i = 0; i < Math.Min(2, secondary.Count); i++)
        {
            var rect = new Rectangle(sideX, content.Y + i * (halfHeight + gap), leftWidth, halfHeight);
            _feedHitRects.Add(rect);
            var feed = secondary[i];
            // Finds the feed by ScpId so the highlight follows the feed's position in the full
            // list, not its on-screen slot.
            var feedIndex = IndexOfFeed(feed);
            _feeds.DrawFeed(sb, fonts, _world!, feed, rect, _selectedFeedIndex == feedIndex);
        }
    }

    /// <summary>
    /// Linear search that returns the first feed with the same ScpId, or -1 when there is none; the
    /// selection is never negative, so -1 matches no slot.
    /// </summary>
    private int IndexOfFeed(CctvFeedDescriptor feed)
    {
        for (var i = 0; i < _currentFeeds.Count; i++)
        {
            if (_currentFeeds[i].ScpId == feed.ScpId)
                return i;
        }

        return -1;
    }

    private void DrawMobileLayout(SpriteBatch sb, FontSet fonts, Rectangle content, CctvFeedDescriptor primary, List<CctvFeedDescriptor> secondary)
    {
        var gap = UiScale.S(6);
        // The primary takes 55% of the content height, truncated: 300 gives 165. The secondaries
        // share what is left below the gap, side by side.
        var topHeight = (int)(content.Height * 0.55f);
        var primaryRect = new Rectangle(content.X, content.Y, content.Width, topHeight);
        _feedHitRects.Add(primaryRect);
        // In the stacked layout the primary is always drawn selected, whatever _selectedFeedIndex
        // holds.
        _feeds!.DrawFeed(sb, fonts, _world!, primary, primaryRect, selected: true);

        var bottomY = content.Y + topHeight + gap;
        var halfWidth = (content.Width - gap) / 2;
        var bottomHeight = content.Bottom - bottomY;
        for (var i = 0; i < Math.Min(2, secondary.Count); i++)
        {
            var rect = new Rectangle(content.X + i * (halfWidth + gap), bottomY, halfWidth, bottomHeight);
            _feedHitRects.Add(rect);
            var feed = secondary[i];
            _feeds.DrawFeed(sb, fonts, _world!, feed, rect, _selectedFeedIndex == IndexOfFeed(feed));
        }
    }

    private static string BuildStatusLine(CctvFeedDescriptor primary, List<CctvFeedDescriptor> secondary)
    {
        // Lists the primary and at most the first two secondaries as name and rotation, joined by
        // a vertical-bar separator.
        var parts = new List<string> { $"{primary.DisplayName}: {primary.RotationLabel}" };
        foreach (var feed in secondary.Take(2))
        {
            // For the scp-096 feed, the rotation label is replaced by a marker chosen by
            // IndirectCompliant.
            var rot = feed.ScpId == "scp-096"
                ? feed.IndirectCompliant ? "间接合规 ✓" : "须单向/CCTV"
                : feed.RotationLabel;
            parts.Add($"{feed.DisplayName}: {rot}");
        }

        return string.Join(" │ ", parts);
    }
}
