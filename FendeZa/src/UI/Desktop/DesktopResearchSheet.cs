/*
 * Holds the open flag and height ratio of a drawer that rises from the bottom of the map viewport.
 * Each frame, Compute turns them into a DesktopResearchSheetLayout. That same value is passed to
 * DrawChrome, HandleDragResize, HandleCloseClick and ContainsPoint, so drawing and hit tests share
 * one set of rectangles. A drag changes the ratio, which takes effect only at the next Compute.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.UI.Layout;

namespace FendeZa.UI.Desktop;

/// <summary>
/// 科研抽屉：沿地图视口底部上推，可拖拽调整高度，地图仍留在底层。
/// </summary>
public sealed class DesktopResearchSheet
{
    /// <summary>
    /// These are fractions of the map viewport height, and drags clamp the ratio between the
    /// minimum and maximum.
    /// </summary>
    public const float MaxHeightRatio = 0.85f;
    public const float MinHeightRatio = 0.35f;
    public const float DefaultHeightRatio = 0.55f;

    public float HeightRatio { get; private set; } = DefaultHeightRatio;

    public bool IsOpen { get; private set; }

    public void Open() => IsOpen = true;

    public void Close()
    {
        IsOpen = false;
        // Reopening starts at the default height, whatever height the last drag left.
        HeightRatio = DefaultHeightRatio;
    }

    public DesktopResearchSheetLayout Compute(DesktopScreenLayout layout) =>
        DesktopResearchSheetLayout.FromMapViewport(layout.MapViewport, HeightRatio, IsOpen);

    public void DrawChrome(UiRenderer ui, SpriteBatch sb, FontSet fonts, DesktopResearchSheetLayout sheet, UiHitTest hit)
    {
        if (!sheet.IsVisible)
            return;

        ui.Fill(sb, sheet.BackdropDim, new Color(0, 0, 0, 60));
        ui.DrawPanel(sb, sheet.Sheet, UiTheme.BgSidebar, false, true);
        ui.Fill(sb, new Rectangle(sheet.Sheet.X, sheet.Sheet.Y, sheet.Sheet.Width, 1), UiTheme.BorderAccent);

        int handleW = UiScale.S(56);
        int handleH = UiScale.S(5);
        // The drawn grip is a 5-unit bar placed 8 units below the top, inside the taller 16-unit
        // DragHandle strip that takes the drags.
        var handle = new Rectangle(
            sheet.Sheet.X + (sheet.Sheet.Width - handleW) / 2,
            sheet.Sheet.Y + UiScale.S(8),
            handleW,
            handleH);
        ui.FillRounded(sb, handle, UiTheme.TextMuted, -1, true);

        // If neither font is loaded the title is skipped, and the rest still draws.
        var title = fonts.Small ?? fonts.Primary;
        if (title != null)
        {
            title.DrawText(sb, "科研 · 开发路线图", new Vector2(sheet.Header.X + UiScale.S(12), sheet.Header.Y + UiScale.S(14)), UiTheme.TextAccent);
        }

        var closeBtn = sheet.CloseButton;
        ui.DrawButton(sb, fonts, closeBtn, "✕", hit.Hover(closeBtn), false, true, UiTheme.BgNavTab);
    }

    public bool HandleDragResize(DesktopResearchSheetLayout sheet, MouseState mouse, MouseState prevMouse)
    {
        if (!sheet.IsVisible)
            return false;

        var handle = sheet.DragHandle;
        // The previous position counts too, so a drag continues in the frame where a fast pointer
        // leaves the strip.
        var inHandle = handle.Contains(mouse.Position) || handle.Contains(prevMouse.Position);
        if (!inHandle)
            return false;

        // Unless the button is held in both frames nothing is dragged, but a fresh press inside
        // the strip still returns true so the handle claims it.
        if (mouse.LeftButton != ButtonState.Pressed || prevMouse.LeftButton != ButtonState.Pressed)
            return mouse.LeftButton == ButtonState.Pressed && handle.Contains(mouse.Position);

        int deltaY = mouse.Y - prevMouse.Y;
        // Upward movement gives a negative deltaY and raises the ratio: on an 800-pixel viewport,
        // 40 pixels up turns 0.55 into 0.60, and the result is clamped to 0.35–0.85.
        if (deltaY == 0)
            return true;

        // 上推高度：拖向上增加抽屉高度
        HeightRatio = MathHelper.Clamp(
            HeightRatio - deltaY / (float)Math.Max(1, sheet.MapViewport.Height),
            MinHeightRatio,
            MaxHeightRatio);
        return true;
    }

    public bool HandleCloseClick(DesktopResearchSheetLayout sheet, UiHitTest hit)
    {
        if (!sheet.IsVisible)
            return false;
        if (!hit.Click(sheet.CloseButton))
            return false;
        Close();
        return true;
    }

    public bool ContainsPoint(Point p, DesktopResearchSheetLayout sheet) =>
        sheet.IsVisible && sheet.Sheet.Contains(p);
}

/// <summary>
/// Holds the drawer rectangles for one frame; when IsVisible is false, only MapViewport is set.
/// </summary>
public readonly struct DesktopResearchSheetLayout
{
    public bool IsVisible { get; init; }

    /// <summary>抽屉覆盖的地图视口</summary>
    public Rectangle MapViewport { get; init; }

    /// <summary>对地图半透明压暗的区域</summary>
    public Rectangle BackdropDim { get; init; }

    public Rectangle Sheet { get; init; }
    public Rectangle Header { get; init; }
    public Rectangle ContentBody { get; init; }
    public Rectangle DragHandle { get; init; }
    public Rectangle CloseButton { get; init; }

    public static DesktopResearchSheetLayout FromMapViewport(Rectangle map, float heightRatio, bool isOpen)
    {
        if (!isOpen || map.Width <= 0 || map.Height <= 0)
            return new DesktopResearchSheetLayout { IsVisible = false, MapViewport = map };

        // Height is the ratio of the viewport but at least S(120): 800 at 0.55 gives 440 when
        // S(120) is smaller, and the sheet's top then sits 440 above map.Bottom.
        int sheetH = Math.Max(UiScale.S(120), (int)(map.Height * heightRatio));
        var sheet = new Rectangle(map.X, map.Bottom - sheetH, map.Width, sheetH);

        int header = UiScale.S(44);
        int pad = UiScale.S(8);
        var h = new Rectangle(sheet.X + pad, sheet.Y + UiScale.S(20), Math.Max(0, sheet.Width - pad * 2), header);
        // Max(0, …) keeps the header and body from getting negative sizes on a narrow or short
        // sheet.
        var body = new Rectangle(sheet.X + pad, h.Bottom + pad / 2, Math.Max(0, sheet.Width - pad * 2), Math.Max(0, sheet.Bottom - h.Bottom - pad));

        int handleW = UiScale.S(56);
        var drag = new Rectangle(sheet.X + (sheet.Width - handleW) / 2, sheet.Y + UiScale.S(4), handleW, UiScale.S(16));

        int closeSize = UiScale.S(28);
        var close = new Rectangle(h.Right - closeSize, h.Y + (h.Height - closeSize) / 2, closeSize, closeSize);

        return new DesktopResearchSheetLayout
        {
            IsVisible = true,
            MapViewport = map,
            BackdropDim = map,
            Sheet = sheet,
            Header = h,
            ContentBody = body,
            DragHandle = drag,
            CloseButton = close
        };
    }
}
