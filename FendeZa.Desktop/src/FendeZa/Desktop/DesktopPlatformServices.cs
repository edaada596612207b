/*
 * Desktop implementation of the platform services. It reports a non-mobile host with external mods
 * and auto-update enabled, and it roots game data at the application directory. It also routes
 * game start, tick and exit notifications to DesktopPlatformBootstrap. Alerts use a native Win32
 * message box on Windows and fall back to standard error elsewhere.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using FendeZa.Platform;
using FendeZa.Platform.Account;

namespace FendeZa.Desktop;

public sealed class DesktopPlatformServices : IPlatformServices
{
    public bool IsMobile => false;

    public bool SupportsExternalMods => true;

    public bool UseStaticMods => false;

    public bool SkipAutoUpdate => false;

    public string GameDataRoot => AppContext.BaseDirectory;

    public Task RunStartupSequenceAsync(Action<string> reportStatus, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public (int X, int Y, int Right, int Bottom) GetSafeAreaInsets() => (0, 0, 0, 0);

    public (int Width, int Height)? TryGetDisplaySize() => null;

    public void OpenUrl(string url)
    {
        // UseShellExecute hands the URL to the operating system, so its registered handler opens
        // it.
        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

    public byte[]? TryLoadBundledFont(string fileName) => null;

    public void NotifyGameStarting() => DesktopPlatformBootstrap.Initialize(GameDataRoot);

    public void NotifyGameTick() => DesktopPlatformBootstrap.Tick();

    public void NotifyGameExiting() => DesktopPlatformBootstrap.Shutdown();

    public PlatformAlertResult ShowAlert(string message, string title, bool yesNo = false)
    {
        if (!OperatingSystem.IsWindows())
        {
            Console.Error.WriteLine($"{title}: {message}");
            // With no dialog to answer, a yes/no prompt counts as declined.
            return PlatformAlertResult.No;
        }

        uint type = (yesNo ? 0x04u : 0x00u) | 0x40u; // MB_YESNO / MB_ICONINFORMATION
        var result = MessageBoxW(nint.Zero, message, title, type);
        // 6 is the Win32 IDYES code; every other return, including a failure, maps to No.
        return result == 6 ? PlatformAlertResult.Yes : PlatformAlertResult.No;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(nint hWnd, string text, string caption, uint type);
}
