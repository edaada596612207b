/*
 * Builds the paths for the fixed save slots, all as files under a "Saves" folder inside the game
 * root.
 */
namespace FendeZa.Core.Save;

public static class SavePaths
{
    public const string ManualFileName = "save.json";
    public const string QuicksaveFileName = "quicksave.json";
    public const string AutosaveFileName = "autosave.json";
    public const string IronmanFileName = "ironman.json";

    public static string GetSavesDirectory(string gameRoot) => Path.Combine(gameRoot, "Saves");

    public static string Manual(string gameRoot) => Path.Combine(GetSavesDirectory(gameRoot), ManualFileName);

    public static string Quicksave(string gameRoot) => Path.Combine(GetSavesDirectory(gameRoot), QuicksaveFileName);

    public static string Autosave(string gameRoot) => Path.Combine(GetSavesDirectory(gameRoot), AutosaveFileName);

    /// <summary>铁人存档（Permadeath）。</summary>
    public static string Ironman(string gameRoot) => Path.Combine(GetSavesDirectory(gameRoot), IronmanFileName);

    /// <summary>
    /// The manual, quick and autosave slots are always yielded, even when their files do not exist.
    /// The ironman slot is yielded only when its file is present. Because this is an iterator, that
    /// check runs when enumeration reaches it.
    /// </summary>
    public static IEnumerable<(string Label, string Path)> AllSlots(string gameRoot)
    {
        yield return ("手动存档", Manual(gameRoot));
        yield return ("快速存档", Quicksave(gameRoot));
        yield return ("自动存档", Autosave(gameRoot));
        if (File.Exists(Ironman(gameRoot)))
            yield return ("Ironman", Ironman(gameRoot));
    }
}
