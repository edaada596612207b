/*
 * Static helpers that place mobile UI pieces. The viewport, pause and time-scale rectangles and
 * the chrome hit test each rebuild a full MobileScreenLayout with the same fixed arguments, so
 * they agree with one another. The tab, legend and hint rectangles are offsets from a map
 * rectangle passed in by the caller.
 */
using Microsoft.Xna.Framework;
using FendeZa.Platform;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

/// <summary>移动端布局辅助。UI 统一由 <see cref="MobileScreenLayout"/> 接管。</summary>
public static class MobileLayout
{
    public static bool SidebarExpanded { get; set; }

    /// <summary>
    /// Depends only on the platform; screenWidth is not read.
    /// </summary>
    public static bool UseCollapsedSidebar(int screenWidth) => GamePlatform.IsMobile;

    /// <summary>移动端底栏导航替代左侧栏；桌面仍显示侧栏。</summary>
    public static int EffectiveSidebarWidth(int screenWidth)
        => GamePlatform.IsMobile ? 0 : UiTheme.SidebarWidth;

    public static Rectangle GetContentRect(int screenWidth, int screenHeight)
        => MobileSafeArea.GetContentRect(screenWidth, screenHeight);

    public static Rectangle GetMapViewport(int screenWidth, int screenHeight)
        => MobileScreenLayout.Compute(screenWidth, screenHeight, false, MobileBottomSheet.DefaultHeightRatio, true).MapViewport;

    public static Rectangle[] GetFloorTabRects(Rectangle mapRect)
    {
        int tabW = UiScale.S(58);
        int tabH = UiScale.S(28);
        int gap = UiScale.S(6);
        int x = mapRect.X + UiScale.S(8);
        int y = mapRect.Y + UiScale.S(8);
        var rects = new Rectangle[3];
        // Three tabs in a row from the map's top-left corner; with S returning its input, they
        // start at x offsets 8, 72 and 136.
        for (int i = 0; i < 3; i++)
            rects[i] = new Rectangle(x + i * (tabW + gap), y, tabW, tabH);
        return rects;
    }

    public static Rectangle GetLegendPanelRect(Rectangle mapRect, bool collapsed)
    {
        int panelW = UiScale.S(152);
        // Anchored to the map's bottom-left. Collapsing changes only the height (30 versus 128),
        // so the top edge moves down while the bottom edge stays put.
        int panelH = UiScale.S(collapsed ? 30 : 128);
        int inset = UiScale.S(10);
        return new Rectangle(
            mapRect.X + inset,
            mapRect.Bottom - panelH - inset - UiScale.S(8),
            panelW,
            panelH);
    }

    public static Rectangle GetMapHintRect(Rectangle mapRect)
        => new(
            mapRect.X + (mapRect.Width / 2) - UiScale.S(160),
            mapRect.Bottom - UiScale.S(18),
            UiScale.S(320),
            UiScale.S(18));

    public static Rectangle GetPauseButton(int screenWidth, int screenHeight)
        => MobileScreenLayout.Compute(screenWidth, screenHeight, false, MobileBottomSheet.DefaultHeightRatio, true).PauseButton;

    public static Rectangle[] GetTimeScaleButtons(int screenWidth, int screenHeight)
        => MobileScreenLayout.Compute(screenWidth, screenHeight, false, MobileBottomSheet.DefaultHeightRatio, true).TimeScaleButtons;

    public static bool IsFloatingChrome(Point point, int screenWidth, int screenHeight)
    {
        // The layout is recomputed on every call, and the method returns true when the point is
        // over map chrome or the bottom navigation bar.
        var layout = MobileScreenLayout.Compute(screenWidth, screenHeight, false, MobileBottomSheet.DefaultHeightRatio, true);
        return layout.IsMapChrome(point) || layout.IsBottomNav(point);
    }
}
