namespace FendeZa.Platform.Multiplayer;

/// <summary>Where the game's folders sit under its root (the same layout the game's ModLoader reads).</summary>
public static class PortableRootLayout
{
    public const string ModsFolderName = "Mods";

    public const string ModsStateFileName = "mods_state.json";

    public static string GetModsPath(string rootDir) => Path.Combine(rootDir, ModsFolderName);

    public static string GetModsStatePath(string rootDir) => Path.Combine(rootDir, ModsStateFileName);
}
