/*
 * Lets a press-and-drag on the research tree canvas pan the tree, following the same per-frame
 * tracking rules as PanelDragScroll. A press inside the canvas starts tracking, and each later
 * mouse move is passed negated to ApplyPan. A release or leaving the canvas ends it, and the tree
 * is asked for its scroll limits every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

/// <summary>科技树画布长按拖移滚动（OSF-123）。</summary>
public sealed class ResearchTreeDragPan
{
    private static int DragThreshold => UiScale.S(6);

    private bool _tracking;
    private int _lastX;
    private int _lastY;
    private int _totalDragX;
    private int _totalDragY;

    /// <summary>
    /// Becomes true only after the signed drag total on either axis passes the scaled 6-unit
    /// threshold.
    /// </summary>
    public bool IsPanning => _tracking && (Math.Abs(_totalDragX) > DragThreshold || Math.Abs(_totalDragY) > DragThreshold);

    public void Reset()
    {
        _tracking = false;
        _totalDragX = 0;
        _totalDragY = 0;
    }

    public void Update(
        Rectangle canvas,
        MouseState mouse,
        MouseState prevMouse,
        ResearchTreePanel tree,
        Rectangle body,
        GameWorld world)
    {
        if (canvas.Width <= 0 || canvas.Height <= 0)
        {
            Reset();
            return;
        }

        // Limits are measured against body while hits are tested against canvas; when the tree
        // fits on both axes, no drag is tracked.
        var (maxX, maxY) = tree.GetMaxScroll(body, world);
        if (maxX <= 0 && maxY <= 0)
        {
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
            if (!canvas.Contains(mouse.Position))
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

        // Two consecutive released frames end tracking, so the release frame still applies its
        // final move.
        if (mouse.LeftButton == ButtonState.Released && prevMouse.LeftButton == ButtonState.Released)
        {
            Reset();
            return;
        }

        // Tracking survives one frame outside the canvas and ends only when both the current and
        // previous positions are outside it.
        if (!canvas.Contains(mouse.Position) && !canvas.Contains(prevMouse.Position))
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

        // Deltas are negated, as PanelDragScroll subtracts them; a 10-unit drag to the right
        // passes -10 on x.
        tree.ApplyPan(-moveX, -moveY, body, world);
    }
}
