/*
 * Presents touch-gesture state to callers while taking input from the mouse. Each Update resets
 * pan and pinch to neutral and returns the current mouse state. TwoFingerTap and IsPanning stay
 * false, and LastPosition reads the live cursor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.Input;

public sealed class TouchInputMapper
{
    public Vector2 PanDelta { get; private set; }
    public float PinchZoomFactor { get; private set; } = 1f;
    public bool TwoFingerTap { get; private set; }

    public Point LastPosition => Mouse.GetState().Position;
    public bool IsPanning => false;

    private static Point ToPoint(Vector2 position) => new((int)position.X, (int)position.Y);

    private static bool Contains(Rectangle rect, Vector2 position) => rect.Contains(ToPoint(position));

    private static Vector2 ScaleTouch(Vector2 position, int screenWidth, int screenHeight)
    {
        int tw = 0;
        int th = 0;
        if (tw <= 0 || th <= 0)
            return position;

        if (tw == screenWidth && th == screenHeight)
            return position;

        return new Vector2(
            position.X * screenWidth / tw,
            position.Y * screenHeight / th);
    }

    public MouseState Update(
        GameTime gameTime,
        Rectangle mapViewport,
        int screenWidth,
        int screenHeight,
        bool allowMapGestures = true,
        Func<Point, bool>? isUiChrome = null)
    {
        // Pan and pinch are reset every call, so a value never carries over from an earlier frame.
        PanDelta = Vector2.Zero;
        PinchZoomFactor = 1f;
        return Mouse.GetState();
    }
}
