using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Simulation;
using System;
using System.Linq;

namespace FendeZa.Rendering;

/// <summary>
/// Full-screen atmosphere overlays keyed off world state.
/// Drawn inside the map viewport clip so they compose with the site render.
/// </summary>
public sealed class ScreenEffects
{
    /// <summary>
    /// Shared 1x1 texture used for every border band and fallback fill; this class never disposes
    /// it.
    /// </summary>
    private readonly Texture2D _pixel;
    private Texture2D? _vignette;
    private float _breachFlashTimer;
    private int _lastLooseCount;
    private float _pulseTimer;

    public ScreenEffects(Texture2D pixel)
    {
        _pixel = pixel;
    }

    /// <summary>
    /// Safe to call again after a device reset: the old vignette texture is disposed before a new
    /// 256x256 one is baked.
    /// </summary>
    public void Initialize(GraphicsDevice device)
    {
        _vignette?.Dispose();
        _vignette = BakeRadialVignette(device, 256);
    }

    public void Update(GameWorld world, float deltaSeconds, VisualSettings settings)
    {
        if (!settings.ScreenEffectsEnabled)
        {
            return;
        }

        _pulseTimer += deltaSeconds;

        // Breach edge detection: trigger a brief flash when the loose-SCP count rises.
        var loose = ScpBreachQuery.CountRoamingEntities(world);
        // Only a rise restarts the flash; a steady or falling count leaves a running flash to fade
        // out on its own.
        if (loose > _lastLooseCount)
        {
            _breachFlashTimer = 0.3f;
        }

        // Stored every frame, so a drop then a rise again (3 to 2 to 3) counts as a new rise and
        // flashes again.
        _lastLooseCount = loose;

        if (_breachFlashTimer > 0f)
        {
            // Clamped at zero so the fade ratio in Draw never goes negative.
            _breachFlashTimer = Math.Max(0f, _breachFlashTimer - deltaSeconds);
        }
    }

    /// <summary>
    /// Draw the full-screen atmosphere overlay inside the map viewport clip.
    /// Call once after the site, overlays, and world events are drawn,
    /// but before the icon NAV strip / modal chrome so those are exempt.
    /// </summary>
    public void Draw(SpriteBatch sb, GameWorld world, Rectangle mapViewport, VisualSettings settings)
    {
        if (!settings.ScreenEffectsEnabled)
        {
            return;
        }

        // Flash is layered under the warhead and lockdown overlays drawn after it, so it tints
        // whatever follows.
        if (_breachFlashTimer > 0f)
        {
            // Edge-detected flash: fades over 0.3s.
            var fade = _breachFlashTimer / 0.3f; // 1 → 0
            DrawVignette(sb, mapViewport, new Color(200, 40, 40), 0.55f * fade);
            // White flash layered on top.
            DrawVignette(sb, mapViewport, Color.White, 0.5f * fade * fade);
        }

        if (world.WarheadProtocol.Active)
        {
            var warheadToDraw = world.WarheadProtocol.LaunchOrder.FirstOrDefault();

            // With no launch order queued, the first active warhead picks the border colour; if
            // both are empty the default type is looked up and may find no definition.
            if (warheadToDraw == default && world.WarheadProtocol.ActiveWarheads.Count > 0)
            {
                warheadToDraw = world.WarheadProtocol.ActiveWarheads[0].Type;
            }

            var definition = world.WarheadRegistry.Get(warheadToDraw);
            if (definition is not null)
            {
                // Theme colour keeps its hue but alpha is fixed at 200 so the site stays visible
                // through the border.
                var edge = new Color(definition.ThemeColor.R, definition.ThemeColor.G, definition.ThemeColor.B, (byte)200);
                DrawViewportBorder(sb, mapViewport, edge, Math.Max(2, UI.UiScale.S(2)));
            }
        }
        else if (world.Cassie.IsLockdownActive)
        {
            // Persistent lockdown vignette: slow pulse around 30% strength.
            var baseStrength = 0.30f + 0.12f * MathF.Sin(_pulseTimer * 1.5f);
            DrawVignette(sb, mapViewport, new Color(220, 50, 50), baseStrength);
        }

        // Emergency power border is drawn in addition to the warhead or lockdown overlay, not
        // instead of it.
        if (world.Cassie.ResponseState.IsEmergencyPowerActive(world.GameMinute))
        {
            DrawViewportBorder(sb, mapViewport, new Color((byte)30, (byte)180, (byte)90, (byte)160), Math.Max(2, UI.UiScale.S(2)));
        }

        // SCP entity breach: pulsing alert on the map viewport.
        if (ScpBreachQuery.HasEntityBreachEmergency(world) && settings.HighContrastAlertsEnabled)
        {
            // High contrast: thick blinking white/black border that can't be missed.
            var pulse = 0.5f + 0.5f * MathF.Sin(_pulseTimer * 6f) > 0.5f ? Color.White : Color.Black;
            // Sine above its midpoint picks white, below picks black, giving about a 1 Hz blink at
            // a 6 rad/s rate.
            DrawViewportBorder(sb, mapViewport, pulse, Math.Max(4, UI.UiScale.S(4)));
        }
        else if (ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            // Ranges 0.08 to 0.20, well under the lockdown pulse of 0.18 to 0.42.
            var entityPulse = 0.14f + 0.06f * MathF.Sin(_pulseTimer * 2f);
            DrawVignette(sb, mapViewport, new Color(220, 50, 50), entityPulse);
        }
    }

