/*
 * Paints a lighting layer in map pixel space. The layer is a flat grey fill at the ambient level,
 * then soft spots over rooms and powered corridors, then red pulsing halos around roaming entities
 * during a breach emergency. Initialize bakes three radial gradient textures. Before it has run,
 * DrawSpotLight falls back to flat rectangles. Update only advances the pulse clock while screen
 * effects are enabled, so the flicker freezes otherwise. Dispose releases the baked textures but
 * not the pixel texture, which the caller supplies.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Rendering;

/// <summary>
/// Base room pixel, per-structure spotlight pools, entity breach halos.
/// </summary>
public sealed class MapLightingSystem : IDisposable
{
    private readonly Texture2D _pixel;
    private Texture2D? _lightSpot64;
    private Texture2D? _lightSpot128;
    private Texture2D? _lightSpot256;
    /// <summary>
    /// Accumulated seconds; read only by the breach flicker.
    /// </summary>
    private float _pulseTimer;

    public MapLightingSystem(Texture2D pixel)
    {
        _pixel = pixel;
    }

    /// <summary>
    /// Disposes any earlier textures before baking, so repeated calls replace them rather than keep
    /// both.
    /// </summary>
    public void Initialize(GraphicsDevice device)
    {
        _lightSpot64?.Dispose();
        _lightSpot128?.Dispose();
        _lightSpot256?.Dispose();
        _lightSpot64 = BakeLightSpot(device, 64);
        _lightSpot128 = BakeLightSpot(device, 128);
        _lightSpot256 = BakeLightSpot(device, 256);
    }

    public void Update(float deltaSeconds, GameWorld world, VisualSettings settings)
    {
        if (!settings.ScreenEffectsEnabled)
            return;

        _pulseTimer += deltaSeconds;
    }

    /// <summary>
    /// Takes 0.35 normally and 0.22 on emergency power. A breach caps the level at 0.28, and
    /// Math.Min keeps 0.22 when both apply.
    /// </summary>
    public float GetAmbientLevel(GameWorld world, VisualSettings settings)
    {
        var level = 0.35f;
        if (world.Cassie.ResponseState.IsEmergencyPowerActive(world.GameMinute))
            level = 0.22f;
        if (ScpBreachQuery.HasEntityBreachEmergency(world))
            level = Math.Min(level, 0.28f);
        return level;
    }

    public void Draw(SpriteBatch sb, GameWorld world, VisualSettings settings, int cellSize)
    {
        var ambient = GetAmbientLevel(world, settings);
        // Turns the ambient level into a grey value, e.g. 0.35 × 255 = 89.25 → 89.
        var roomTint = (byte)(255 * ambient);
        sb.Draw(_pixel,
            new Rectangle(0, 0, world.Map.Width * cellSize, world.Map.Height * cellSize),
            new Color(roomTint, roomTint, roomTint));

        foreach (var s in world.Map.Structures)
        {
            if (s.IsCorridor)
                continue;
            var room = world.RoomRegistry.GetRoom(s.DefinitionId);
            // A room gets no light only when its definition draws power and the structure is
            // unpowered. Rooms with no registry entry or zero draw are always lit.
            if (room is { PowerDraw: > 0 } && !s.Powered)
                continue;

            var area = new Rectangle(
                s.GridX * cellSize, s.GridY * cellSize,
                s.Width * cellSize, s.Height * cellSize);
            // The drawn square is twice this radius. For a 3×2-cell room at 16 px (48×32), the
            // radius is 48, the dest is 96×96 and the 64 texture is used.
            var radius = Math.Max(area.Width, area.Height);
            DrawSpotLight(sb, area, radius, new Color(255, 248, 230, 90));
        }

        foreach (var s in world.Map.Structures)
        {
            if (!s.IsCorridor || !s.Powered)
                continue;
            var area = new Rectangle(
                s.GridX * cellSize, s.GridY * cellSize,
                s.Width * cellSize, s.Height * cellSize);
            // Corridors get a second, dimmer pass at 0.6 of the longer side, and only while
            // powered.
            DrawSpotLight(sb, area, Math.Max(area.Width, area.Height) * 0.6f, new Color(255, 230, 180, 40));
        }

        if (ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            // Flicker swings between 0 and 1 with a period of π seconds, giving an alpha between
            // 60 and 100.
            var flicker = 0.5f + 0.5f * MathF.Sin(_pulseTimer * 2f);
            var breachAlpha = (byte)(60 + (int)(40 * flicker));
            foreach (var entity in ScpBreachQuery.GetRoamingEntities(world))
            {
                // Entity positions are used directly as pixel coordinates and truncated. The halo
                // box is two cells square around that point.
                var cx = (int)entity.PosX;
                var cy = (int)entity.PosY;
                var area = new Rectangle(cx - cellSize, cy - cellSize, cellSize * 2, cellSize * 2);
                DrawSpotLight(sb, area, cellSize * 2.5f, new Color((byte)220, (byte)50, (byte)50, breachAlpha));
            }
        }
    }

    private void DrawSpotLight(SpriteBatch sb, Rectangle area, float radius, Color tint)
    {
        var spot = PickSpotTexture(radius);
        if (spot == null)
        {
            // Without a baked texture, the tint covers just the area, not the radius square.
            sb.Draw(_pixel, area, tint);
            return;
        }

        var size = (int)MathF.Ceiling(radius * 2f);
        var dest = new Rectangle(
            area.Center.X - size / 2,
            area.Center.Y - size / 2,
            size, size);
        sb.Draw(spot, dest, tint);
    }

    private Texture2D? PickSpotTexture(float radius)
    {
        // Radius up to 48 picks the 64 texture, up to 96 picks the 128 texture, and anything
        // larger picks the 256 texture. Each is then stretched to the destination square.
        if (radius <= 48f)
            return _lightSpot64;
        if (radius <= 96f)
            return _lightSpot128;
        return _lightSpot256;
    }

    private static Texture2D BakeLightSpot(GraphicsDevice device, int size)
    {
        var pixels = new Color[size * size];
        var cx = size / 2f;
        var cy = size / 2f;
        var maxDist = MathF.Sqrt(cx * cx + cy * cy);

        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                // The half-pixel offset samples each pixel's centre.
                var dx = x - cx + 0.5f;
                var dy = y - cy + 0.5f;
                // Distance is normalised by the half-diagonal, so only the corners reach zero.
                // Alpha falls off with the square of (1 − distance), leaving about 21 at the edge
                // midpoints. The texels are white, so the SpriteBatch tint alone sets the colour.
                var dist = MathF.Sqrt(dx * dx + dy * dy) / maxDist;
                var t = Math.Clamp(1f - dist, 0f, 1f);
                var alpha = (int)(255f * t * t);
                pixels[y * size + x] = new Color(255, 255, 255, alpha);
            }
        }

        var tex = new Texture2D(device, size, size);
        tex.SetData(pixels);
        return tex;
    }

    public void Dispose()
    {
        _lightSpot64?.Dispose();
        _lightSpot128?.Dispose();
        _lightSpot256?.Dispose();
    }
}
