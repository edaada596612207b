/*
 * Turns a press-and-drag inside a body rectangle into vertical and horizontal scroll offsets,
 * clamped and written back through ref parameters. It is called once per frame with the current
 * and previous mouse states. A fresh press inside the body starts tracking, later frames subtract
 * each mouse delta from the offsets, and a release or leaving the body ends it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.UI;

/// <summary>抽屉/弹窗正文区长按拖动滚动（OSF-123）。</summary>
public sealed class PanelDragScroll
{
    private static int DragThreshold => UiScale.S(6);

    private bool _tracking;
    private int _lastX;
    private int _lastY;
    private int _totalDragX;
    private int _totalDragY;

    /// <summary>
    /// True only once the summed drag on either axis exceeds the scaled 6-unit threshold; the sums
    /// are signed, so moving out and back cancels.
    /// </summary>
    public bool IsScrolling => _tracking && (Math.Abs(_totalDragX) > DragThreshold || Math.Abs(_totalDragY) > DragThreshold);

    public void Reset()
    {
        _tracking = false;
        _totalDragX = 0;
        _totalDragY = 0;
    }

    public void Update(Rectangle body, MouseState mouse, MouseState prevMouse, ref int scrollY, int maxScrollY, ref int scrollX, int maxScrollX)
    {
        // With nothing to scroll, both offsets are forced to 0, which also snaps back content that
        // has shrunk.
        if (maxScrollY <= 0 && maxScrollX <= 0)
        {
            scrollY = 0;
            scrollX = 0;
            Reset();
            return;
        }

        var leftDown = mouse.LeftButton == ButtonState.Pressed;
        var leftWasDown = prevMouse.LeftButton == ButtonState.Pressed;
        if (!leftDown && !leftWasDown && !_tracking)
        {
            Reset();
            return;
        }

        if (!_tracking && leftDown && !leftWasDown)
        {
            if (!body.Contains(mouse.Position))
            {
                Reset();
                return;
            }

            _tracking = true;
            _lastX = mouse.X;
            _lastY = mouse.Y;
            _totalDragX = 0;
            _totalDragY = 0;
            return;
        }

        if (!_tracking)
            return;

        // Tracking ends only after two released frames, so the frame of the release still applies
        // its last move.
        if (mouse.LeftButton == ButtonState.Released && prevMouse.LeftButton == ButtonState.Released)
        {
            Reset();
            return;
        }

        // Tracking survives one frame outside the body.
        if (!body.Contains(mouse.Position) && !body.Contains(prevMouse.Position))
        {
            Reset();
            return;
        }

        var moveX = mouse.X - _lastX;
        var moveY = mouse.Y - _lastY;
        _lastX = mouse.X;
        _lastY = mouse.Y;

        if (moveX == 0 && moveY == 0)
            return;

        _totalDragX += moveX;
        _totalDragY += moveY;

        // Dragging down scrolls toward the top: scrollY 50 with a 20-unit downward move becomes
        // 30, clamped between 0 and maxScrollY.
        if (maxScrollY > 0)
            scrollY = Math.Clamp(scrollY - moveY, 0, maxScrollY);

        if (maxScrollX > 0)
            scrollX = Math.Clamp(scrollX - moveX, 0, maxScrollX);
    }
}
