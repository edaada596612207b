/*
 * Shows a right-click context menu for a staff member, with a fixed list of two items. Open
 * records the anchor point and the target staff id. Update checks mouse presses against the
 * previous frame's state, closes the menu and reports an item index. Initialize must run before
 * Draw, because Draw uses the renderer that Initialize creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

/// <summary>
/// 右键员工上下文菜单（移动 / 解雇）。
/// </summary>
public sealed class StaffContextMenu
{
    private UiRenderer? _ui;
    /// <summary>
    /// The order of these items sets the indices HitTest returns and must stay aligned with
    /// MenuAction. Destructive items are drawn in red.
    /// </summary>
    private static readonly (string Label, bool Destructive)[] Items = {
        ("移动", false),
        ("解雇", true),
    };

    /// <summary>Item indices returned by <see cref="HitTest"/>, in the order of Items.</summary>
    public enum MenuAction
    {
        Move = 0,
        Dismiss = 1,
    }

    private Point _screenPos;
    private Guid _targetStaffId;
    private bool _isOpen;

    public bool IsOpen => _isOpen;
    public Guid TargetStaffId => _targetStaffId;

    public void Initialize(Texture2D pixel) => _ui = new UiRenderer(pixel);

    public void Open(Point screenPos, Guid staffId)
    {
        _screenPos = screenPos;
        _targetStaffId = staffId;
        _isOpen = true;
    }

    public void Close() => _isOpen = false;

    /// <summary>命中项索引，未命中返回 null。</summary>
    public int? HitTest(Point mouse)
    {
        if (!_isOpen) return null;
        var rect = GetMenuRect();
        if (!rect.Contains(mouse)) return null;
        var itemH = 32;
        // Items start 6 pixels below the menu top and are 32 pixels tall. A point 40 pixels below
        // the top gives (40-6)/32 = 1. The bottom margin gives index 2, which returns null.
        var y = mouse.Y - (rect.Y + 6);
        var idx = y / itemH;
        return (idx >= 0 && idx < Items.Length) ? idx : null;
    }

    public bool ContainsPoint(Point mouse) =>
        _isOpen && GetMenuRect().Contains(mouse);

    public void Draw(SpriteBatch sb, FontSet fonts, Point mouse)
    {
        if (!_isOpen) return;
        var rect = GetMenuRect();
        _ui!.DrawPanel(sb, rect, UiTheme.BgCard, shadow: true);
        var itemH = 32;
        for (int i = 0; i < Items.Length; i++)
        {
            var iRect = new Rectangle(rect.X + 4, rect.Y + 6 + i * itemH, rect.Width - 8, itemH - 2);
            var hover = iRect.Contains(mouse);
            if (hover) _ui.Fill(sb, iRect, UiTheme.BgCardHover);
            var color = Items[i].Destructive
                ? (hover ? UiTheme.AccentRed : new Color(220, 100, 100))
                : UiTheme.TextPrimary;
            var font = fonts.Small ?? fonts.Primary;
            font?.DrawText(sb, Items[i].Label,
                new Vector2(iRect.X + 10, iRect.Y + 7),
                color);
        }
    }

    /// <summary>处理输入。返回 true=消耗。clickedItem 为命中的 Items 索引或 null。</summary>
    public bool Update(MouseState mouse, MouseState prevMouse, out int? clickedItem)
    {
        clickedItem = default;
        if (!_isOpen) return false;

        // A right press outside the menu closes it and is consumed. A right press inside the menu
        // falls through.
        if (mouse.RightButton == ButtonState.Pressed && prevMouse.RightButton == ButtonState.Released)
        {
            if (!ContainsPoint(mouse.Position)) { Close(); return true; }
        }

        if (mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released)
        {
            clickedItem = HitTest(mouse.Position);
            // A left press inside the menu but not on any item returns false and leaves the menu
            // open.
            if (clickedItem != null) { Close(); return true; }
            if (!ContainsPoint(mouse.Position)) { Close(); return true; }
        }
        return false;
    }

    private Rectangle GetMenuRect()
    {
        var h = 6 + Items.Length * 32 + 4;
        var w = 108;
        var x = _screenPos.X;
        var y = _screenPos.Y;
        // The menu moves to the other side of the cursor when it would cross the fixed 1270 by 710
        // limit. For example, an anchor at x 1200 would reach 1308, so the menu starts at 1092
        // instead.
        if (x + w > 1270) x -= w;
        if (y + h > 710) y -= h;
        return new Rectangle(x, y, w, h);
    }
}
