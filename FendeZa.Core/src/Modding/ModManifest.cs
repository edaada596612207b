/*
 * Carries one mod's metadata: identity and version, entry assembly and type, relationships to
 * other mods, game-version bounds, Harmony flags and multiplayer settings.
 */
namespace FendeZa.Core.Modding;

public sealed class ModManifest
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string Author { get; init; } = "";
    /// <summary>
    /// ModSaveCompatibilityChecker parses this after ModConflictChecker.NormalizeVersion and falls
    /// back to exact string comparison when parsing fails.
    /// </summary>
    public required string Version { get; init; }
    public required string EntryAssembly { get; init; }
    public required string EntryType { get; init; }
    /// <summary>
    /// Dependencies and LoadAfter both become ordering edges in ModLoadOrderResolver, and entries
    /// that name mods which are not enabled are skipped there.
    /// </summary>
    public List<string> Dependencies { get; init; } = new();
    public List<string> OptionalDependencies { get; init; } = new();
    public List<string> LoadAfter { get; init; } = new();
    public List<string> IncompatibleWith { get; init; } = new();
    public string Description { get; init; } = "";
    public List<string> Tags { get; init; } = new();
    public string? MinGameVersion { get; init; }
    public string? MaxGameVersion { get; init; }
    public bool DeclarativeOnly { get; init; }
    public string? HarmonyId { get; init; }
    public bool UsesHarmony { get; init; }
    /// <summary>
    /// When null, ModMultiplayerValidator skips the mod and IsMultiplayerCapable returns false.
    /// </summary>
    public ModMultiplayerInfo? Multiplayer { get; init; }

    /// <summary>扫描时设置为模组根目录。</summary>
    public string Directory { get; init; } = "";
}
