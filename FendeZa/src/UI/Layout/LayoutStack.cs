/*
 * Stacks rows downward inside a parent rectangle, inset by a padding on the left, right and top,
 * where negative padding or gap arguments mean the theme defaults. Each Next call returns a
 * rectangle at the cursor and moves the cursor down by the height plus the gap.
 */
using Microsoft.Xna.Framework;

namespace FendeZa.UI.Layout;

/// <summary>垂直布局栈</summary>
public struct LayoutStack
{
    private readonly Rectangle _parent;
    private readonly int _gap;

    private int _y;
    private readonly int _x;
    private readonly int _width;

    public LayoutStack(Rectangle parent, int padding = -1, int gap = -1)
    {
        if (padding < 0)
            padding = UiTheme.ContentPadding;
        if (gap < 0)
            gap = UiTheme.ItemSpacing;

        _parent = parent;
        _gap = gap;
        _x = parent.X + padding;
        _width = Math.Max(1, parent.Width - padding * 2);
        _y = parent.Y + padding;
    }

    public int CursorY => _y;
    public int ContentWidth => _width;
    /// <summary>
    /// Measured to the parent's bottom edge, without subtracting the bottom padding.
    /// </summary>
    public int RemainingHeight => Math.Max(0, _parent.Bottom - _y);

    public Rectangle Next(int height)
    {
        var rect = new Rectangle(_x, _y, _width, Math.Max(1, height));
        _y += height + _gap;
        return rect;
    }

    public Rectangle Next(int width, int height, int align = 0)
    {
        var w = Math.Min(width, _width);
        // Negative align is left, positive is right and zero centers, so width 50 in 200 of
        // content starts 75 pixels in.
        var x = align switch
        {
            < 0 => _x,
            > 0 => _x + _width - w,
            _ => _x + (_width - w) / 2
        };
        var rect = new Rectangle(x, _y, w, Math.Max(1, height));
        _y += height + _gap;
        return rect;
    }

    public void Skip(int pixels) => _y += pixels;
}
