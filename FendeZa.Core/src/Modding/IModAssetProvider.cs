namespace FendeZa.Core.Modding;

/// <summary>File access rooted in a mod's own asset directory.</summary>
public interface IModAssetProvider
{
    /// <summary>
    /// The path is relative to the mod's own asset directory.
    /// </summary>
    string GetAssetPath(string relativePath);
    bool AssetExists(string relativePath);
}
