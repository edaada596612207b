using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FendeZa.Core.Modding;

namespace FendeZa.Platform.Multiplayer;

/// <summary>
/// Hash of the client-side mods that are enabled in a game root: the same mods give the same hash
/// on the host and the client, whatever their order.
/// </summary>
public static class ClientModListHash
{
    /// <summary>"Client" and "Both" mods must be present on every client.</summary>
    public static bool IsClientSide(string? deployment) => deployment?.Trim() is "Client" or "Both";

    public static string ComputeFromGameRoot(string gameRoot)
    {
        var installed = ModCatalogScanner.ScanModsDirectory(gameRoot);
        var enabledIds = ClientModStateHelper.GetEnabledModIds(gameRoot, installed);
        var entries = ModCatalogScanner.BuildEnabledModEntries(
            installed.Where(m => enabledIds.Contains(m.Id) && IsClientSide(m.Multiplayer?.Deployment)));
        var lines = entries.Select(e => $"{e.Id}@{e.Version}:{e.Hash}").Order(StringComparer.Ordinal);
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
        return Convert.ToHexString(digest).ToLowerInvariant();
    }
}

/// <summary>
/// Reads and writes the enabled flags in the game root's mods_state.json, the file the game's
/// ModLoader keeps; a mod with no entry there is enabled.
/// </summary>
public static class ClientModStateHelper
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true
    };

    public static HashSet<string> GetEnabledModIds(string gameRoot, IEnumerable<ModManifest> installed)
    {
        var state = LoadState(gameRoot);
        return installed
            .Where(m => state.Mods.FirstOrDefault(s => s.Id == m.Id)?.Enabled ?? true)
            .Select(m => m.Id)
            .ToHashSet(StringComparer.Ordinal);
    }

    public static void EnableMods(string gameRoot, IEnumerable<string> modIds)
    {
        var state = LoadState(gameRoot);
        foreach (var id in modIds)
        {
            var entry = state.Mods.FirstOrDefault(m => m.Id == id);
            if (entry is null)
                state.Mods.Add(new ModStateEntry { Id = id, Enabled = true });
            else
                entry.Enabled = true;
        }

        File.WriteAllText(PortableRootLayout.GetModsStatePath(gameRoot), JsonSerializer.Serialize(state, JsonOptions));
    }

    private static ModsStateFile LoadState(string gameRoot)
    {
        var path = PortableRootLayout.GetModsStatePath(gameRoot);
        if (!File.Exists(path))
            return new ModsStateFile();
        try
        {
            return JsonSerializer.Deserialize<ModsStateFile>(File.ReadAllText(path), JsonOptions) ?? new ModsStateFile();
        }
        catch (JsonException)
        {
            return new ModsStateFile();
        }
    }
}
