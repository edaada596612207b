/*
 * Builds flat lists of named layout regions from desktop and mobile screen layout values, and can
 * push such a list into the shared layout scope. CollectDesktop starts from the top bar's own
 * regions and appends the map, four side panels and their four handles. CollectMobile lists the
 * fixed bars, buttons and panels, adds the sheet regions only while the sheet is expanded, then
 * adds one region per floor tab and per time-scale button. Publish is separate from both
 * collectors, so the caller decides whether a collected list reaches the shared scope.
 */
using System.Collections.Generic;
using FendeZa.UI.Desktop;
using FendeZa.UI.Layout;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

/// <summary>
/// Converts layout metric structs into <see cref="LayoutRegion"/> lists and optionally
/// publishes them into <see cref="UiLayoutScope.Shared"/> for debug / unified queries.
/// Metric structs remain the authoritative bounds source.
/// </summary>
public static class HudLayoutRegistry
{
    /// <summary>
    /// The result holds topBar.Regions first, then the nine screen regions in the order written.
    /// The collection initializer adds to a new list built from those regions, so topBar.Regions
    /// itself gains no entries.
    /// </summary>
    public static IReadOnlyList<LayoutRegion> CollectDesktop(DesktopScreenLayout screen, DesktopTopBarLayout topBar)
    {
        return new List<LayoutRegion>(topBar.Regions)
        {
            new LayoutRegion("desktop.map", screen.MapViewport, LayoutRegionKind.Panel, true),
            new LayoutRegion("desktop.leftTop", screen.LeftTopPanel, LayoutRegionKind.Panel, true),
            new LayoutRegion("desktop.leftBottom", screen.LeftBottomPanel, LayoutRegionKind.Panel, true),
            new LayoutRegion("desktop.rightTop", screen.RightTopPanel, LayoutRegionKind.Panel, true),
            new LayoutRegion("desktop.rightBottom", screen.RightBottomPanel, LayoutRegionKind.Panel, true),
            new LayoutRegion("desktop.handle.lt", screen.LeftTopHandle, LayoutRegionKind.Chrome, false),
            new LayoutRegion("desktop.handle.lb", screen.LeftBottomHandle, LayoutRegionKind.Chrome, false),
            new LayoutRegion("desktop.handle.rt", screen.RightTopHandle, LayoutRegionKind.Chrome, false),
            new LayoutRegion("desktop.handle.rb", screen.RightBottomHandle, LayoutRegionKind.Chrome, false),
        };
    }

    public static IReadOnlyList<LayoutRegion> CollectMobile(MobileScreenLayout layout)
    {
        var regions = new List<LayoutRegion>
        {
            new LayoutRegion("mobile.topBar", layout.TopBar, LayoutRegionKind.Panel, true),
            new LayoutRegion("mobile.quickSave", layout.QuickSaveButton, LayoutRegionKind.Chrome, false),
            new LayoutRegion("mobile.exit", layout.ExitButton, LayoutRegionKind.Chrome, false),
            new LayoutRegion("mobile.map", layout.MapViewport, LayoutRegionKind.Panel, true),
            new LayoutRegion("mobile.bottomNav", layout.BottomNav, LayoutRegionKind.Chrome, false),
            new LayoutRegion("mobile.legend", layout.LegendPanel, LayoutRegionKind.Chrome, false),
            new LayoutRegion("mobile.pause", layout.PauseButton, LayoutRegionKind.Chrome, false),
            new LayoutRegion("mobile.rotate", layout.RotateButton, LayoutRegionKind.Chrome, false),
        };

        // The sheet and its header are added only when SheetExpanded is true, so a collapsed sheet
        // contributes no region at all, rather than an empty one.
        if (layout.SheetExpanded)
        {
            regions.Add(new LayoutRegion("mobile.sheet", layout.BottomSheet, LayoutRegionKind.Panel, true));
            regions.Add(new LayoutRegion("mobile.sheetHeader", layout.SheetHeader, LayoutRegionKind.Chrome, true));
        }

        // Each id carries its array index; for example, three floor tabs give mobile.floor.0,
        // mobile.floor.1 and mobile.floor.2. An empty array adds nothing.
        for (var i = 0; i < layout.FloorTabs.Length; i++)
            regions.Add(new LayoutRegion($"mobile.floor.{i}", layout.FloorTabs[i], LayoutRegionKind.Chrome, false));

        for (var i = 0; i < layout.TimeScaleButtons.Length; i++)
            regions.Add(new LayoutRegion($"mobile.timescale.{i}", layout.TimeScaleButtons[i], LayoutRegionKind.Chrome, false));

        return regions;
    }

    /// <summary>
    /// Calls Begin with a rectangle at the origin sized to the given screen, then AddRange, then
    /// End(true), always in that order. MainMenuMainLayout.Compute uses the same sequence.
    /// </summary>
    public static void Publish(IReadOnlyList<LayoutRegion> regions, int screenWidth, int screenHeight)
    {
        var scope = UiLayoutScope.Shared;
        scope.Begin(new Microsoft.Xna.Framework.Rectangle(0, 0, screenWidth, screenHeight));
        scope.AddRange(regions);
        scope.End(true);
    }
}
