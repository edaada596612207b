/*
 * Graphics options for the anti-aliasing level and the window or fullscreen mode.
 */
namespace FendeZa.Settings;

public enum AntiAliasMode
{
    Off,
    MSAA2x,
    MSAA4x
}

public enum DisplayMode
{
    Windowed,
    BorderlessFullscreen,
    Fullscreen
}
