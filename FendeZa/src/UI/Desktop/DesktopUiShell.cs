/*
 * Owns the four retractable side panels, keeps the latest DesktopScreenLayout, and draws the panel
 * chrome and tutorial lookups on top of it. ApplySettings seeds each panel's state from
 * GameSettings. Each Update advances the panel animations and toggles any panel whose handle was
 * clicked, writing the new state back to the settings and raising a dirty flag that
 * ConsumeSettingsDirty reports once. Layout changes only when RebuildLayout runs, which
 * GetMapViewport also does as a side effect. The file also defines RetractablePanel, which
 * animates a panel's width, and DesktopTopBarLayout, which places the clock title, three time
 * scale buttons and a shrinking row of stat slots.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Settings;
using FendeZa.UI.Layout;

namespace FendeZa.UI.Desktop;

public sealed class DesktopUiShell
{
    /// <summary>
    /// Assigned only by Initialize, so Initialize must run before any drawing call.
    /// </summary>
    private UiRenderer _ui = null!;

    public RetractablePanel LeftTop { get; } = new() { IsLeftSide = true };
    public RetractablePanel LeftBottom { get; } = new() { IsLeftSide = true };
    public RetractablePanel RightTop { get; } = new() { IsLeftSide = false };
    public RetractablePanel RightBottom { get; } = new() { IsLeftSide = false };
    public DesktopScreenLayout Layout { get; private set; }

    private GameSettings? _settings;
    private bool _settingsDirty;

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    /// <summary>
    /// The panels jump straight to their saved states, with no animation. The settings object is
    /// kept so that later toggles are written back into it.
    /// </summary>
    public void ApplySettings(GameSettings settings)
    {
        _settings = settings;
        LeftTop.SyncFromSettings(settings.DesktopLeftTopExpanded);
        LeftBottom.SyncFromSettings(settings.DesktopLeftBottomExpanded);
        RightTop.SyncFromSettings(settings.DesktopRightTopExpanded);
        RightBottom.SyncFromSettings(settings.DesktopRightBottomExpanded);
    }

    /// <summary>
    /// Panel widths change every frame while they animate, so this must be called again for Layout
    /// to follow them.
    /// </summary>
    public void RebuildLayout(int screenWidth, int screenHeight)
    {
        Layout = DesktopScreenLayout.Compute(
            screenWidth, screenHeight,
            LeftTop, LeftBottom, RightTop, RightBottom);
    }

    public Rectangle GetMapViewport(int screenWidth, int screenHeight)
    {
        RebuildLayout(screenWidth, screenHeight);
        return Layout.MapViewport;
    }

    /// <summary>
    /// Hit tests use the Layout from the last rebuild, so the handle rectangles can lag the
    /// animation step just taken by one frame.
    /// </summary>
    public void Update(float deltaSeconds, UiHitTest hit)
    {
        LeftTop.Update(deltaSeconds);
        LeftBottom.Update(deltaSeconds);
        RightTop.Update(deltaSeconds);
        RightBottom.Update(deltaSeconds);

        if (hit.Click(Layout.LeftTopHandle))
            TogglePanel(LeftTop);
        if (hit.Click(Layout.LeftBottomHandle))
            TogglePanel(LeftBottom);
        if (hit.Click(Layout.RightTopHandle))
            TogglePanel(RightTop);
        if (hit.Click(Layout.RightBottomHandle))
            TogglePanel(RightBottom);
    }

    /// <summary>
    /// Only the target state flips here; ExpandT moves toward it over later Update calls. Reference
    /// equality picks the settings field to write. If ApplySettings was never called, nothing is
    /// persisted and no dirty flag is raised.
    /// </summary>
    private void TogglePanel(RetractablePanel panel)
    {
        panel.Expanded = !panel.Expanded;
        if (_settings == null)
            return;
        if (panel == LeftTop)
            _settings.DesktopLeftTopExpanded = panel.Expanded;
        else if (panel == LeftBottom)
            _settings.DesktopLeftBottomExpanded = panel.Expanded;
        else if (panel == RightTop)
            _settings.DesktopRightTopExpanded = panel.Expanded;
        else if (panel == RightBottom)
            _settings.DesktopRightBottomExpanded = panel.Expanded;
        _settingsDirty = true;
    }

    /// <summary>
    /// Returns true once after one or more toggles and then clears the flag, so repeated calls do
    /// not save twice.
    /// </summary>
    public bool ConsumeSettingsDirty()
    {
        if (!_settingsDirty)
            return false;
        _settingsDirty = false;
        return true;
    }

    public bool BlocksMapInput(Point mouse) => Layout.ContainsPanelPoint(mouse);

    public void DrawPanelChrome(SpriteBatch sb, FontSet fonts, UiHitTest hit)
    {
        DrawSidePanel(sb, fonts, hit, Layout.LeftTopPanel, Layout.LeftTopHandle, LeftTop,
            "部门", isLeft: true);
        DrawSidePanel(sb, fonts, hit, Layout.LeftBottomPanel, Layout.LeftBottomHandle, LeftBottom,
            "详情", isLeft: true);
        DrawSidePanel(sb, fonts, hit, Layout.RightTopPanel, Layout.RightTopHandle, RightTop,
            "简报", isLeft: false);
        DrawSidePanel(sb, fonts, hit, Layout.RightBottomPanel, Layout.RightBottomHandle, RightBottom,
            "通讯", isLeft: false);
    }

    private void DrawSidePanel(
        SpriteBatch sb,
        FontSet fonts,
        UiHitTest hit,
        Rectangle panel,
        Rectangle handle,
        RetractablePanel state,
        string title,
        bool isLeft)
    {
        // The content area is recomputed here with a clamped width, whereas InsetPanel returns a
        // narrow panel unchanged.
        if (panel.Width <= 0 || panel.Height <= 0)
            return;

        var content = isLeft
            ? new Rectangle(panel.X, panel.Y, Math.Max(0, panel.Width - DesktopScreenLayout.HandleWidth), panel.Height)
            : new Rectangle(panel.X + DesktopScreenLayout.HandleWidth, panel.Y, Math.Max(0, panel.Width - DesktopScreenLayout.HandleWidth), panel.Height);

        // The full dock with its title is drawn only when the panel is expanded and wider than
        // S(40). Collapsed panels, and panels still too narrow during the opening animation, get
        // the plain strip with a vertical label instead.
        if (state.Expanded && content.Width > UiScale.S(40))
        {
            _ui.DrawDockPanel(sb, fonts, content, title, UiTheme.AccentCyan);
        }
        else if (content.Width > 0)
        {
            _ui.FillRounded(sb, content, UiTheme.BgNavTab, -1, false);
            _ui.Border(sb, content, UiTheme.BorderSubtle, -1);
            DrawVerticalLabel(sb, fonts, title, content);
        }

        // The handle is drawn in every state, with its hover look and its expanded or collapsed
        // direction.
        var hover = hit.Hover(handle);
        _ui.DrawCollapseHandle(sb, handle, isLeft, hover, state.Expanded);
    }

    private static void DrawVerticalLabel(SpriteBatch sb, FontSet fonts, string title, Rectangle rect)
    {
        // The Tiny font is preferred and Primary is the fallback. Nothing is drawn if neither
        // exists.
        var font = fonts.Tiny ?? fonts.Primary;
        if (font == null || rect.Width <= 0 || rect.Height <= 0)
            return;

        // The title is drawn one character per line and centred, with small minimum offsets. For
        // example, 2 characters at a line height of 16 in a 400-high strip start 184 below the
        // top.
        var charH = UiText.LineHeight(font, 12);
        var totalH = title.Length * charH;
        var y = rect.Y + Math.Max(UiScale.S(4), (rect.Height - totalH) / 2);
        var x = rect.X + Math.Max(UiScale.S(2), (rect.Width - charH) / 2);
        foreach (var ch in title)
        {
            font.DrawText(sb, ch.ToString(), new Vector2(x, y), UiTheme.TextMuted);
            y += charH;
        }
    }

    /// <summary>教程高亮区域（桌面盒布局）。</summary>
    public Rectangle? GetTutorialHighlightRect(DepartmentTab tab) =>
        tab switch
        {
            DepartmentTab.Briefing when Layout.RightTopContent.Width > UiScale.S(24) =>
                Layout.RightTopContent,
            DepartmentTab.Finance => GetNavHighlightRect(tab),
            _ => GetNavHighlightRect(tab)
        };

    /// <summary>
    /// The top bar layout is recomputed from the stored top bar width, clamped to at least 1. Panel
    /// targets check for a width above S(24) and otherwise fall back to the nav tab or the outer
    /// rectangle. NavTab with no tab gives null.
    /// </summary>
    public Rectangle? ResolveTutorialHighlight(TutorialHighlight kind, DepartmentTab? tab)
    {
        var topBar = DesktopTopBarLayout.Compute(Math.Max(1, Layout.TopBar.Width));
        return kind switch
        {
            TutorialHighlight.None => null,
            TutorialHighlight.NavTab => tab is { } t ? GetNavHighlightRect(t) : null,
            TutorialHighlight.BriefingPanel => Layout.RightTopContent.Width > UiScale.S(24)
                ? Layout.RightTopContent
                : GetNavHighlightRect(DepartmentTab.Briefing),
            TutorialHighlight.MailRow => Layout.RightBottomMailContent.Width > UiScale.S(24)
                ? Layout.RightBottomMailContent
                : Layout.RightBottomContent,
            TutorialHighlight.MapViewport => Layout.MapViewport,
            TutorialHighlight.TimeControls => UnionRects(topBar.TimeScaleButtons),
            TutorialHighlight.StatsBar => topBar.StatsBlock.Width > 1 ? topBar.StatsBlock : topBar.TitleBlock,
            TutorialHighlight.QuickSave => topBar.TitleBlock,
            TutorialHighlight.BuildPalette => Layout.LeftTopContentBody.Width > UiScale.S(24)
                ? Layout.LeftTopContentBody
                : GetNavHighlightRect(DepartmentTab.Build),
            TutorialHighlight.FloorTabs => UnionRects(GetDesktopFloorTabRects()),
            TutorialHighlight.DetailPanel => Layout.LeftBottomBody.Width > UiScale.S(24)
                ? Layout.LeftBottomBody
                : Layout.LeftBottomPanel,
            _ => null
        };
    }

    /// <summary>
    /// Returns null rather than a fallback when the mail area is too narrow to click.
    /// </summary>
    public Rectangle? GetTutorialMailClickRect() =>
        Layout.RightBottomMailContent.Width > UiScale.S(24) ? Layout.RightBottomMailContent : null;

    /// <summary>
    /// Three fixed-size tabs sit in the map's top-left corner. Unscaled, they start at X offsets 8,
    /// 80 and 152 from the viewport.
    /// </summary>
    private Rectangle[] GetDesktopFloorTabRects()
    {
        var viewport = Layout.MapViewport;
        var tabW = UiScale.S(64);
        var tabH = UiScale.S(28);
        var pad = UiScale.S(8);
        var rects = new Rectangle[3];
        for (var i = 0; i < 3; i++)
        {
            rects[i] = new Rectangle(
                viewport.X + pad + i * (tabW + pad),
                viewport.Y + pad,
                tabW,
                tabH);
        }

        return rects;
    }

    /// <summary>
    /// Walks GameUi's nav order and returns the first slot holding the tab, or null if the tab is
    /// not in the nav.
    /// </summary>
    private Rectangle? GetNavHighlightRect(DepartmentTab tab)
    {
        for (var i = 0; i < GameUi.NavTabCount; i++)
        {
            if (GameUi.GetNavTab(i) != tab)
                continue;
            return Layout.GetNavTabRect(i);
        }

        return null;
    }

    /// <summary>
    /// Returns null for an empty array; otherwise returns the bounding box of all the rectangles.
    /// </summary>
    private static Rectangle? UnionRects(Rectangle[] rects)
    {
        if (rects.Length == 0)
            return null;
        var u = rects[0];
        for (var i = 1; i < rects.Length; i++)
            u = Rectangle.Union(u, rects[i]);
        return u;
    }
}

/// <summary>可收起侧栏展开/收起动画状态。</summary>
public sealed class RetractablePanel
{
    /// <summary>
    /// Each update moves ExpandT by deltaSeconds / 0.2. At 60 frames per second that is about 0.083
    /// per frame, so a full open or close takes about 12 frames.
    /// </summary>
    private const float AnimDurationSeconds = 0.2f;

    public bool IsLeftSide { get; init; }
    public bool Expanded { get; set; } = true;
    public float ExpandT { get; private set; } = 1f;

    public void Update(float deltaSeconds)
    {
        // Snaps exactly onto the target once within 0.001, so the value stops drifting.
        var target = Expanded ? 1f : 0f;
        if (Math.Abs(ExpandT - target) < 0.001f)
        {
            ExpandT = target;
            return;
        }

        var step = deltaSeconds / AnimDurationSeconds;
        // The Min and Max calls stop a large delta from overshooting past 0 or 1.
        ExpandT = ExpandT < target
            ? MathF.Min(target, ExpandT + step)
            : MathF.Max(target, ExpandT - step);
    }

    public int CurrentWidth(int expandedWidth, int collapsedStrip)
    {
        // A linear blend from the collapsed strip at 0 to the expanded width at 1, rounded. For
        // example, 28 and 300 at 0.5 give 164.
        var w = MathHelper.Lerp(collapsedStrip, expandedWidth, ExpandT);
        return (int)Math.Round(w);
    }

    public void SyncFromSettings(bool expanded)
    {
        Expanded = expanded;
        ExpandT = expanded ? 1f : 0f;
    }
}

/// <summary>顶栏控件布局：时钟 · 速度 · 统计。</summary>
public readonly struct DesktopTopBarLayout
{
    public Rectangle Bar { get; init; }
    public Rectangle TitleBlock { get; init; }
    public Rectangle[] TimeScaleButtons { get; init; }
    public Rectangle StatsBlock { get; init; }
    public int VisibleStatCount { get; init; }
    public int StatStep { get; init; }
    public IReadOnlyList<LayoutRegion> Regions { get; init; }

    /// <summary>
    /// Places the clock title at the left, the three time scale buttons right after it, and as many
    /// fixed-width stat slots as fit, aligned to the right edge.
    /// </summary>
    public static DesktopTopBarLayout Compute(int screenWidth)
    {
        var barH = UiTheme.TopBarHeight;
        var bar = new Rectangle(0, 0, screenWidth, barH);

        // 左侧：时钟标题
        var titleW = UiScale.S(280);
        var titleBlock = new Rectangle(UiScale.S(14), 0, titleW, barH);

        // 速度按钮紧跟其后（锚定左侧，不抢右侧空间）
        var speedW = Math.Max(UiScale.S(36), UiText.ButtonHeight(null, 24));
        var speedH = Math.Max(UiScale.S(24), UiText.ButtonHeight(null, 24));
        speedH = Math.Min(speedH, barH - UiScale.S(8));
        speedW = Math.Max(UiScale.S(32), speedH);
        var speedGap = UiScale.S(4);
        var speedY = (barH - speedH) / 2;
        var speedX = titleBlock.Right + UiScale.S(16);
        var timeScaleButtons = new Rectangle[3];
        for (var i = 0; i < 3; i++)
            timeScaleButtons[i] = new Rectangle(speedX + i * (speedW + speedGap), speedY, speedW, speedH);

        var timeBlockRight = timeScaleButtons[^1].Right + UiScale.S(12);

        // 右侧：统计（固定宽度，按数量从右侧均匀排列）
        var statsMargin = UiScale.S(12);
        // The space for stats runs from just past the time buttons to the right margin, and is
        // never negative.
        var statsAvail = Math.Max(0, screenWidth - statsMargin - timeBlockRight);
        const int maxStats = 5;
        var maxStatsW = UiScale.S(100);
        // This counts how many whole S(100) slots fit, up to 5. For example, 350 unscaled units of
        // space give 3 slots.
        var visibleStats = statsAvail >= maxStatsW * maxStats
            ? 5
            : statsAvail >= maxStatsW * 4
                ? 4
                : statsAvail >= maxStatsW * 3
                    ? 3
                    : statsAvail >= maxStatsW * 2
                        ? 2
                        : statsAvail >= maxStatsW
                            ? 1
                            : 0;
        // The step is the space divided by the slot count, bounded to between S(72) and S(100).
        // For example, 350 over 3 gives 116, which is cut to 100.
        var statStep = visibleStats > 0
            ? Math.Min(maxStatsW, Math.Max(UiScale.S(72), statsAvail / visibleStats))
            : 0;
        var statsTotalW = visibleStats * statStep;
        // The stat block is right-aligned. It keeps a width of at least 1 even when it holds no
        // stats.
        var statsBlock = new Rectangle(
            screenWidth - statsMargin - statsTotalW,
            UiScale.S(8),
            Math.Max(1, statsTotalW),
            barH - UiScale.S(12));

        // If the buttons would come within S(8) of the stats, they slide left, but no further than
        // S(8) past the title. Stats are then dropped one at a time until they clear the buttons.
        // With none left, the block becomes a 1-wide sliver at the right margin.
        if (visibleStats > 0 && timeScaleButtons[^1].Right + UiScale.S(8) > statsBlock.X)
        {
            var shift = timeScaleButtons[^1].Right + UiScale.S(8) - statsBlock.X;
            speedX = Math.Max(titleBlock.Right + UiScale.S(8), speedX - shift);
            for (var i = 0; i < 3; i++)
                timeScaleButtons[i] = new Rectangle(speedX + i * (speedW + speedGap), speedY, speedW, speedH);
            if (timeScaleButtons[^1].Right + UiScale.S(8) > statsBlock.X)
            {
                visibleStats = Math.Max(0, visibleStats - 1);
                while (visibleStats > 0)
                {
                    statsTotalW = visibleStats * statStep;
                    statsBlock = new Rectangle(
                        screenWidth - statsMargin - statsTotalW,
                        statsBlock.Y,
                        statsTotalW,
                        statsBlock.Height);
                    if (timeScaleButtons[^1].Right + UiScale.S(8) <= statsBlock.X)
                        break;
                    visibleStats--;
                }
                if (visibleStats == 0)
                    statsBlock = new Rectangle(screenWidth - statsMargin, statsBlock.Y, 1, statsBlock.Height);
            }
        }

        // Named regions for the bar, the title, the stats and each time scale button, tagged with
        // their region kind.
        var regions = new List<LayoutRegion>
        {
            new("desktop.topBar", bar, LayoutRegionKind.Panel),
            new("desktop.title", titleBlock, LayoutRegionKind.Label),
            new("desktop.stats", statsBlock, LayoutRegionKind.Label)
        };
        for (var i = 0; i < timeScaleButtons.Length; i++)
            regions.Add(new LayoutRegion($"desktop.timescale.{i}", timeScaleButtons[i],
                LayoutRegionKind.Chrome));

        return new DesktopTopBarLayout
        {
            Bar = bar,
            TitleBlock = titleBlock,
            TimeScaleButtons = timeScaleButtons,
            StatsBlock = statsBlock,
            VisibleStatCount = visibleStats,
            StatStep = statStep,
            Regions = regions
        };
    }
}
