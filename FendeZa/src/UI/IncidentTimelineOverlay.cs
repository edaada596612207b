/*
 * Shows a full-screen timeline of world events grouped by day, with a category filter and
 * collapsible day headers. Draw rebuilds every clickable rectangle each frame from the current
 * query, and Update hit-tests against those stored rectangles, so clicks act on the layout of the
 * last drawn frame. Each Update handles at most one action, in this priority: close, filter, day
 * toggle, then entry focus. Entry clicks do not move the view; they are passed out through the two
 * request callbacks. Open clears the collapsed days, so every opening starts fully expanded.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

/// <summary>F5 Incident 时间线读屏（case-lite）。</summary>
public sealed class IncidentTimelineOverlay
{
    /// <summary>
    /// Days whose entries are hidden; Update toggles membership and Draw reads it to skip rows.
    /// </summary>
    private readonly HashSet<int> _collapsedDays = new();
    /// <summary>
    /// Filter button rectangles in label order; the index doubles as the filter value chosen on
    /// click.
    /// </summary>
    private readonly List<Rectangle> _filterRects = new();
    /// <summary>
    /// Each entry's row rectangle from the last Draw, paired with the entry it represents.
    /// </summary>
    private readonly List<(Rectangle Rect, TimelineEntry Entry)> _entryHitRects = new();
    private readonly List<(Rectangle Rect, int Day)> _dayToggleRects = new();
    private UiRenderer? _ui;
    private bool _isOpen;
    private GameWorld? _world;
    private IncidentTimelineFilter _filter = IncidentTimelineFilter.All;
    private Rectangle _panelRect;
    /// <summary>
    /// Stays the default empty rectangle until the first Draw, so a click cannot close the panel
    /// before then.
    /// </summary>
    private Rectangle _closeRect;

    public bool IsOpen => _isOpen;

    /// <summary>点击关联房间的事件时请求聚焦该房间。</summary>
    public Action<Guid, SiteFloor>? RequestFocusRoom { get; set; }

    /// <summary>点击关联伦理案件的事件时请求聚焦该案件。</summary>
    public Action<string>? RequestFocusEthicsCase { get; set; }

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    public void Open(GameWorld world)
    {
        _world = world;
        _isOpen = true;
        _collapsedDays.Clear();
    }

    public void Close()
    {
        _isOpen = false;
        _world = null;
    }

    public void Toggle(GameWorld world)
    {
        if (_isOpen)
        {
            Close();
            return;
        }

        Open(world);
    }

    public void Update(UiHitTest hit, KeyboardState kb, KeyboardState prevKb)
    {
        if (!_isOpen || _world == null)
            return;

        // Escape counts only on the frame it goes from up to down, so holding it does not act
        // again after reopening.
        if (hit.Click(_closeRect) || (kb.IsKeyDown(Keys.Escape) && prevKb.IsKeyUp(Keys.Escape)))
        {
            Close();
            return;
        }

        for (var i = 0; i < _filterRects.Count; i++)
        {
            if (!hit.Click(_filterRects[i]))
                continue;
            // Button i selects the filter whose integer value is i, the same comparison Draw uses
            // to highlight the active button.
            _filter = (IncidentTimelineFilter)i;
            return;
        }

        foreach (var (rect, day) in _dayToggleRects)
        {
            if (!hit.Click(rect))
                continue;
            // HashSet.Add returns false when the day is already present, so a second click removes
            // it and expands the day again.
            if (!_collapsedDays.Add(day))
                _collapsedDays.Remove(day);
            return;
        }

        foreach (var (rect, entry) in _entryHitRects)
        {
            if (!hit.Click(rect))
                continue;

            // A linked room takes precedence; an entry linking both a room and an ethics case only
            // focuses the room.
            if (entry.RelatedRoomId is { } roomId)
            {
                var floor = _world.GetStructureFloor(roomId);
                RequestFocusRoom?.Invoke(roomId, floor);
                return;
            }

            if (entry.RelatedEthicsCaseId != null)
                RequestFocusEthicsCase?.Invoke(entry.RelatedEthicsCaseId);
            return;
        }
    }

    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (!_isOpen || _world == null)
            return;

        var margin = UiScale.S(16);
        // The panel fills the screen minus a scaled 16 margin on every side, recomputed each frame
        // so resizes apply immediately.
        _panelRect = new Rectangle(margin, margin, screenWidth - margin * 2, screenHeight - margin * 2);
        _ui!.DrawPanel(sb, _panelRect, new Color(10, 12, 18, 245), false, true);

        var small = fonts.Small ?? fonts.Primary;
        var tiny = fonts.Tiny ?? small;
        var pad = UiScale.S(12);
        var x = _panelRect.X + pad;
        var y = _panelRect.Y + pad;
        var w = _panelRect.Width - pad * 2;

        small?.DrawText(sb, "Incident 时间线 (F5)", new Vector2(x, y), UiTheme.TextAccent);

        // The close target sits at the top-right, aligned with the title row.
        _closeRect = new Rectangle(_panelRect.Right - pad - UiScale.S(28), y, UiScale.S(28), UiScale.S(22));
        tiny?.DrawText(sb, "×", new Vector2(_closeRect.X + UiScale.S(8), _closeRect.Y), UiTheme.TextMuted);

        y += UiScale.S(28);
        _filterRects.Clear();
        string[] labels = { "全部", "突破", "伦理", "财政" };
        var btnX = x;
        for (var i = 0; i < labels.Length; i++)
        {
            var fr = new Rectangle(btnX, y, UiScale.S(52), UiScale.S(24));
            _filterRects.Add(fr);
            _ui.DrawButton(sb, fonts, fr, labels[i], false, (int)_filter == i, true,
                (int)_filter == i ? UiTheme.AccentBlue : UiTheme.BgNavTab);
            btnX += fr.Width + UiScale.S(6);
        }

        y += UiScale.S(32);

        // The query and grouping run every frame, so the list reflects the world's current state
        // without caching.
        var entries = IncidentTimelineQuery.GetEntries(_world, _filter);
        var groups = IncidentTimelineQuery.GroupByDay(entries);

        _entryHitRects.Clear();
        _dayToggleRects.Clear();

        var listBottom = _panelRect.Bottom - pad;
        var rowH = UiScale.S(36);

        foreach (var (day, items) in groups)
        {
            // There is no scrolling: days past the panel bottom are neither drawn nor registered
            // for clicks.
            if (y > listBottom)
                break;

            var collapsed = _collapsedDays.Contains(day);
            var dayRect = new Rectangle(x, y, w, UiScale.S(22));
            _dayToggleRects.Add((dayRect, day));
            tiny?.DrawText(sb, $"{(collapsed ? "+" : "−")} 第 {day} 日 · {items.Count} 条", new Vector2(x, y),
                UiTheme.TextSecondary);
            y += UiScale.S(24);

            if (collapsed)
                continue;

            foreach (var item in items)
            {
                // A row is drawn only if it fits completely; the remaining items of that day are
                // dropped, but later day headers may still get a check.
                if (y + rowH > listBottom)
                    break;

                var color = item.Severity switch
                {
                    GameEventSeverity.Warning => UiTheme.AccentAmber,
                    GameEventSeverity.Critical => UiTheme.AccentRed,
                    _ => UiTheme.AccentBlue
                };

                // The hit area is 4 scaled pixels shorter than the row step, leaving a gap so
                // adjacent rows do not share a click edge.
                var rowRect = new Rectangle(x, y, w, rowH - UiScale.S(4));
                _entryHitRects.Add((rowRect, item));

                // Thin colour bar on the left encodes severity: amber for warnings, red for
                // critical, blue otherwise.
                _ui.DrawPanel(sb, new Rectangle(x, y + UiScale.S(4), UiScale.S(4), rowH - UiScale.S(8)), color, false, true);
                var time = FormatTime(item.Minute);
                tiny?.DrawText(sb, time, new Vector2(x + UiScale.S(10), y + UiScale.S(2)), UiTheme.TextMuted);
                small?.DrawText(sb, item.Title, new Vector2(x + UiScale.S(52), y + UiScale.S(2)), UiTheme.TextPrimary);
                tiny?.DrawText(sb, Truncate(item.Summary, 48), new Vector2(x + UiScale.S(52), y + UiScale.S(18)),
                    UiTheme.TextSecondary);
                y += rowH;
            }

            y += UiScale.S(4);
        }

        // Checks the unfiltered entry count, so the message appears only when the query itself
        // returned nothing.
        if (entries.Count == 0)
        {
            tiny?.DrawText(sb, "暂无匹配事件。", new Vector2(x, y), UiTheme.TextMuted);
        }
    }

    private static string FormatTime(long minute)
    {
        // Reduces the absolute minute to a minute of the day; e.g. 1530 gives 90, printed as
        // "01:30".
        var m = minute % 1440;
        return $"{m / 60:D2}:{m % 60:D2}";
    }

    private static string Truncate(string text, int max)
    {
        // Keeps max − 1 characters plus an ellipsis, so the result is exactly max long; e.g. 60
        // characters at max 48 become 47 plus "…".
        return text.Length <= max ? text : text[..(max - 1)] + "…";
    }
}
