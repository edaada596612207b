/*
 * Decides whether a cloud upload or download may go ahead, given the mods a save needs and the
 * mods installed and enabled locally. An upload reuses the save compatibility checker and is
 * blocked only by warning-level mismatches. A download parses the remote list of id@version
 * strings and is blocked by any mod that is missing, disabled or at a different version. Each
 * result carries the verdict plus messages for the user.
 */
using System.Text.Json;
using FendeZa.Core.Modding;

namespace FendeZa.Core.Platform;

public sealed class CloudSaveModGateResult
{
    public bool Allowed { get; init; }
    public IReadOnlyList<string> Messages { get; init; } = Array.Empty<string>();
}

/// <summary>E3-1：云端上传/下载前的模组兼容门禁。</summary>
public static class CloudSaveModGate
{
    /// <summary>上传：本地存档的模组需求是否兼容当前本地安装。</summary>
    public static CloudSaveModGateResult CheckUpload(
        IReadOnlyList<ModSaveEntry> savedMods,
        IReadOnlyList<ModManifest> discoveredMods,
        IReadOnlyList<ModSaveEntry> currentLoadedMods,
        ModsStateFile modsState)
    {
        var report = ModSaveCompatibilityChecker.Check(savedMods, discoveredMods, currentLoadedMods, modsState);
        // With no warnings the upload passes but still reports any lower-severity mismatch
        // messages; with warnings, only the warning messages are returned.
        if (!report.HasWarnings)
            return new CloudSaveModGateResult { Allowed = true, Messages = report.Mismatches.Select(m => m.Message).ToList() };

        return new CloudSaveModGateResult
        {
            Allowed = false,
            Messages = report.Mismatches
                .Where(m => m.Severity == ModSaveMismatchSeverity.Warning)
                .Select(m => m.Message)
                .ToList()
        };
    }

    /// <summary>下载：云端存档的模组列表是否与本地兼容。</summary>
    public static CloudSaveModGateResult CheckDownload(
        string? remoteModListJson,
        IReadOnlyList<ModManifest> discoveredMods,
        IReadOnlyList<ModSaveEntry> currentLoadedMods,
        ModsStateFile modsState)
    {
        // A null or blank remote list is not checked and the download is allowed, and so is a list
        // that fails to parse.
        if (string.IsNullOrWhiteSpace(remoteModListJson))
            return new CloudSaveModGateResult { Allowed = true };

        List<string> entries;
        try
        {
            entries = JsonSerializer.Deserialize<List<string>>(remoteModListJson) ?? new List<string>();
        }
        catch
        {
            return new CloudSaveModGateResult { Allowed = true };
        }

        var messages = new List<string>();
        foreach (var entry in entries)
        {
            var at = entry.LastIndexOf('@');
            if (at <= 0) continue;
            var id = entry[..at];
            var version = entry[(at + 1)..];

            if (!discoveredMods.Any(m => string.Equals(m.Id, id, StringComparison.Ordinal)))
            {
                messages.Add($"云端存档需要模组 '{id}'，当前未安装。");
                continue;
            }

            var local = discoveredMods.First(m => string.Equals(m.Id, id, StringComparison.Ordinal));
            if (!IsEnabled(id, modsState))
                messages.Add($"云端存档需要启用模组 '{local.Name}'。");

            // Versions are compared case-insensitively, and a remote version of "?" matches any
            // local version.
            if (!string.Equals(version, local.Version, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(version, "?", StringComparison.Ordinal))
            {
                messages.Add($"云端存档模组 '{local.Name}' 版本为 {version}，当前为 {local.Version}。");
            }
        }

        var blocked = messages.Any();
        return new CloudSaveModGateResult { Allowed = !blocked, Messages = messages };
    }

    /// <summary>
    /// A mod that is absent from the state file counts as enabled.
    /// </summary>
    private static bool IsEnabled(string modId, ModsStateFile modsState) =>
        modsState.Mods.FirstOrDefault(m => m.Id == modId)?.Enabled ?? true;
}
