/*
 * Builds a conflict report for the enabled mods. A first pass walks each mod's content index: a
 * content ID claimed again by a later mod is an error, and that later mod is blocked. A first
 * claim that matches built-in content is only a warning. Separate passes then add entries for
 * duplicate mod ids, missing and optional dependencies, declared incompatibilities, game version
 * bounds and Harmony ids. Every Error entry also puts a mod id into BlockedModIds, while warnings
 * and info only describe. The order of enabledMods decides which mod is reported as the first
 * owner.
 */
using FendeZa.Core.Modding.Declarative;
using NuGet.Versioning;

namespace FendeZa.Core.Modding;

/// <summary>A single conflict or compatibility issue between mods.</summary>
public sealed record ModConflictEntry(
    ModContentKind Kind,
    string ContentId,
    string ModA,
    string? ModB,
    ModConflictSeverity Severity,
    string Message);

/// <summary>Result of checking enabled mods for ID conflicts, dependencies, and game version.</summary>
public sealed class ModConflictReport
{
    /// <summary>
    /// Entries follow the order the passes ran: content IDs first, then the checks in the fixed
    /// sequence called by Check.
    /// </summary>
    public List<ModConflictEntry> Entries { get; } = new();
    /// <summary>
    /// Ordinal set, so a mod blocked by several checks appears once.
    /// </summary>
    public HashSet<string> BlockedModIds { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// The counts are recomputed by scanning Entries on each access.
    /// </summary>
    public int ErrorCount => Entries.Count(e => e.Severity == ModConflictSeverity.Error);
    public int WarningCount => Entries.Count(e => e.Severity == ModConflictSeverity.Warning);
    public int InfoCount => Entries.Count(e => e.Severity == ModConflictSeverity.Info);

    public bool HasBlockingErrors => ErrorCount > 0;

    /// <summary>
    /// Entries with a null ModB can match only through ModA.
    /// </summary>
    public IEnumerable<ModConflictEntry> ForMod(string modId) =>
        Entries.Where(e => e.ModA == modId || e.ModB == modId);
}
/// <summary>Detects content ID conflicts, dependency gaps, and game version mismatches.</summary>
public static class ModConflictChecker
{
    /// <param name="enabledMods">Currently enabled mods (including deferred).</param>
    /// <param name="indices">Content indices for enabled mods, keyed by mod id.</param>
    /// <param name="gameVersion">Current game version string.</param>
    public static ModConflictReport Check(
        IReadOnlyList<ModManifest> enabledMods,
        IReadOnlyDictionary<string, ModContentIndex> indices,
        string? gameVersion = null)
    {
        var report = new ModConflictReport();
        // The key pairs the kind with the ID, so the same ID string under two different kinds is
        // not a conflict.
        var seenById = new Dictionary<(ModContentKind Kind, string Id), string>();

        // Duplicate manifests collapse here, so the dependency checks see each id once.
        var enabledIds = enabledMods.Select(m => m.Id).ToHashSet(StringComparer.Ordinal);
        gameVersion ??= GameMetadata.Version;

        foreach (var manifest in enabledMods)
        {
            // A mod without an index adds no content IDs but still goes through every later pass.
            if (!indices.TryGetValue(manifest.Id, out var index))
                continue;

            foreach (var entry in index.Entries)
            {
                // Mod-id entries are left to CheckDuplicateModIds.
                if (entry.Kind == ModContentKind.ModId)
                    continue;

                var key = (entry.Kind, entry.ContentId);
                // Example: mods A, B and C each declare the same ID of one kind. A is recorded; B
                // and C each get an error naming A, because the first owner is never overwritten.
                // B and C are blocked, A is not.
                if (seenById.TryGetValue(key, out var firstOwner))
                {
                    report.Entries.Add(new ModConflictEntry(
                        entry.Kind, entry.ContentId, firstOwner, manifest.Id,
                        ModConflictSeverity.Error,
                        $"{entry.Kind} ID '{entry.ContentId}' 在模组 '{firstOwner}' 与 '{manifest.Id}' 间冲突。"));
                    report.BlockedModIds.Add(manifest.Id);
                }
                else
                {
                    seenById[key] = manifest.Id;

                    // Only the first claimant is compared with built-in IDs, so a later duplicate
                    // gets the error alone.
                    if (BuiltinIdCatalog.IsBuiltin(entry.Kind, entry.ContentId))
                    {
                        report.Entries.Add(new ModConflictEntry(
                            entry.Kind, entry.ContentId, manifest.Id, null,
                            ModConflictSeverity.Warning,
                            $"模组 '{manifest.Id}' 的 {entry.Kind} ID '{entry.ContentId}' 与内置内容重名，可能覆盖或引发不可预期行为。"));
                    }
                }
            }
        }

        // The order of these calls sets the order of the remaining entries in the report.
        CheckDuplicateModIds(enabledMods, report);
        CheckMissingDependencies(enabledMods, enabledIds, report);
        CheckOptionalDependencies(enabledMods, enabledIds, report);
        CheckIncompatibleMods(enabledMods, enabledIds, report);
        CheckGameVersionCompatibility(enabledMods, gameVersion, report);
        CheckHarmonyIds(enabledMods, report);

        return report;
    }

