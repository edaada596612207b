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
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
