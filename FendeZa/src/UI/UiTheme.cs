/*
 * Shared layout sizes and colour palette for the UI. Pixel sizes are properties that run through
 * UiScale.S on every read, so they follow the current scale, while the colours are fixed readonly
 * values. The inset helpers differ between desktop and mobile only through GamePlatform.IsMobile;
 * the screen width they take is not read.
 */
using Microsoft.Xna.Framework;
using FendeZa.Platform;
using System;

namespace FendeZa.UI;

/// <summary>
/// 战术指挥终端风格设计系统。侧边栏导航、横向标签条、终端边框、状态色编码。
/// </summary>
public static class UiTheme
{
    // === 导航尺寸 ===
    public const int NavRows = 3;
    public const int NavCols = 4;

    public static int TopBarHeight => UiScale.S(44);

    /// <summary>桌面左侧导航宽度（移动端无固定侧栏，虚拟键盘输入时让指挥窗口越大越好）。</summary>
    public static int SidebarWidth => UiScale.S(360);

    /// <summary>桌面右侧状态面板宽度（与左栏对称，形成指挥舱布局）。</summary>
    public static int DesktopPanelWidth => UiScale.S(300);

    /// <summary>侧栏宽度只依赖屏幕宽度，永不依赖当前活动 UI —— 切换页面/输入法时布局绝不横向抖动。</summary>
    public static int GetSidebarWidth(int screenWidth)
        => GamePlatform.IsMobile ? 0 : SidebarWidth;

    /// <summary>任意网格（如选择列表）应避让的桌面左侧区宽（移动端为 0）。</summary>
    public static int GetDesktopLeftInset(int screenWidth)
        => GamePlatform.IsMobile ? 0 : DesktopPanelWidth;
    /// <summary>
    /// MapTopChromeReserve is defined as this same value, so changing the switcher height also
    /// moves anything that reserves space for the map's top chrome.
    /// </summary>
    public static int MapFloorSwitcherHeight => UiScale.S(44);
    public static int MapTopChromeReserve => MapFloorSwitcherHeight;
    public static int ContentPadding => UiScale.S(14);
    public static int ItemSpacing => UiScale.S(8);
    public static int CornerRadius => UiScale.S(6);
    public static int NavTabHeight => UiScale.S(34);
    public static int NavSectionPad => UiScale.S(10);
    public static int ContentHeaderHeight => UiScale.S(44);

    /// <summary>
    /// Adds two pads, NavRows tabs and the gaps between rows. At scale 1: 10 * 2 + 3 * 34 + 2 * 6 =
    /// 134.
    /// </summary>
    public static int NavSectionHeight
        => NavSectionPad * 2 + NavRows * NavTabHeight + (NavRows - 1) * UiScale.S(6);
    /// <summary>
    /// The Max keeps borders at least one pixel wide when scaling would shrink them to zero.
    /// </summary>
    public static int BorderThickness => Math.Max(1, UiScale.S(1));

    // === 底色 ===
    public static readonly Color BgDeep = new(10, 22, 40);
    /// <summary>
    /// Colours with a fourth component are translucent. These share BgDeep's opaque RGB and differ
    /// only in alpha.
    /// </summary>
    public static readonly Color BgSidebar = new(10, 22, 40, 210);
    public static readonly Color BgPanel = new(10, 22, 40, 200);
    public static readonly Color BgCard = new(14, 28, 48, 220);
    public static readonly Color BgCardHover = new(18, 36, 58, 230);
    public static readonly Color BgNavTab = new(12, 26, 44, 200);
    public static readonly Color BgNavActive = new(20, 48, 72, 230);

    // === 边框 ===
    public static readonly Color Border = new(40, 120, 140, 120);
    public static readonly Color BorderAccent = new(60, 200, 220, 200);
    public static readonly Color BorderSubtle = new(30, 80, 100, 80);
    public static readonly Color BorderGlow = new(80, 220, 240, 160);

    // === 文字层级 ===
    public static readonly Color TextPrimary = new(220, 232, 240);
    public static readonly Color TextSecondary = new(150, 175, 195);
    public static readonly Color TextMuted = new(90, 120, 140);
    public static readonly Color TextAccent = new(120, 220, 240);

    // === 强调色 ===
    public static readonly Color AccentBlue = new(58, 130, 210);
    public static readonly Color AccentCyan = new(60, 200, 220);
    public static readonly Color AccentGreen = new(72, 185, 118);
    public static readonly Color AccentAmber = new(220, 170, 55);
    public static readonly Color AccentRed = new(205, 85, 85);
    public static readonly Color AccentPurple = new(145, 125, 205);

    // === 系统栏 ===
    public static readonly Color StatusBarBg = new(10, 22, 40, 230);
    /// <summary>
    /// Same RGB as AccentCyan and BorderAccent, with its own alpha of 220.
    /// </summary>
    public static readonly Color NavAccentLine = new(60, 200, 220, 220);
}
