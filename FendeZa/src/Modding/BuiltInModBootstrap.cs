/*
 * Makes sure a "Mods" folder exists under the game root. When GamePlatform.SupportsExternalMods is
 * false, it also fills that folder with the mod folders shipped next to the executable. Copying
 * never replaces anything: a mod folder that is already present is skipped whole, and files are
 * copied with overwrite off.
 */
using FendeZa.Platform;

namespace FendeZa.Modding;

public static class BuiltInModBootstrap
{
    public static void EnsureModsDirectory(string gameRoot)
    {
        var modsRoot = Path.Combine(gameRoot, "Mods");
        Directory.CreateDirectory(modsRoot);

        // When external mods are supported, only the empty folder is guaranteed and nothing
        // bundled is copied.
        if (GamePlatform.SupportsExternalMods)
            return;

        var bundled = Path.Combine(AppContext.BaseDirectory, "Mods");
        if (!Directory.Exists(bundled))
            return;

        CopyBundledMods(bundled, modsRoot);
    }

    private static void CopyBundledMods(string sourceRoot, string destRoot)
    {
        foreach (var sourceDir in Directory.GetDirectories(sourceRoot))
        {
            var modId = Path.GetFileName(sourceDir);
            var destDir = Path.Combine(destRoot, modId);
            // Skipping the whole folder keeps any local edits to an installed mod.
            if (Directory.Exists(destDir))
                continue;

            CopyDirectory(sourceDir, destDir);
        }
    }

    private static void CopyDirectory(string source, string dest)
    {
        Directory.CreateDirectory(dest);
        foreach (var file in Directory.GetFiles(source))
            File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), overwrite: false);
        // Recurses depth-first, creating each subfolder before copying its files.
        foreach (var directory in Directory.GetDirectories(source))
            CopyDirectory(directory, Path.Combine(dest, Path.GetFileName(directory)));
    }
}
