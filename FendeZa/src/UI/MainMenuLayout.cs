/*
 * Computes the main menu's centred button column and its surrounding panel, plus a two-row footer
 * anchored to the bottom edge, keeping the panel above the footer where the screen allows.
 * MainMenuMainLayout.Compute first gets the footer from MainMenuFooterLayout.Compute and uses its
 * TopY as the lower limit for the panel. It then stacks the buttons from top to bottom and gathers
 * every rectangle, footer included, into named regions. Those regions are published to
 * UiLayoutScope.Shared on every call and are also returned. Footer margins come from the mobile
 * safe-area insets on mobile and from fixed margins elsewhere.
 */
using System.Collections.Generic;
using FontStashSharp;
using FendeZa.Platform;
using FendeZa.UI.Layout;

namespace FendeZa.UI;

/// <summary>
/// Main menu panel + footer strip with exclusion-aware placement so the panel
/// never overlaps the footer buttons.
/// </summary>
public readonly struct MainMenuMainLayout
{
    public Microsoft.Xna.Framework.Rectangle Panel { get; init; }
    public Microsoft.Xna.Framework.Rectangle Campaign { get; init; }
    public Microsoft.Xna.Framework.Rectangle SinglePlayer { get; init; }
    public Microsoft.Xna.Framework.Rectangle Multiplayer { get; init; }
    public Microsoft.Xna.Framework.Rectangle DailyChallenge { get; init; }
    public Microsoft.Xna.Framework.Rectangle? ContinueGame { get; init; }
    public Microsoft.Xna.Framework.Rectangle Load { get; init; }
    public Microsoft.Xna.Framework.Rectangle Settings { get; init; }
    public Microsoft.Xna.Framework.Rectangle Quit { get; init; }
    public MainMenuFooterLayout Footer { get; init; }
    public Microsoft.Xna.Framework.Rectangle HeaderTitleArea { get; init; }
    public IReadOnlyList<LayoutRegion> Regions { get; init; }

    /// <summary>
    /// Every button and the Campaign label share the horizontal centre cx and width panelW. The
    /// panel is wider than them by UiScale.S(48).
    /// </summary>
    public static MainMenuMainLayout Compute(
        int screenWidth,
        int screenHeight,
        bool hasContinue,
        bool includeMultiplayer,
        SpriteFontBase? buttonFont = null)
    {
        var panelW = UiScale.S(280);
        // Each row takes the larger of the scaled base height and the font-based height, so a
        // taller font gives taller rows and a taller panel.
        var btnH = System.Math.Max(UiScale.S(44), UiText.ButtonHeight(buttonFont, 44));
        var btnGap = UiScale.S(12);
        var labelH = System.Math.Max(UiScale.S(32), UiText.ButtonHeight(buttonFont, 32));
        var cx = screenWidth / 2;

        // Five buttons are always present (Single, Daily, Load, Settings, Quit); Continue and
        // Multiplayer each add one. The label row is counted apart in innerH.
        var buttonCount = 5 + (hasContinue ? 1 : 0) + (includeMultiplayer ? 1 : 0);
        // Example at scale 1 with the base heights and all seven buttons: 32 + 12 + 7*44 + 6*12 =
        // 424.
        var innerH = labelH + btnGap + buttonCount * btnH + (buttonCount - 1) * btnGap;
        var panelOuterW = panelW + UiScale.S(48);
        var panelPad = UiScale.S(20);
        var footerPad = UiScale.S(20);
        var panelH = panelPad + innerH + footerPad;
        // Centres the panel on cx. Integer division drops the odd pixel when panelOuterW is odd.
        var panelX = cx - panelOuterW / 2;

        var bottomExcluded = MainMenuFooterLayout.Compute(screenWidth, screenHeight, buttonFont);
        var footerTop = bottomExcluded.TopY;
        var footerExcl = UiScale.S(16);

        // Despite its name, panelBottom is the y of the Single Player button. The Campaign label
        // and one gap sit above it at btnsTop, and panelPad above that is the panel top.
        // panelBottomAbs is the panel's real bottom edge.
        var panelBottom = screenHeight / 2 - UiScale.S(20);
        var btnsTop = panelBottom - labelH - btnGap;
        var panelY = btnsTop - panelPad;
        var panelBottomAbs = panelY + panelH;
        // If the panel bottom plus the footerExcl clearance reaches past the footer top,
        // everything moves up by the overlap. For example, if panelBottomAbs + footerExcl is 716
        // and footerTop is 680, shift is 36, and the panel then ends exactly footerExcl above the
        // footer.
        if (panelBottomAbs + footerExcl > footerTop)
        {
            var shift = panelBottomAbs + footerExcl - footerTop;
            panelBottom -= shift;
            btnsTop -= shift;
            panelY -= shift;
            panelBottomAbs -= shift;
        }

        // minTop equals the bottom edge of the header area built later (top screenHeight / 2 -
        // UiScale.S(160), height UiScale.S(90)). The panel top must sit UiScale.S(8) below it.
        var minTop = screenHeight / 2 - UiScale.S(160) + UiScale.S(90);
        if (panelY < minTop + UiScale.S(8))
        {
            var shiftDown = minTop + UiScale.S(8) - panelY;
            // Moving back down is allowed only if the footer clearance still holds afterwards.
            if (panelBottomAbs + shiftDown + footerExcl <= footerTop)
            {
                panelBottom += shiftDown;
                btnsTop += shiftDown;
                panelY += shiftDown;
            }
            else
            {
                // Otherwise the gap shrinks by UiScale.S(4), but never below UiScale.S(6), and the
                // heights are recomputed with the smaller gap.
                btnGap = System.Math.Max(UiScale.S(6), btnGap - UiScale.S(4));
                innerH = labelH + btnGap + buttonCount * btnH + (buttonCount - 1) * btnGap;
                panelH = panelPad + innerH + footerPad;

                var lowestTop = minTop + UiScale.S(8);
                var highestBottom = footerTop - footerExcl;
                // Centres the panel between lowestTop and highestBottom, but never above
                // lowestTop. For example, with 200 and 600 and panelH 300, panelY is (200 + 600 -
                // 300) / 2 = 250. With panelH 500, the midpoint 150 is raised to 200 and the panel
                // ends at 700, past highestBottom.
                panelY = System.Math.Max(lowestTop, (lowestTop + highestBottom - panelH) / 2);
                // Rebuilds the label and first-button positions from panelY with the same offsets
                // used in the first placement.
                btnsTop = panelY + panelPad;
                panelBottom = btnsTop + labelH + btnGap;
            }
        }

        var panel = new Microsoft.Xna.Framework.Rectangle(panelX, panelY, panelOuterW, panelH);
        var campaign = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, btnsTop, panelW, labelH);
        // Single Player sits directly at panelBottom. Later buttons follow at steps of btnH +
        // btnGap in this order: Multiplayer if included, Daily, Continue if present, Load,
        // Settings, Quit.
        var single = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, panelBottom, panelW, btnH);

        var y = panelBottom + btnH + btnGap;
        // When excluded, Multiplayer stays a default rectangle. Unlike ContinueGame it is not
        // nullable, so only the includeMultiplayer flag tells it apart, and no region is added for
        // it.
        Microsoft.Xna.Framework.Rectangle multiplayer = default;
        if (includeMultiplayer)
        {
            multiplayer = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, y, panelW, btnH);
            y += btnH + btnGap;
        }

        var daily = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, y, panelW, btnH);
        y += btnH + btnGap;

        Microsoft.Xna.Framework.Rectangle? cont = null;
        if (hasContinue)
        {
            cont = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, y, panelW, btnH);
            y += btnH + btnGap;
        }

        var load = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, y, panelW, btnH);
        y += btnH + btnGap;

        var settings = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, y, panelW, btnH);
        var quit = new Microsoft.Xna.Framework.Rectangle(cx - panelW / 2, y + btnH + btnGap, panelW, btnH);

        var footer = bottomExcluded;
        // The header spans the middle half of the screen width, from a quarter to three quarters.
        // Its bottom edge is the minTop limit used above.
        var mainHeader = new Microsoft.Xna.Framework.Rectangle(screenWidth / 4, screenHeight / 2 - UiScale.S(160), screenWidth / 2, UiScale.S(90));

        // The fixed entries come first. Multiplayer and Continue are appended only when present,
        // and the footer regions come last.
        var regions = new List<LayoutRegion>
        {
            new("main.panel", panel, LayoutRegionKind.Panel),
            new("main.campaign", campaign, LayoutRegionKind.Button),
            new("main.single", single, LayoutRegionKind.Button),
            new("main.daily", daily, LayoutRegionKind.Button),
            new("main.load", load, LayoutRegionKind.Button),
            new("main.settings", settings, LayoutRegionKind.Button),
            new("main.quit", quit, LayoutRegionKind.Button),
            new("main.header", mainHeader, LayoutRegionKind.Label),
        };
        if (includeMultiplayer)
            regions.Add(new LayoutRegion("main.multiplayer", multiplayer, LayoutRegionKind.Button));
        if (cont.HasValue)
            regions.Add(new LayoutRegion("main.continue", cont.Value, LayoutRegionKind.Button));
        regions.AddRange(footer.Regions);

        // Debug publish
        var scope = UiLayoutScope.Shared;
        // The scope receives the full list, footer regions included, on every Compute call.
        scope.Begin(new Microsoft.Xna.Framework.Rectangle(0, 0, screenWidth, screenHeight));
        scope.AddRange(regions);
        scope.End(true);

        return new MainMenuMainLayout
        {
            Panel = panel,
            Campaign = campaign,
            SinglePlayer = single,
            Multiplayer = multiplayer,
            DailyChallenge = daily,
            ContinueGame = cont,
            Load = load,
            Settings = settings,
            Quit = quit,
            Footer = footer,
            HeaderTitleArea = mainHeader,
            Regions = regions,
        };
    }
}

