namespace FendeZa.Core.Updates;

/// <summary>
/// Names shared by the game's update check and the updater; this file is linked into the net48
/// updater, so it uses nothing beyond the base library.
/// </summary>
public static class UpdateConstants
{
    /// <summary>Used when meta/site_config.json names no site.</summary>
    public const string DefaultSiteBaseUrl = "https://game-portal.example";

    /// <summary>Path of the update manifest on the site.</summary>
    public const string ManifestPath = "/api/game/update/latest";

    /// <summary>Name of the downloaded release archive for one version, e.g. FendeZa-1.2.0.zip.</summary>
    public static string GetReleaseZipFileName(string version) => "FendeZa-" + version + ".zip";
}
