/*
 * Computes the rectangles for the left sidebar and the tab grid inside it for a given screen size.
 * Create nests them from top to bottom: the sidebar starts below the top bar and the nav section
 * sits at its top. The content area fills the rest and is split into a header and a body, both
 * inset by the content padding. On mobile, every rectangle is shifted into the safe area.
 */
using Microsoft.Xna.Framework;
using FendeZa.Platform;

namespace FendeZa.UI;

public readonly struct SidebarLayout
{
    public Rectangle Sidebar { get; init; }
    public Rectangle NavSection { get; init; }
    public Rectangle ContentArea { get; init; }
    public Rectangle ContentHeader { get; init; }
    public Rectangle ContentBody { get; init; }

    public static SidebarLayout Create(int screenWidth, int screenHeight)
    {
        var left = GamePlatform.IsMobile ? MobileSafeArea.Left : 0;
        var top = GamePlatform.IsMobile ? MobileSafeArea.Top : 0;
        var width = GamePlatform.IsMobile ? MobileSafeArea.ContentWidth(screenWidth) : screenWidth;
        var height = GamePlatform.IsMobile ? MobileSafeArea.ContentHeight(screenHeight) : screenHeight;
        // The sidebar width comes from the full screen width, not the safe-area width.
        var sidebarW = UiTheme.GetSidebarWidth(screenWidth);
        var sidebar = new Rectangle(left, top + UiTheme.TopBarHeight, sidebarW, height - UiTheme.TopBarHeight);
        var navSection = new Rectangle(sidebar.X + UiTheme.NavSectionPad, sidebar.Y + UiTheme.NavSectionPad,
            sidebar.Width - UiTheme.NavSectionPad * 2, UiTheme.NavSectionHeight - UiTheme.NavSectionPad);
        var contentY = sidebar.Y + UiTheme.NavSectionHeight;
        var contentArea = new Rectangle(sidebar.X, contentY, sidebar.Width, sidebar.Bottom - contentY);
        var header = new Rectangle(
            contentArea.X + UiTheme.ContentPadding,
            contentArea.Y + UiScale.S(8),
            contentArea.Width - UiTheme.ContentPadding * 2,
            UiTheme.ContentHeaderHeight - UiScale.S(8));
        var body = new Rectangle(
            contentArea.X + UiTheme.ContentPadding,
            header.Bottom + UiScale.S(4),
            contentArea.Width - UiTheme.ContentPadding * 2,
            contentArea.Bottom - header.Bottom - UiTheme.ContentPadding - UiScale.S(4));
        return new SidebarLayout { Sidebar = sidebar, NavSection = navSection, ContentArea = contentArea, ContentHeader = header, ContentBody = body };
    }

    public Rectangle GetNavTabRect(int index)
    {
        const int cols = 4;
        var row = index / cols;
        var col = index % cols;
        var gap = UiScale.S(6);
        // Tabs fill four columns using integer division. A 300-wide section with a gap of 6 gives
        // tabs 70 wide, and index 5 lands in row 1, column 1, at an x offset of 76.
        var tabWidth = (NavSection.Width - gap * (cols - 1)) / cols;
        return new Rectangle(
            NavSection.X + col * (tabWidth + gap),
            NavSection.Y + row * (UiTheme.NavTabHeight + gap),
            tabWidth,
            UiTheme.NavTabHeight);
    }
}
