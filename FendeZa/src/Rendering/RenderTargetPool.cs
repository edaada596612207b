/*
 * Keeps one pair of same-sized colour render targets, a scene target and a light target. Both are
 * reallocated together whenever a different size is requested. The accessors throw until
 * EnsureSize has allocated them.
 */
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.Rendering;

/// <summary>
/// Manages reusable render targets for lighting and map compositing.
/// Automatically resizes when map bounds change.
/// </summary>
public sealed class RenderTargetPool : IDisposable
{
    private readonly GraphicsDevice _device;
    private RenderTarget2D? _sceneTarget;
    private RenderTarget2D? _lightTarget;
    private int _width;
    private int _height;

    public RenderTargetPool(GraphicsDevice device)
    {
        _device = device;
    }

    public RenderTarget2D SceneTarget => _sceneTarget ?? throw new InvalidOperationException("Render targets not allocated. Call EnsureSize first.");
    public RenderTarget2D LightTarget => _lightTarget ?? throw new InvalidOperationException("Render targets not allocated. Call EnsureSize first.");
    public bool IsAllocated => _sceneTarget is not null;

    public void EnsureSize(int width, int height)
    {
        // Sizes are clamped to at least 1, so an empty or negative viewport still allocates 1×1
        // targets. Requesting 800×600 twice allocates once, while a later 800×500 disposes and
        // recreates both targets.
        width = Math.Max(1, width);
        height = Math.Max(1, height);

        if (_sceneTarget is not null && _width == width && _height == height)
        {
            return;
        }

        DisposeTargets();
        _width = width;
        _height = height;
        _sceneTarget = new RenderTarget2D(_device, width, height, false, SurfaceFormat.Color, DepthFormat.None);
        _lightTarget = new RenderTarget2D(_device, width, height, false, SurfaceFormat.Color, DepthFormat.None);
    }

    public void Dispose()
    {
        DisposeTargets();
        GC.SuppressFinalize(this);
    }

    private void DisposeTargets()
    {
        _sceneTarget?.Dispose();
        _lightTarget?.Dispose();
        // Nulling the fields makes IsAllocated false and makes the accessors throw after disposal.
        _sceneTarget = null;
        _lightTarget = null;
    }
}
