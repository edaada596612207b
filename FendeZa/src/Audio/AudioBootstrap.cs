/*
 * Cleans audio-related environment variables before the audio backend starts. Legacy SDL driver
 * names are mapped to names the binding accepts, and a "dummy" driver is removed. OpenAL Soft gets
 * a default driver list only when none is set.
 */
using System;
using System.Collections.Generic;

namespace FendeZa.Audio;

/// <summary>
/// MonoGame WindowsDX 的 OpenAL 绑定在构造 SDL 音频后端时只接受 sdl.dll 文档中的驱动名。
/// 用户环境或切换逻辑可能残留非法值，会触发 ArgumentOutOfRangeException 并导致游戏无法启动。
/// </summary>
public static class AudioBootstrap
{
    /// <summary>非法 SDL2 驱动名 → OpenAL 绑定可识别的等价驱动。</summary>
    private static readonly Dictionary<string, string> LegacySdlAudioDrivers = new(StringComparer.OrdinalIgnoreCase)
    {
        ["dsound"] = "directsound",
        ["pulse"] = "pulseaudio",
    };

    public static void PrepareEnvironment()
    {
        SanitizeSdlAudioDriver();

        // Any non-blank value already present is left untouched.
        if (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("ALSOFT_DRIVERS")))
            Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "wasapi,winmm,directsound");
    }

    private static void SanitizeSdlAudioDriver()
    {
        string? driver = Environment.GetEnvironmentVariable("SDL_AUDIODRIVER");
        if (string.IsNullOrWhiteSpace(driver))
            return;

        // Matching trims and ignores case, so " DSound " becomes "directsound".
        if (LegacySdlAudioDrivers.TryGetValue(driver.Trim(), out string? replacement))
            Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", replacement);

        // sdl.dll 中无 "dummy" 音频后端；引擎使用 silent 设备索引，勿设此值。
        if (string.Equals(driver.Trim(), "dummy", StringComparison.OrdinalIgnoreCase))
            Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", null);
    }
}
