/*
 * Gives the mobile shell a router whose gesture properties are constant and whose Update returns
 * the current mouse state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FendeZa.UI.Mobile;

namespace FendeZa.Input;

public sealed class MobileInputRouter
{
    public bool IsPanning => false;
    public Vector2 PanDelta => Vector2.Zero;
    public float PinchZoomFactor => 1f;
    public bool TwoFingerTap => false;
    public Point LastPosition => Mouse.GetState().Position;
    public bool BackPressed => false;

    public MouseState Update(GameTime gameTime, MobileUiShell shell, int screenWidth, int screenHeight) =>
        Mouse.GetState();
}
