/*
 * Holds the bottom drawer's expanded flag and height ratio, and draws the drawer: a dimmed map
 * backdrop, a panel with a drag handle, the active tab's title and a close button. Drag resizing
 * checks IsExpanded, while drawing and close handling check layout.SheetExpanded. Close resets the
 * height as well as the flag. The close button's rectangle is computed identically in Draw and
 * GetCloseButtonRect, so the two must change together.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace FendeZa.UI.Mobile;

/// <summary>Bottom drawer shell.</summary>
public sealed class MobileBottomSheet
{
    /// <summary>
    /// These are fractions of a height. Dragging clamps the ratio between 0.35 and MaxHeightRatio,
    /// and Close returns it to the default.
    /// </summary>
    public const float DefaultHeightRatio = 0.55f;
    public const float MaxHeightRatio = 0.85f;

    public bool IsExpanded { get; private set; }
    public float HeightRatio { get; private set; } = DefaultHeightRatio;

    public void Open() => IsExpanded = true;

    public void Close()
    {
        IsExpanded = false;
        HeightRatio = DefaultHeightRatio;
    }

    /// <summary>
    /// Open and Toggle keep the current ratio; only Close resets it.
    /// </summary>
    public void Toggle() => IsExpanded = !IsExpanded;

    /// <summary>
    /// Tabs without a case, such as Ethics, fall back to the enum name.
    /// </summary>
    public string GetTabTitle(DepartmentTab tab) => tab switch
    {
        DepartmentTab.Briefing => "站点简报",
        DepartmentTab.Finance => "财政",
        DepartmentTab.Build => "建造",
        DepartmentTab.Personnel => "人事",
        DepartmentTab.Research => "科研",
        DepartmentTab.Containment => "收容",
        DepartmentTab.Cassie => "C.A.S.S.I.E.",
        DepartmentTab.Settings => "设置",
        DepartmentTab.Mods => "模组",
        _ => tab.ToString(),
    };

    public void DrawBackdrop(UiRenderer ui, SpriteBatch sb, MobileScreenLayout layout)
    {
        if (!layout.SheetExpanded) return;
        var map = new Rectangle(layout.MapViewport.X, layout.MapViewport.Y, layout.MapViewport.Width, layout.MapViewport.Height);
        ui.Fill(sb, map, new Color(0, 0, 0, 60));
    }

    /// <summary>
    /// Returns true when the handle claims the pointer. When the button is not held across both
    /// frames, only a press currently over the handle is claimed, and the ratio is not changed.
    /// </summary>
    public bool HandleDragResize(MobileScreenLayout layout, MouseState mouse, MouseState prevMouse, int usableHeight)
    {
        if (!IsExpanded) return false;
        var handle = layout.GetSheetDragHandleRect();
        if (handle == Rectangle.Empty) return false;
        // The pointer must be on the handle now or in the previous frame.
        if (!handle.Contains(mouse.Position) && !handle.Contains(prevMouse.Position)) return false;

        if (!(mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Pressed))
        {
            return mouse.LeftButton == ButtonState.Pressed && handle.Contains(mouse.Position);
        }

        int deltaY = mouse.Y - prevMouse.Y;
        if (deltaY == 0) return true;
        // Dragging up makes deltaY negative, which grows the sheet: with usableHeight 800, a
        // 40-pixel drag up gives delta -0.05 and moves the ratio from 0.55 to 0.60. Math.Max stops
        // a division by zero.
        float delta = (float)deltaY / Math.Max(1, usableHeight);
        HeightRatio = Math.Clamp(HeightRatio - delta, 0.35f, MaxHeightRatio);
        return true;
    }

    public void Draw(UiRenderer ui, SpriteBatch sb, FontSet fonts, MobileScreenLayout layout,
        DepartmentTab activeTab, UiHitTest hit)
    {
        if (!layout.SheetExpanded) return;

        ui.DrawPanel(sb, layout.BottomSheet, UiTheme.BgSidebar, accentLeft: true);
        ui.Fill(sb, new Rectangle(layout.BottomSheet.X, layout.BottomSheet.Y, layout.BottomSheet.Width, 1), UiTheme.BorderAccent);

        int handleW = UiScale.S(56);
        int handleH = UiScale.S(5);
        var handle = new Rectangle(
            layout.BottomSheet.X + (layout.BottomSheet.Width - handleW) / 2,
            layout.BottomSheet.Y + UiScale.S(8),
            handleW,
            handleH);
        ui.FillRounded(sb, handle, UiTheme.TextMuted, elevation: true);

        string title = GetTabTitle(activeTab);
        var font = fonts.Small ?? fonts.Primary;
        font?.DrawText(sb, title, new Vector2(layout.SheetHeader.X + UiScale.S(12), layout.SheetHeader.Y + UiScale.S(14)), UiTheme.TextAccent);

        int btn = MobileScreenLayout.MinTouchTarget;
        // This is a square of MinTouchTarget side, 4 scaled pixels in from the header's right edge
        // and vertically centred; it must stay identical to GetCloseButtonRect.
        var close = new Rectangle(layout.SheetHeader.Right - btn - UiScale.S(4), layout.SheetHeader.Y + (layout.SheetHeader.Height - btn) / 2, btn, btn);
        ui.DrawButton(sb, fonts, close, "✕", hit.Hover(close), false, true, UiTheme.BgNavTab);
    }

    public Rectangle GetCloseButtonRect(MobileScreenLayout layout)
    {
        if (!layout.SheetExpanded) return Rectangle.Empty;
        int btn = MobileScreenLayout.MinTouchTarget;
        return new Rectangle(layout.SheetHeader.Right - btn - UiScale.S(4), layout.SheetHeader.Y + (layout.SheetHeader.Height - btn) / 2, btn, btn);
    }

    public bool HandleCloseClick(MobileScreenLayout layout, UiHitTest hit)
    {
        if (!layout.SheetExpanded) return false;
        if (!hit.Click(GetCloseButtonRect(layout))) return false;
        Close();
        return true;
    }
}
