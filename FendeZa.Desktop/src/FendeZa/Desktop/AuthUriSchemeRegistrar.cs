/*
 * Forwards auth URI scheme registration and launch-argument capture to the platform account
 * registrar, passing this process's executable path for registration.
 */
namespace FendeZa.Desktop;

public static class AuthUriSchemeRegistrar
{
    public static void RegisterIfNeeded()
    {
        FendeZa.Platform.Account.AuthUriSchemeRegistrar.RegisterIfNeeded(Environment.ProcessPath);
    }

    public static void CaptureLaunchUri(string[] args)
    {
        FendeZa.Platform.Account.AuthUriSchemeRegistrar.CaptureLaunchUri(args);
    }
}
