/*
 * Holds a replaceable callback for opening a URL; the default hands it to the operating system
 * shell.
 */
using System.Diagnostics;

namespace FendeZa.Platform.Account;

/// <summary>如何打开游戏绑定页。</summary>
public static class AccountUrlOpener
{
    /// <summary>UI 层默认：系统浏览器。</summary>
    public static Action<string> Open { get; set; } = url =>
    {
        try
        {
            // UseShellExecute lets the OS choose the handler.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch
        {
            // 静默失败
        }
    };
}
