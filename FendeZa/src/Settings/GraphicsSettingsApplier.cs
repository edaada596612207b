/*
 * Translates display, frame-rate and anti-aliasing settings into MonoGame Game and
 * GraphicsDeviceManager properties. On mobile platforms, Apply hands off to ApplyMobile, which
 * always runs full-screen landscape at the size found by ResolveMobileBackBufferSize. On desktop
 * it sets the back buffer size and full-screen flags for each display mode. Both paths set
 * anti-aliasing before a single ApplyChanges, so all the property changes take effect together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.Settings;

/// <summary>
/// 将 <see cref="GameSettings"/> 应用到 MonoGame（分辨率 / 全屏 / FPS 上限等）。
/// </summary>
public static class GraphicsSettingsApplier
{
    /// <summary>无边框使用显示器当前分辨率；其余模式使用设置中的 Width/Height。</summary>
    public static (int Width, int Height) ResolveBackBufferSize(GameSettings settings)
    {
        if (settings.DisplayMode == DisplayMode.BorderlessFullscreen)
        {
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            return (mode.Width, mode.Height);
        }

        return (settings.Width, settings.Height);
    }

    public static void Apply(Game game, GraphicsDeviceManager graphics, GameSettings settings)
    {
        if (Platform.GamePlatform.IsMobile)
        {
            ApplyMobile(game, graphics, settings);
            return;
        }

        var window = game.Window;
        var borderless = settings.DisplayMode == DisplayMode.BorderlessFullscreen;
        // The border flag is set before ApplyChanges so the window is already borderless when it
        // is resized to the monitor size.
        if (window != null)
            window.IsBorderless = borderless;

        switch (settings.DisplayMode)
        {
            case DisplayMode.Windowed:
                graphics.PreferredBackBufferWidth = settings.Width;
                graphics.PreferredBackBufferHeight = settings.Height;
                graphics.IsFullScreen = false;
                // HardwareModeSwitch stays off for windowed and borderless modes; only exclusive
                // Fullscreen turns it on.
                graphics.HardwareModeSwitch = false;
                break;
            case DisplayMode.BorderlessFullscreen:
            {
                var (bw, bh) = ResolveBackBufferSize(settings);
                graphics.PreferredBackBufferWidth = bw;
                graphics.PreferredBackBufferHeight = bh;
                graphics.IsFullScreen = false;
                graphics.HardwareModeSwitch = false;
                break;
            }
            case DisplayMode.Fullscreen:
                graphics.PreferredBackBufferWidth = settings.Width;
                graphics.PreferredBackBufferHeight = settings.Height;
                graphics.IsFullScreen = true;
                graphics.HardwareModeSwitch = true;
                break;
        }

        // Zero or negative means unlimited, with a variable time step. Otherwise the step is fixed
        // at 1 / FpsLimit seconds; for example, 144 gives about 6.94 ms. Vsync stays off on
        // desktop in both cases.
        if (settings.FpsLimit <= 0)
        {
            game.IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = false;
        }
        else
        {
            game.IsFixedTimeStep = true;
            game.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / settings.FpsLimit);
            graphics.SynchronizeWithVerticalRetrace = false;
        }

        ApplyAntiAlias(graphics, settings);
        graphics.ApplyChanges();

        // Moved after ApplyChanges so that the resized borderless window covers the screen from
        // its top-left corner.
        if (borderless && window != null)
            window.Position = Point.Zero;
    }

    public static void ApplyAntiAlias(GraphicsDeviceManager graphics, GameSettings settings)
    {
        var aa = settings.AntiAlias;
        if (Platform.GamePlatform.IsMobile && aa == AntiAliasMode.MSAA4x)
            aa = AntiAliasMode.MSAA2x;
        // Only whether the mode is Off reaches the device manager; no sample count is set here.
        graphics.PreferMultiSampling = aa != AntiAliasMode.Off;
    }

    private static void ApplyMobile(Game game, GraphicsDeviceManager graphics, GameSettings settings)
    {
        var (width, height) = ResolveMobileBackBufferSize(game);
        if (width <= 0 || height <= 0)
        {
            width = 2832;
            height = 1316;
        }

        // Forces landscape, so 1080×2400 becomes 2400×1080. This is needed because the platform
        // display size is returned without reordering its sides.
        if (width < height)
            (width, height) = (height, width);

        graphics.PreferredBackBufferWidth = width;
        graphics.PreferredBackBufferHeight = height;
        graphics.IsFullScreen = true;
        graphics.HardwareModeSwitch = false;
        graphics.SynchronizeWithVerticalRetrace = true;

        game.IsFixedTimeStep = true;
        // On mobile, vsync is on and the step is always fixed. An FpsLimit of zero or less means
        // 60 fps, a step of about 16.7 ms.
        var limit = settings.FpsLimit > 0 ? settings.FpsLimit : 60;
        game.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / limit);

        ApplyAntiAlias(graphics, settings);
        graphics.ApplyChanges();
    }

    private static (int Width, int Height) ResolveMobileBackBufferSize(Game game)
    {
        // Sources are tried in order: window client bounds, then the platform display size, then
        // the adapter's current mode. Each is used only when both sides are positive, and the
        // window and adapter results are ordered long side first.
        try
        {
            if (game.Window != null)
            {
                var client = game.Window.ClientBounds;
                if (client.Width > 0 && client.Height > 0)
                {
                    var w = Math.Max(client.Width, client.Height);
                    var h = Math.Min(client.Width, client.Height);
                    return (w, h);
                }
            }
        }
        catch
        {
            // GameWindow 可能尚未就绪
        }

        var display = Platform.GamePlatform.TryGetDisplaySize();
        if (display is { Item1: > 0, Item2: > 0 })
            return display.Value;

        try
        {
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            if (mode.Width > 0 && mode.Height > 0)
            {
                var w = Math.Max(mode.Width, mode.Height);
                var h = Math.Min(mode.Width, mode.Height);
                return (w, h);
            }
        }
        catch
        {
            // ignore
        }

        return (2832, 1316);
    }
}
