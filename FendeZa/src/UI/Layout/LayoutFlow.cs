/*
 * Hands out rectangles along one row from a moving cursor: LayoutFlow fills left to right up to a
 * right limit, and LayoutFlowRtl fills right to left down to a left limit. Both keep a fixed top,
 * a height of at least 1 and a gap, where a negative gap means the theme's item spacing. TryNext
 * returns null without moving the cursor when an item won't fit, while Next always returns a
 * rectangle narrowed to the room left.
 */
using Microsoft.Xna.Framework;

namespace FendeZa.UI.Layout;

/// <summary>水平布局流（从左到右）</summary>
public struct LayoutFlow
{
    private readonly int _y;
    private readonly int _height;
    private readonly int _gap;
    private readonly int _rightLimit;

    private int _x;

    public LayoutFlow(int x, int y, int height, int rightLimit, int gap = -1)
    {
        if (gap < 0)
            gap = UiTheme.ItemSpacing;

        _x = x;
        _y = y;
        _height = Math.Max(1, height);
        _gap = gap;
        _rightLimit = rightLimit;
    }

    public int CursorX => _x;
    public int RemainingWidth => Math.Max(0, _rightLimit - _x);

    public Rectangle? TryNext(int width)
    {
        // The gap isn't counted in this check, so an item may end exactly at the limit: from x 0
        // with limit 100 and gap 4, widths 60 and then 36 both fit.
        if (_x + width > _rightLimit)
            return null;

        var rect = new Rectangle(_x, _y, width, _height);
        _x += width + _gap;
        return rect;
    }

    public Rectangle Next(int width)
    {
        // Once the cursor is past the limit, a positive width drops to 1 and the rectangle sits
        // beyond the limit.
        var w = Math.Min(width, Math.Max(1, _rightLimit - _x));
        var rect = new Rectangle(_x, _y, w, _height);
        _x += w + _gap;
        return rect;
    }

    public Rectangle NextFromRight(int width)
    {
        // The cursor does not move here and the item is right-aligned to the limit, e.g. cursor
        // 40, limit 200 and width 50 give X 150.
        var w = Math.Min(width, Math.Max(1, _rightLimit - _x));
        return new Rectangle(_rightLimit - w, _y, w, _height);
    }
}

/// <summary>水平布局流（从右到左）</summary>
public struct LayoutFlowRtl
{
    private readonly int _y;
    private readonly int _height;
    private readonly int _gap;
    private readonly int _leftLimit;

    private int _right;

    public LayoutFlowRtl(int leftLimit, int rightEdge, int y, int height, int gap = -1)
    {
        if (gap < 0)
            gap = UiTheme.ItemSpacing;

        _leftLimit = leftLimit;
        _right = rightEdge;
        _y = y;
        _height = Math.Max(1, height);
        _gap = gap;
    }

    public int CursorRight => _right;
    public int RemainingWidth => Math.Max(0, _right - _leftLimit);

    public Rectangle? TryNext(int width)
    {
        if (_right - width < _leftLimit)
            return null;

        var rect = new Rectangle(_right - width, _y, width, _height);
        _right = rect.X - _gap;
        return rect;
    }

    public Rectangle Next(int width)
    {
        var w = Math.Min(width, Math.Max(1, _right - _leftLimit));
        var rect = new Rectangle(_right - w, _y, w, _height);
        _right = rect.X - _gap;
        return rect;
    }
}
