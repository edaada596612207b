/*
 * Holds the map view's centre and zoom and turns mouse, touch and keyboard input into changes to
 * them each frame. Update applies zoom from pinch or scroll wheel first, then panning from a touch
 * delta or a middle-button drag, then keyboard panning. GetTransform builds the world-to-screen
 * matrix from the result. ScreenToGrid expects the inverse of that matrix, computed by the caller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.Rendering;

public sealed class GridCamera
{
    public Vector2 Position { get; private set; }
    public float Zoom { get; private set; } = 1.0f;

    private Vector2 _dragStart;
    private Vector2 _camStart;
    private bool _dragging;

    public void Update(GameTime gameTime, KeyboardState kb, KeyboardState prevKb,
                       MouseState mouse, MouseState prevMouse, int cellSize,
                       Rectangle mapViewport, Vector2? touchPanDelta = null,
                       float pinchZoomFactor = 1f, bool blockScrollWheel = false)
    {
        // Zoom is always kept between 0.3 and 3.
        if (pinchZoomFactor != 1f && mapViewport.Contains(mouse.Position))
            Zoom = Math.Clamp(Zoom * pinchZoomFactor, 0.3f, 3.0f);

        var scroll = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
        if (scroll != 0 && mapViewport.Contains(mouse.Position) && !blockScrollWheel)
        {
            // Each wheel change steps zoom by 10% whatever its size.
            var factor = scroll > 0 ? 1.1f : 0.9f;
            Zoom = Math.Clamp(Zoom * factor, 0.3f, 3.0f);
        }

        if (touchPanDelta is { } finger && finger != Vector2.Zero)
        {
            // Dividing by zoom makes the content follow the finger in screen pixels, and touch
            // panning skips the middle-drag branch for that frame.
            Position -= finger / Zoom;
        }
        else if (mouse.MiddleButton == ButtonState.Pressed)
        {
            // The first pressed frame records anchors. Later frames set the position from those
            // anchors instead of adding per-frame deltas, so the drag stays locked to where it
            // began.
            if (!_dragging)
            {
                _dragging = true;
                _dragStart = mouse.Position.ToVector2();
                _camStart = Position;
            }
            else
            {
                var delta = mouse.Position.ToVector2() - _dragStart;
                Position = _camStart - delta / Zoom;
            }
        }
        else
        {
            _dragging = false;
        }

        // Keyboard pan (WASD / Arrow keys)
        var panSpeed = 400f / Zoom * (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (kb.IsKeyDown(Keys.W) || kb.IsKeyDown(Keys.Up))    Position += new Vector2(0, -panSpeed);
        if (kb.IsKeyDown(Keys.S) || kb.IsKeyDown(Keys.Down))  Position += new Vector2(0,  panSpeed);
        if (kb.IsKeyDown(Keys.A) || kb.IsKeyDown(Keys.Left))  Position += new Vector2(-panSpeed, 0);
        if (kb.IsKeyDown(Keys.D) || kb.IsKeyDown(Keys.Right)) Position += new Vector2( panSpeed, 0);
    }

    public Matrix GetTransform(int viewportWidth, int viewportHeight)
    {
        // Places Position at the viewport centre. For example, with an 800x600 viewport, Position
        // (100,50) and zoom 2, world (100,50) maps to (400,300).
        return Matrix.CreateTranslation(-Position.X, -Position.Y, 0)
             * Matrix.CreateScale(Zoom)
             * Matrix.CreateTranslation(viewportWidth / 2f, viewportHeight / 2f, 0);
    }

    /// <summary>Converts a screen position to grid coordinates (using pre-computed inverse transform).</summary>
    public Point ScreenToGrid(Vector2 screenPos, Matrix invTransform, int cellSize)
    {
        var world = Vector2.Transform(screenPos, invTransform);
        // Floor is used instead of a cast so that a world x of -5 with cell size 32 lands in
        // column -1 rather than 0.
        return new Point((int)Math.Floor(world.X / cellSize), (int)Math.Floor(world.Y / cellSize));
    }

    public void FocusOnGrid(int gridX, int gridY, int cellSize)
    {
        // Centres the camera on the middle of the cell and resets zoom to 1.
        Position = new Vector2(gridX * cellSize + cellSize * 0.5f, gridY * cellSize + cellSize * 0.5f);
        Zoom = 1f;
    }
}
