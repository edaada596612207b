/*
 * Compares the mod list stored in a save with the mods now discovered, enabled and loaded, and
 * produces Info and Warning messages without blocking anything. Saved mods are checked for being
 * uninstalled, disabled or at a different version. Loaded mods absent from the save are noted as
 * new content.
 */
using NuGet.Versioning;

namespace FendeZa.Core.Modding;

/// <summary>存档中记录的单个模组版本。</summary>
public sealed class ModSaveEntry
{
    public string Id { get; set; } = "";
    public string Version { get; set; } = "";
    public bool Enabled { get; set; }
    public int LoadOrder { get; set; }
}

public sealed record ModSaveMismatch(
    ModSaveMismatchSeverity Severity,
    string Message);

public sealed class ModSaveCompatibilityReport
{
    public List<ModSaveMismatch> Mismatches { get; } = new();
    /// <summary>
    /// Only Warning entries count, so a report holding only Info messages returns false.
    /// </summary>
    public bool HasWarnings => Mismatches.Any(m => m.Severity == ModSaveMismatchSeverity.Warning);
}

public static class ModSaveCompatibilityChecker
{
    public static ModSaveCompatibilityReport Check(
        IReadOnlyList<ModSaveEntry>? savedMods,
        IReadOnlyList<ModManifest> discoveredMods,
        IReadOnlyList<ModSaveEntry> currentLoadedMods,
        ModsStateFile modsState)
    {
        var report = new ModSaveCompatibilityReport();

        // Null and an empty list are handled the same way, and the early return skips every
        // comparison below.
        if (savedMods is null || savedMods.Count == 0)
        {
            report.Mismatches.Add(new ModSaveMismatch(
                ModSaveMismatchSeverity.Info,
                "旧存档无 mod 版本记录，当前模组配置可能与存档创建时不一致。"));
            return report;
        }

        // ToDictionary throws on a duplicate id in any of the three lists, so each list must hold
        // an id at most once.
        var discovered = discoveredMods.ToDictionary(m => m.Id, StringComparer.Ordinal);
        var current = currentLoadedMods.ToDictionary(m => m.Id, StringComparer.Ordinal);
        var savedById = savedMods.ToDictionary(m => m.Id, StringComparer.Ordinal);

        // 存档中有但当前不可用
        foreach (var saved in savedMods)
        {
            // An uninstalled mod gets one warning and no enablement or version check.
            if (!discovered.TryGetValue(saved.Id, out var manifest))
            {
                report.Mismatches.Add(new ModSaveMismatch(
                    ModSaveMismatchSeverity.Warning,
                    $"存档使用的模组 '{saved.Id}' 未安装。"));
                continue;
            }

            // A mod that is installed but disabled still has its version compared below.
            if (!IsEnabled(saved.Id, modsState))
            {
                report.Mismatches.Add(new ModSaveMismatch(
                    ModSaveMismatchSeverity.Warning,
                    $"存档使用的模组 '{manifest.Name}' 当前未启用。"));
            }

            CompareVersions(saved, manifest, report);
        }

        // A loaded id with no discovered manifest produces no message.
        foreach (var entry in currentLoadedMods)
        {
            if (!savedById.ContainsKey(entry.Id)
                && discovered.TryGetValue(entry.Id, out var modInfo))
            {
                report.Mismatches.Add(new ModSaveMismatch(
                    ModSaveMismatchSeverity.Info,
                    $"当前启用的模组 '{modInfo.Name}' 不在存档 mod 列表中，已注入新内容。"));
            }
        }

        return report;
    }

    private static void CompareVersions(
        ModSaveEntry saved,
        ModManifest manifest,
        ModSaveCompatibilityReport report)
    {
        // If either version fails to parse after normalization, the raw strings are compared
        // ordinally. In that case any difference, even in letter case, gives a warning.
        if (!NuGetVersion.TryParse(ModConflictChecker.NormalizeVersion(saved.Version), out var savedVersion)
            || !NuGetVersion.TryParse(ModConflictChecker.NormalizeVersion(manifest.Version), out var currentVersion))
        {
            if (!string.Equals(saved.Version, manifest.Version, StringComparison.Ordinal))
            {
                report.Mismatches.Add(new ModSaveMismatch(
                    ModSaveMismatchSeverity.Warning,
                    $"模组 '{manifest.Name}' 版本已变更（存档 {saved.Version} → 当前 {manifest.Version}）。"));
            }
            return;
        }

        if (savedVersion == currentVersion)
            return;

        // Same major and minor is Info, so 1.2.3 to 1.2.5, a prerelease change, or a downgrade to
        // 1.2.1 are all Info. A move from 1.2.3 to 1.3.0 or 2.0.0 falls through to the Warning
        // below.
        if (savedVersion.Major == currentVersion.Major && savedVersion.Minor == currentVersion.Minor)
        {
            report.Mismatches.Add(new ModSaveMismatch(
                ModSaveMismatchSeverity.Info,
                $"模组 '{manifest.Name}' 补丁版本更新（{savedVersion} → {currentVersion}）。"));
            return;
        }

        report.Mismatches.Add(new ModSaveMismatch(
            ModSaveMismatchSeverity.Warning,
            $"模组 '{manifest.Name}' 版本已变更（存档 {savedVersion} → 当前 {currentVersion}），可能出现不一致。"));
    }

    /// <summary>
    /// The first entry with an ordinally equal id decides, and a mod with no entry counts as
    /// enabled.
    /// </summary>
    private static bool IsEnabled(string modId, ModsStateFile state)
        => state.Mods.FirstOrDefault(m => m.Id == modId)?.Enabled ?? true;
}
