/*
 * Shows a native Win32 message box and maps its return to a yes/no result; off Windows it writes
 * caption and text to standard error and answers No.
 */
using System.Runtime.InteropServices;

namespace FendeZa.Updates;

internal enum NativeDialogResult
{
    No = 7,
    Yes = 6,
}

[Flags]
internal enum NativeDialogButtons
{
    YesNo = 0x04,
    IconInformation = 0x40,
}

internal static class NativeDialog
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(nint hWnd, string text, string caption, uint type);

    public static NativeDialogResult Show(string text, string caption, NativeDialogButtons buttons)
    {
        if (OperatingSystem.IsWindows())
        {
            // The button flags pass through unchanged as the Win32 type value, which is why the
            // enum values match MB_YESNO and MB_ICONINFORMATION.
            return (NativeDialogResult)MessageBoxW(nint.Zero, text, caption, (uint)buttons);
        }

        Console.Error.WriteLine($"{caption}: {text}");
        return NativeDialogResult.No;
    }
}