    private static void CheckHarmonyIds(IReadOnlyList<ModManifest> enabledMods, ModConflictReport report)
    {
        var seenHarmonyIds = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var manifest in enabledMods)
        {
            // Example: a Harmony mod with minGameVersion "7.5" parses below 7.6.0 and gets an info
            // entry. A missing or unparseable minimum adds nothing here.
            if (manifest.UsesHarmony &&
                !string.IsNullOrWhiteSpace(manifest.MinGameVersion) &&
                NuGetVersion.TryParse(NormalizeVersion(manifest.MinGameVersion), out var mgv) &&
                mgv < new NuGetVersion(7, 6, 0))
            {
                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.Id, manifest.Id, null,
                    ModConflictSeverity.Info,
                    $"模组 '{manifest.Id}' 使用 Harmony，建议 minGameVersion >= 7.6.0。"));
            }

            if (string.IsNullOrWhiteSpace(manifest.HarmonyId))
                continue;

            // A repeated Harmony id is a warning that names the first mod holding it, and it
            // blocks neither mod.
            if (seenHarmonyIds.TryGetValue(manifest.HarmonyId, out var firstOwner))
            {
                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.HarmonyId, firstOwner, manifest.Id,
                    ModConflictSeverity.Warning,
                    $"Harmony ID '{manifest.HarmonyId}' 在模组 '{firstOwner}' 与 '{manifest.Id}' 间重复，patch 可能冲突。"));
            }
            else
            {
                seenHarmonyIds[manifest.HarmonyId] = manifest.Id;
            }
        }
    }

    private static void CheckDuplicateModIds(IReadOnlyList<ModManifest> enabledMods, ModConflictReport report)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var manifest in enabledMods)
        {
            // HashSet.Add returns false from the second occurrence on. For A, B, A there is one
            // error, and blocking "A" covers both copies because blocking is by id.
            if (!seen.Add(manifest.Id))
            {
                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.Id, manifest.Id, manifest.Id,
                    ModConflictSeverity.Error,
                    $"模组 ID '{manifest.Id}' 重复出现。"));
                report.BlockedModIds.Add(manifest.Id);
            }
        }
    }

    private static void CheckMissingDependencies(
        IReadOnlyList<ModManifest> enabledMods,
        HashSet<string> enabledIds,
        ModConflictReport report)
    {
        foreach (var manifest in enabledMods)
        {
            foreach (var dep in manifest.Dependencies)
            {
                // Only presence among enabled mods counts; no version of the dependency is
                // checked, and a missing one warns without blocking.
                if (enabledIds.Contains(dep))
                    continue;

                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.Id, manifest.Id, dep,
                    ModConflictSeverity.Warning,
                    $"模组 '{manifest.Id}' 依赖 '{dep}' 未启用，可能无法加载。"));
            }
        }
    }

    private static void CheckOptionalDependencies(
        IReadOnlyList<ModManifest> enabledMods,
        HashSet<string> enabledIds,
        ModConflictReport report)
    {
        foreach (var manifest in enabledMods)
        {
            foreach (var dep in manifest.OptionalDependencies)
            {
                // A missing optional dependency is recorded as info only.
                if (enabledIds.Contains(dep))
                    continue;

                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.Id, manifest.Id, dep,
                    ModConflictSeverity.Info,
                    $"模组 '{manifest.Id}' 可选依赖 '{dep}' 未启用。"));
            }
        }
    }

    private static void CheckIncompatibleMods(
        IReadOnlyList<ModManifest> enabledMods,
        HashSet<string> enabledIds,
        ModConflictReport report)
    {
        foreach (var manifest in enabledMods)
        {
            foreach (var incompatible in manifest.IncompatibleWith)
            {
                // Listed mods that are not enabled are ignored. If A and B list each other, two
                // errors are added and both are blocked either way.
                if (!enabledIds.Contains(incompatible))
                    continue;

                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.Id, manifest.Id, incompatible,
                    ModConflictSeverity.Error,
                    $"模组 '{manifest.Id}' 与 '{incompatible}' 互斥，无法同时启用。"));
                report.BlockedModIds.Add(manifest.Id);
                report.BlockedModIds.Add(incompatible);
            }
        }
    }

    private static void CheckGameVersionCompatibility(
        IReadOnlyList<ModManifest> enabledMods,
        string gameVersion,
        ModConflictReport report)
    {
        // When the game version cannot be parsed, the whole version check is skipped and no mod is
        // blocked for version.
        if (!NuGetVersion.TryParse(NormalizeVersion(gameVersion), out var gameVer))
            return;

        foreach (var manifest in enabledMods)
        {
            // A missing bound means no limit, but a bound that fails to parse counts as unmet.
            // Example: game 7.6.0 with minimum "7.7" gives an error.
            if (!string.IsNullOrWhiteSpace(manifest.MinGameVersion) &&
                (!NuGetVersion.TryParse(NormalizeVersion(manifest.MinGameVersion), out var min) ||
                 gameVer < min))
            {
                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.Id, manifest.Id, null,
                    ModConflictSeverity.Error,
                    $"模组 '{manifest.Id}' 要求游戏版本 >= {manifest.MinGameVersion}（当前 {gameVersion}）。"));
                report.BlockedModIds.Add(manifest.Id);
            }

            // The maximum is tested on its own, so one mod can receive both a minimum and a
            // maximum error.
            if (!string.IsNullOrWhiteSpace(manifest.MaxGameVersion) &&
                (!NuGetVersion.TryParse(NormalizeVersion(manifest.MaxGameVersion), out var max) ||
                 gameVer > max))
            {
                report.Entries.Add(new ModConflictEntry(
                    ModContentKind.ModId, manifest.Id, manifest.Id, null,
                    ModConflictSeverity.Error,
                    $"模组 '{manifest.Id}' 要求游戏版本 <= {manifest.MaxGameVersion}（当前 {gameVersion}）。"));
                report.BlockedModIds.Add(manifest.Id);
            }
        }
    }

    internal static bool TryParseVersionRange(string? rangeSpec, out VersionRange? range)
    {
        range = null;
        // Any exception from VersionRange.Parse yields false with range left null.
        try
        {
            range = VersionRange.Parse(rangeSpec!);
            return true;
        }
        catch
        {
            return false;
        }
    }

    internal static string NormalizeVersion(string version)
    {
        // Parsable strings are rewritten through NuGetVersion's ToString, and others are returned
        // trimmed. Callers parse the result again and treat a failure according to their own
        // rules.
        if (NuGetVersion.TryParse(version, out var parsed))
            return parsed.ToString();
        return version.Trim();
    }
}
