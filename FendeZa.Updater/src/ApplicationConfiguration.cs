using System.Windows.Forms;

internal static class ApplicationConfiguration
{
    /// <summary>
    /// Standard Windows Forms startup settings; they must run before any window or message box is
    /// created.
    /// </summary>
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // .NET Framework has no SetHighDpiMode; SetProcessDPIAware gives the same system-aware mode.
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            SetProcessDPIAware();
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();
}
