/*
 * Computes the desktop screen's rectangles from the screen size and the current animated widths of
 * four retractable side panels. Compute stacks two panels on each side below the top bar and the
 * map's top chrome reserve. It then carves collapse handles, content areas and inner sections out
 * of those panels and returns them in an immutable struct. Instance helpers answer later queries
 * against the stored rectangles: nav tab cells, whether a point lies on any side panel, and the
 * map legend rectangle bounded by the right bottom panel. All sizes pass through UiScale.S, so
 * they follow the UI scale.
 */
using Microsoft.Xna.Framework;
using FendeZa.UI.Layout;

namespace FendeZa.UI.Desktop;

public readonly struct DesktopScreenLayout
{
    /// <summary>
    /// These are the two ends fed to RetractablePanel.CurrentWidth. A panel at ExpandT 1 gets the
    /// expanded width, and one at ExpandT 0 keeps the collapsed strip.
    /// </summary>
    public static int PanelExpandedWidth => UiScale.S(300);
    public static int PanelCollapsedStrip => UiScale.S(28);
    public static int HandleWidth => UiScale.S(14);
    public static int DockHeaderHeight => UiScale.S(22);

    // 左栏拆分比例（部门在上、详情在下）
    private const float LeftTopSplit = 0.58f;
    // 右栏拆分比例（简报在上、通讯在下）
    private const float RightTopSplit = 0.58f;

    public Rectangle TopBar { get; init; }
    public Rectangle MapViewport { get; init; }
    public Rectangle LeftTopPanel { get; init; }
    public Rectangle LeftBottomPanel { get; init; }
    public Rectangle RightTopPanel { get; init; }
    public Rectangle RightBottomPanel { get; init; }
    public Rectangle LeftTopHandle { get; init; }
    public Rectangle LeftBottomHandle { get; init; }
    public Rectangle RightTopHandle { get; init; }
    public Rectangle RightBottomHandle { get; init; }
    public Rectangle LeftTopContent { get; init; }
    public Rectangle LeftTopNavSection { get; init; }
    public Rectangle LeftTopContentHeader { get; init; }
    public Rectangle LeftTopContentBody { get; init; }
    public Rectangle LeftBottomContent { get; init; }
    public Rectangle LeftBottomBody { get; init; }
    public Rectangle RightTopContent { get; init; }
    public Rectangle RightBottomContent { get; init; }
    public Rectangle RightBottomMailContent { get; init; }
    public Rectangle RightBottomLogContent { get; init; }
    /// <summary>
    /// The wider of each side's two panel widths. For example, an expanded top at 300 and a
    /// collapsed bottom at 28 give an inset of 300, in unscaled units.
    /// </summary>
    public int LeftInset { get; init; }
    public int RightInset { get; init; }

    public static DesktopScreenLayout Compute(
        int screenWidth,
        int screenHeight,
        RetractablePanel leftTop,
        RetractablePanel leftBottom,
        RetractablePanel rightTop,
        RetractablePanel rightBottom)
    {
        var expandedW = PanelExpandedWidth;
        var collapsedW = PanelCollapsedStrip;
        var topBarH = UiTheme.TopBarHeight;
        var handleW = HandleWidth;
        var wLT = leftTop.CurrentWidth(expandedW, collapsedW);
        var wLB = leftBottom.CurrentWidth(expandedW, collapsedW);
        var wRT = rightTop.CurrentWidth(expandedW, collapsedW);
        var wRB = rightBottom.CurrentWidth(expandedW, collapsedW);
        // Each side takes the max of its two panels, because the two panels can be at different
        // points of their animations.
        var leftInset = Math.Max(wLT, wLB);
        var rightInset = Math.Max(wRT, wRB);

        var panelTop = topBarH;
        // Clamped to 1, so a window shorter than the top bar still gets a positive height instead
        // of zero or a negative one.
        var panelH = Math.Max(1, screenHeight - topBarH);

        var topBar = new Rectangle(0, 0, screenWidth, topBarH);
        // The map spans the full width under the top bar. The side panels are laid over it and do
        // not narrow it.
        var mapViewport = new Rectangle(0, panelTop, screenWidth, panelH);

        var mapTopReserve = UiTheme.MapTopChromeReserve;
        // The panel columns start below MapTopChromeReserve, which leaves that strip at the top of
        // the map uncovered by panels.
        var columnTop = panelTop + mapTopReserve;
        var columnH = Math.Max(1, panelH - mapTopReserve);
        // The top share is truncated and the bottom takes the remainder, so the two always add up
        // to columnH. For example, columnH 1001 gives a top of 580 and a bottom of 421.
        var leftTopH = (int)(columnH * LeftTopSplit);
        var leftBottomH = columnH - leftTopH;
        var rightTopH = (int)(columnH * RightTopSplit);
        var rightBottomH = columnH - rightTopH;

        var leftTopPanel = new Rectangle(0, columnTop, wLT, leftTopH);
        var leftBottomPanel = new Rectangle(0, columnTop + leftTopH, wLB, leftBottomH);
        // Right panels are anchored to the screen's right edge, so their X moves as their width
        // animates while their right edge stays fixed.
        var rightTopPanel = new Rectangle(
            screenWidth - wRT,
            columnTop,
            wRT,
            rightTopH);
        var rightBottomPanel = new Rectangle(
            screenWidth - wRB,
            columnTop + rightTopH,
            wRB,
            rightBottomH);

        // Handles run the full panel height on the inner edge: the right edge of the left panels
        // and the left edge of the right panels.
        var leftTopHandle = new Rectangle(
            leftTopPanel.Right - handleW,
            leftTopPanel.Y,
            handleW,
            leftTopPanel.Height);
        var leftBottomHandle = new Rectangle(
            leftBottomPanel.Right - handleW,
            leftBottomPanel.Y,
            handleW,
            leftBottomPanel.Height);
        var rightTopHandle = new Rectangle(
            rightTopPanel.X,
            rightTopPanel.Y,
            handleW,
            rightTopPanel.Height);
        var rightBottomHandle = new Rectangle(
            rightBottomPanel.X,
            rightBottomPanel.Y,
            handleW,
            rightBottomPanel.Height);

        var navH = UiTheme.NavSectionHeight;
        var contentHeaderH = UiTheme.ContentHeaderHeight;
        var pad = UiTheme.ContentPadding;
        var dockH = DockHeaderHeight;

        // Left top: nav + department content
        var leftTopContent = InsetPanel(leftTopPanel, handleW);
        // The nav row sits below the dock header plus half the padding and is inset by the padding
        // on both sides.
        var leftTopNav = new Rectangle(
            leftTopContent.X + pad,
            leftTopContent.Y + dockH + pad / 2,
            leftTopContent.Width - pad * 2,
            navH);
        // The body takes whatever height is left below the nav. It is clamped at 0, so a short
        // panel yields an empty body rather than a negative height.
        var leftTopBody = new Rectangle(
            leftTopContent.X,
            leftTopNav.Bottom + pad / 2,
            leftTopContent.Width,
            Math.Max(0, leftTopContent.Bottom - leftTopNav.Bottom - pad / 2));
        var leftTopHeader = new Rectangle(
            leftTopBody.X + pad,
            leftTopBody.Y,
            leftTopBody.Width - pad * 2,
            contentHeaderH);
        // The inner body starts under the content header and keeps the padding at its sides and
        // bottom. It is clamped at 0 like the body above.
        var leftTopBodyInner = new Rectangle(
            leftTopBody.X + pad,
            leftTopHeader.Bottom,
            leftTopBody.Width - pad * 2,
            Math.Max(0, leftTopBody.Bottom - leftTopHeader.Bottom - pad));

        // Left bottom: detail
        var leftBottomContent = InsetPanel(leftBottomPanel, handleW);
        // The detail body skips the dock header the same way as the nav row. Both sizes are
        // clamped, because a collapsed content column can be narrower than twice the padding.
        var leftBottomBodyInner = new Rectangle(
            leftBottomContent.X + pad,
            leftBottomContent.Y + dockH + pad / 2,
            Math.Max(0, leftBottomContent.Width - pad * 2),
            Math.Max(0, leftBottomContent.Height - dockH - pad));

        // Right: split mail / log
        var rightTopContent = InsetPanelRight(rightTopPanel, handleW);
        var rightBottomContent = InsetPanelRight(rightBottomPanel, handleW);
        // The right-side content areas keep the dock header offset and the padding, so
        // RightTopContent and RightBottomContent are already the usable interiors.
        rightTopContent = OffsetBelowDockHeader(rightTopContent, dockH, pad);
        rightBottomContent = OffsetBelowDockHeader(rightBottomContent, dockH, pad);
        var splitH = UiScale.S(1);
        // The mail area gets half of what remains after the divider, and the log area gets the
        // rest. For example, a height of 202 with a divider of 1 gives mail 100 and log 101.
        var mailH = Math.Max(0, (rightBottomContent.Height - splitH) / 2);
        var mailContent = new Rectangle(
            rightBottomContent.X,
            rightBottomContent.Y,
            rightBottomContent.Width,
            mailH);
        var logContent = new Rectangle(
            rightBottomContent.X,
            mailContent.Bottom + splitH,
            rightBottomContent.Width,
            Math.Max(0, rightBottomContent.Bottom - mailContent.Bottom - splitH));

        return new DesktopScreenLayout
        {
            TopBar = topBar,
            MapViewport = mapViewport,
            LeftTopPanel = leftTopPanel,
            LeftBottomPanel = leftBottomPanel,
            RightTopPanel = rightTopPanel,
            RightBottomPanel = rightBottomPanel,
            LeftTopHandle = leftTopHandle,
            LeftBottomHandle = leftBottomHandle,
            RightTopHandle = rightTopHandle,
            RightBottomHandle = rightBottomHandle,
            LeftTopContent = leftTopContent,
            LeftTopNavSection = leftTopNav,
            LeftTopContentHeader = leftTopHeader,
            LeftTopContentBody = leftTopBodyInner,
            LeftBottomContent = leftBottomContent,
            LeftBottomBody = leftBottomBodyInner,
            RightTopContent = rightTopContent,
            RightBottomContent = rightBottomContent,
            RightBottomMailContent = mailContent,
            RightBottomLogContent = logContent,
            LeftInset = leftInset,
            RightInset = rightInset
        };
    }

    /// <summary>
    /// Strips the handle width off the right side of the panel. A panel no wider than the handle is
    /// returned unchanged, so its content overlaps the handle.
    /// </summary>
    private static Rectangle InsetPanel(Rectangle panel, int handleW)
    {
        if (panel.Width <= handleW)
            return panel;
        return new Rectangle(panel.X, panel.Y, panel.Width - handleW, panel.Height);
    }

    /// <summary>
    /// The mirror of InsetPanel for right-side panels, removing the handle width from the left
    /// edge.
    /// </summary>
    private static Rectangle InsetPanelRight(Rectangle panel, int handleW)
    {
        if (panel.Width <= handleW)
            return panel;
        return new Rectangle(panel.X + handleW, panel.Y, panel.Width - handleW, panel.Height);
    }

    /// <summary>扣除侧栏 dock 标题条后的可用区域。</summary>
    private static Rectangle OffsetBelowDockHeader(Rectangle content, int dockHeader, int pad)
    {
        // The top moves down by the header plus half the padding, while the bottom edge stays put.
        // Height and width are clamped at 0.
        var y = content.Y + dockHeader + pad / 2;
        var h = Math.Max(0, content.Bottom - y);
        return new Rectangle(content.X + pad, y, Math.Max(0, content.Width - pad * 2), h);
    }

    /// <summary>
    /// Tabs fill a four-column grid with S(6) gaps, placed by index alone. For example, index 5
    /// falls in row 1, column 1, and each tab is a quarter of the nav width minus three gaps.
    /// </summary>
    public Rectangle GetNavTabRect(int index)
    {
        const int cols = 4;
        var tabW = (LeftTopNavSection.Width - (cols - 1) * UiScale.S(6)) / cols;
        var row = index / cols;
        var col = index % cols;
        var x = LeftTopNavSection.X + col * (tabW + UiScale.S(6));
        var y = LeftTopNavSection.Y + row * (UiTheme.NavTabHeight + UiScale.S(6));
        return new Rectangle(x, y, tabW, UiTheme.NavTabHeight);
    }

    /// <summary>
    /// Handles lie inside their panels, so a point on a handle or on a collapsed strip also counts
    /// as a hit.
    /// </summary>
    public bool ContainsPanelPoint(Point p) =>
        LeftTopPanel.Contains(p) || LeftBottomPanel.Contains(p) ||
        RightTopPanel.Contains(p) || RightBottomPanel.Contains(p);

    /// <summary>
    /// The right bottom panel's left X is passed along, so the legend placement can take the
    /// panel's current edge into account.
    /// </summary>
    public Rectangle GetMapLegendPanelRect(bool collapsed) =>
        MapLegendPanel.GetPanelRect(MapViewport, collapsed, RightBottomPanel.X);
}
