/*
 * Draws full-screen distortion effects whose strength comes from the cognitive hazard UI system:
 * drifting scanlines, a purple edge vignette, dark redaction blocks and a white flash. Initialize
 * bakes the vignette texture, Update advances the phase timer that animates the scanlines and
 * times the flash, and Draw layers the effects over the given rectangle. Update and Draw both do
 * nothing while the settings toggle is off, so the phase stays frozen until effects are enabled
 * again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Simulation;
using FendeZa.UI;

namespace FendeZa.Rendering;

public sealed class CognitiveHazardOverlay
{
    private readonly Texture2D _pixel;
    private Texture2D? _vignette;
    private float _phaseSeconds;

    public CognitiveHazardOverlay(Texture2D pixel)
    {
        _pixel = pixel;
    }

    public void Initialize(GraphicsDevice device)
    {
        // Disposing first lets Initialize run again without leaking the previous texture.
        _vignette?.Dispose();
        _vignette = BakeRadialVignette(device, 256);
    }

    public void Update(GameWorld world, float deltaSeconds, VisualSettings settings)
    {
        if (!settings.CognitiveHazardEffectsEnabled)
        {
            return;
        }

        _phaseSeconds += deltaSeconds;
    }

    public void Draw(SpriteBatch sb, GameWorld world, Rectangle screenRect, VisualSettings settings)
    {
        if (!settings.CognitiveHazardEffectsEnabled)
        {
            return;
        }

        float overlayStrength = CognitiveHazardUiSystem.GetOverlayIntensity(world);
        // Draw continues when only the redaction source is active, because DrawRedactionBlocks can
        // still draw blocks at zero overlay intensity.
        if (overlayStrength <= 0.01f && CognitiveHazardUiSystem.Get2521RedactionStrength(world) <= 0.01f)
        {
            return;
        }

        // Scanlines and vignette need a stronger overlay than the redaction blocks do.
        if (overlayStrength > 0.05f)
        {
            DrawScanlines(sb, screenRect, overlayStrength);
            DrawPeripheralVignette(sb, screenRect, new Color(90, 40, 120), overlayStrength * 0.55f);
        }

        DrawRedactionBlocks(sb, screenRect, world, overlayStrength);

        if (CognitiveHazardUiSystem.ShouldStage4Flash(world, _phaseSeconds))
        {
            // Fill drops colors with alpha below 4, so a flash at overlay strength below about
            // 0.034 is not drawn.
            Fill(sb, screenRect, new Color((byte)255, (byte)255, (byte)255, (byte)(120f * overlayStrength)));
        }
    }

    public float PhaseSeconds => _phaseSeconds;

    private void DrawScanlines(SpriteBatch sb, Rectangle area, float intensity)
    {
        int spacing = Math.Max(3, UiScale.S(4));
        // Scrolls 28 pixels per second, wrapped to the spacing, so lines drift downward in a
        // repeating pattern.
        int offset = (int)(_phaseSeconds * 28f) % spacing;
        // Alpha stays between 10 and 89; intensity 0.5 gives 0.175, or 44.
        byte alpha = (byte)(255f * Math.Clamp(intensity * 0.35f, 0.04f, 0.35f));
        var line = new Color((byte)140, (byte)80, (byte)180, alpha);
        for (int y = area.Y + offset; y < area.Bottom; y += spacing)
        {
            Fill(sb, new Rectangle(area.X, y, area.Width, 1), line);
        }
    }

    private void DrawRedactionBlocks(SpriteBatch sb, Rectangle area, GameWorld world, float intensity)
    {
        float strength = Math.Max(intensity, CognitiveHazardUiSystem.Get2521RedactionStrength(world) * 0.5f);
        if (strength <= 0.05f)
        {
            return;
        }

        // Re-seeding each frame from game day and breach stage gives the same layout every frame,
        // so the blocks hold still and move only when the day or stage changes.
        int seed = world.GameDay * 7919 + world.MemeticBreach.Stage * 13;
        // Strength 0.5 gives 8 blocks.
        int blockCount = 4 + (int)(strength * 8f);
        var rng = new Random(seed);
        byte blockAlpha = (byte)(255f * Math.Clamp(strength * 0.75f, 0.12f, 0.85f));
        for (int i = 0; i < blockCount; i++)
        {
            int w = UiScale.S(rng.Next(48, 160));
            int h = UiScale.S(rng.Next(12, 28));
            // Max(1, …) keeps the upper bound of Next positive when a block is wider or taller
            // than the area.
            int x = area.X + rng.Next(0, Math.Max(1, area.Width - w));
            int y = area.Y + rng.Next(0, Math.Max(1, area.Height - h));
            Fill(sb, new Rectangle(x, y, w, h), new Color((byte)8, (byte)8, (byte)10, blockAlpha));
        }
    }

    private void DrawPeripheralVignette(SpriteBatch sb, Rectangle area, Color color, float strength)
    {
        byte alpha = (byte)(255f * Math.Clamp(strength, 0f, 1f));
        if (_vignette is not null)
        {
            sb.Draw(_vignette, area, new Color(color.R, color.G, color.B, alpha));
            return;
        }

        // Without a baked texture, four edge bands each a fifth of the smaller side are drawn; the
        // color is scaled by alpha, because multiplying a Color scales all four channels.
        int band = Math.Min(area.Width, area.Height) / 5;
        Color c = color * (alpha / 255f);
        Fill(sb, new Rectangle(area.X, area.Y, area.Width, band), c);
        Fill(sb, new Rectangle(area.X, area.Bottom - band, area.Width, band), c);
        Fill(sb, new Rectangle(area.X, area.Y, band, area.Height), c);
        Fill(sb, new Rectangle(area.Right - band, area.Y, band, area.Height), c);
    }

    private static Texture2D BakeRadialVignette(GraphicsDevice device, int size)
    {
        var data = new Color[size * size];
        float cx = size / 2f;
        float cy = size / 2f;
        float maxR = MathF.Sqrt(cx * cx + cy * cy);
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = x - cx + 0.5f;
                float dy = y - cy + 0.5f;
                // Distance from the pixel center, as a fraction of the corner distance, is
                // remapped so the inner quarter stays clear and alpha rises quadratically to full
                // at the corners. At the middle of an edge of a 256 texture the ratio is about
                // 0.70, t about 0.61 and alpha 93.
                float t = Math.Clamp((MathF.Sqrt(dx * dx + dy * dy) / maxR - 0.25f) / 0.75f, 0f, 1f);
                int alpha = (int)(255f * t * t);
                data[y * size + x] = new Color(255, 255, 255, alpha);
            }
        }

        var tex = new Texture2D(device, size, size);
        tex.SetData(data);
        return tex;
    }

    private void Fill(SpriteBatch sb, Rectangle rect, Color color)
    {
        // Near-transparent colors are skipped as well as empty rectangles.
        if (rect.Width <= 0 || rect.Height <= 0 || color.A < 4)
        {
            return;
        }

        sb.Draw(_pixel, rect, color);
    }
}
