/*
 * Builds the local mod catalog from each immediate subfolder of the portable mods directory that
 * holds a mod.json, and returns an empty list when that directory is missing. Helpers then work on
 * the catalog. One filters the mods a server can load for a game mode. One turns a selection into
 * EnabledModEntry records with SHA-256 hashes of their entry assemblies. One checks an enabled-ID
 * set through ModMultiplayerValidator.
 */
using System.Security.Cryptography;
using System.Text.Json;
using FendeZa.Core.Modding;

namespace FendeZa.Platform.Multiplayer;

public static class ModCatalogScanner
{
    public static List<ModManifest> ScanModsDirectory(string rootDir)
    {
        var modsPath = PortableRootLayout.GetModsPath(rootDir);
        var result = new List<ModManifest>();
        if (!Directory.Exists(modsPath))
        {
            return result;
        }

        foreach (var dir in Directory.GetDirectories(modsPath))
        {
            var manifestPath = Path.Combine(dir, "mod.json");
            if (!File.Exists(manifestPath))
            {
                continue;
            }

            // A failure in one manifest skips only that mod: a missing id or name makes
            // GetProperty throw, and so does a supportedGameModes value that is not an array.
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(manifestPath));
                var root = doc.RootElement;
                ModMultiplayerInfo? mp = null;
                if (root.TryGetProperty("multiplayer", out var mpEl))
                {
                    // Null or empty mode strings are removed, so ["ffa", ""] becomes ["ffa"]; a
                    // missing deployment becomes an empty string.
                    mp = new ModMultiplayerInfo
                    {
                        Deployment = mpEl.TryGetProperty("deployment", out var dep) ? dep.GetString() ?? "" : "",
                        SupportedGameModes = mpEl.TryGetProperty("supportedGameModes", out var modesEl)
                            ? modesEl.EnumerateArray().Select(e => e.GetString() ?? "").Where(s => s.Length > 0).ToList()
                            : []
                    };
                }

                result.Add(new ModManifest
                {
                    Id = root.GetProperty("id").GetString() ?? "",
                    Name = root.GetProperty("name").GetString() ?? "",
                    Version = root.TryGetProperty("version", out var ver) ? ver.GetString() ?? "" : "",
                    EntryAssembly = root.TryGetProperty("entryAssembly", out var ea) ? ea.GetString() ?? "" : "",
                    EntryType = root.TryGetProperty("entryType", out var et) ? et.GetString() ?? "" : "",
                    Multiplayer = mp,
                    Directory = dir
                });
            }
            catch
            {
                // 跳过无效 Mod
            }
        }

        return result;
    }

    public static List<ModManifest> FilterServerCompatible(IReadOnlyList<ModManifest> mods, string gameModeId)
    {
        return mods.Where(m =>
        {
            if (m.Multiplayer is not { } mp)
            {
                return false;
            }

            // Deployment is trimmed but compared case-sensitively, so " Both " passes and "both"
            // does not; mods without a multiplayer block never qualify.
            return mp.Deployment.Trim() is "Server" or "Both"
                && ModMultiplayerValidator.SupportsGameMode(mp.SupportedGameModes, gameModeId);
        }).ToList();
    }

    public static List<EnabledModEntry> BuildEnabledModEntries(IEnumerable<ModManifest> selected)
    {
        var entries = new List<EnabledModEntry>();
        foreach (var mod in selected)
        {
            var dllPath = Path.Combine(mod.Directory, mod.EntryAssembly);
            // The hash is lowercase hex of the whole entry assembly file. It is empty when no file
            // exists at that path, as when EntryAssembly is empty and the path is the mod folder
            // itself.
            var hash = File.Exists(dllPath)
                ? Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(dllPath))).ToLowerInvariant()
                : "";
            entries.Add(new EnabledModEntry
            {
                Id = mod.Id,
                Version = mod.Version,
                Hash = hash,
                Deployment = mod.Multiplayer?.Deployment
            });
        }

        return entries;
    }

    public static ModMultiplayerValidationResult ValidateEnabledForGameMode(
        IReadOnlyList<ModManifest> allMods,
        IEnumerable<string> enabledIds,
        string gameModeId)
    {
        // IDs match ordinally, and enabled IDs with no scanned mod are dropped before validation
        // rather than reported.
        var idSet = enabledIds.ToHashSet(StringComparer.Ordinal);
        var selected = allMods.Where(m => idSet.Contains(m.Id)).ToList();
        return ModMultiplayerValidator.ValidateForGameMode(selected, gameModeId);
    }
}
