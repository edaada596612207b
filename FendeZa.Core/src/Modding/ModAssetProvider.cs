/*
 * Resolves a mod's relative asset paths against the assets folder inside the mod directory and
 * hands back a full path only when that file exists on disk.
 */
namespace FendeZa.Core.Modding;

public sealed class ModAssetProvider : IModAssetProvider
{
    private readonly string _modDirectory;

    public ModAssetProvider(string modDirectory)
    {
        _modDirectory = modDirectory;
    }

    public string? GetAssetPath(string relativePath)
    {
        var path = Path.Combine(_modDirectory, "assets", relativePath);
        return File.Exists(path) ? path : null;
    }

    public bool AssetExists(string relativePath) =>
        File.Exists(Path.Combine(_modDirectory, "assets", relativePath));
}