    private void DrawVignette(SpriteBatch sb, Rectangle area, Color color, float strength)
    {
        var alpha = (byte)(255f * Math.Clamp(strength, 0f, 1f));
        // A baked texture is only present after Initialize; before that the edge-band fallback is
        // used.
        if (_vignette is not null)
        {
            var tint = color * (alpha / 255f);
            sb.Draw(_vignette, area, tint);
            return;
        }

        // Fallback: four edge bands approximating a vignette without a cached texture.
        var band = Math.Min(area.Width, area.Height) / 5;
        var faded = color * (alpha / 255f);
        Fill(sb, new Rectangle(area.X, area.Y, area.Width, band), faded);
        Fill(sb, new Rectangle(area.X, area.Bottom - band, area.Width, band), faded);
        Fill(sb, new Rectangle(area.X, area.Y, band, area.Height), faded);
        Fill(sb, new Rectangle(area.Right - band, area.Y, band, area.Height), faded);
    }

    private void DrawViewportBorder(SpriteBatch sb, Rectangle area, Color color, int thickness)
    {
        // Near-transparent borders (alpha under 8) are skipped to save four draws.
        if (color.A < 8 || thickness <= 0)
        {
            return;
        }

        Fill(sb, new Rectangle(area.X, area.Y, area.Width, thickness), color);
        Fill(sb, new Rectangle(area.X, area.Bottom - thickness, area.Width, thickness), color);
        Fill(sb, new Rectangle(area.X, area.Y, thickness, area.Height), color);
        Fill(sb, new Rectangle(area.Right - thickness, area.Y, thickness, area.Height), color);
    }

    /// <summary>
    /// Bake a vignette texture: fully transparent center, opaque toward the corners.
    /// The center quarter stays clear; the outer 75% ramp toward opacity.
    /// </summary>
    private static Texture2D BakeRadialVignette(GraphicsDevice device, int size)
    {
        var data = new Color[size * size];
        var cx = size / 2f;
        var cy = size / 2f;
        // Distance is normalised by the corner distance, so corners reach 1.0 and edge midpoints
        // only about 0.71.
        var maxDist = MathF.Sqrt(cx * cx + cy * cy);

        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                var dx = x - cx + 0.5f;
                var dy = y - cy + 0.5f;
                var dist = MathF.Sqrt(dx * dx + dy * dy) / maxDist;
                // Center 25% of the radius is fully clear; edges ramp quadratically.
                var t = Math.Clamp((dist - 0.25f) / 0.75f, 0f, 1f);
                // Quadratic ramp: at dist 0.625 t is 0.5, giving alpha 63; only the far corners
                // near 255.
                var alpha = (int)(255f * t * t);
                data[y * size + x] = new Color(alpha, alpha, alpha, alpha);
            }
        }

        var tex = new Texture2D(device, size, size);
        tex.SetData(data);
        return tex;
    }

    private void Fill(SpriteBatch sb, Rectangle rect, Color color)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            return;
        }

        sb.Draw(_pixel, rect, color);
    }
}
