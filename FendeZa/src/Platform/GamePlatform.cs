/*
 * Static access point for per-platform OS services: one IPlatformServices implementation is
 * installed with Initialize, and each forwarding member reaches it through Current, which throws
 * until then. The interface's default members make lifecycle notifications no-ops and cutout
 * insets zero, so implementations only override what they need. Bundled fonts differ:
 * SetBundledFont can fill a cache before Initialize, and TryLoadBundledFont looks there first,
 * asking the installed services only on a miss.
 */
namespace FendeZa.Platform;

/// <summary>
/// Abstracts OS-level side effects for desktop vs mobile builds.
/// </summary>
public interface IPlatformServices
{
    bool IsMobile { get; }
    bool SupportsExternalMods { get; }
    bool UseStaticMods { get; }
    bool SkipAutoUpdate { get; }

    string GameDataRoot { get; }
    Task RunStartupSequenceAsync(Action<string> reportStatus, CancellationToken cancellationToken = default);

    (int X, int Y, int Right, int Bottom) GetSafeAreaInsets();

    (int X, int Y, int Right, int Bottom) GetDisplayCutoutInsets()
    {
        // Default when an implementation does not override: no cutout.
        return (0, 0, 0, 0);
    }

    /// <summary>
    /// Default no-op, as are the tick and exit notifications below, for implementations that don't
    /// override them.
    /// </summary>
    void NotifyGameStarting()
    {
    }

    void NotifyGameTick()
    {
    }

    void NotifyGameExiting()
    {
    }
    (int Width, int Height)? TryGetDisplaySize();
    void OpenUrl(string url);
    PlatformAlertResult ShowAlert(string message, string title, bool yesNo = false);
    byte[]? TryLoadBundledFont(string fileName);
}

public static class GamePlatform
{
    /// <summary>
    /// Null until Initialize; a later Initialize replaces the earlier services.
    /// </summary>
    private static IPlatformServices? _current;
    /// <summary>
    /// Keys compare ignoring case, so "Font.ttf" and "font.ttf" share one entry; a stored null is
    /// still a hit.
    /// </summary>
    private static readonly Dictionary<string, byte[]?> BundledFontCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Throws until Initialize has run, so every forwarding member below does too.
    /// </summary>
    public static IPlatformServices Current => _current ?? throw new InvalidOperationException("Platform services not initialized.");

    public static void Initialize(IPlatformServices services)
    {
        _current = services;
    }

    /// <summary>Supplies already-read TTF bytes before <see cref="Initialize"/> (desktop Program.cs).</summary>
    public static void SetBundledFont(string fileName, byte[]? data)
    {
        // Overwrites any earlier entry for the same name.
        BundledFontCache[fileName] = data;
    }

    public static bool IsMobile => Current.IsMobile;
    public static bool SupportsExternalMods => Current.SupportsExternalMods;
    public static bool UseStaticMods => Current.UseStaticMods;
    public static bool SkipAutoUpdate => Current.SkipAutoUpdate;
    public static string GameDataRoot => Current.GameDataRoot;
    public static Task RunStartupSequenceAsync(Action<string> reportStatus, CancellationToken cancellationToken = default)
        => Current.RunStartupSequenceAsync(reportStatus, cancellationToken);
    public static (int X, int Y, int Right, int Bottom) GetSafeAreaInsets() => Current.GetSafeAreaInsets();
    public static (int X, int Y, int Right, int Bottom) GetDisplayCutoutInsets() => Current.GetDisplayCutoutInsets();
    public static (int Width, int Height)? TryGetDisplaySize() => Current.TryGetDisplaySize();
    public static void OpenUrl(string url) => Current.OpenUrl(url);
    public static PlatformAlertResult ShowAlert(string message, string title, bool yesNo = false)
        => Current.ShowAlert(message, title, yesNo);

    public static void NotifyGameStarting() => Current.NotifyGameStarting();
    public static void NotifyGameTick() => Current.NotifyGameTick();
    public static void NotifyGameExiting() => Current.NotifyGameExiting();

    public static byte[]? TryLoadBundledFont(string fileName)
    {
        // A cache hit, even a cached null, returns without touching Current, so it works before
        // Initialize.
        if (BundledFontCache.TryGetValue(fileName, out var cached))
        {
            return cached;
        }

        // Results fetched from the services are not added to the cache.
        return Current.TryLoadBundledFont(fileName);
    }
}
