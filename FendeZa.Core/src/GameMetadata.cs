namespace FendeZa.Core;

/// <summary>
/// The game's version and window title. The net48 updater links this file, so it uses nothing
/// beyond the base library and no other Core type.
/// </summary>
public static class GameMetadata
{
    /// <summary>Semantic version written into saves and compared by the update check.</summary>
    public const string Version = "1.0.0";

    public const string DisplayTitle = "站点主管：收容协议 v" + Version;
}
