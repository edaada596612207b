/*
 * Shows a scrollable modal list of narrative timeline entries, loaded from the store under a game
 * root and ordered newest first. Open records the root, derives a run id from the current save
 * path and reloads. The filter button toggles between that run and all runs, reloading each time.
 * Update and Draw both rebuild the same layout from the screen size, so hit areas match what is
 * drawn, and Update claims all input while the overlay is open.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Save;
using FendeZa.Platform;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

/// <summary>玩家可调用的<b>跨存档时间线归档</b>查看器（meta，非游戏内标注）。</summary>
public sealed class TimelineArchiveOverlay
{
    /// <summary>
    /// Drag-scroll state, used only on mobile when the wheel did not move; it is reset on Close.
    /// </summary>
    private readonly MobileSheetScroll _touchScroll = new();

    private UiRenderer _ui = null!;
    private bool _isOpen;
    private List<NarrativeTimelineEntry> _entries = new();
    private int _scrollOffset;
    private string? _gameRoot;
    /// <summary>
    /// Run id the list is filtered to, or null to show all runs.
    /// </summary>
    private string? _filterRunId;
    /// <summary>
    /// Run id of the save that was current at Open; it stays fixed until the next Open and is what
    /// the filter toggles back to.
    /// </summary>
    private string? _currentRunId;

    public bool IsOpen => _isOpen;

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    public void Open(string gameRoot, string? currentSavePath = null)
    {
        _gameRoot = gameRoot;
        _isOpen = true;
        _scrollOffset = 0;
        // Without a save path both ids stay null, so the filter can only show all runs.
        _filterRunId = string.IsNullOrWhiteSpace(currentSavePath)
            ? null
            : NarrativeTimelineStore.ComputeRunId(currentSavePath);
        _currentRunId = _filterRunId;
        Reload();
    }

    public void Close()
    {
        _isOpen = false;
        _scrollOffset = 0;
        _entries.Clear();
        _touchScroll.Reset();
    }

    public void Reload()
    {
        // Before any Open there is no root, so the list is left empty instead of reading the
        // store.
        if (string.IsNullOrEmpty(_gameRoot))
        {
            _entries = new List<NarrativeTimelineEntry>();
            return;
        }

        var file = NarrativeTimelineStore.Load(_gameRoot);
        IEnumerable<NarrativeTimelineEntry> query = file.Entries;
        if (_filterRunId != null)
            query = query.Where(e => e.RunId == _filterRunId);
        _entries = query.OrderByDescending(e => e.RecordedAtUtc).ToList();
    }

    /// <summary>返回 true 表示本帧已消费鼠标输入。</summary>
    public bool Update(
        UiHitTest hit,
        KeyboardState kb,
        KeyboardState prevKb,
        MouseState mouse,
        MouseState prevMouse,
        int screenWidth,
        int screenHeight)
    {
        // A closed overlay consumes nothing; once it is open every path returns true, so input
        // does not reach what lies beneath.
        if (!_isOpen) return false;
        var layout = GetLayout(screenWidth, screenHeight);

        // Close is tested first and returns at once, so no filter or scroll handling runs on that
        // frame.
        if (hit.Click(layout.CloseButton))
        {
            Close();
            return true;
        }

        if (hit.Click(layout.FilterButton))
        {
            // Switches to the current run only when the list is unfiltered and a run id exists;
            // any other click clears the filter.
            _filterRunId = _filterRunId == null && layout.CurrentRunId != null
                ? layout.CurrentRunId
                : null;
            Reload();
        }

        var contentHeight = MeasureContentHeight();
        // At scale 1, ten entries take 10 * 78 = 780 pixels and a 460-high panel gives a 352-high
        // body, so the offset is capped at 428.
        var maxScroll = Math.Max(0, contentHeight - layout.Body.Height);
        if (layout.Body.Contains(mouse.Position))
        {
            var wheelStep = UiScale.S(28);
            var wheelDelta = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
            if (wheelDelta != 0)
                _scrollOffset = Math.Clamp(_scrollOffset - (wheelDelta / 120) * wheelStep, 0, maxScroll);
            else if (GamePlatform.IsMobile)
                _touchScroll.Update(layout.Body, mouse, prevMouse, ref _scrollOffset, maxScroll);
        }
        return true;
    }

    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (!_isOpen) return;
        var layout = GetLayout(screenWidth, screenHeight);

        _ui.Fill(sb, layout.Backdrop, new Color(0, 0, 0, 190));
        _ui.DrawPanel(sb, layout.Panel, null, false, true);

        var title = fonts.Primary ?? fonts.Small;
        var small = fonts.Tiny ?? fonts.Primary;
        title?.DrawText(sb, "时间线档案", new Vector2(layout.Panel.X + UiScale.S(16), layout.Panel.Y + UiScale.S(12)),
            UiTheme.TextPrimary);
        small?.DrawText(sb, "跨存档 meta 时间线 · 重玩后可回顾叙事节点",
            new Vector2(layout.Panel.X + UiScale.S(16), layout.Panel.Y + UiScale.S(34)), UiTheme.TextMuted);

        var filterLabel = _filterRunId == null ? "筛选：全部运行" : "筛选：当前存档槽";
        _ui.DrawButton(sb, fonts, layout.FilterButton, filterLabel, false, false, true, UiTheme.BgNavTab);

        if (_entries.Count == 0)
        {
            small?.DrawText(sb, "尚无记录。完成起源章、叙事里程碑或 O5 表决后将在此归档。",
                new Vector2(layout.Panel.X + UiScale.S(20), layout.Panel.Y + UiScale.S(80)), UiTheme.TextSecondary);
        }
        else
        {
            // Cards start at the body top shifted by the offset and advance by 72 plus a 6 gap,
            // the same pitch MeasureContentHeight uses.
            var y = layout.Body.Y - _scrollOffset;
            foreach (var entry in _entries)
            {
                var cardH = UiScale.S(72);
                var row = new Rectangle(layout.Body.X, y, layout.Body.Width, cardH);
                // Only cards that overlap the body vertically are drawn; the others still advance
                // y.
                if (row.Bottom >= layout.Body.Y && row.Y <= layout.Body.Bottom)
                {
                    _ui.DrawCard(sb, row, selected: false);
                    small?.DrawText(sb, $"第 {entry.GameDay} 日 · {entry.SiteLabel}",
                        new Vector2(row.X + UiScale.S(12), row.Y + UiScale.S(8)), UiTheme.AccentAmber);
                    var body = fonts.Small ?? fonts.Primary;
                    body?.DrawText(sb, entry.Summary,
                        new Vector2(row.X + UiScale.S(12), row.Y + UiScale.S(26)), UiTheme.TextPrimary);
                    small?.DrawText(sb, $"{entry.EventKind} · 审计 {entry.AuditSnapshot} · v{entry.GameVersion}",
                        new Vector2(row.X + UiScale.S(12), row.Y + UiScale.S(48)), UiTheme.TextMuted);
                }
                y += cardH + UiScale.S(6);
            }
        }

        _ui.DrawButton(sb, fonts, layout.CloseButton, "关闭", false, false, true, UiTheme.AccentBlue);
    }

    private int MeasureContentHeight()
    {
        return _entries.Count == 0 ? 0 : _entries.Count * (UiScale.S(72) + UiScale.S(6));
    }

    private TimelineLayout GetLayout(int screenWidth, int screenHeight)
    {
        // The panel is at most 560 by 460 scaled and shrinks to leave margins on small screens.
        var w = Math.Min(UiScale.S(560), screenWidth - UiScale.S(40));
        var h = Math.Min(UiScale.S(460), screenHeight - UiScale.S(64));
        var panel = new Rectangle((screenWidth - w) / 2, (screenHeight - h) / 2, w, h);
        // The body starts 64 scaled units below the panel top and ends 44 above its bottom, the
        // strip where the close button sits.
        var body = new Rectangle(panel.X + UiScale.S(12), panel.Y + UiScale.S(64), w - UiScale.S(24),
            h - UiScale.S(108));
        var close = new Rectangle(panel.Right - UiScale.S(88), panel.Bottom - UiScale.S(40), UiScale.S(72),
            UiScale.S(30));
        var filter = new Rectangle(panel.X + UiScale.S(16), panel.Y + UiScale.S(52), UiScale.S(160), UiScale.S(24));
        return new TimelineLayout(
            new Rectangle(0, 0, screenWidth, screenHeight), panel, body, close, filter, _currentRunId);
    }

    /// <summary>
    /// Bundles the computed rectangles with the current run id, so Update reads the filter target
    /// from the layout.
    /// </summary>
    private readonly record struct TimelineLayout(
        Rectangle Backdrop,
        Rectangle Panel,
        Rectangle Body,
        Rectangle CloseButton,
        Rectangle FilterButton,
        string? CurrentRunId);
}
