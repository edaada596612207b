/*
 * Builds every rectangle of the mobile map screen from the screen size, the sheet state and the
 * legend's collapsed flag, and answers hit queries so input can be routed to the chrome, the sheet
 * or the map. Compute works from the outside in. It starts with the safe-area content rect, then
 * places the top bar with exit and save buttons at its right and the bottom nav. An expanded sheet
 * sits on the nav, and the map fills the gap between the top bar and the sheet or nav. Overlays
 * are then positioned from the map's edges. Every size passes through UiScale.S.
 */
using Microsoft.Xna.Framework;
using System.Linq;

namespace FendeZa.UI.Mobile;

public readonly struct MobileScreenLayout
{
    /// <summary>
    /// These are recomputed on each access, so they follow any change of UI scale.
    /// </summary>
    public static int BottomNavHeight => UiScale.S(64);
    public static int MinTouchTarget => UiScale.S(44);
    public static int SheetHeaderHeight => UiScale.S(40);

    public Rectangle ContentArea { get; init; }
    public Rectangle TopBar { get; init; }
    public Rectangle QuickSaveButton { get; init; }
    public Rectangle ExitButton { get; init; }
    public Rectangle MapViewport { get; init; }
    public Rectangle BottomNav { get; init; }
    public Rectangle BottomSheet { get; init; }
    public Rectangle SheetHeader { get; init; }
    public Rectangle SheetContentBody { get; init; }
    public Rectangle MapHint { get; init; }
    public Rectangle LegendPanel { get; init; }
    public Rectangle PauseButton { get; init; }
    public Rectangle RotateButton { get; init; }
    public Rectangle[] TimeScaleButtons { get; init; }
    public Rectangle[] FloorTabs { get; init; }
    public int CassieBannerY { get; init; }
    public float SheetHeightRatio { get; init; }
    public bool SheetExpanded { get; init; }

    public static MobileScreenLayout Compute(int screenWidth, int screenHeight, bool sheetExpanded, float sheetHeightRatio, bool legendCollapsed)
    {
        var content = MobileSafeArea.GetContentRect(screenWidth, screenHeight);
        var topBar = new Rectangle(content.X, content.Y, content.Width, UiTheme.TopBarHeight);

        // 右上角紧凑的「退出 + 存档」按钮一行
        int exitBtnH = System.Math.Min(topBar.Height - UiScale.S(8), MinTouchTarget);
        int topBtnW = UiScale.S(54);
        int topBtnGap = UiScale.S(6);
        int topBtnEdge = UiScale.S(8);
        // The exit button sits 8 px from the bar's right edge and is centred vertically. Its
        // height is the smaller of the bar height minus 8 and the minimum touch target.
        var exitBtn = new Rectangle(topBar.Right - topBtnEdge - topBtnW,
            topBar.Y + (topBar.Height - exitBtnH) / 2, topBtnW, exitBtnH);
        // The save button shares the exit button's row, 6 px to its left.
        var saveBtn = new Rectangle(exitBtn.X - topBtnGap - topBtnW, exitBtn.Y, topBtnW, exitBtnH);
        var nav = new Rectangle(content.X, content.Bottom - BottomNavHeight, content.Width, BottomNavHeight);

        // This is the height left above the nav, kept at least 1 so the sheet maths never works on
        // zero or a negative value.
        int navBudget = System.Math.Max(1, content.Height - BottomNavHeight);
        int mapTop = topBar.Bottom;
        Rectangle sheet = default;
        Rectangle sheetHeader = default;
        Rectangle sheetBody = default;
        int sheetY;
        if (sheetExpanded)
        {
            // The sheet height is the ratio of the space above the nav, kept between 180 px and
            // 85% of that space, the 85% cap winning when it is smaller. For example, with 800 px
            // of space and a 0.5 ratio it is 400 px.
            int sheetMaxH = (int)(navBudget * 0.85f);
            int sheetH = System.Math.Clamp((int)(navBudget * sheetHeightRatio), System.Math.Min(UiScale.S(180), sheetMaxH), sheetMaxH);
            // The sheet rests directly on top of the nav bar.
            sheetY = content.Bottom - BottomNavHeight - sheetH;
            sheet = new Rectangle(content.X, sheetY, content.Width, sheetH);
            sheetHeader = new Rectangle(sheet.X, sheet.Y, sheet.Width, SheetHeaderHeight);
            // The body is inset by the content padding on both sides. It starts 4 px below the
            // header and ends padding + 8 px above the sheet bottom.
            sheetBody = new Rectangle(sheet.X + UiTheme.ContentPadding, sheetHeader.Bottom + UiScale.S(4),
                sheet.Width - UiTheme.ContentPadding * 2, sheet.Bottom - sheetHeader.Bottom - UiTheme.ContentPadding - UiScale.S(8));
        }
        else
        {
            // With the sheet collapsed, the map reaches down to the nav. The sheet rectangles stay
            // empty defaults, which is why the sheet hit tests also check SheetExpanded.
            sheetY = nav.Top;
        }

        // The map keeps a height of at least 1 even if the sheet's top meets the top bar.
        var map = new Rectangle(content.X, mapTop, content.Width, System.Math.Max(1, sheetY - mapTop));

        int tabH = UiScale.S(28);
        int tabW = UiScale.S(58);
        int tabGap = UiScale.S(6);
        int tabX = map.X + MobileSafeArea.ChromeLeftPadding(8);
        int tabY = map.Y + UiScale.S(8);
        var floorTabs = new Rectangle[3];
        // The three tabs run left to right, 64 px apart at a scale of 1 (58 wide plus a 6 px gap).
        for (int i = 0; i < 3; i++)
            floorTabs[i] = new Rectangle(tabX + i * (tabW + tabGap), tabY, tabW, tabH);

        // The legend is 30 px tall collapsed and 128 px expanded, so the layout must be recomputed
        // when the flag changes.
        int legendH = UiScale.S(legendCollapsed ? 30 : 128);
        int legendW = UiScale.S(152);
        // 在 Nav 条上方再多留一档距离，避免图例和底部按钮视觉相压。
        int legendMargin = UiScale.S(10);
        var legendX = map.X + System.Math.Max(legendMargin, MobileSafeArea.ChromeLeftPadding(10));
        // The legend's bottom sits 18 px above the map bottom (a 10 px margin plus 8).
        var legendY = map.Bottom - legendH - legendMargin - UiScale.S(8);
        var legend = new Rectangle(legendX, legendY, legendW, legendH);

        int floatSize = MinTouchTarget;
        int floatMargin = UiScale.S(10);
        // Pause is a touch-target square inset 10 px from the map's bottom-right corner. Rotate
        // sits directly above it with a 6 px gap.
        var pause = new Rectangle(map.Right - floatMargin - floatSize, map.Bottom - floatMargin - floatSize, floatSize, floatSize);
        var rotate = new Rectangle(pause.X, pause.Y - floatSize - UiScale.S(6), floatSize, floatSize);

        // 横向防重叠：如果图例右边缘超过了 Pause 按钮左缘
        // 把图例左移到按钮左侧一定距离。
        int legendRightBudget = pause.X - UiScale.S(12);
        // When the legend would reach within 12 px of the pause button, it is shifted left to end
        // exactly there.
        if (legend.Right > legendRightBudget)
        {
            legend = new Rectangle(legendRightBudget - legendW, legend.Y, legendW, legendH);
        }

        int timeScaleW = UiScale.S(40);
        int timeScaleH = UiScale.S(36);
        int timeScaleGap = UiScale.S(6);
        // The speed buttons are centred vertically on the pause button.
        var timeScaleY = pause.Y + (pause.Height - timeScaleH) / 2;
        int timeScaleTotalW = 3 * timeScaleW + 2 * timeScaleGap;

        // 时间倍速按钮：紧贴 Pause 按钮左侧，但不越过左边距
        int timeScaleX = System.Math.Max(map.X + MobileSafeArea.ChromeLeftPadding(10), pause.X - timeScaleGap - timeScaleTotalW);
        var timeScales = new Rectangle[3];
        for (int i = 0; i < 3; i++)
            timeScales[i] = new Rectangle(timeScaleX + i * (timeScaleW + timeScaleGap), timeScaleY, timeScaleW, timeScaleH);

        // The hint is 320 px wide, centred horizontally, and fills the bottom 18 px of the map.
        var mapHint = new Rectangle(map.X + map.Width / 2 - UiScale.S(160), map.Bottom - UiScale.S(18), UiScale.S(320), UiScale.S(18));

        // The banner starts 44 px below the map top, the height of the strip DrawFloorTabs draws
        // behind the tabs.
        int cassieY = map.Y + UiScale.S(44);

        return new MobileScreenLayout
        {
            ContentArea = content,
            TopBar = topBar,
            QuickSaveButton = saveBtn,
            ExitButton = exitBtn,
            MapViewport = map,
            BottomNav = nav,
            BottomSheet = sheet,
            SheetHeader = sheetHeader,
            SheetContentBody = sheetBody,
            MapHint = mapHint,
            LegendPanel = legend,
            PauseButton = pause,
            RotateButton = rotate,
            TimeScaleButtons = timeScales,
            FloorTabs = floorTabs,
            CassieBannerY = cassieY,
            SheetHeightRatio = sheetHeightRatio,
            SheetExpanded = sheetExpanded
        };
    }

    public bool IsTopBarChrome(Point p) => TopBar.Contains(p);

    public bool IsMapChrome(Point p)
    {
        // These rectangles cover the overlays drawn on the map, so touches on them are kept from
        // panning or selecting on the map.
        if (PauseButton.Contains(p) || RotateButton.Contains(p)) return true;
        if (TimeScaleButtons.Any(r => r.Contains(p))) return true;
        if (FloorTabs.Any(r => r.Contains(p))) return true;
        if (LegendPanel.Contains(p)) return true;
        return false;
    }

    public bool IsBottomNav(Point p) => BottomNav.Contains(p);

    public bool IsBottomSheet(Point p) => SheetExpanded && BottomSheet.Contains(p);

    /// <summary>内容区滚动（不含标签栏与拖拽把手）。</summary>
    public bool IsSheetContentBody(Point p) => SheetExpanded && SheetContentBody.Contains(p);

    /// <summary>拖拽把手热区（Sheet 顶部 24px）。</summary>
    public Rectangle GetSheetDragHandleRect()
    {
        // The handle is the top 24 px of the expanded sheet. It is empty when the sheet is
        // collapsed.
        if (!SheetExpanded) return Rectangle.Empty;
        return new Rectangle(BottomSheet.X, BottomSheet.Y, BottomSheet.Width, UiScale.S(24));
    }

    public bool IsMapInteractive(Point p)
    {
        // When Sheet covers bottom half, ignore touches in the Sheet area
        if (!MapViewport.Contains(p) || IsMapChrome(p)) return false;
        if (SheetExpanded && BottomSheet.Contains(p)) return false;
        return true;
    }
}
