/*
 * Draws the sliding doors of checkpoint rooms on the floor in view, in world pixels where grid
 * positions are multiplied by the cell size. Draw filters rooms by floor and checkpoint type and
 * looks up each room's door runtime. DrawCheckpoint lays a grey partition wall along the room's
 * middle with two door leaves. DrawDoorSegment shifts each leaf by the runtime's open progress and
 * colors it by power. A timer advanced by Update drives the pulsing highlight on open doors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.UI;

namespace FendeZa.Rendering;

public sealed class CheckpointDoorRenderer
{
    private readonly Texture2D _pixel;
    private float _pulseTimer;

    public CheckpointDoorRenderer(Texture2D pixel)
    {
        _pixel = pixel;
    }

    public void Update(float deltaSeconds)
    {
        _pulseTimer += deltaSeconds;
    }

    public void Draw(SpriteBatch sb, GameWorld world, int cell)
    {
        var view = world.Site.ViewFloor;
        foreach (var (room, floor) in world.Site.AllRooms())
        {
            if (floor != view || !CheckpointPlacementHelper.IsCheckpoint(room))
            {
                continue;
            }

            // A room with no door runtime is skipped, not drawn as closed.
            var runtime = CheckpointDoorSystem.GetRuntime(room.InstanceId);
            if (runtime is null)
            {
                continue;
            }

            DrawCheckpoint(sb, room, runtime, cell);
        }
    }

    private void DrawCheckpoint(SpriteBatch sb, PlacedStructure room, GateDoorRuntime runtime, int cell)
    {
        int rx = room.GridX * cell;
        int ry = room.GridY * cell;
        int w = room.Width * cell;
        int h = room.Height * cell;
        float progress = runtime.OpenProgress;
        bool powered = room.Powered;
        // Ranges from 0.3 to 1.0 and repeats about every 1.26 seconds.
        float pulse = 0.65f + 0.35f * MathF.Sin(_pulseTimer * 5f);

        var orientation = CheckpointPlacementHelper.GetPartitionOrientation(room);
        // Integer division picks the middle row, or the lower of the two middle rows for an even
        // height; a room 3 cells high at GridY 10 gives row 11.
        int gridCenterY = room.GridY + room.Height / 2;
        // With 32-pixel cells, gap is 4 and each leaf is 32/2 - 4 - 4 = 8 pixels long.
        int gap = (int)(cell * 0.14f);

        if (orientation == CheckpointPartitionOrientation.Vertical)
        {
            // A 4-pixel wall runs down the room's middle column, with 6-pixel-wide leaves
            // overlapping it by a pixel on each side. The top leaf starts 4 pixels below the
            // room's top edge and the bottom one a gap below the top of the middle row; they shift
            // in opposite directions along x.
            int axis = rx + w / 2;
            int wallX1 = axis - 2;
            int openingX = axis - 3;
            Fill(sb, new Rectangle(wallX1, ry + 4, 4, h - 8), new Color(90, 95, 105));

            int y1 = gridCenterY * cell;
            var topSegment = new Rectangle(openingX, ry + 4, 6, (cell / 2) - gap - 4);
            var bottomSegment = new Rectangle(openingX, y1 + gap, 6, (cell / 2) - gap - 4);
            DrawDoorSegment(sb, topSegment, progress, powered, pulse, slideHorizontal: true, openLeft: true);
            DrawDoorSegment(sb, bottomSegment, progress, powered, pulse, slideHorizontal: true, openLeft: false);
        }
        else
        {
            // The wall lies across the vertical middle of the center row, inset 4 pixels at each
            // end. Its leaves are as wide as the wall and shift in opposite directions along y.
            int wallY = gridCenterY * cell + cell / 2 - 2;
            int wallX = rx + 4;
            int wallW = w - 8;
            Fill(sb, new Rectangle(wallX, wallY, wallW, 4), new Color(90, 95, 105));

            int y1 = gridCenterY * cell;
            var leftSegment = new Rectangle(wallX, ry + 4, wallW, (cell / 2) - gap - 4);
            var rightSegment = new Rectangle(wallX, y1 + gap, wallW, (cell / 2) - gap - 4);
            DrawDoorSegment(sb, leftSegment, progress, powered, pulse, slideHorizontal: false, openLeft: true);
            DrawDoorSegment(sb, rightSegment, progress, powered, pulse, slideHorizontal: false, openLeft: false);
        }
    }

    private void DrawDoorSegment(
        SpriteBatch sb,
        Rectangle segment,
        float progress,
        bool powered,
        float pulse,
        bool slideHorizontal,
        bool openLeft)
    {
        Color fill;
        // Power outranks progress, so an unpowered door stays dark grey even while open. Above
        // 0.05 progress the leaf counts as open and tints toward a lighter grey with the pulse.
        if (!powered)
        {
            fill = new Color(55, 58, 66);
        }
        else if (progress > 0.05f)
        {
            fill = Color.Lerp(new Color(110, 118, 130), new Color(180, 190, 205), pulse * 0.45f);
        }
        else
        {
            fill = new Color(95, 102, 115);
        }

        // Offset is zero when closed (progress 0) and largest when fully open. With a 20-pixel
        // leaf at progress 0.5 it shifts 5 pixels.
        int slide = (int)(progress * Math.Max(segment.Width, segment.Height) * 0.55f);
        var draw = segment;
        if (slideHorizontal)
        {
            // openLeft moves the leaf toward negative x or y, so the two leaves of one door part
            // in opposite directions.
            int dx = openLeft ? -slide : slide;
            draw = new Rectangle(segment.X + dx, segment.Y, segment.Width, segment.Height);
        }
        else
        {
            int dy = openLeft ? -slide : slide;
            draw = new Rectangle(segment.X, segment.Y + dy, segment.Width, segment.Height);
        }

        if (draw.Width > 0 && draw.Height > 0)
        {
            Fill(sb, draw, fill);
        }

        // The frame is drawn around the unshifted segment, so it stays in place while the leaf
        // slides.
        DrawBorder(sb, segment, powered ? new Color(160, 168, 180) : UiTheme.TextMuted, 3);

        // A 2-pixel glow line across the middle of the frame, with alpha following the pulse
        // between 48 and 160.
        if (powered && progress > 0.05f)
        {
            var glow = slideHorizontal
                ? new Rectangle(segment.X + segment.Width / 2 - 1, segment.Y + 1, 2, segment.Height - 2)
                : new Rectangle(segment.X + 1, segment.Y + segment.Height / 2 - 1, segment.Width - 2, 2);
            Fill(sb, glow, new Color(220, 230, 240, (int)(160f * pulse)));
        }
    }

    /// <summary>
    /// Draws the pixel texture at rect's corner scaled by rect's size, which covers rect exactly
    /// only when that texture is one pixel.
    /// </summary>
    private void Fill(SpriteBatch sb, Rectangle rect, Color color)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            return;
        }

        sb.Draw(_pixel, new Vector2(rect.X, rect.Y), null, color, 0f, Vector2.Zero,
            new Vector2(rect.Width, rect.Height), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Corners are painted twice; a zero thickness makes zero-size strips that Fill skips.
    /// </summary>
    private void DrawBorder(SpriteBatch sb, Rectangle rect, Color color, int thickness)
    {
        Fill(sb, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        Fill(sb, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        Fill(sb, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }
}
