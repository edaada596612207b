/*
 * Ties the mobile screen together by owning the bottom navigation, the bottom sheet and the map
 * chrome. It computes one shared MobileScreenLayout from the sheet's expanded state, its height
 * ratio and the legend flag, and passes that layout to every input, draw and tutorial call.
 * Initialize must run before drawing, since the renderer is only created there. Input is tried in
 * a fixed priority, and the first handler that reports a hit consumes the click; drawing is split
 * into a map chrome pass and a nav-plus-sheet pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Rendering;
using FendeZa.UI;

namespace FendeZa.UI.Mobile;

/// <summary>
/// Mobile UI：底栏导航 + 移动端底部弹窗。
/// </summary>
public sealed class MobileUiShell
{
    private readonly MobileBottomNav _bottomNav = new();
    private readonly MobileBottomSheet _bottomSheet = new();
    private readonly MobileMapChrome _mapChrome = new();
    /// <summary>
    /// Set by Initialize and null until then, despite the non-null annotation.
    /// </summary>
    private UiRenderer _ui = null!;

    public MobileScreenLayout Layout { get; private set; }
    public MobileBottomNav BottomNav => _bottomNav;
    public MobileMapChrome MapChrome => _mapChrome;
    public MobileBottomSheet BottomSheet => _bottomSheet;

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    /// <summary>地图底栏图例已移除，仅保留筛选状态（不预留底边条）。</summary>
    public void PrepareLayout()
    {
        // Takes effect at the next RebuildLayout, which passes the flag into the layout.
        _mapChrome.LegendCollapsed = true;
    }

    public void RebuildLayout(int screenWidth, int screenHeight)
    {
        Layout = MobileScreenLayout.Compute(
            screenWidth,
            screenHeight,
            _bottomSheet.IsExpanded,
            _bottomSheet.HeightRatio,
            _mapChrome.LegendCollapsed);
    }

    public Rectangle GetMapViewport(int screenWidth, int screenHeight)
    {
        // Recomputes Layout as a side effect, so handlers and draws that run afterwards see this
        // screen size.
        RebuildLayout(screenWidth, screenHeight);
        return Layout.MapViewport;
    }

    public bool BlocksMapInput => _bottomSheet.IsExpanded || _bottomNav.MoreMenuOpen;

    public bool HandleChromeInput(
        GameUi gameUi,
        GameWorld world,
        UiHitTest hit,
        BuildController build,
        VisualSettings visualSettings,
        Action? onPauseToggled,
        MouseState mouse,
        MouseState prevMouse)
    {
        // Handlers are tried in order and stop at the first that returns true, so earlier controls
        // win where areas overlap; all of them read the Layout from the last rebuild.
        if (_mapChrome.UpdateTopBarActions(
                Layout,
                hit,
                onQuickSave: gameUi.RequestQuickSave,
                onExit: gameUi.RequestExit))
        {
            return true;
        }

        if (_bottomSheet.HandleCloseClick(Layout, hit))
            return true;

        // Drag height is capped at the content area minus the nav bar, with 1 as the floor.
        var sheetMax = Math.Max(1, Layout.ContentArea.Height - MobileScreenLayout.BottomNavHeight);
        if (_bottomSheet.HandleDragResize(Layout, mouse, prevMouse, sheetMax))
            return true;

        if (_mapChrome.UpdatePause(Layout, hit, world, onPauseToggled))
            return true;
        if (_mapChrome.UpdateTimeScale(Layout, hit, world, msg => gameUi.SetStatus(msg, 4f)))
            return true;
        // Rotate is only checked in build mode; otherwise the click passes on to the later
        // handlers.
        if (build.IsBuildMode && _mapChrome.UpdateRotate(Layout, hit, build.Rotate))
            return true;
        if (_mapChrome.UpdateFloorTabs(Layout, hit, world))
            return true;
        if (_mapChrome.UpdateLegend(Layout, visualSettings, hit, msg => gameUi.SetStatus(msg, 4f)))
            return true;

        if (_bottomNav.HandleInput(
                Layout,
                hit,
                gameUi.ActiveTab,
                tab =>
                {
                    // 点击标签直接显示对应内容（同一次点击屏蔽 Game1 的地图点选）
                    gameUi.SetActiveTab(tab);
                    _bottomSheet.Open();
                    gameUi.NotifyTabOpened(tab, world);
                },
                onToggleSameTab: () =>
                {
                    // Tapping the active tab again toggles the sheet rather than reopening it.
                    if (_bottomSheet.IsExpanded)
                        _bottomSheet.Close();
                    else
                        _bottomSheet.Open();
                }))
        {
            return true;
        }

        // With the sheet open, a click on bare map (not on map chrome) closes the sheet and the
        // more menu and returns true, consuming the click.
        if (_bottomSheet.IsExpanded && hit.Clicked)
        {
            if (Layout.MapViewport.Contains(hit.MousePosition) && !Layout.IsMapChrome(hit.MousePosition))
            {
                _bottomSheet.Close();
                _bottomNav.CloseMoreMenu();
                return true;
            }
        }

        // False means no chrome control took the input.
        return false;
    }

    public void DrawMapChrome(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        BuildController build,
        VisualSettings visualSettings,
        UiHitTest hit,
        MarkerTextureCache? markers)
    {
        _mapChrome.DrawTopBar(_ui, sb, fonts, Layout, world, hit);
        _mapChrome.DrawFloorTabs(_ui, sb, fonts, Layout, world, hit);
        _mapChrome.DrawLegend(_ui, sb, fonts, Layout, visualSettings, hit, markers);
        _mapChrome.DrawMapHint(sb, fonts, Layout);
        _mapChrome.DrawFloatingControls(_ui, sb, fonts, Layout, hit, world, build.IsBuildMode);
    }

    public void DrawNavAndSheet(
        SpriteBatch sb,
        FontSet fonts,
        GameUi gameUi,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        UiHitTest hit)
    {
        // The backdrop comes first, then the sheet frame, then the active tab's panel inside the
        // content body, and the nav bar last.
        _bottomSheet.DrawBackdrop(_ui, sb, Layout);
        _bottomSheet.Draw(_ui, sb, fonts, Layout, gameUi.ActiveTab, hit);
        if (Layout.SheetExpanded)
            gameUi.DrawMobileSheetPanel(sb, fonts, Layout.SheetContentBody, world, build, modLoader);
        _bottomNav.Draw(_ui, sb, fonts, Layout, gameUi.ActiveTab, hit, world);
    }

    /// <summary>导航标签高亮矩形（用于新手引导）。</summary>
    public Rectangle? GetTutorialHighlightRect(DepartmentTab tab)
    {
        return _bottomNav.GetHighlightRect(Layout, tab);
    }

    /// <summary>按引导语义解析移动端高亮区域。</summary>
    public Rectangle? ResolveTutorialHighlight(TutorialHighlight kind, DepartmentTab? tab)
    {
        // Sheet-related steps point at the sheet body when it is expanded with a positive width;
        // otherwise they fall back to the matching nav tab, or to the map viewport for the detail
        // panel.
        return kind switch
        {
            TutorialHighlight.None => null,
            TutorialHighlight.NavTab => tab.HasValue
                ? _bottomNav.GetHighlightRect(Layout, tab.Value)
                : null,
            TutorialHighlight.BriefingPanel => ResolveBriefingOrSheet(DepartmentTab.Briefing),
            TutorialHighlight.MailRow => Layout.SheetExpanded && Layout.SheetContentBody.Width > 0
                ? Layout.SheetContentBody
                : _bottomNav.GetHighlightRect(Layout, DepartmentTab.Briefing),
            TutorialHighlight.MapViewport => Layout.MapViewport,
            TutorialHighlight.TimeControls => Layout.PauseButton,
            TutorialHighlight.StatsBar => Layout.TopBar,
            TutorialHighlight.QuickSave => Layout.QuickSaveButton,
            TutorialHighlight.BuildPalette => Layout.SheetExpanded && Layout.SheetContentBody.Width > 0
                ? Layout.SheetContentBody
                : _bottomNav.GetHighlightRect(Layout, DepartmentTab.Build),
            TutorialHighlight.FloorTabs => UnionFloorTabs(Layout.FloorTabs),
            TutorialHighlight.DetailPanel => Layout.SheetExpanded && Layout.SheetContentBody.Width > 0
                ? Layout.SheetContentBody
                : Layout.MapViewport,
            _ => null
        };
    }

    /// <summary>引导邮件步：点击邮件区域即「已读」。</summary>
    public Rectangle? GetTutorialMailClickRect()
    {
        // Clickable only while the sheet shows a body with a positive width.
        if (!Layout.SheetExpanded || Layout.SheetContentBody.Width <= 0)
            return null;
        return Layout.SheetContentBody;
    }

    private Rectangle? ResolveBriefingOrSheet(DepartmentTab tab)
    {
        if (Layout.SheetExpanded && Layout.SheetContentBody.Width > 0)
            return Layout.SheetContentBody;
        return _bottomNav.GetHighlightRect(Layout, tab);
    }

    /// <summary>
    /// Returns the smallest rectangle covering every floor tab, or null when there are none; e.g.
    /// tabs at X 0 and X 60, each 50 wide with the same Y and height, union to X 0 with width 110.
    /// </summary>
    private static Rectangle? UnionFloorTabs(Rectangle[] tabs)
    {
        if (tabs.Length == 0)
            return null;
        var u = tabs[0];
        for (var i = 1; i < tabs.Length; i++)
            u = Rectangle.Union(u, tabs[i]);
        return u;
    }
}
