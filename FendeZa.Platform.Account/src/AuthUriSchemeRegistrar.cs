using System;
using Microsoft.Win32;

namespace FendeZa.Platform.Account;

public static class AuthUriSchemeRegistrar
{
    private const string Scheme = "fendeza";
    private const string ProtocolKey = @"SOFTWARE\Classes\fendeza";

    public static void RegisterIfNeeded(string? exePath = null)
    {
        if (!OperatingSystem.IsWindows())
            return;

        exePath ??= Environment.ProcessPath;
        if (string.IsNullOrWhiteSpace(exePath))
            return;

        try
        {
            using var existing = Registry.CurrentUser.OpenSubKey(ProtocolKey);
            if (existing is not null)
            {
                using var cmd = existing.OpenSubKey(@"shell\open\command");
                var current = cmd?.GetValue(null) as string;
                // Registration is skipped when the existing open command already contains this
                // executable path, ignoring case. Otherwise the keys are rewritten, for example
                // after the game has moved.
                if (current is not null && current.Contains(exePath, StringComparison.OrdinalIgnoreCase))
                    return;
            }

            using var key = Registry.CurrentUser.CreateSubKey(ProtocolKey);
            key?.SetValue(null, "URL:fendeza Protocol");
            // The empty "URL Protocol" value is what makes Windows treat this key as a URL scheme.
            key?.SetValue("URL Protocol", "");
            using var icon = key?.CreateSubKey("DefaultIcon");
            icon?.SetValue(null, $"\"{exePath}\",0");
            using var command = key?.CreateSubKey(@"shell\open\command");
            // Windows replaces %1 with the clicked link, which then arrives as a command-line
            // argument.
            command?.SetValue(null, $"\"{exePath}\" \"%1\"");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unlike AuthCallbackRelay.ForwardFromCommandLine, this queues links in memory in this process
    /// and does not write them to the shared file.
    /// </summary>
    public static void CaptureLaunchUri(string[] args)
    {
        foreach (var arg in args)
        {
            if (arg.StartsWith($"{Scheme}://", StringComparison.OrdinalIgnoreCase))
                AuthCallbackQueue.Enqueue(arg);
        }
    }
}