/// <summary>
/// Holds the footer button rectangles plus TopY, the y of the upper row, which
/// MainMenuMainLayout.Compute uses as the lower limit for the panel.
/// </summary>
public readonly struct MainMenuFooterLayout
{
    public Microsoft.Xna.Framework.Rectangle Changelog { get; init; }
    public Microsoft.Xna.Framework.Rectangle Timeline { get; init; }
    public Microsoft.Xna.Framework.Rectangle Account { get; init; }
    public Microsoft.Xna.Framework.Rectangle SaveLibrary { get; init; }
    public Microsoft.Xna.Framework.Rectangle CloudSaves { get; init; }
    public Microsoft.Xna.Framework.Rectangle ImportExport { get; init; }
    public Microsoft.Xna.Framework.Rectangle Replays { get; init; }
    public int TopY { get; init; }
    public IReadOnlyList<LayoutRegion> Regions { get; init; }

    /// <summary>
    /// Bottom row: Changelog, Timeline (left) and Account (right); the row above holds the save/replay buttons.
    /// Desktop uses screen-edge margins; mobile uses the safe-area bottom (Android gesture bar).
    /// </summary>
    public static MainMenuFooterLayout Compute(
        int screenWidth,
        int screenHeight,
        SpriteFontBase? buttonFont = null)
    {
        // On mobile each margin is the safe-area inset plus UiScale.S(12). On desktop the sides
        // use UiScale.S(24) and the bottom uses UiScale.S(16).
        var left0 = GamePlatform.IsMobile ? MobileSafeArea.Left + UiScale.S(12) : UiScale.S(24);
        var right0 = GamePlatform.IsMobile ? MobileSafeArea.Right + UiScale.S(12) : UiScale.S(24);
        var bottom0 = GamePlatform.IsMobile ? MobileSafeArea.Bottom + UiScale.S(12) : UiScale.S(16);
        var h = System.Math.Max(UiScale.S(32), UiText.ButtonHeight(buttonFont, 32));
        var rowGap = UiScale.S(10);
        var gap = UiScale.S(8);

        // Rows are measured up from the bottom: the lower row ends bottom0 above the screen edge,
        // and the upper row sits one button height plus rowGap above it.
        var bottomRow = screenHeight - bottom0 - h;
        var topRow = bottomRow - h - rowGap;

        // Bottom row: Changelog, Timeline (left) + Account (right, aligned right)
        var w1 = UiScale.S(120);
        var w2 = UiScale.S(132);
        var left1 = new Microsoft.Xna.Framework.Rectangle(left0, bottomRow, w1, h);
        var left2 = new Microsoft.Xna.Framework.Rectangle(left1.Right + gap, bottomRow, w2, h);
        var wAccount = UiScale.S(140);
        // Account is right-aligned: its right edge sits right0 in from the screen's right edge, on
        // the same row as Changelog and Timeline.
        var accountRect = new Microsoft.Xna.Framework.Rectangle(screenWidth - right0 - wAccount, bottomRow, wAccount, h);

        // Top row: Save library, Cloud, Import/Export, Replays — anchored left.
        var w3 = UiScale.S(96);
        var w4 = UiScale.S(96);
        var w5 = UiScale.S(116);
        var w6 = UiScale.S(96);
        var left3 = new Microsoft.Xna.Framework.Rectangle(left0, topRow, w3, h);
        var left4 = new Microsoft.Xna.Framework.Rectangle(left3.Right + gap, topRow, w4, h);
        var left5 = new Microsoft.Xna.Framework.Rectangle(left4.Right + gap, topRow, w5, h);
        var left6 = new Microsoft.Xna.Framework.Rectangle(left5.Right + gap, topRow, w6, h);
        if (left6.Right + gap > accountRect.X)
        {
            var nudge = System.Math.Min(left6.Right + gap - accountRect.X, System.Math.Max(0, left3.X - left0));
            if (nudge > 0)
            {
                left3 = new Microsoft.Xna.Framework.Rectangle(left3.X - nudge, left3.Y, left3.Width, left3.Height);
                left4 = new Microsoft.Xna.Framework.Rectangle(left4.X - nudge, left4.Y, left4.Width, left4.Height);
                left5 = new Microsoft.Xna.Framework.Rectangle(left5.X - nudge, left5.Y, left5.Width, left5.Height);
                left6 = new Microsoft.Xna.Framework.Rectangle(left6.X - nudge, left6.Y, left6.Width, left6.Height);
            }
        }

        // Regions list the bottom row (Changelog, Timeline, Account) before the top row, and every
        // entry is a Button.
        var regions = new[]
        {
            new LayoutRegion("footer.changelog", left1, LayoutRegionKind.Button, false),
            new LayoutRegion("footer.timeline", left2, LayoutRegionKind.Button, false),
            new LayoutRegion("footer.account", accountRect, LayoutRegionKind.Button, false),
            new LayoutRegion("footer.saveLibrary", left3, LayoutRegionKind.Button, false),
            new LayoutRegion("footer.cloud", left4, LayoutRegionKind.Button, false),
            new LayoutRegion("footer.importExport", left5, LayoutRegionKind.Button, false),
            new LayoutRegion("footer.replays", left6, LayoutRegionKind.Button, false),
        };

        return new MainMenuFooterLayout
        {
            Changelog = left1,
            Timeline = left2,
            Account = accountRect,
            SaveLibrary = left3,
            CloudSaves = left4,
            ImportExport = left5,
            Replays = left6,
            TopY = topRow,
            Regions = regions,
        };
    }
}
