/*
 * Pulls a summary out of save JSON without loading the full game. It reads the version, the time,
 * counts of the various arrays, the active mission, loaded mods and the outcome, and uses defaults
 * for missing fields. `ReadFromPath` first decrypts the file through `SaveFileWriter`. Malformed
 * JSON, or a present field of the wrong JSON type, throws, and callers such as export and
 * validation catch it.
 */
using System.Text.Json;

namespace FendeZa.Core.Save;

public sealed class SaveMetadataSummary
{
    /// <summary>
    /// Zero when the save has no `version` property; validation treats this as invalid.
    /// </summary>
    public int Version { get; init; }
    public string? SaveLabel { get; init; }
    public DateTime SavedAtUtc { get; init; }
    public int GameDay { get; init; }
    public decimal Balance { get; init; }
    public int SiteThreatLevel { get; init; }
    public int SiteAuditRating { get; init; }
    public int StructureCount { get; init; }
    public int PersonnelCount { get; init; }
    public int ContainedScpCount { get; init; }
    public int LooseScpCount { get; init; }
    public int PendingScpCount { get; init; }
    public int UnlockedTechCount { get; init; }
    public string? ActiveMissionTitle { get; init; }
    public string? ActiveMissionProgress { get; init; }
    /// <summary>
    /// Defaults to "Playing", so an empty summary for a missing file reads as an ongoing game.
    /// </summary>
    public string Outcome { get; init; } = "Playing";
    public IReadOnlyList<string> ModSummary { get; init; } = Array.Empty<string>();
    public string SourcePath { get; init; } = "";
}

public static class SaveMetadataReader
{
    public static SaveMetadataSummary ReadFromJson(string json, string sourcePath = "")
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        var version = root.TryGetProperty("version", out var v) ? v.GetInt32() : 0;
        var gameMinute = root.TryGetProperty("gameMinute", out var gm) ? gm.GetInt64() : 0L;
        // Days are 1-based at 1440 minutes per day: minute 0 is day 1, and minute 2880 gives 2880
        // / 1440 + 1 = day 3.
        var day = (int)(gameMinute / 1440L) + 1;

        var structures = root.TryGetProperty("structures", out var structs) && structs.ValueKind == JsonValueKind.Array
            ? structs.EnumerateArray().ToList()
            : new List<JsonElement>();
        // A structure counts as containing an SCP only when its `assignedScpId` is present and not
        // blank.
        var contained = structures.Count(s => s.TryGetProperty("assignedScpId", out var a) &&
                                              !string.IsNullOrWhiteSpace(a.GetString()));

        var entities = root.TryGetProperty("scpEntities", out var ents) && ents.ValueKind == JsonValueKind.Array
            ? ents.EnumerateArray().ToList()
            : new List<JsonElement>();
        // Counts entities flagged `isLoose`; a present non-boolean value makes `GetBoolean` throw.
        var loose = entities.Count(e => e.TryGetProperty("isLoose", out var lo) && lo.GetBoolean());

        var personnelCount = root.TryGetProperty("personnel", out var pers) && pers.ValueKind == JsonValueKind.Array
            ? pers.GetArrayLength()
            : 0;

        var pending = root.TryGetProperty("pendingScpIds", out var pend) && pend.ValueKind == JsonValueKind.Array
            ? pend.GetArrayLength()
            : 0;

        var techs = root.TryGetProperty("unlockedTechs", out var techsEl) && techsEl.ValueKind == JsonValueKind.Array
            ? techsEl.GetArrayLength()
            : 0;

        string? missionTitle = null;
        string? missionProgress = null;
        if (root.TryGetProperty("activeMission", out var mission) && mission.ValueKind == JsonValueKind.Object)
        {
            if (mission.TryGetProperty("title", out var title))
                missionTitle = title.GetString();
            // Progress is only formatted when both `progress` and `targetValue` exist. For
            // example, 3 and 10 with `isComplete` true give "3 / 10（已完成）".
            if (mission.TryGetProperty("progress", out var prog) &&
                mission.TryGetProperty("targetValue", out var target))
            {
                missionProgress = $"{prog.GetInt32()} / {target.GetInt32()}";
                if (mission.TryGetProperty("isComplete", out var done) && done.GetBoolean())
                    missionProgress += "（已完成）";
                if (mission.TryGetProperty("isFailed", out var failed) && failed.GetBoolean())
                    missionProgress += "（已失败）";
            }
        }

        var mods = new List<string>();
        if (root.TryGetProperty("loadedMods", out var loadedMods) && loadedMods.ValueKind == JsonValueKind.Array)
        {
            foreach (var mod in loadedMods.EnumerateArray())
            {
                // Each mod becomes "id@version", with "?" for a missing part, for example
                // "core@?".
                var id = mod.TryGetProperty("id", out var mid) ? mid.GetString() : "?";
                var ver = mod.TryGetProperty("version", out var mv) ? mv.GetString() : "?";
                mods.Add($"{id}@{ver}");
            }
        }

        // Left as the default value when absent or unparseable, which the conflict dialog shows as
        // "—".
        var savedAt = default(DateTime);
        if (root.TryGetProperty("savedAtUtc", out var sa) && sa.ValueKind == JsonValueKind.String &&
            DateTime.TryParse(sa.GetString(), out var parsed))
            savedAt = parsed;

        return new SaveMetadataSummary
        {
            Version = version,
            SaveLabel = root.TryGetProperty("saveLabel", out var label) ? label.GetString() : null,
            SavedAtUtc = savedAt,
            GameDay = day,
            Balance = root.TryGetProperty("balance", out var bal) ? bal.GetDecimal() : 0,
            SiteThreatLevel = root.TryGetProperty("siteThreatLevel", out var threat) ? threat.GetInt32() : 0,
            SiteAuditRating = root.TryGetProperty("siteAuditRating", out var audit) ? audit.GetInt32() : 0,
            StructureCount = structures.Count,
            PersonnelCount = personnelCount,
            ContainedScpCount = contained,
            LooseScpCount = loose,
            PendingScpCount = pending,
            UnlockedTechCount = techs,
            ActiveMissionTitle = missionTitle,
            ActiveMissionProgress = missionProgress,
            Outcome = root.TryGetProperty("outcome", out var outcome) ? outcome.GetString() ?? "Playing" : "Playing",
            ModSummary = mods,
            SourcePath = sourcePath
        };
    }

    public static SaveMetadataSummary ReadFromPath(string path)
    {
        var json = SaveFileWriter.ReadGameSave(path);
        return ReadFromJson(json, path);
    }
}
