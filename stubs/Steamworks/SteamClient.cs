// Stand-in for the Steamworks API's SteamClient (the Steam client library cannot run here).
// The Steam client counts as running only where the environment variable STEAMWORKS_STANDIN_RUNNING
// is "1"; elsewhere Init throws, as the real library does when Steam is not running.
namespace Steamworks;

public static class SteamClient
{
    public static bool IsValid { get; private set; }

    public static uint AppId { get; private set; }

    public static void Init(uint appId, bool asyncCallbacks = true)
    {
        if (Environment.GetEnvironmentVariable("STEAMWORKS_STANDIN_RUNNING") != "1")
            throw new InvalidOperationException("Steam is not running");
        if (IsValid)
            throw new InvalidOperationException("Steam is already initialized");
        AppId = appId;
        IsValid = true;
    }

    /// <summary>Nothing is queued in the stand-in, so there are no callbacks to run.</summary>
    public static void RunCallbacks()
    {
    }

    public static void Shutdown()
    {
        IsValid = false;
    }

    internal static void EnsureValid()
    {
        if (!IsValid)
            throw new InvalidOperationException("Steam is not initialized");
    }
}
