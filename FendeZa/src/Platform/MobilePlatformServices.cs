/*
 * Platform services for mobile builds: reports mobile, no external or static mods, skipped
 * auto-update, no startup work, zero safe-area insets and no known display size. URL opening and
 * alerts go through optional callbacks given to the constructor; without them OpenUrl tries a
 * shell-execute of the URL and swallows any exception, and ShowAlert answers No.
 */
using System.Diagnostics;

namespace FendeZa.Platform;

/// <summary>
/// Platform services for Android/iOS builds.
/// </summary>
public class MobilePlatformServices : IPlatformServices
{
    private readonly string _gameDataRoot;
    private readonly Action<string>? _openUrl;
    private readonly Func<string, string, bool, PlatformAlertResult>? _showAlert;

    public MobilePlatformServices(
        string gameDataRoot,
        Action<string>? openUrl = null,
        Func<string, string, bool, PlatformAlertResult>? showAlert = null)
    {
        _gameDataRoot = gameDataRoot;
        _openUrl = openUrl;
        _showAlert = showAlert;
    }

    public bool IsMobile => true;
    public bool SupportsExternalMods => false;
    public bool UseStaticMods => false;
    public bool SkipAutoUpdate => true;
    public string GameDataRoot => _gameDataRoot;

    public Task RunStartupSequenceAsync(Action<string> reportStatus, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public (int X, int Y, int Right, int Bottom) GetSafeAreaInsets() => (0, 0, 0, 0);

    public (int Width, int Height)? TryGetDisplaySize() => null;

    public void OpenUrl(string url)
    {
        if (_openUrl is not null)
        {
            _openUrl(url);
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch
        {
            // Mobile stub — no browser handler.
        }
    }

    /// <summary>
    /// Returns null, so GamePlatform.TryLoadBundledFont yields a font here only from its cache.
    /// </summary>
    public byte[]? TryLoadBundledFont(string fileName) => null;
    public PlatformAlertResult ShowAlert(string message, string title, bool yesNo = false)
    {
        if (_showAlert is not null)
        {
            return _showAlert(message, title, yesNo);
        }
        // With no callback, a yes/no prompt reads as No.
        return PlatformAlertResult.No;
    }
}
