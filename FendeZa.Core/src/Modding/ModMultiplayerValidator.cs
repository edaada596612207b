/*
 * Checks enabled mods against a chosen game mode. Only mods deployed as Server or Both are
 * checked, and any of them whose supported-mode list does not cover the mode is collected as a
 * conflict with a message. IsValid ends up true exactly when no conflicts were found.
 */
namespace FendeZa.Core.Modding;

public sealed class ModMultiplayerInfo
{
    /// <summary>联机部署方式：Client、Server 或 Both。</summary>
    public string Deployment { get; init; } = "";

    /// <summary>
    /// 支持的游戏模式 ID 列表；<c>*</c> 表示通配。
    /// </summary>
    public List<string> SupportedGameModes { get; init; } = new();
}

public sealed class ModMultiplayerValidationResult
{
    public bool IsValid { get; set; } = true;
    public List<ModManifest> Conflicts { get; } = new();
    public List<string> Messages { get; } = new();
}

public static class ModMultiplayerValidator
{
    public static ModMultiplayerValidationResult ValidateForGameMode(
        IReadOnlyList<ModManifest> enabledMods,
        string gameModeId)
    {
        var result = new ModMultiplayerValidationResult();

        foreach (var mod in enabledMods)
        {
            var mp = mod.Multiplayer;
            if (mp is null)
                continue;

            // Deployment is trimmed and then matched case-sensitively, so " Server" counts but
            // "server" does not. Client-only or unrecognized values are skipped.
            var deployment = mp.Deployment.Trim();
            var activeDeployment = deployment is "Server" or "Both";
            if (!activeDeployment)
                continue;

            if (!SupportsGameMode(mp.SupportedGameModes, gameModeId))
            {
                result.Conflicts.Add(mod);
                result.Messages.Add(
                    $"Mod {mod.Name} 不支持游戏模式 {gameModeId}，请更换 mod 或游戏模式。");
            }
        }

        result.IsValid = result.Conflicts.Count == 0;
        return result;
    }

    public static bool SupportsGameMode(IReadOnlyList<string> supported, string gameModeId)
    {
        // An empty list supports nothing, and "*" anywhere matches every mode. Otherwise ids
        // compare ignoring case, so "Coop" matches "coop".
        if (supported.Count == 0)
            return false;
        if (supported.Any(s => s == "*"))
            return true;
        return supported.Any(s =>
            string.Equals(s, gameModeId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Matches the three values exactly, without the trimming ValidateForGameMode applies.
    /// </summary>
    public static bool IsMultiplayerCapable(ModManifest mod)
        => mod.Multiplayer is not null
           && mod.Multiplayer.Deployment is "Client" or "Server" or "Both";
}
